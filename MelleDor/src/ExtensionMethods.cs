/*
 * Two helpers for Android screens: one hides the soft keyboard of an activity's focused view, and
 * the other percent-encodes the characters #, %, ' and ? so that text can be handed to a WebView.
 */
using System.Text;

using Android.App;
using Android.Content;
using Android.Views.InputMethods;


namespace MelleDor
{
    public static partial class ExtensionMethods
    {
        public static void HideSoftKeyboard(this Activity activity)
        {
            // Without an activity or a focused view there is no window token, so nothing is
            // hidden.
            if (activity == null)
                return;

            if (activity.CurrentFocus == null)
                return;

            var inputMethodManager = (InputMethodManager)activity.GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, 0);
            inputMethodManager.Dispose();

        }

        /// <summary>
        /// Replaces problematic chars in string for WebVIew display.
        /// Most likely needed for Android webviews
        /// iOS solved this problem natively.
        /// </summary>
        /// <param name="str">String to replace.</param>
        /// <returns>The safe WebView string.</returns>
        public static string ToSafeWebViewString(this string str)
        {
            // Each replaced character adds two more, so "50%?" becomes "50%25%3f"; the capacity is
            // only a starting size.
            var sb = new StringBuilder(str.Length);

            foreach (char c in str.ToCharArray())
            {
                switch (c)
                {
                    case '#':
                        sb.Append("%23");
                        break;
                    case '%':
                        sb.Append("%25");
                        break;
                    case '\'':
                        sb.Append("%27");
                        break;
                    case '?':
                        sb.Append("%3f");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }

            return sb.ToString();
        }
        
        
        
    }
}
