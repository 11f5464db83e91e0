/*
 * Fade helpers for Android views built on ViewPropertyAnimator, each starting after a 100 ms delay
 * and running for duration milliseconds.
 */
using Android.Views;
using Xamarin.Forms;

namespace MelleDor.Helpers
{
    public static class VisualElementExtensions
    {
        public static void FadeOut(this Android.Views.View element, uint duration = 400, Easing easing = null, bool hideElement = true)
        {
            // Once alpha reaches 0 the view is made Invisible, which keeps its layout space; with
            // hideElement false it stays Visible but transparent.
            var endAction = new RunnableAnonymousInnerClassHelper(element.Context,
                    () =>
                    {
                        if (hideElement == true)
                            element.Visibility = ViewStates.Invisible;
                    });

            element.Animate()
                .Alpha(0)
                .SetDuration(duration)
                .SetStartDelay(100)
                .WithEndAction(endAction);
        }

        public static void FadeIn(this Android.Views.View element, uint duration = 400, Easing easing = null, bool showElement = true)
        {
            // The view is made Visible when the animation starts, so a view hidden earlier shows
            // while it fades from its current alpha up to 1.
            var startAction = new RunnableAnonymousInnerClassHelper(element.Context,
                    () =>
                    {
                        if (showElement == true)
                            element.Visibility = ViewStates.Visible;
                    });

            element.Animate()
                .Alpha(1)
                .SetDuration(duration)
                .SetStartDelay(100)
                .WithStartAction(startAction);
        }
    }
}
