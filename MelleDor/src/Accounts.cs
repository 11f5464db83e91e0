/*
 * Shows one tile per stored account in a flow layout and opens that account's home screen when a
 * tile is tapped. OnCreate wires the add-account button and builds an empty FlowLayout. Each
 * OnResume empties the flow, and RefreshAccounts refills it from AccountManager.GetAll and
 * attaches it to the account_list container. Practice images for the tiles are downloaded
 * asynchronously and applied on the UI thread, with a placeholder when a download fails. OnDestroy
 * disposes the objects held in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.Core.Content;
using AndroidX.Core.Graphics.Drawable;

using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;

using Fragment = AndroidX.Fragment.App.Fragment;


namespace MelleDor
{
    [Activity(Label = "Accounts title", Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
    [Security(Level = AccessLevel.Level2)]
    [Menu(MenuVisible = true)]
    public class Accounts : BaseActivity
    {
        /// <summary>
        /// Holds one inflated Account_Profile tile per account; it is created once in OnCreate,
        /// emptied on every OnResume and refilled by RefreshAccounts.
        /// </summary>
        private FlowLayout flowLayout;
        /// <summary>
        /// Container from the inflated layout into which flowLayout is added.
        /// </summary>
        private LinearLayout layout;
        /// <summary>
        /// 96 by 96 row parameters, created in OnCreate and disposed in OnDestroy.
        /// </summary>
        private TableRow.LayoutParams imageSize;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Content_Accounts);

            var view = GetContentView();

            // The add-account button opens LoginWithCode with ClearTop set and a navigatedFromMenu
            // extra of true.
            var btn = view.FindViewById<Button>(Resource.Id.btn_new_account);
            StyleButton(this, btn);
            btn.Text = LorroTiaLocalization.TranslationManager.Translate("Add account");
            btn.Click += (s, a) =>
            {
                var intent = new Intent();
                intent.SetFlags(ActivityFlags.ClearTop);
                intent.SetClass(Application.Context, typeof(LoginWithCode));
                intent.PutExtra("navigatedFromMenu", true);
                StartActivity(intent);
            };

            InitializeHeaderTitle();

            layout = view.FindViewById<LinearLayout>(Resource.Id.account_list);

            // The flow is built in code rather than inflated, so it has no parent until
            // RefreshAccounts adds it to layout.
            flowLayout = new FlowLayout(this, null);
            // Set padding
            flowLayout.SetPadding(10, 20, 10, 10);
            ScreenUtils.DpToPixels(96);
            imageSize = new TableRow.LayoutParams(96, 96);
        }

        #region Page Methods

        protected override void OnResume()
        {
            base.OnResume();

            // While lockscreenOpen is set, the current tiles are left as they are and no accounts
            // are reloaded.
            if (lockscreenOpen)
            {
                return;
            }

            // Get accounts
            var accounts = AccountManager.GetAll();

            // Clear existing data
            flowLayout.RemoveViews(0, flowLayout.ChildCount);

            // Load flow with new data
            RefreshAccounts(accounts);
        }

        /// <summary>
        /// Returning true consumes the Menu key so the base activity does not handle it; every
        /// other key goes to the base handler.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Menu)
            {
                return true;
            }

            return base.OnKeyDown(keyCode, e);
        }

        #endregion Page Methods

        /// <summary>
        /// For each account this inflates a tile tagged with the account id, starts its practice
        /// image download, fills in the name and adds the tile to the flow, then attaches the flow
        /// to layout. An exception anywhere in the loop shows its message in a long toast, and
        /// tiles added before it stay in place.
        /// </summary>
        protected void RefreshAccounts(IList<Account> accounts)
        {
                try
                {
                    foreach (Account account in accounts)
                    {
                        var item = (TableLayout)LayoutInflater.Inflate(Resource.Layout.Account_Profile, null);

                        // The click handler reads this id back with an int cast to look the
                        // account up in the same list.
                        item.Tag = account.Id;
                        item.Clickable = true;

                        // Vertical
                        item.Orientation = Orientation.Vertical;

                        item.Click += (sender, e) =>
                        {
                            var tile = (TableLayout)sender;
                            if (tile != null)
                            {
                                // The list searched is the one passed to this refresh; a tag with
                                // no matching id makes the tap do nothing.
                                var match = accounts.Where(o => o.Id == (int)tile.Tag).FirstOrDefault();
                                if (match != null)
                                {
                                    // Set active account
                                    AccountManager.SetActiveAccount(match);

                                    // Delete all last refreshed for account
                                    LastRefreshManager.DeleteAllForAccount(match);

                                    // Clear menu
                                    BaseActivity.menu = null;

                                    var intent = new Intent();
                                    intent.SetClass(this, typeof(AccountHome));
                                    intent.SetFlags(ActivityFlags.ClearTop);
                                    this.StartActivity(intent);
                                }
                            }
                        };

                        var image = item.FindViewById<ImageView>(Resource.Id.practice_image);

                        var practice = account.GetPractice();
                        if (practice != null)
                        {
                            // A download starts only when the practice has an Icon or a Logo;
                            // otherwise the image view keeps its layout default.
                            if (!String.IsNullOrEmpty(practice.Icon) || !String.IsNullOrEmpty(practice.Logo))
                            {
                                // The requested size is 100 dp converted to pixels; if that
                                // conversion gives 300, the URL is the server URL, then the image
                                // path, then ?width=300&height=300.
                                var width = ScreenUtils.DpToPixels(100f);
                                var height = ScreenUtils.DpToPixels(100f);

                                image.SetMaxWidth(50);
                                image.SetMaxHeight(50);
                                
                                
                                // Icon is used whenever it is set. Logo is used only when Icon is
                                // null or empty.
                                var url = string.Concat(Webservice.ServerUrl, (String.IsNullOrEmpty(practice.Icon) ? practice.Logo : practice.Icon), "?width=", width.ToString(), "&height=", height.ToString());

                                
                                // The first callback decodes and shows the image, and the second
                                // sets a placeholder; the same URL is also passed as the cache
                                // key.
                                AdvanchedWebClient.GetImage(GetAccount(), url, (sender, args) =>
                                {
                                    // View work is posted to the UI thread and skipped once the
                                    // activity is finishing.
                                    RunOnUiThread(() =>
                                    {
                                        if (IsFinishing)
                                        {
                                            return;
                                        }

                                        // The bitmap is disposed when this block ends, after the
                                        // drawable built from it has been set on the image.
                                        using (var bitmap = Graphics.ReadBitmap(args.Data))
                                        {
                                            // Image data that cannot be decoded gives no bitmap;
                                            // the image then keeps its layout default.
                                            if (bitmap == null)
                                            {
                                                return;
                                            }

                                            try
                                            {
                                                // padBitmap is called with 30 and 30, and its result
                                                // becomes a RoundedBitmapDrawable with a 40 pixel
                                                // corner radius; only after that is the image made
                                                // visible.
                                                using (var paddedBitmap = padBitmap(bitmap, 30, 30))
                                                using (var drawable = RoundedBitmapDrawableFactory.Create(this.Resources, paddedBitmap))
                                                {
                                                    drawable.CornerRadius = 40f;
                                                    image.SetImageDrawable(drawable);
                                                }
                                                image.Visibility = ViewStates.Visible;
                                            }
                                            catch (ArgumentException)
                                            {
                                                //for some strange reason the cached image of the practice is somehow invalid
                                                // which causes ArgumentExceptions in Graphics.ReadBitmap
                                                return;
                                            }
                                        }
                                    });
                                }, (sender, args) =>
                                {
                                    // On a failed download the practice placeholder is shown
                                    // instead, on the UI thread as the failure can come from another.
                                    RunOnUiThread(() =>
                                    {
                                        if (IsFinishing)
                                        {
                                            return;
                                        }

                                        // Set placeholder
                                        using (var drawable = ContextCompat.GetDrawable(this, Resource.Drawable.account_practice))
                                        {
                                            image.SetImageDrawable(drawable);
                                        }
                                    });
                                }, forceRequest: true, useCache: true, cacheKey: url);
                            }
                        }

                        // Name
                        var name = item.FindViewById<TextView>(Resource.Id.account_name);

                        //Limiting the line length, not possible from the XML file
                        string firstline = account.UserName.SafeSubString(0, 30);
                        
                        // The name is cut with SafeSubString(0, 30), then allowed to wrap over at
                        // most two centred lines no wider than 72 pixels.
                        name.SetText(firstline, TextView.BufferType.Normal);
                        //Set wrapping
                        name.SetSingleLine(false);
                        name.SetMaxWidth(72);
                        //Limit number of lines
                        name.SetMaxLines(2);
                        //Center the text
                        name.Gravity = GravityFlags.Center;

                        // Add to flow  
                        flowLayout.AddView(item);
                    }

                    // On later refreshes flowLayout already has layout as its parent, and Android
                    // throws IllegalStateException when a view that has a parent is added again;
                    // catching it keeps the attached flow, which now holds the new tiles.
                    try
                    {
                        layout.AddView(flowLayout);
                    }
                    catch (Java.Lang.IllegalStateException)
                    {
                    }
                }
                catch (Exception ex)
                {
                   GaltatoToast.ShowToast(this, "Foutmelding accounts A) " + ex.Message, Color.Transparent, Color.Transparent, null, global::Android.Widget.ToastLength.Long);
                }
        }

        #region Destructors / Close

        /// <summary>
        /// Disposes flowLayout, imageSize and layout after the base teardown, skipping any that is
        /// null.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            var l = new List<IDisposable>
            {
                flowLayout
                , imageSize,
                layout
            };

            foreach (var v in l)
                if (v != null)
                    v.Dispose();
        }
        #endregion
    }
}
