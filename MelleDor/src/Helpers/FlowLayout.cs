using Android.Content;
using Android.Util;
using Android.Views;

namespace MelleDor
{
    /// <summary>
    /// A layout whose children run in rows, wrapping to the next row when one is full (the account tiles).
    /// </summary>
    public class FlowLayout : ViewGroup
    {
        public FlowLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }
    }
}
