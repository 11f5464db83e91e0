/*
 * Builds modal pick-from-list dialogs on the dialog_persons layout: a search box filters a
 * GenericItemAdapter, and the chosen item's Tag is handed to resultCallback inside a DialogEvent.
 * Tapping a row reports it at once and closes the dialog, while Cancel reports through
 * noResultCallback with a null payload. The Ok button is hidden and is enabled only while the list
 * holds a selection. Each dialog's handlers capture the activity, adapter and callbacks, so these
 * stay reachable as long as the dialog does.
 */
using System;
using System.Collections.Generic;
using Android.App;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using Android.Widget;
using Android.Views;
using Android.OS;
using Android.Content;
using MelleDor.Adapters;
using MelleDor.Core.Model;
using LorroTiaLocalization;

namespace MelleDor.Helpers
{
    public static class Dialogs
    {
        /// <summary>
        /// Shows a client picker; the result object is the item's Tag converted with "as Client",
        /// so a Tag of another type arrives as null.
        /// </summary>
        public static void ShowClientDialog(Activity context, List<GenericItem> clients, DialogEventHandler resultCallback, DialogEventHandler noResultCallback)
        {
            var me = context;
            var dialog = new Dialog(context);

            dialog.SetContentView(Resource.Layout.dialog_persons);
            dialog.SetTitle("Selecteer een client");

            // Set dialog attributes
            dialog.SetCancelable(true);

            var searchbox = dialog.FindViewById<EditText>(Resource.Id.txtSearch);
            var list = dialog.FindViewById<ListView>(Android.Resource.Id.List);

            var adapter = new GenericItemAdapter(me, clients);
            list.Adapter = adapter;
            using (var divider = ResourcesCompat.GetDrawable(context.Resources, Resource.Drawable.horizontal_divider_grey, null))
            {
                list.Divider = divider;
            }
            list.DividerHeight = 1;

            var cancelbutton = dialog.FindViewById<Button>(Resource.Id.btnCancel);
            var okbutton = dialog.FindViewById<Button>(Resource.Id.btnOk);

            // Ok starts disabled and hidden; the ItemSelected and NothingSelected handlers below
            // toggle only its enabled state, never its visibility.
            okbutton.Enabled = false;
            okbutton.Visibility = ViewStates.Gone;

            searchbox.AfterTextChanged += (sender, e) =>
            {
                // Filtering runs on the UI thread and is skipped once the activity is finishing,
                // so no adapter or layout work happens on a closing screen.
                context.RunOnUiThread(() =>
                {
                    if (context.IsFinishing)
                        return;

                    // Handle Filtering
                    adapter.Filter.InvokeFilter(e.Editable.ToString().Trim());
                    adapter.NotifyDataSetChanged();
                    list.RequestLayout();
                });
            };

            // Attach to ListView ItemClick event
            list.ItemClick += (sender, e) =>
            {
                // Perform action on clicking
                if (clients[e.Position] != null)
                {
                    // The payload comes from the adapter's item at the clicked position, so it
                    // reflects the rows currently shown after filtering.
                    DialogEvent ee = new DialogEvent(((GenericItemAdapter)list.Adapter).GetItemAtPosition(e.Position).Tag as Client);
                    resultCallback(me, ee);
                }

                // A generation-0 collection is requested and the dialog is hidden and dismissed
                // only after the callback returns, so the result is delivered before the dialog
                // closes.
                GC.Collect(0);
                dialog.Hide();
                dialog.Dismiss();
            };

            // Selection here means list focus selection (keyboard or trackball), not a tap; taps
            // go through ItemClick.
            list.ItemSelected += (a, b) =>
            {
                okbutton.Enabled = true;
            };

            list.NothingSelected += (a, b) =>
            {
                okbutton.Enabled = false;

            };

            // Attach cancel event to dialog
            cancelbutton.Click += (a, b) =>
            {
                // noResultCallback is optional; the dialog closes whether or not it is supplied.
                if (noResultCallback != null)
                    noResultCallback(me, new DialogEvent(null));

                dialog.Hide();
                dialog.Dismiss();
            };

            okbutton.Click += (sender, e) =>
            {
                // SelectedItemPosition indexes both the source list and the adapter; it points at
                // a real row only while ItemSelected has enabled Ok.
                if (clients[list.SelectedItemPosition] != null)
                {
                    DialogEvent ee = new DialogEvent(((GenericItemAdapter)list.Adapter).GetItemAtPosition(list.SelectedItemPosition).Tag as Client);
                    if (resultCallback != null) resultCallback(me, ee);
                }
                GC.Collect(0);
                dialog.Hide();
                dialog.Dismiss();
            };

            // Show the dialog
            dialog.Show();
        }

        /// <summary>
        /// Follows the same flow as the client picker for any payload type: a tap passes the raw
        /// Tag (null when the item or its Tag is missing), while Ok casts the Tag to T, so a Tag of
        /// another type throws InvalidCastException there.
        /// </summary>
        public static void ShowGenericPersonDialog<T> (Activity context, string title, List<GenericItem> items, DialogEventHandler resultCallback, DialogEventHandler noResultCallback = null)
        {
            var dialog = new Dialog(context);

            dialog.SetContentView(Resource.Layout.dialog_persons);
            dialog.SetTitle(title);

            // Set dialog attributes
            dialog.SetCancelable(true);

            var searchbox = dialog.FindViewById<EditText>(Resource.Id.txtSearch);
            var list = dialog.FindViewById<ListView>(Android.Resource.Id.List);

            var adapter = new GenericItemAdapter(context, items);
            list.Adapter = adapter;
            list.Divider = ResourcesCompat.GetDrawable(context.Resources, Resource.Drawable.horizontal_divider_grey, null);
            list.DividerHeight = 1;

            var cancelbutton = dialog.FindViewById<Button>(Resource.Id.btnCancel);
            // Both buttons get the shared button styling and translated captions, unlike in the
            // client picker.
            BaseActivity.StyleButton(context, cancelbutton);
            cancelbutton.Text = TranslationManager.Translate("Button cancel");

            var okbutton = dialog.FindViewById<Button>(Resource.Id.btnOk);

            okbutton.Enabled = false;
            okbutton.Visibility = ViewStates.Gone;
            okbutton.Text = TranslationManager.Translate("Ok confirm");
            BaseActivity.StyleButton(context, okbutton);

            searchbox.AfterTextChanged += (sender, e) =>
            {
                context.RunOnUiThread(() =>
                {
                    if (context.IsFinishing)
                        return;

                    // Handle Filtering
                    adapter.Filter.InvokeFilter(e.Editable.ToString().Trim());
                    adapter.NotifyDataSetChanged();
                    list.RequestLayout();
                });
            };

            // Attach to ListView ItemClick event
            list.ItemClick += (sender, e) =>
            {
                // Perform action on clicking
                if (items[e.Position] != null)
                {
                    GenericItem item = ((GenericItemAdapter)list.Adapter).GetItemAtPosition(e.Position);

                    // A missing adapter item or Tag still triggers resultCallback with a null
                    // payload, so the caller is told about the tap even without an object.
                    if (item != null && item.Tag != null)
                    {
                        DialogEvent ee = new DialogEvent(item.Tag);
                        resultCallback(context, ee);
                    }
                    else
                    {
                        resultCallback(context, new DialogEvent(null));
                    }
                }

                GC.Collect(0);
                dialog.Hide();
                dialog.Dismiss();
            };

            list.ItemSelected += (a, b) =>
            {
                okbutton.Enabled = true;
            };

            list.NothingSelected += (a, b) =>
            {
                okbutton.Enabled = false;
            };

            // Attach cancel event to dialog
            cancelbutton.Click += (a, b) =>
            {
                if (noResultCallback != null)
                    noResultCallback(context, new DialogEvent(null));

                // Cancel also requests a generation-0 collection before closing, as the other
                // closing paths here do.
                GC.Collect(0);
                dialog.Hide();
                dialog.Dismiss();
            };

            okbutton.Click += (sender, e) =>
            {
                if (items[list.SelectedItemPosition] != null)
                {
                    DialogEvent ee = new DialogEvent((T)(((GenericItemAdapter)list.Adapter).GetItemAtPosition(list.SelectedItemPosition).Tag));
                    // Unlike the tap handler, Ok skips resultCallback when it is null.
                    if (resultCallback != null) resultCallback(context, ee);
                }
                GC.Collect(0);
                dialog.Hide();
                dialog.Dismiss();
            };

            // Show the dialog
            dialog.Show();
        }
    }
}
