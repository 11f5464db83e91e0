/*
 * Reads the default display's size and density to give the screen size and dp-to-pixel
 * conversions, and adds a press tint to views. The window manager is fetched per call and disposed
 * before returning.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MelleDor
{
    public static class ScreenUtils
    {
        public static Point GetScreenSize()
        {
            Point size = new Point();
            IWindowManager wm = Application.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            // Display.GetSize exists from API 13 (Honeycomb MR2); below it the size comes from the
            // older Width and Height properties of the display.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.HoneycombMr2) {
                wm.DefaultDisplay.GetSize(size);
            } else {				 
                Display d = wm.DefaultDisplay; 
                size.X = d.Width;
                size.Y = d.Height;
            }
            wm.Dispose();

            return size;
        }

        public static int DpToPixels(float dp)
        {
            IWindowManager wm = Application.Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>();
            Display d = wm.DefaultDisplay;
            DisplayMetrics metrics = new DisplayMetrics();
            d.GetMetrics(metrics);
            // Density times dp, rounded with Math.Round's default to-even rule: density 2.0 and
            // 100 dp give 200, and 0.75 with 2 dp gives 1.5, which rounds to 2.
            int pixels = (int)(Math.Round(metrics.Density * dp));
            wm.Dispose();
            d.Dispose();
            metrics.Dispose();
            return pixels;
        }

        public static void HideTitleAndActionBar(Activity activity)
        {
        }
        public static void ButtonEffect(View button)
        {
            // Each call adds another Touch handler, so calling this twice on one view attaches the
            // effect twice.
            button.Touch += (sender, e) =>
            {
                View btnView = sender as View;
                if (btnView == null)
                {
                    return;
                }

                switch (e.Event.Action)
                {
                    case MotionEventActions.Down:
                        {
                            // Tints the background while pressed; Invalidate makes the view redraw
                            // with the filter at once.
                            btnView.Background.SetColorFilter(Color.WhiteSmoke, PorterDuff.Mode.SrcAtop);
                            btnView.Invalidate();
                            break;
                        }
                    // Up and Cancel (e.g. a scrolling parent takes the gesture) clear the filter.
                    case MotionEventActions.Up:
                    case MotionEventActions.Cancel:
                        {
                            btnView.Background.ClearColorFilter();
                            btnView.Invalidate();
                            break;
                        }
                    default:
                        break;
                }
            };
        }
    }
}
