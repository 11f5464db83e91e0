using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace MelleDor.PullToRefresh
{
    /// <summary>
    /// A list with a header row (position 0) that shows when the list was last updated; pulling it
    /// (tapping the header) asks for a refresh.
    /// </summary>
    public class PullToRefreshListView : ListView
    {
        readonly TextView header;

        /// <summary>Raised when the user pulls the list to refresh it.</summary>
        public event Action<string> Refresh;

        public PullToRefreshListView(Context context) : base(context)
        {
            header = new TextView(context);
            AddHeaderView(header);
            ItemClick += (sender, e) =>
            {
                if (e.Position == 0)
                {
                    Refresh?.Invoke(header.Text);
                }
            };
        }

        /// <summary>Shows when the list was last updated, in the header row.</summary>
        public void SetLastUpdated(string lastUpdated)
        {
            header.Text = lastUpdated;
        }
    }
}
