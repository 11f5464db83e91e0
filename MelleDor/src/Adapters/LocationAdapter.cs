/*
 * Shows a list of locations, one row each, with the name on the first line and the address on the
 * second. Clicks on the name, the address or the whole row raise OpenLocation, and a click on the
 * call icon raises MakePhoneCall. Each event carries the row position read from the view's Tag at
 * the moment of the click.
 */
using System;
using System.Collections.Generic;
using MelleDor.Core;
using MelleDor.Core.Model;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using MelleDor.JavaCompat;

namespace MelleDor.Adapters {
    public class LocationAdapter : BaseAdapter {
        Activity context;
        internal List<Location> items = new List<Location>();
        /// <summary>
        /// Row backgrounds are picked by position modulo this array's length.
        /// </summary>
        int[] bgColors = new int[] { Resource.Color.listItemBackground1, Resource.Color.listItemBackground1 };

        /// <summary>
        /// Subscribers get event args whose position is the row index, with the icon as the view
        /// and an id of 0.
        /// </summary>
        public event EventHandler<AdapterView.ItemClickEventArgs> MakePhoneCall;
        public event EventHandler<AdapterView.ItemClickEventArgs> OpenLocation;

        public LocationAdapter(Activity activity, List<Location> list) {
            items = list;
            context = activity;
        }

        public override View GetView(int position, View convertView, ViewGroup parent) {
            View view = convertView;
            // True when the list view passed a recycled row, which already has its click handlers.
            bool initialized = false;

            if (view == null) {
                view = context.LayoutInflater.Inflate(Resource.Layout.locationview, parent, false) as LinearLayout;
            } else {
                initialized = true;
            }

            if (items.Count <= position) {
                return view;
            }
            Location item = items[position];
            if (item == null) {
                return view;
            }

            // The handlers read this Tag when clicked, so a recycled view reports the position it
            // shows now, not the one it was created for.
            view.Tag = position;

            LinearLayout icon = view.FindViewById<LinearLayout>(Resource.Id.callIcon);
            TextView line1 = view.FindViewById<TextView>(Resource.Id.loc_line1);
            TextView line2 = view.FindViewById<TextView>(Resource.Id.loc_line2);
            RelativeLayout row2 = view.FindViewById<RelativeLayout>(Resource.Id.line2Row);

            // The call icon is hidden on every row.
            icon.Visibility = ViewStates.Gone;

            // Handlers are attached only to newly inflated views; attaching them again on reuse
            // would raise each event more than once per click.
            if (!initialized) {
                line1.Click += (a, b) => {
                    OpenLocation?.Invoke(line1, new Android.Widget.AdapterView.ItemClickEventArgs((Android.Widget.AdapterView)parent, icon, (int)view.Tag, 0));
                };
                line2.Click += (a, b) => {
                    OpenLocation?.Invoke(line2, new Android.Widget.AdapterView.ItemClickEventArgs((Android.Widget.AdapterView)parent, icon, (int)view.Tag, 0));
                };
                view.Click += (a, b) => {
                    OpenLocation?.Invoke(row2, new Android.Widget.AdapterView.ItemClickEventArgs((Android.Widget.AdapterView)parent, icon, (int)view.Tag, 0));
                };

                icon.Click += (a, b) => {
                    MakePhoneCall?.Invoke(icon, new Android.Widget.AdapterView.ItemClickEventArgs((Android.Widget.AdapterView)parent, icon, (int)view.Tag, 0));
                };
            } 

            if (line1 != null) {
                if (!string.IsNullOrWhiteSpace(item.Name)) {
                    line1.Text = item.Name;
                    line1.Visibility = ViewStates.Visible;
                } else {
                    line1.Text = string.Empty;
                    line1.Visibility = ViewStates.Gone;
                }
            }
            if (line2 != null) {
                // The address parts are joined with line breaks, so a multi-part address fills
                // several lines of line2.
                if (!string.IsNullOrWhiteSpace(item.GetAddress("\n"))) {
                    line2.Text = item.GetAddress("\n");
                    line2.Visibility = ViewStates.Visible;
                } else {
                    line2.Text = string.Empty;
                    line2.Visibility = ViewStates.Gone;
                }
            }
            // The second row collapses together with an empty address, so rows with only a name
            // are shorter.
            if (line2.Visibility == ViewStates.Gone) {
                row2.Visibility = ViewStates.Gone;
            } else {
                row2.Visibility = ViewStates.Visible;
            }

            // For example, position 5 with two entries gives index 1.
            int index = position % bgColors.Length;
            view.SetBackgroundResource(bgColors[index]);

            return view;
        }

        public override int Count {
            get {
                if (items == null) {
                    return 0;
                }
                return items.Count;
            }
        }

        /// <summary>
        /// Returns the position; GetItemAtPosition returns the Location itself.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) {
            return position;
        }

        public override long GetItemId(int position) {
            return position;
        }

        public Location GetItemAtPosition(int position) {
            return items[position];
        }
    }
}
