/*
 * A DrawerLayout whose drawer gestures can be switched off: while SlidingEnabled is false it never
 * intercepts touches, so child views keep them, and touches the children leave unhandled still
 * reach the base OnTouchEvent.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.DrawerLayout.Widget;

namespace MelleDor.Helpers
{
    public class MySlidingPanelLayout : DrawerLayout
    {
        public bool SlidingEnabled = true;
        public MySlidingPanelLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public MySlidingPanelLayout(Context context) : base(context)
        {
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (!SlidingEnabled)
                return false;

            return base.OnInterceptTouchEvent(ev);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            return base.OnTouchEvent(e);
        }
    }
}
