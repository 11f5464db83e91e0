/*
 * A ViewFlipper whose detach-from-window step swallows any exception the base class throws there,
 * so removing the flipper from its window does not pass that error on.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using System;

namespace MelleDor.Helpers
{
    public class ContentViewFlipper : ViewFlipper
    {
        public ContentViewFlipper(Context context) : base(context)
        {
        }

        public ContentViewFlipper(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        protected override void OnDetachedFromWindow()
        {
            try
            {
                base.OnDetachedFromWindow();
            }
            catch (Exception)
            {
            }
        }
    }
}
