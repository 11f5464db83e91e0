/*
 * Fills rows of a news list from NewsItem3 entries. Each row shows the item's text with clickable
 * links, a readable date, and a translated "at" followed by a short time. An image view is shown
 * only when the item has a URL; this code does not load the image itself.
 */
using Android.App;
using Android.Content;
using Android.Text.Method;
using Android.Text.Util;
using Android.Views;
using Android.Widget;
using LorroTiaLocalization;
using MelleDor.Core;
using MelleDor.Core.Model;
using System;
using System.Collections.Generic;
using Android.Graphics;
using MelleDor.JavaCompat;

namespace MelleDor.Adapters {
    public class NewsItemAdapter : BaseAdapter {
        List<NewsItem3> items;
        Activity context;

        public NewsItemAdapter(Activity activity, List<NewsItem3> list) {
            items = list;
            context = activity;
        }

        public override View GetView(int position, View convertView, ViewGroup parent) {
            // The item is read before any other check, so the position must be within items.
            NewsItem3 item = items[position];
            View view = convertView;

            // A null item gives a null view instead of a row.
            if (item == null) {
                return null;
            }

            if (view == null) { // no view to re-use, create new
                view = context.LayoutInflater.Inflate(Resource.Layout.newsitemview, parent, false) as LinearLayout;
                // The as cast yields null if the layout's root is not a LinearLayout; that case is
                // reported as an exception.
                if (view == null) {
                    throw new Exception("View not found");
                }
            }

            TextView body = view.FindViewById<TextView>(Resource.Id.newsItemBody);
            TextView date = view.FindViewById<TextView>(Resource.Id.newsItemDate);
            TextView time = view.FindViewById<TextView>(Resource.Id.newsItemTime);
            ImageView imageView = view.FindViewById<ImageView>(Resource.Id.newsItemImage);

            // Only the image view's visibility depends on the URL here.
            Uri url = item.GetUrl();
            if (url == null) {
                imageView.Visibility = ViewStates.Gone;
            } else {
                imageView.Visibility = ViewStates.Visible;
            }

            body.Text = item.Text;
            // LinkMovementMethod lets the links that Linkify adds with MatchOptions.All respond to
            // taps.
            body.MovementMethod = LinkMovementMethod.Instance;
            Linkify.AddLinks(body, MatchOptions.All);

            date.SetText(item.Date.ReadableDate(), TextView.BufferType.Normal);
            // The result is appended after the date, e.g. the date, then " at 14:30", where "at"
            // is the translation of "DateLib at".
            time.SetText(" " + TranslationManager.Translate("DateLib at") + " " + item.Date.ToMyShortTime(), TextView.BufferType.Normal);

            return view;
        }

        /// <summary>
        /// Not guarded against a null list, unlike the other adapters.
        /// </summary>
        public override int Count {
            get {
                return items.Count;
            }
        }

        public override Java.Lang.Object GetItem(int position) {
            return position;
        }

        public override long GetItemId(int position) {
            return position;
        }

        public NewsItem3 GetItemAtPosition(int position) {
            return items[position];
        }
    }
}
