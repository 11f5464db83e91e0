/*
 * Shows the practices near the device as a list. Once created, the screen awaits the last known
 * location on a background task and asks SyncDataManager for practices within a radius of 150000
 * around it. When the reply arrives, the list is rebuilt on the UI thread, nearest first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Widget;
using MelleDor.Adapters;
using MelleDor.Core;

namespace MelleDor
{
    /// <summary>
    /// The practices near the device (or the middle of the country when its place is unknown), nearest
    /// first, as the dashboard's nearby-practice tile opens it.
    /// </summary>
    [Activity(Label = "Locations section header", Theme = "@style/Theme.MyTheme", Icon = "@drawable/icon")]
    [Security(Level = AccessLevel.Basic)]
    [Menu(MenuVisible = true, MenuIsBack = true)]
    public class FindPractice : BaseActivity
    {
        /// <summary>
        /// The adapter holds this same list object, so it is cleared and refilled rather than
        /// replaced.
        /// </summary>
        readonly List<GenericItem> list = new List<GenericItem>();
        GenericItemAdapter adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SimpleContent);
            InitializeHeaderTitle(false);
            adapter = new GenericItemAdapter(this, list);
            var listView = new ListView(this) { Id = Resource.Id.genericListView, Adapter = adapter };
            FindViewById<FrameLayout>(Resource.Id.frame_container).AddView(listView);

            var sync = new SyncDataManager(GetAccount());
            // The handler is attached before the request starts, so a quick reply is not missed.
            // It runs on the UI thread because the list and adapter belong to it.
            sync.PracticesNearbyReturned += (sender, args) => RunOnMyUIThread(() =>
            {
                list.Clear();
                // Line2 shows the distance divided by 1000 as km, with at most one decimal.
                list.AddRange(args.Practices.OrderBy(o => o.DistanceMeters).Select(o => new GenericItem
                {
                    Line1 = o.Name,
                    Line2 = $"{o.Place} ({o.DistanceMeters / 1000:0.#} km)",
                    Tag = o
                }));
                // Without this call the list view keeps showing the old rows.
                adapter.NotifyDataSetChanged();
            });
            Task.Run(async () =>
            {
                // A null location, when none is known, falls back to the fixed coordinates below.
                var location = await new Android.Gms.Location.FusedLocationProviderClient(this).GetLastLocationAsync();
                sync.GetPracticesNearby(location?.Latitude ?? 52.1326, location?.Longitude ?? 5.2913, 150000);
            });
        }
    }
}
