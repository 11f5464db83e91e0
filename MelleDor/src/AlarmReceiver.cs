/*
 * Turns an alarm broadcast into a status-bar notification that opens Home. The title, message,
 * screen, id and uid extras of the incoming intent are read. The screen value is mapped to a
 * "type" extra for Home, and the other values are copied onto the Home intent. On API 26 and later
 * the notification is built on the alarm channel. On older versions it uses the default sound,
 * vibration and lights.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace MelleDor
{
    [BroadcastReceiver]
    public class AlarmReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            string msg = intent.GetStringExtra("message");
            string title = intent.GetStringExtra("title");

            Intent resultIntent = new Intent(context, typeof(Home));
            resultIntent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);

            string screen = intent.GetStringExtra("screen");
            // Only four screen values set a type, and two of them are renamed: "hwo" becomes
            // "program" and "eexercise" becomes "eexercise_timer". A missing or unknown screen
            // reaches default, so Home gets no type extra.
            switch (screen)
            {
                case "faq":
                    resultIntent.PutExtra("type", "faq");
                    break;
                case "find_practice":
                    resultIntent.PutExtra("type", "find_practice");
                    break;
                case "hwo":
                    resultIntent.PutExtra("type", "program");
                    break;
                case "eexercise":
                    resultIntent.PutExtra("type", "eexercise_timer");
                    break;
                default:
                    break;
            }
            resultIntent.PutExtra("fromPush", true);
            if (!string.IsNullOrWhiteSpace(intent.GetStringExtra("id")))
            {
                resultIntent.PutExtra("iid", intent.GetStringExtra("id"));
            }
            resultIntent.PutExtra("uid", intent.GetStringExtra("uid"));

            // The request code is always 0, so CancelCurrent replaces any earlier pending intent
            // and the tap carries the extras of the latest alarm.
            PendingIntent pendingIntent = PendingIntent.GetActivity(context, 0, resultIntent, PendingIntentFlags.CancelCurrent);

            Notification.Builder builder = null;
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                builder = new Notification.Builder(context, BaseActivity.AlarmChannelID)
                .SetContentTitle(title)
                .SetContentText(msg)
                .SetSmallIcon(Resource.Drawable.icon);
            }
            else
            {
                builder = new Notification.Builder(context)
                .SetContentTitle(title)
                .SetContentText(msg)
                .SetSmallIcon(Resource.Drawable.icon)
                .SetDefaults(NotificationDefaults.All);
            }

            builder.SetContentIntent(pendingIntent);

            // This overrides the icon set in either builder branch, so icon_dialog is the small
            // icon that is shown.
            builder.SetSmallIcon(Resource.Drawable.icon_dialog);

            // The notification id is fixed at 1337, so each alarm replaces the notification posted
            // by the previous one instead of adding another.
            Notification notification = builder.Build();

            // Send the notification:                
            NotificationManager.FromContext(context).Notify(1337, notification);
        }
    }
}
