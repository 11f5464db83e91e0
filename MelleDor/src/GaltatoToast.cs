/*
 * Shows custom toasts built from an inflated toast layout with an optional icon, background colour
 * and text colour. Every overload ends in the five-colour-and-icon ShowToast: resource-id
 * overloads first resolve their text with GetText, and the ToastType overload picks an icon and
 * background for the type. The final overload inflates the layout, then fills and shows it inside
 * RunOnUiThread, so callers on any thread can use it. StateReminder only holds a static flag that
 * other code sets and reads.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Core.Content;

namespace MelleDor
{
	public static class StateReminder
	{
		/// <summary>
		/// True when they have entered pincode manually
		/// </summary>
		public static bool EnteredPincode { get; set; }
	}

	public class GaltatoToast
	{
		public static void ShowToast(Activity context, int res)
		{
			string text = context.GetText(res);
			// Transparent colours and a null icon mean the layout keeps its own background, text
			// colour and icon.
			ShowToast(context, text, Color.Transparent, Color.Transparent, null);
		}

		public static void ShowToast(Activity context, int res, ToastType type)
		{
			string text = context.GetText(res);
			ShowToast(context, text, type);
		}

		public static void ShowToast(Activity context, string txt)
		{
			ShowToast(context, txt, Color.Transparent, Color.Transparent, null);
		}

		public static void ShowToast(Activity context, string txt, ToastType type)
		{
			// These defaults equal the Notify case, so a ToastType value outside the three cases
			// still gets the info icon and menu background; text is always white for typed toasts.
			Color color = new Color(ContextCompat.GetColor(context, Resource.Color.menu_background));
			Color icolor = Color.White;
			Drawable icon = ContextCompat.GetDrawable(context, Resource.Drawable.icInfo);
			
			switch (type)
			{
				case ToastType.Notify:
					icon = ContextCompat.GetDrawable(context, Resource.Drawable.icInfo);
					color = new Color(ContextCompat.GetColor(context, Resource.Color.menu_background));
					break;
				case ToastType.Warning:
					icon = ContextCompat.GetDrawable(context, Resource.Drawable.icWarning);
					color = new Color(ContextCompat.GetColor(context, Resource.Color.menu_background));
					break;
				case ToastType.Error:
					icon = ContextCompat.GetDrawable(context, Resource.Drawable.icError);
					color = new Color(ContextCompat.GetColor(context, Resource.Color.menu_error_background));
					break;
			}
			ShowToast(context, txt, color, icolor, icon);
		}
		
        public static void ShowToast(Activity context, string txt, Color bgcolor, Color fgcolor, Drawable icon, ToastLength length = ToastLength.Long)
        {
            LayoutInflater layoutInflater = (LayoutInflater)context.GetSystemService(Context.LayoutInflaterService);
            View layout = layoutInflater.Inflate(Resource.Layout.toast, (ViewGroup)context.FindViewById(Resource.Id.layout_custom));

            ImageView i = layout.FindViewById<ImageView>(Resource.Id.toast_check);
            TextView text = layout.FindViewById<TextView>(Resource.Id.toast_text);
			
			// Checked here and again inside the callback, because the activity can start finishing
			// between queuing the work and running it.
			if (context.IsFinishing) return;
			context.RunOnUiThread(() => {
				if (context.IsFinishing) return;

				if (icon != null)
				{
					i.SetImageDrawable(icon);
					// The drawable is disposed once handed to the ImageView, so a caller must not
					// reuse the Drawable it passed in.
					icon.Dispose();
				}

				if (bgcolor != Color.Transparent) layout.SetBackgroundColor(bgcolor);
				if (fgcolor != Color.Transparent) text.SetTextColor(fgcolor);

				text.SetText(txt, TextView.BufferType.Normal);

				// Built on the application context rather than the activity.
				Toast mytoast = new Toast(context.ApplicationContext);
				// The 50 shifts the toast down by 50 pixels from the centre.
				mytoast.SetGravity(GravityFlags.Center, 0, 50);
				mytoast.Duration = length;
				mytoast.View = layout;
				mytoast.Show();
			});
        }
	}
}
