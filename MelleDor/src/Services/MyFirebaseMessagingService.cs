using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Firebase.Messaging;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Utils.Web;

namespace MelleDor.Services
{
    /// <summary>
    /// Receives the app's push messages: a test push marks its arrival for the settings' push test, a
    /// coach message is kept for the program results screen and shown as a notification that opens it,
    /// and any other message is shown as a notification that opens Home with the message's screen. The
    /// ids of the messages opened are reported to the server.
    /// </summary>
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string PushIdsKey = "received_push_ids";

        public override void OnNewToken(string token)
        {
            DeviceInfo.SetPushToken(token);
            ReportPushIDsToServer(true);
        }

        public override void OnMessageReceived(RemoteMessage message)
        {
            var data = message.Data;
            var context = Application.Context;
            data.TryGetValue("type", out var type);
            if (type == "test")
            {
                Preferences(context, "aas").Edit().PutString("test_push_timestamp", DateTime.UtcNow.ToUnixTimestamp().ToString()).Commit();
                return;
            }
            if (type == "coach_message")
            {
                var key = "coach_msg_" + data["client_id"] + (data.TryGetValue("program_id", out var program) ? "_" + program : "");
                Preferences(context, context.PackageName).Edit()
                    .PutString(key + "_msg", data["message"])
                    .PutString(key + "_date", data.TryGetValue("date", out var date) ? date : DateTime.Now.ToMyDate())
                    .PutInt(key + "_from_id", data.TryGetValue("from_id", out var from) ? int.Parse(from) : -1)
                    .Commit();
            }

            var intent = new Intent(context, typeof(Home));
            intent.SetFlags(ActivityFlags.ClearTask | ActivityFlags.NewTask);
            foreach (var extra in data.Where(o => o.Key == "type" || o.Key == "iid" || o.Key == "uid" || o.Key == "program_id"))
            {
                intent.PutExtra(extra.Key, extra.Value);
            }
            intent.PutExtra("msgId", message.MessageId);
            intent.PutExtra("google.message_id", message.MessageId);
            var notification = new Notification.Builder(context, BaseActivity.PushChannelID)
                .SetContentTitle(message.GetNotification()?.Title ?? Core.AppConfig.Current?.AppTitle)
                .SetContentText(message.GetNotification()?.Body ?? (type == "coach_message" ? data["message"] : null))
                .SetSmallIcon(Resource.Drawable.icon)
                .SetContentIntent(PendingIntent.GetActivity(context, 0, intent, PendingIntentFlags.CancelCurrent))
                .Build();
            NotificationManager.FromContext(context).Notify(message.MessageId?.GetHashCode() ?? 0, notification);
        }

        /// <summary>Remembers that the push message with this id was opened.</summary>
        public static void StoreReceivedPushID(string pushId)
        {
            if (string.IsNullOrWhiteSpace(pushId))
            {
                return;
            }
            var prefs = Preferences(Application.Context, "push");
            var ids = prefs.GetString(PushIdsKey, "");
            prefs.Edit().PutString(PushIdsKey, string.IsNullOrEmpty(ids) ? pushId : ids + "," + pushId).Commit();
        }

        /// <summary>
        /// Sends the device's push token (when the active account has not got it yet, or always with
        /// <paramref name="force"/>) and the ids of the opened messages to the server.
        /// </summary>
        public static void ReportPushIDsToServer(bool force)
        {
            var account = AccountManager.GetActiveAccount();
            var token = DeviceInfo.GetPushToken();
            if (account == null || Core.AppConfig.Current == null)
            {
                return;
            }
            var prefs = Preferences(Application.Context, "push");
            var ids = prefs.GetString(PushIdsKey, "");
            if (!force && account.PushTokenSent && string.IsNullOrEmpty(ids))
            {
                return;
            }
            var parameters = new Dictionary<string, object> { { "pushToken", token ?? "" }, { "deviceModel", DeviceInfo.DeviceModel() }, { "received", ids } };
            AdvanchedWebClient.GetJson<bool>(account, Webservice.BaseUrlV1 + "/push", (sender, args) =>
            {
                prefs.Edit().PutString(PushIdsKey, "").Commit();
                account.PushTokenSent = !string.IsNullOrEmpty(token);
                account.PushTokenSentDate = DateTime.Now;
                AccountManager.Save(account);
            }, null, AdvanchedWebClient.HttpMethod.POST, parameters);
        }

        static ISharedPreferences Preferences(Context context, string name)
        {
            return context.GetSharedPreferences(name, FileCreationMode.Private);
        }
    }
}
