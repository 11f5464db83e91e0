/*
 * Lists exercise results for the patient, or for the client a practitioner has selected, grouped
 * under Activities and HWO headers. OnCreate builds the ListView and, for practitioners, a header
 * button for picking a client. It then starts a ResultsService load whose ResultListLoaded event
 * calls OnResultListLoaded; that handler rebuilds the shared list field, and UpdateScreenData
 * binds it through a new GenericItemAdapter. Picking a client saves the choice on the account and
 * starts a fresh load, syncing clients first when none are stored. Tapping a therapy or HWO row
 * opens EExerciseResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MelleDor.Core;
using MelleDor.Core.Model;
using MonkeyCache.FileStore;
using Newtonsoft.Json;
using MelleDor.Adapters;
using System.Threading.Tasks;
using MelleDor.Helpers;
using MelleDor.BL.Managers;
using static Android.Resource;
using AndroidX.Core.Content;
using LorroTiaLocalization;
using Android.Graphics.Drawables;

namespace MelleDor
{
    [Activity(Label = "Exercise results title", ConfigurationChanges = (Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize | Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.ScreenLayout), Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
    [Security(Level = AccessLevel.patient | AccessLevel.practitioner)]
    [Menu(MenuVisible = true)]
    public class ProgramResults : BasePracticeActivity
    {

        /// <summary>
        /// Rows shown in lv, with section headers among the items, so a ListView position indexes
        /// this list directly.
        /// </summary>
        private List<GenericItem> list = new List<GenericItem>();
        ListView lv;
        Button selectClientButton;
        private String headerActivities = TranslationManager.Translate("Activities");
        private String headerHWO = TranslationManager.Translate("HWO");
        Account account;
        Practice practice;

        /// <summary>
        /// Replaced on every client pick; OnActivityResult reloads through whichever instance is
        /// current.
        /// </summary>
        ResultsService service;

        /// <summary>
        /// Parameterless delegate type that holds the client dialog, so the dialog can run either
        /// at once or after a client sync.
        /// </summary>
        delegate void MyDelegate();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);


            account = GetAccount();
            // Only practitioners get a select-client button; for patients the field stays null and
            // GetSecondaryButton returns null.
            if (account.IsPractitioner)
            {
                selectClientButton = new Button(this);
                selectClientButton.Text = TranslationManager.Translate("Client Select");
                selectClientButton.TextSize = 13;
                selectClientButton.Background = null;
                selectClientButton.SetTextColor(AppConfig.Current.GetHeaderFgColorRGB());
            }
            SetContentView(Resource.Layout.lvlayoutRefresh);
            View view = GetContentView();

            LinearLayout ll = (LinearLayout)view.FindViewById(Resource.Id.lvlayoutRefreshll);
            InitializeHeaderTitle(false);
            ShowProgress(TranslationManager.Translate("Exercise results title"), TranslationManager.Translate("Loading"), false);
            // Sets the button label from the stored selection before the first results load
            // starts.
            UpdateSelectedClient();
            
            service = new ResultsService(account);
            // The handler is subscribed before LoadResultList, so it is in place when the load
            // reports back.
            service.ResultListLoaded += OnResultListLoaded;
            service.LoadResultList();

            lv = new ListView(this);
            lv.Id = Android.Resource.Id.List;
            RegisterForContextMenu(lv);

            // The using block disposes only the managed wrapper of the divider drawable after it
            // has been assigned.
            using (Drawable divider = ContextCompat.GetDrawable(this, Resource.Color.listSeparator))
            {
                lv.Divider = divider;
            }
            lv.DividerHeight = 1;

            lv.HorizontalFadingEdgeEnabled = false;
            lv.VerticalFadingEdgeEnabled = false;

            lv.ItemClick += (sender, e) =>
            {

                // The tapped position indexes list directly; rows whose Tag is null, such as the
                // empty-state row, are ignored below.
                var a = list[e.Position];
                var tag = a.Tag;

                if (tag != null)
                {
                    // Matching by type name means only HWO and Therapy tags are cast to
                    // IProgramResult and open the detail screen with their id, title and result
                    // type; any other tag does nothing.
                    string type = tag.GetType().Name;
                    if (type == typeof(HWO).Name ||
                        type == typeof(MelleDor.Core.Therapy).Name )
                    {

                        // A progress dialog is shown only while EExerciseResult.ResultsPage is
                        // null.
                        if (EExerciseResult.ResultsPage == null)
                        {
                            ShowProgress(TranslationManager.Translate("Exercise results title"), TranslationManager.Translate("Loading"), false);
                        }
                        Intent intent = new Intent();
                        intent.SetClass(this, typeof(EExerciseResult));
                        intent.PutExtra("program", ((IProgramResult)tag).GetId());
                        intent.PutExtra("title", ((IProgramResult)tag).GetTitle());
                        intent.PutExtra("type", ((IProgramResult)tag).GetResultType());
                        StartActivity(intent);

                    }
                }
            };
            if (selectClientButton != null)
            {
                if (account.IsPractitioner)
                {
                    selectClientButton.Click += (a, b) =>
                    {
                        this.HideSoftKeyboard();

                      
                        // Clients already stored for the account become dialog rows showing name
                        // and birthday, with the Client object carried in Tag.
                        List<GenericItem> clients = ClientManager.GetAll(account).Select(e => new GenericItem
                        {
                            HasAudio = false,
                            HasImage = false,
                            Icon = 0,
                            Line1 = e.Name,
                            Line2 = e.Birthday.ToMyDate(),
                            Tag = e
                        }).ToList();
                        MyDelegate clientDialog = () =>
                        {
                            Dialogs.ShowGenericPersonDialog<Client>(this, TranslationManager.Translate("Exercise results select client"),
                                clients, (dialog, dEvent) => {
                                    this.HideSoftKeyboard();
                                    Client client = (Client)dEvent.Object;
                                    if (client != null)
                                    {
                                        // The choice is saved on the account before a new
                                        // ResultsService is built from it, so the reload fetches
                                        // results for that client.
                                        account.SelectedClientId = client.Id;
                                        AccountManager.Save(account);
                                        ShowProgress(TranslationManager.Translate("Exercise results title"), TranslationManager.Translate("Loading"), true);
                                        service = new ResultsService(account);
                                        service.ResultListLoaded += OnResultListLoaded;
                                        service.LoadResultList();
                                    }

                                });
                        };
                        // With no stored clients, a clients-only sync runs first. Its Completed
                        // handler rebuilds the captured clients list, which clientDialog reads,
                        // and then opens the dialog on the UI thread.
                        if (clients.Count == 0)
                        {
                            ShowProgress(TranslationManager.Translate("Loading"), TranslationManager.Translate("Loading clients"), false);
                            var sync = new SyncDataManager(account);
                            sync.Completed += delegate (object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
                            {
                                clients = ClientManager.GetAll(account).Select(d => new GenericItem
                                {
                                    HasAudio = false,
                                    HasImage = false,
                                    Icon = 0,
                                    Line1 = d.Name,
                                    Line2 = d.Birthday.ToMyDate(),
                                    Tag = d
                                }).ToList();
                                this.HideProgress();

                                this.RunOnUiThread(() =>
                                {
                                    clientDialog();
                                });
                            };
                            sync.Sync(SyncFlags.Clients);
                        }
                        else
                        {
                            clientDialog();
                        }

                    };
                }
            }

            ll.AddView(lv);
        }

        /// <summary>
        /// Ignores a null or invalid response and keeps the current rows. Otherwise it rebuilds
        /// list as an Activities header followed by one row per therapy, then an HWO header
        /// followed by one row per HWO, adding each section only when it is non-empty. For example,
        /// two therapies and one HWO give five rows.
        /// </summary>
        private void OnResultListLoaded(object sender, bool valid, ResultListResponse response)
        {
            if (response == null || !valid)
                return;


            list.Clear();

            if (response.Therapy != null && response.Therapy.Count > 0)
            {

                list.Add(new GenericItem { Header = TranslationManager.Translate("Activities") });
                // A therapy whose Status is "ended" shows the ended label; any other status shows
                // the translated "Week" followed by the week number.
                list.AddRange(response.Therapy.ConvertAll(o => {
                    return new GenericItem
                    {
                        Line1 = o.Title,
                        Line2 = o.Status == "ended" ? TranslationManager.Translate("Program Ended") : TranslationManager.Translate("Week") + " " + o.Week.ToString(),
                        Tag = o
                    };
                }));
                
            }

            if (response.HWO != null && response.HWO.Count > 0)
            {
                list.Add(new GenericItem { Header = TranslationManager.Translate("HWO") });
                list.AddRange(response.HWO.ConvertAll(o => new GenericItem
                {
                    Line1 = o.Title,
                    Line2 = o.Results.ToString() + " " + TranslationManager.Translate("Exercise number of results"),
                    Tag = o
                }));
            } 

            // Binds the rebuilt rows to the list, or shows the empty-state row if both sections
            // were empty.
            UpdateScreenData();

        }

        /// <summary>
        /// Hides the progress dialog, then on a background task re-reads the account. Unless a
        /// practitioner has no selected client, it also loads the practice and passes both to
        /// InitializePracticeData. The result list itself is not reloaded here.
        /// </summary>
        private void LoadData()
        {
            HideProgress();
            Task.Factory.StartNew(() =>
            {
                this.account = this.GetAccount();
                if (this.account.IsPractitioner)
                {
                    Client client = this.account.GetSelectedClient();
                    if (client == null)
                    {
                        return;
                    }
                }
                this.practice = this.account.GetPractice();
                this.InitializePracticeData(this.account, this.practice);
            }, TaskCreationOptions.LongRunning);
        }


        protected override void OnDestroy()
        {
            base.OnDestroy();
            new List<IDisposable>() {
                selectClientButton,lv
            }.ForEach(delegate (IDisposable d)
            {
                if (d != null)
                {
                    d.Dispose();
                }
            });
        }

        protected override void OnResume()
        {
            base.OnResume();
            // While the lock screen is open, resuming does not reload the account or practice.
            if (BaseActivity.lockscreenOpen)
            {
                return;
            }
            this.LoadData();
        }

        public override Button GetSecondaryButton()
        {
            return this.selectClientButton;
        }

        /// <summary>
        /// Patients return at once. For practitioners, the button shows the selected client's name
        /// and the header title is cleared; with no selection, the button asks for a client and the
        /// results title is shown.
        /// </summary>
        private void UpdateSelectedClient()
        {
            if (!this.account.IsPractitioner)
            {
                return;
            }
            Client selectedClient = this.account.GetSelectedClient();
            this.RunOnMyUIThread(delegate
            {
                if (selectedClient != null)
                {
                    this.selectClientButton.Text = string.Format(TranslationManager.Translate("Programs for name"), selectedClient.Name);
                    this.HeaderTitle = string.Empty;
                }
                else
                {
                    this.selectClientButton.Text = TranslationManager.Translate("Client Select");
                    this.HeaderTitle = TranslationManager.Translate("Exercise results title");
                }
                this.selectClientButton.Visibility = ViewStates.Visible;
            });
        }


        /// <summary>
        /// Hides the progress dialog first, and stops there when there is no account or a
        /// practitioner has no selected client. Otherwise it rebinds lv through a new adapter on
        /// the UI thread.
        /// </summary>
        protected void UpdateScreenData()
        {
            this.RunOnMyUIThread(delegate
            {
                this.HideProgress();
            });
            if (account == null)
            {
                return;
            }
            if (account.IsPractitioner)
            {
                if (this.selectClientButton != null)
                {
                    this.UpdateSelectedClient();
                }

                Client selectedClient = this.account.GetSelectedClient();
                if (selectedClient == null)
                {
                    return;
                }
            }

            // The placeholder is added to list itself, so the Clear in OnResultListLoaded removes
            // it on the next valid load.
            if (this.list.Count == 0)
            {
                GenericItem gItem = new GenericItem
                {
                    Line1 = TranslationManager.Translate("No exercise results"),
                    Line2 = TranslationManager.Translate("No exercise results yet description"),
                    Time = "",
                    Icon = 0,
                    Tag = null
                };
                list.Add(gItem);
            }

            this.RunOnMyUIThread(delegate
            {
                this.lv.Adapter = new GenericItemAdapter(this, this.list);
            });

        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (resultCode == Result.Ok)
            {
                // Request code REFRESH reloads the results when the opened screen returns OK.
                if (requestCode == REFRESH)
                {
                    service.LoadResultList();
                }
            }
            base.OnActivityResult(requestCode, resultCode, data);
        }
    }
}
