/*
 * Shows a filterable Android list of generic rows and narrows it as the user types.
 * GenericItemAdapter keeps two lists: the full set in items, and the rows now shown in matchItems.
 * GetView, Count and GetItemAtPosition all read matchItems. SuggestionsFilter reads items on the
 * filter's worker thread and keeps its result in matchList. PublishResults then switches
 * matchItems to that result on the UI thread and refreshes the list.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text.Method;
using Android.Text.Util;
using Android.Views;
using Android.Widget;
using MelleDor.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.Content.Res;
using Android.Runtime;
using AndroidX.Core.Content;
using MelleDor.JavaCompat;

namespace MelleDor.Adapters {

    /// <summary>
    /// One row's data. Icon is a drawable resource id: a value above zero shows that drawable,
    /// otherwise the row shows a short day label from Date. A non-null Tag shows the view
    /// indicator, and Excluded switches the row to a different background.
    /// </summary>
    public class GenericItem {
        public string Header { get; set; }
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public int Icon { get; set; }
        public DateTime Date { get; set; }
        public string Time { get; set; }
        public bool HasImage { get; set; }
        public bool HasAudio { get; set; }
        public Object Tag { get; set; }
        public bool Excluded { get; set; }
    }

    /// <summary>
    /// Views are recycled, so every visual property set in GetView is set in both directions.
    /// Otherwise a row would keep the state of the item it last showed.
    /// </summary>
    public class GenericItemAdapter : BaseAdapter, IFilterable {
        Activity context;
        readonly Android.Widget.Filter filter;

        /// <summary>
        /// The full, unfiltered rows; SuggestionsFilter always searches this list, so an earlier
        /// narrowing never hides rows from a later search.
        /// </summary>
        internal List<GenericItem> items = new List<GenericItem>();
        /// <summary>
        /// The rows currently displayed; positions passed to GetView and GetItemAtPosition index
        /// this list, not items.
        /// </summary>
        internal List<GenericItem> matchItems = new List<GenericItem>();
        /// <summary>
        /// These colors are read once when the adapter is built; a config change afterwards does
        /// not reach them.
        /// </summary>
        internal Color iconBg = AppConfig.Current.GetListIconBgColorRGB();
        internal Color headerTextColor = AppConfig.Current.GetContentFgColorRGB();
        internal Color headerBgColor = AppConfig.Current.GetContentBgColorRGB();
        /// <summary>
        /// When true, date-like queries search Line2 and any other query searches only Line1. When
        /// false, every query searches both lines.
        /// </summary>
        private bool dateFilterOnLine2 = true;
        public bool DateFilterOnLine2 {
            get => dateFilterOnLine2;
            set => dateFilterOnLine2 = value;
        }

        public GenericItemAdapter(Activity activity, List<GenericItem> list) {
            items = list;
            // Both fields start as the same list reference, so every row is shown until the first
            // filter result is published.
            matchItems = list;
            context = activity;
            filter = new SuggestionsFilter(this, activity);
        }

        public override View GetView(int position, View convertView, ViewGroup parent) {
            View view = convertView;

            if (view == null) {
                view = context.LayoutInflater.Inflate(Resource.Layout.contactsitemview, parent, false) as LinearLayout;
            }

            // The filtered list can be shorter than a position the list view still asks for; the
            // view is then returned unchanged.
            if (matchItems.Count <= position) {
                return view;
            }
            // Reset on every call so that the excluded-row background of a recycled view does not
            // carry over to a normal row.
            view.SetBackgroundColor(AppConfig.Current.GetListBgColorRGB());

            GenericItem item = matchItems[position];
            if (item == null) {
                return view;
            }

            TextView tvHeader = view.FindViewById<TextView>(Resource.Id.genericitem_header);
            TextView tvDate = view.FindViewById<TextView>(Resource.Id.itemDate);

            LinearLayout icon = view.FindViewById<LinearLayout>(Resource.Id.listIcon);
            LinearLayout textBlock = view.FindViewById<LinearLayout>(Resource.Id.textBlock);
            ImageView ivIcon = view.FindViewById<ImageView>(Resource.Id.genericitem_icon);

            TextView line1 = view.FindViewById<TextView>(Resource.Id.generiocitem_line1);
            TextView line2 = view.FindViewById<TextView>(Resource.Id.generiocitem_line2);
            TextView time = view.FindViewById<TextView>(Resource.Id.generiocitem_time);

            ImageView imageIcon = view.FindViewById<ImageView>(Resource.Id.generiocitem_image);
            ImageView audioIcon = view.FindViewById<ImageView>(Resource.Id.generiocitem_audio);
            ImageView viewIcon = view.FindViewById<ImageView>(Resource.Id.generiocitem_view);
            RelativeLayout line2Row = view.FindViewById<RelativeLayout>(Resource.Id.line2Row);

            // The header is collapsed rather than left empty, so rows without a header take no
            // extra height.
            tvHeader.Visibility = string.IsNullOrEmpty(item.Header) ? ViewStates.Gone : ViewStates.Visible;
            tvHeader.Text = string.IsNullOrEmpty(item.Header) ? string.Empty : item.Header;
            tvHeader.SetTextColor(headerTextColor);
            tvHeader.SetBackgroundColor(headerBgColor);

            //use icon_bg (color) as background
            if (icon != null) {
                icon.SetBackgroundColor(iconBg);
            }

            //hide Date field
            if (tvDate != null) {
                tvDate.Visibility = ViewStates.Gone;
            }
           
            if (ivIcon != null) {
                if (item.Icon > 0) {

                    // The using block disposes only the managed wrapper; the image view keeps the
                    // drawable it was given. 80 is the minimum icon size in pixels.
                    using (Drawable drawable = ContextCompat.GetDrawable(context, item.Icon)) {
                        if (drawable != null) {
                            ivIcon.SetImageDrawable(drawable);
                            ivIcon.SetBackgroundColor(iconBg);
                            icon.SetMinimumWidth(80);
                            icon.SetMinimumHeight(80);
                            ivIcon.SetScaleType(ImageView.ScaleType.FitXy);
                            ivIcon.Visibility = Android.Views.ViewStates.Visible;
                            icon.Visibility = Android.Views.ViewStates.Visible;
                        }
                    }
                } else {
                    ivIcon.Visibility = Android.Views.ViewStates.Gone;
                    icon.Visibility = Android.Views.ViewStates.Gone;

                    //show date instead of icon
                    if (tvDate != null && item.Date != DateTime.MinValue) {
                        tvDate.SetWidth(80);
                        tvDate.SetHeight(80);
                        tvDate.SetBackgroundColor(AppConfig.Current.GetListIconBgColorRGB());
                        tvDate.SetTextColor(AppConfig.Current.GetListIconFgColorRGB());
                        tvDate.Text = item.Date.ToMyDay().SafeSubString(0, 2).ToLower();
                        tvDate.Visibility = Android.Views.ViewStates.Visible;
                    }
                }
            }

            if (line1 != null) {
                if (!string.IsNullOrWhiteSpace(item.Line1)) {
                    line1.Text = item.Line1;
                    line1.Visibility = ViewStates.Visible;
                } else {
                    line1.Text = string.Empty;
                    line1.Visibility = ViewStates.Gone;
                }
            }
            if (line2 != null) {
                if (!string.IsNullOrWhiteSpace(item.Line2)) {
                    line2.Text = item.Line2;
                    line2.Visibility = ViewStates.Visible;
                } else {
                    line2.Text = string.Empty;
                    line2.Visibility = ViewStates.Gone;
                }
            }

            // With both text lines gone, the whole text block collapses, leaving only the header
            // and icon area.
            if (line1.Visibility == ViewStates.Gone && line2.Visibility == ViewStates.Gone) {
                textBlock.Visibility = ViewStates.Gone;
            }  else  {
                textBlock.Visibility = ViewStates.Visible;
            }

            if (time != null) {
                if (!string.IsNullOrWhiteSpace(item.Time)) {
                    // The accent color applies only when GetMelteNia is set; in that case it
                    // replaces the time's text color.
                    if (AppConfig.Current.GetMelteNia()) {
                        time.SetTextColor(AppConfig.Current.GetAccentColorRGB());
                    }
                    time.SetText(item.Time, TextView.BufferType.Normal);
                    time.Visibility = ViewStates.Visible;
                } else {
                    time.SetText("", TextView.BufferType.Normal);
                    time.Visibility = ViewStates.Gone;
                }
            }
            if (imageIcon != null) {
                imageIcon.Visibility = item.HasImage ? ViewStates.Visible : ViewStates.Gone;
            }
            if (audioIcon != null) {
                audioIcon.Visibility = item.HasAudio ? ViewStates.Visible : ViewStates.Gone;
            }
            if (viewIcon != null) {
                // Invisible rather than Gone keeps the indicator's space, so rows with and without
                // a Tag stay aligned.
                viewIcon.Visibility = item.Tag != null ? ViewStates.Visible : ViewStates.Invisible;
            }
            // Invisible keeps the second row's height, so rows stay the same size even when there
            // is no Line2, image or audio marker.
            if (line2.Visibility == ViewStates.Gone && imageIcon.Visibility == ViewStates.Gone && audioIcon.Visibility == ViewStates.Gone) {
                line2Row.Visibility = ViewStates.Invisible;
                line2.Text = string.Empty;
            } else {
                line2Row.Visibility = ViewStates.Visible;
            }

            // This runs after the background color set near the top, so for excluded rows the
            // drawable wins.
            if (item.Excluded) {
                view.SetBackgroundResource(Resource.Drawable.button3);
            }

            return view;
        }

        /// <summary>
        /// Counts the filtered rows; a null list counts as empty.
        /// </summary>
        public override int Count {
            get {
                if (matchItems == null) {
                    return 0;
                }
                return matchItems.Count;
            }
        }

        /// <summary>
        /// Returns the position, not the item; callers that need the row use GetItemAtPosition.
        /// </summary>
        public override Java.Lang.Object GetItem(int position) {
            return position;
        }

        public override long GetItemId(int position) {
            return position;
        }

        /// <summary>
        /// Indexes the filtered list, so a position outside matchItems throws.
        /// </summary>
        public GenericItem GetItemAtPosition(int position) {
            return matchItems[position];
        }

        protected object mLock = new object();

        /// <summary>
        /// Exposed through IFilterable; it is the same filter instance for the adapter's whole
        /// life.
        /// </summary>
        public Android.Widget.Filter Filter {
            get {
                return filter;
            }
        }

        /// <summary>
        /// Disposes the filter first, which also releases the Java wrappers of its last results.
        /// </summary>
        protected override void Dispose(bool disposing) {
            filter?.Dispose();

            base.Dispose(disposing);
        }
    } // class GenericItemAdapter

    /// <summary>
    /// Does the search for GenericItemAdapter. It builds the matching rows off the UI thread and
    /// hands them over through the matchList field, not through the FilterResults values.
    /// </summary>
    class SuggestionsFilter : Android.Widget.Filter {

        GenericItemAdapter adapter;
        /// <summary>
        /// Java wrappers passed back in FilterResults; the previous array is disposed before each
        /// new run and again in Dispose.
        /// </summary>
        Java.Lang.Object[] matchObjects;
        /// <summary>
        /// The items of the last filter run, which PublishResults shows.
        /// </summary>
        List<GenericItem> matchList;
        /// <summary>
        /// Matches six leading digits read as year then month, e.g. "202403".
        /// </summary>
        Regex yearMonth = new Regex(@"^\d{4}\d{2}", RegexOptions.Compiled);
        /// <summary>
        /// Matches a leading day and month pair such as "5/3" or "12-31".
        /// </summary>
        Regex dayMonth = new Regex(@"^\d{1,2}[\-|\/]\d{1,2}", RegexOptions.Compiled);
        Android.App.Activity activity;

        public SuggestionsFilter(GenericItemAdapter adapter, Activity context) {
            this.adapter = adapter;
            activity = context;
        }

        protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint) {
            FilterResults oReturn = new FilterResults();
            {
                if (constraint != null) {
                    // The query is lowercased once here. Only the Line1 and both-line searches
                    // lowercase the row text too; the Line2 date searches compare it as it is.
                    string searchFor = constraint.ToString().ToLower();
                    IEnumerable<GenericItem> result = null;
                    // A null constraint skips this whole block, so the results are empty and
                    // matchList keeps its previous value.
                    if (adapter.DateFilterOnLine2) {
                        Match match = dayMonth.Match(searchFor);
                        // A day-month query is looked up as a literal substring of Line2.
                        if (match.Success) {
                            result = from i in adapter.items
                                     where i.Line2 != null && i.Line2.IndexOf(searchFor) >= 0
                                     select i;
                        } else if (yearMonth.Match(searchFor).Success) {
                            match = yearMonth.Match(searchFor);
                            // For "202403", the month part "03" becomes "3", giving the search
                            // text "3-2024".
                            string datesearch = match.Value.SafeSubString(4, 2).TrimStart('0') + "-" + match.Value.SafeSubString(0, 4);
                            result = from i in adapter.items
                                     where i.Line2 != null && i.Line2.IndexOf(datesearch) >= 0
                                     select i;
                        } else {
                            // In date mode, a query that is not date-like matches only Line1,
                            // ignoring case.
                            result = from i in adapter.items
                                     where i.Line1 != null && i.Line1.ToLower().IndexOf(searchFor) >= 0
                                     select i;
                        }
                    } else {
                        // Without date mode, a row matches if either line contains the query,
                        // ignoring case on both sides.
                        result = from i in adapter.items
                                 where (i.Line1 != null && i.Line1.ToLower().IndexOf(searchFor) >= 0) || (i.Line2 != null && i.Line2.ToLower().IndexOf(searchFor) >= 0)
                                 select i;
                    }

                    // The lazy query is turned into a list once here, so counting and indexing
                    // below do not run the search again.
                    var enumerable = result as IList<GenericItem> ?? result?.ToList() ?? new List<GenericItem>(0);

                    // Kept for PublishResults, which replaces matchItems on the UI thread that reads
                    // it in GetView and Count; this runs on the filter's worker thread.
                    matchList = enumerable.ToList<GenericItem>();

                    // The old wrappers are released before the array is replaced, because nothing
                    // else holds them.
                    if (matchObjects != null) {
                        foreach (var matchObject in matchObjects) {
                            matchObject?.Dispose();
                        }
                    }
                    matchObjects = new Java.Lang.Object[enumerable.Count];
                    for (int i = 0; i < enumerable.Count; i++) {
                        matchObjects[i] = enumerable[i].ToJavaObject<GenericItem>();
                    }

                    // Count and Values are filled for the platform's FilterResults.
                    oReturn.Count = enumerable.Count;
                    oReturn.Values = matchObjects;
                }
            }
            return oReturn;
        }

        protected override void Dispose(bool disposing) {
            if (matchObjects != null) {
                foreach (var matchObject in matchObjects) {
                    matchObject?.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The results parameter is not read; the displayed list comes from matchList, set by the
        /// last PerformFiltering.
        /// </summary>
        protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results) {
            activity.RunOnUiThread(() => {
                // A closing activity gets no update, so the adapter is not refreshed against a
                // torn-down screen.
                if (activity.IsFinishing) {
                    return;
                }
                // matchList stays null until a search with a non-null query has run; the list is
                // then only refreshed.
                if (matchList != null) {
                    adapter.matchItems = matchList;
                }
                adapter.NotifyDataSetChanged();
            });
        }
    }
}
