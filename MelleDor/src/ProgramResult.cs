/*
 * Shows one exercise program's results in a ViewFlipper with three tab pages: a chart image, a
 * coach-message page and a results table. OnCreate binds the views, translates the labels and
 * reads the program id and flags from the Intent. OnStart loads the account, which OnResume needs
 * to load the program, and it syncs first when the program is not stored locally or a sync was
 * requested. UpdateScreenData then reads the coach message from shared preferences, picks the
 * starting tab, rebuilds the table rows and requests a chart image from a chart URL. A
 * global-layout listener hides the footer while the root view is much taller than the content.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;
using System;
using System.Collections.Generic;
using System.Linq;
using LorroTiaLocalization;

namespace MelleDor
{
    [Activity(Label = "Result title", ConfigurationChanges = ConfigChanges.KeyboardHidden | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.ScreenSize, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
    [Security(Level = AccessLevel.User | AccessLevel.Practitioner)]
    [Menu(MenuVisible = true, MenuIsBack = true)]
    public class ProgramResult : BasePracticeActivity, ViewTreeObserver.IOnGlobalLayoutListener
    {
        /// <summary>
        /// Stays -1 when the Intent has no "program" extra, and OnCreate treats that as an error.
        /// </summary>
        private int programId = -1;
        private Program program = null;
        private TableLayout resultTable;
        private Account account = null;
        private Practice practice = null;
        private TextView question1, question2, programName;
        private Button btnChart, btnTable, btnMsg, btnSendMessage;
        private EditText editTextMsg;
        /// <summary>
        /// Index of the visible tab: 0 is the chart, 1 the message page and 2 the table. The
        /// starting value of -1 matches no tab, so the first Show call always restyles the tabs and
        /// flips the page.
        /// </summary>
        private int itemVisible = -1;
        private ImageView imageViewChart;
        private ViewFlipper flipper;
        private bool showCoachMessage;
        private View rootView, headerResult;
        private bool shouldSync;
        private TextView coachMsgDate;
        private TextView coachMsgMessage;
        /// <summary>
        /// Taken from the "showMessage" Intent extra. When set, UpdateScreenData opens the message
        /// tab before any other rule is tried.
        /// </summary>
        protected bool startWithMessage;
        /// <summary>
        /// Lets the table be picked automatically only while no earlier call has already picked it,
        /// because only that branch clears the flag.
        /// </summary>
        private bool firstOpen = true;
        private View _content;
        /// <summary>
        /// minDate and maxDate hold the earliest and latest result dates seen by the last
        /// UpdateScreenData run.
        /// </summary>
        private DateTime minDate;
        private DateTime maxDate;
        /// <summary>
        /// Results ordered by descending Id. The list stays null until UpdateScreenData runs, and
        /// OnConfigurationChanged and DownloadChartImage check for that.
        /// </summary>
        private List<Core.Model.ProgramResult> filteredResults;
        private View footer;

        /// <summary>
        /// Binds views and labels, then stops early if the Intent carries no program id. Data is
        /// loaded later in OnResume, once OnStart has set the account.
        /// </summary>
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);


            SetContentView(Resource.Layout.ProgramResultView);
            this._content = GetContentView();
            InitializeHeaderTitle(false);

            rootView = _content.FindViewById<LinearLayout>(Resource.Id.rootview);
            headerResult = _content.FindViewById<LinearLayout>(Resource.Id.headerResult);
            // FindViewById on a view also matches that view itself, so the second lookup returns
            // the same footer view that the first lookup found.
            if (_content.FindViewById(Resource.Id.footer) is View)
            {
                footer = _content.FindViewById(Resource.Id.footer).FindViewById(Resource.Id.footer);
            }

            headerResult.SetBackgroundColor(this.HeaderBackgroundColor);
            question1 = _content.FindViewById<TextView>(Resource.Id.question1);
            question2 = _content.FindViewById<TextView>(Resource.Id.question2);
            programName = _content.FindViewById<TextView>(Resource.Id.program_name);
            resultTable = _content.FindViewById<TableLayout>(Resource.Id.resultTable);

            flipper = _content.FindViewById<ViewFlipper>(Resource.Id.programResultFlipper);

            btnChart = _content.FindViewById<Button>(Resource.Id.btnChart);
            btnTable = _content.FindViewById<Button>(Resource.Id.btnTable);
            btnMsg = _content.FindViewById<Button>(Resource.Id.btnMsg);

            btnSendMessage = _content.FindViewById<Button>(Resource.Id.btnSendMessage);
            editTextMsg = _content.FindViewById<EditText>(Resource.Id.editTextMsg);

            imageViewChart = _content.FindViewById<ImageView>(Resource.Id.imageView1);

            // Both question markers use the same round drawable, tinted with the first and second
            // brand colors.
            _content.FindViewById(Resource.Id.q1_icon).Background = GetTintedDrawable(Resources, Resource.Drawable.round_accent, AppConfig.Current.GetBrandColor1RGB());
            _content.FindViewById(Resource.Id.q2_icon).Background = GetTintedDrawable(Resources, Resource.Drawable.round_accent, AppConfig.Current.GetBrandColor2RGB());

            coachMsgDate = _content.FindViewById<TextView>(Resource.Id.coachMsgDate);
            coachMsgDate.Text = TranslationManager.Translate("Result colomn date");
            coachMsgMessage = _content.FindViewById<TextView>(Resource.Id.coachMsgMessage);
            btnChart.Text = TranslationManager.Translate("Exercise result graph");
            // All three tabs start black on white and inactive. The Show methods restyle them once
            // a tab is chosen.
            StyleTabButton(this, btnChart, "left", AppConfig.Current.GetBlackColorRGB(), AppConfig.Current.GetWhiteColorRGB());

            btnMsg.Text = TranslationManager.Translate("Exercise result message");
            StyleTabButton(this, btnMsg, "middle", AppConfig.Current.GetBlackColorRGB(), AppConfig.Current.GetWhiteColorRGB());

            btnTable.Text = TranslationManager.Translate("Exercise result table");
            StyleTabButton(this, btnTable, "right", AppConfig.Current.GetBlackColorRGB(), AppConfig.Current.GetWhiteColorRGB());

            // Placeholder text until OnResume sets the question texts for the program's result
            // version.
            question1.Text = "...";
            question2.Text = "...";

            FindViewById<TextView>(Resource.Id.textView2).Text = TranslationManager.Translate("Enter a motivational message");
            FindViewById<EditText>(Resource.Id.editTextMsg).Hint = TranslationManager.Translate("Coach message max length");
            FindViewById<Button>(Resource.Id.btnSendMessage).Text = TranslationManager.Translate("Send Message");
            FindViewById<TextView>(Resource.Id.tvDateHeader).Text = TranslationManager.Translate("Result colomn date");
            FindViewById<TextView>(Resource.Id.tvTimeHeader).Text = TranslationManager.Translate("Result colomn time");
            FindViewById<TextView>(Resource.Id.tvDurationHeader).Text = TranslationManager.Translate("Result colomn duration");
            FindViewById<TextView>(Resource.Id.q1HeaderTable).Text = TranslationManager.Translate("Result colomn V1");
            FindViewById<TextView>(Resource.Id.q2HeaderTable).Text = TranslationManager.Translate("Result colomn V2");

            programId = Intent.GetIntExtra("program", -1);
            // When the extra is missing, the click handlers below are never attached and the table
            // header is not trimmed.
            if (programId == -1)
            {
                ExceptionOrToast("Program");
                return;
            }

            shouldSync = Intent.GetBooleanExtra("shouldSync", false);
            startWithMessage = Intent.GetBooleanExtra("showMessage", false);

            btnChart.Click += delegate
            {
                ShowChart();
            };
            btnMsg.Click += delegate
            {
                ShowMessage();
            };
            btnTable.Click += delegate
            {
                ShowTable();
            };

            // The checks run in a fixed order: non-empty text, then a network connection, then a
            // selected client. The first failing check shows an error toast and returns before the
            // progress dialog opens.
            btnSendMessage.Click += delegate
            {
                if (string.IsNullOrWhiteSpace(editTextMsg.Text))
                {
                    GaltatoToast.ShowToast(this, "Voer een motivatiebericht in", ToastType.Error);
                    return;
                }
                if (!Net.Connection.HasWifiOrMobile(false))
                {
                    GaltatoToast.ShowToast(this, TranslationManager.Translate("Unknown error description"), ToastType.Error);
                    return;
                }
                // A selected client id of -1 means no client is chosen, so there is no recipient
                // for the message.
                if (account.SelectedClientId == -1)
                {
                    GaltatoToast.ShowToast(this, TranslationManager.Translate("No client selected alart"), ToastType.Error);
                    return;
                }
                // Each of the two callbacks below hides this dialog, on success and on failure.
                ShowProgress(TranslationManager.Translate("Send Message"), TranslationManager.Translate("Busy sending alert"), true);

                // The field is cleared once the message is sent and kept when sending fails. The
                // clear goes through the UI thread because the callbacks may run on another thread.
                CoachMessageManager.SendMessage(account, account.SelectedClientId, editTextMsg.Text, programId, () =>
                {
                    HideProgress();
                    GaltatoToast.ShowToast(this, TranslationManager.Translate("Message is sent"), ToastType.Notify);
                    RunOnMyUIThread(() => { editTextMsg.Text = ""; });
                },
                () =>
                {
                    HideProgress();
                    GaltatoToast.ShowToast(this, TranslationManager.Translate("Message not sent"), ToastType.Error);
                });
            };
            // Keeps row 0, the header, and removes every row after it. With only the header left,
            // ChildCount - 1 is 0 and nothing is removed.
            resultTable.RemoveViews(1, resultTable.ChildCount - 1);

        }

        /// <summary>
        /// Styles one tab button. "left" and "right" choose the rounded end shapes, and any other
        /// side string gets the full-size middle shape. The active flag chooses the _active variant
        /// of that shape. The pressed state and the wildcard state map to the same tinted drawable,
        /// so the tab does not change look when pressed.
        /// </summary>
        private void StyleTabButton(Context context, Button button, string side, Color fgColor, Color bgColor, bool active = false)
        {
            // From Honeycomb on, drawables are loaded through the base context's resources, and
            // before that through the activity's own resources.
            var resources = Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb ? this.BaseContext.Resources : this.Resources;
            button.SetTextColor(fgColor);

            if (side == "right")
            {
                // The outer edge gets 20 px of padding and the inner edge 10 px, mirroring the
                // left tab.
                button.SetPadding(10, 0, 20, 0);
                using var backgroundStateList = new StateListDrawable();
                var rightSide = !active ? GetTintedDrawable(resources, Resource.Drawable.tab_container_right, bgColor) :
                                           GetTintedDrawable(resources, Resource.Drawable.tab_container_right_active, bgColor);

                backgroundStateList.AddState(new[] { Android.Resource.Attribute.StatePressed }, rightSide);
                backgroundStateList.AddState(StateSet.WildCard.ToArray(), rightSide);
                button.Background = backgroundStateList;
            }
            else if (side == "left")
            {
                button.SetPadding(20, 0, 10, 0);
                using var backgroundStateList = new StateListDrawable();
                var leftSide = !active ? GetTintedDrawable(resources, Resource.Drawable.tab_container_left, bgColor) :
                                 GetTintedDrawable(resources, Resource.Drawable.tab_container_left_active, bgColor);

                backgroundStateList.AddState(new[] { Android.Resource.Attribute.StatePressed }, leftSide);
                backgroundStateList.AddState(StateSet.WildCard.ToArray(), leftSide);
                button.Background = backgroundStateList;
            }
            else
            {
                using var backgroundStateList = new StateListDrawable();
                var fullSize = !active ? GetTintedDrawable(resources, Resource.Drawable.tab_container, bgColor) :
                                 GetTintedDrawable(resources, Resource.Drawable.tab_container_active, bgColor);

                backgroundStateList.AddState(new[] { Android.Resource.Attribute.StatePressed }, fullSize);
                backgroundStateList.AddState(StateSet.WildCard.ToArray(), fullSize);
                button.Background = backgroundStateList;
                button.SetPadding(10, 0, 10, 0);
            }
        }

        /// <summary>
        /// Returns at once when the message tab is already visible, so repeated taps neither
        /// restyle the tabs nor replay the fade.
        /// </summary>
        private void ShowMessage()
        {
            if (itemVisible == 1)
                return;

            StyleTabButton(this, btnChart, "left", AppConfig.Current.GetWhiteColorRGB(), AppConfig.Current.GetHeaderBgColorRGB());
            StyleTabButton(this, btnMsg, "middle", AppConfig.Current.GetBlackColorRGB(), AppConfig.Current.GetWhiteColorRGB(), true);
            StyleTabButton(this, btnTable, "right", AppConfig.Current.GetWhiteColorRGB(), AppConfig.Current.GetHeaderBgColorRGB());

            flipper.SetInAnimation(this, Resource.Animation.form_fade_in);
            flipper.SetOutAnimation(this, Resource.Animation.form_fade_out);
            // Non-practitioners see flipper child 1 and practitioners see child 2. The chart is
            // child 0 and the table is child 3.
            flipper.DisplayedChild = !account.IsPractitioner ? 1 : 2;
            itemVisible = 1;
        }

        /// <summary>
        /// Uses the same early return and styling pattern as ShowMessage, with the table tab active
        /// and flipper child 3 shown.
        /// </summary>
        private void ShowTable()
        {
            if (itemVisible == 2)
                return;

            StyleTabButton(this, btnChart, "left", AppConfig.Current.GetWhiteColorRGB(), AppConfig.Current.GetHeaderBgColorRGB());
            StyleTabButton(this, btnMsg, "middle", AppConfig.Current.GetWhiteColorRGB(), AppConfig.Current.GetHeaderBgColorRGB());
            StyleTabButton(this, btnTable, "right", AppConfig.Current.GetBlackColorRGB(), AppConfig.Current.GetWhiteColorRGB(), true);

            flipper.SetInAnimation(this, Resource.Animation.form_fade_in);
            flipper.SetOutAnimation(this, Resource.Animation.form_fade_out);
            flipper.DisplayedChild = 3;
            itemVisible = 2;
        }

        /// <summary>
        /// Makes the chart tab active and shows flipper child 0, the chart image page.
        /// </summary>
        private void ShowChart()
        {
            if (itemVisible == 0)
                return;

            StyleTabButton(this, btnChart, "left", AppConfig.Current.GetBlackColorRGB(), AppConfig.Current.GetWhiteColorRGB(), true);
            StyleTabButton(this, btnMsg, "middle", AppConfig.Current.GetWhiteColorRGB(), AppConfig.Current.GetHeaderBgColorRGB());
            StyleTabButton(this, btnTable, "right", AppConfig.Current.GetWhiteColorRGB(), AppConfig.Current.GetHeaderBgColorRGB());

            flipper.SetInAnimation(this, Resource.Animation.form_fade_in);
            flipper.SetOutAnimation(this, Resource.Animation.form_fade_out);
            flipper.DisplayedChild = 0;
            itemVisible = 0;
        }

        /// <summary>
        /// Runs before OnResume, which reads the account set here.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            // The root view is looked up again on every start, so the listener is added to the
            // current view, and OnStop removes it again.
            rootView = _content.FindViewById<LinearLayout>(Resource.Id.rootview);
            if (rootView is not null)
            {
                try
                {
                    // Any exception while adding the listener is only logged, and the start
                    // continues to the account lookup.
                    rootView.ViewTreeObserver?.AddOnGlobalLayoutListener(this);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine("[EXCEPTION] " + ex.Message);
                    System.Console.WriteLine(ex.StackTrace);
                }
            }

            account = GetAccount();
            if (account == null)
            {
                ExceptionOrToast("account");
                return;
            }
        }

        protected override void OnStop()
        {
            // OnStart adds the layout listener again on every start.
            rootView?.ViewTreeObserver?.RemoveOnGlobalLayoutListener(this);
            base.OnStop();
        }

        /// <summary>
        /// Disposes the managed wrapper of the results table before the base teardown.
        /// </summary>
        protected override void OnDestroy()
        {
            resultTable?.Dispose();
            base.OnDestroy();
        }


        /// <summary>
        /// Loads the practice and the program on every resume, so the screen is rebuilt each time
        /// the activity returns to the foreground.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            practice = account.GetPractice();

            // Shared by the direct path and the sync path. The question texts must be set before
            // UpdateScreenData, because DownloadChartImage uses them as the chart legend labels.
            Func<bool> whendone = () => {
                InitializePracticeData(account, practice);
                programName.Text = program.Name;
                question1.Visibility = ViewStates.Visible;
                question2.Visibility = ViewStates.Visible;

                // Result version 1 uses its own pair of question texts, and every other version
                // uses the default pair.
                if (program.ResultVersion == 1)
                {
                    question1.Text = TranslationManager.Translate("Exercise result question 1 V1");
                    question2.Text = TranslationManager.Translate("Exercise result question 2 V1");
                }
                else
                {
                    question1.Text = TranslationManager.Translate("Exercise result question 1");
                    question2.Text = TranslationManager.Translate("Exercise result question 2");
                }

                UpdateScreenData();
                HideProgress();
                return true;
            };

            // Reads the program from local storage first. A sync is needed only when it is missing
            // or when the Intent asked for one.
            program = ProgramManager.Get(account, programId);

            if (program == null || shouldSync)
            {
                var sdm = new Core.SyncDataManager(account);
                // The completion handler is moved to the UI thread and reads the program again. If
                // it is still missing after the sync, the progress dialog closes and an error is
                // reported.
                sdm.Completed += delegate (object s, System.ComponentModel.RunWorkerCompletedEventArgs e)
                {
                    RunOnMyUIThread(() =>
                    {
                        program = ProgramManager.Get(account, programId);
                        if (program != null)
                        {
                            whendone();
                        }
                        else
                        {
                            HideProgress();
                            ExceptionOrToast("Program");
                        }
                    });
                };
                // Only programs and program results are synced. The progress dialog stays open
                // until the completion handler hides it.
                sdm.Sync(SyncFlags.Programs | SyncFlags.ProgramResults);
                ShowProgress("Laden", "Bezig met het laden van de resultaten", false);
            }
            else
            {
                whendone();
            }
        }

        /// <summary>
        /// Called from OnResume after the program is loaded, and from OnConfigurationChanged while
        /// no results are loaded yet.
        /// </summary>
        protected void UpdateScreenData()
        {
            filteredResults = ProgramResultManager.GetAll(account, programId).OrderByDescending(o => o.Id).ToList();
            // Preferences file named after the package, opened in private mode (0).
            var prefs = GetSharedPreferences(PackageName, 0);
            // The key uses the selected client for a practitioner and the account's own id
            // otherwise. For account 42 and program 7 the base is "coach_msg_42". If
            // "coach_msg_42_7_msg" exists, the key becomes "coach_msg_42_7", and otherwise the
            // general "coach_msg_42" entries are used.
            var coachMsgProtoKey = "coach_msg_" + (account.IsPractitioner ? account.SelectedClientId : account.Id);
            if (prefs.GetString(coachMsgProtoKey + "_" + programId + "_msg", null) != null)
            {
                coachMsgProtoKey = coachMsgProtoKey + "_" + programId;
            }
            var coachMsgMsg = prefs.GetString(coachMsgProtoKey + "_msg", "");
            if (!string.IsNullOrWhiteSpace(coachMsgMsg))
            {
                var coachMsgMsgDate = prefs.GetString(coachMsgProtoKey + "_date", "");
                var coachMsgMsgPractitionerId = prefs.GetInt(coachMsgProtoKey + "_from_id", -1);
                // A sender id above 0 puts the practitioner's name in front of the message, but
                // only when that practitioner can be found.
                if (coachMsgMsgPractitionerId > 0)
                {
                    var practitioner = PractitionerManager.Get(account, coachMsgMsgPractitionerId);
                    if (practitioner != null)
                        coachMsgMsg = practitioner.Name + ": " + coachMsgMsg;
                }
                // When no message is stored, the two views keep their earlier text.
                coachMsgMessage.Text = coachMsgMsg;
                coachMsgDate.Text = coachMsgMsgDate;
            }

            // The message tab is shown when a message exists, and always for practitioners.
            showCoachMessage = !string.IsNullOrWhiteSpace(coachMsgMsg) || account.IsPractitioner;
            if (showCoachMessage)
            {
                btnMsg.Visibility = ViewStates.Visible;
            }
            else
            {
                btnMsg.Visibility = ViewStates.Gone;
            }
            // Picks the starting tab. The showMessage flag wins. Otherwise the table is chosen on
            // first open with zero or one result, and the chart in every other case. For example,
            // a single result on first open shows the table.
            if (startWithMessage)
            {
                ShowMessage();
            }
            else if (firstOpen && filteredResults.Count <= 1)
            {
                firstOpen = false;
                ShowTable();
            }
            else
            {
                ShowChart();
            }

            // Clears the rows from any earlier run so that repeated resumes do not add the same
            // results twice.
            if (resultTable.ChildCount > 1)
            {
                resultTable.RemoveViews(1, resultTable.ChildCount - 1);
            }

            // With no results, the table keeps only its header and no chart is requested.
            if (filteredResults.Count() > 0)
            {
                // Starts at the opposite extremes so that the first result replaces both bounds.
                minDate = DateTime.MaxValue;
                maxDate = DateTime.MinValue;
                foreach (var r in filteredResults)
                {
                    if (r.Date < minDate)
                        minDate = r.Date;
                    if (r.Date > maxDate)
                        maxDate = r.Date;

                    var row = new TableRow(this);
                    row.SetBackgroundColor(global::Android.Graphics.Color.White);
                    row.SetGravity(GravityFlags.CenterVertical);
                    row.SetPadding(6, 12, 6, 6);

                    var txtDate = new TextView(this);
                    // The weights 0.35, 0.25, 0.20, 0.10 and 0.10 add up to 1 and split the row
                    // width between the five columns.
                    txtDate.LayoutParameters = new TableRow.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, 0.35f);
                    txtDate.SetText(r.Date.ToMyDate(), TextView.BufferType.Normal);
                    row.AddView(txtDate);

                    var txtTime = new TextView(this);
                    txtTime.LayoutParameters = new TableRow.LayoutParams(1, ViewGroup.LayoutParams.WrapContent, 0.25f);
                    txtTime.SetText(r.Date.ToMyShortTime(), TextView.BufferType.Normal);
                    row.AddView(txtTime);

                    var txtDuration = new TextView(this);
                    txtDuration.LayoutParameters = new TableRow.LayoutParams(2, ViewGroup.LayoutParams.WrapContent, 0.20f);
                    txtDuration.SetText(Duration(r.Sec), TextView.BufferType.Normal);
                    row.AddView(txtDuration);

                    // The score columns are added only when the program is loaded.
                    if (program != null)
                    {

                        var txtMeasureV1 = new TextView(this);
                        txtMeasureV1.LayoutParameters = new TableRow.LayoutParams(3, ViewGroup.LayoutParams.WrapContent, 0.10f);
                        // A negative score is shown as "-", and any other score as a percentage,
                        // so 40 becomes "40%".
                        var scoreV1 = r.PainScore >= 0 ? r.PainScore.ToString() + "%" : "-";
                        txtMeasureV1.SetText(scoreV1, TextView.BufferType.Normal);
                        row.AddView(txtMeasureV1);

                        var txtMeasureV2 = new TextView(this);
                        txtMeasureV2.LayoutParameters = new TableRow.LayoutParams(4, ViewGroup.LayoutParams.WrapContent, 0.10f);
                        var scoreV2 = r.TargetScore >= 0 ? r.TargetScore.ToString() + "%" : "-";
                        txtMeasureV2.SetText(scoreV2, TextView.BufferType.Normal);
                        row.AddView(txtMeasureV2);
                    }
                    resultTable.AddView(row);
                }
                // Requested only when there is at least one result.
                DownloadChartImage();
            }
        }
        /// <summary>
        /// Runs on every layout pass of the root view. When the window's root is more than 80 px
        /// taller than the root view, the footer is hidden. For example, a root height of 1920 and
        /// a view height of 1100 give 820, so the footer is hidden. Exceptions are logged and
        /// swallowed so a layout pass cannot crash the activity.
        /// </summary>
        public void OnGlobalLayout()
        {
            try
            {
                if (rootView == null || rootView.RootView == null)
                {
                    return;
                }
                if (rootView.RootView.Height - rootView.Height > 80)
                {
                    if (footer is not null)
                    {
                        footer.Visibility = ViewStates.Gone;
                    }
                }
                else
                {
                    if (footer is not null)
                    {
                        footer.Visibility = ViewStates.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Exception in OnGlobalLayout: " + ex.Message);
            }
        }

        /// <summary>
        /// The activity handles orientation and size changes itself, so it is not recreated. The
        /// chart is requested again for the new display size, and a full UpdateScreenData runs if
        /// no results are loaded yet.
        /// </summary>
        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
            if (filteredResults == null)
            {
                UpdateScreenData();
                return;
            }
            DownloadChartImage();
        }

        /// <summary>
        /// Builds a line-chart URL from the latest results and shows the returned image. It returns
        /// early while no results are loaded.
        /// </summary>
        private void DownloadChartImage()
        {
            if (filteredResults == null)
            {
                return;
            }

            var display = WindowManager.DefaultDisplay;
            int width = 0, height = 0;

            // Before HoneycombMr2 the display's own width and height are used, minus fixed margins
            // and with half the height. Later versions use the full display size.
            if (global::Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.HoneycombMr2)
            {
                width = display.Width - 16;
                height = (display.Height / 2) - 70;
            }
            else
            {
                var size = new global::Android.Graphics.Point();
                display.GetSize(size);
                width = size.X;
                height = size.Y;
            }

            // Both sizes are capped at 600 by 300. A 1080x1920 display gives 600x300, and an old
            // 480x800 display gives 464x330 capped to 464x300.
            width = (width > 600) ? 600 : width;
            height = (height > 300) ? 300 : height;

            // Takes the 30 newest results and reverses them to oldest-first, so the chart lines
            // run forward in time from left to right.
            var results = filteredResults.Take(30).Reverse();
            var measure1 = results.Select(o => o.PainScore).ToArray();
            var measure2 = results.Select(o => o.TargetScore).ToArray();

            // Uses translated start and now labels by default. With two or more results, the x
            // axis shows the first and last plotted dates instead.
            var xAxisLabels = string.Format("{0}|{1}", TranslationManager.Translate("Result label start"), TranslationManager.Translate("Result label now"));

            if (filteredResults.Count >= 2)
            {
                xAxisLabels = results.First().Date.ToMyDate() + "|" + results.Last().Date.ToMyDate();
            }
            // The colors go into the URL as hex digits, so the leading '#' is removed.
            var colorLine1 = AppConfig.Current.GetQuestion1ColorHex().TrimStart('#');
            var colorLine2 = AppConfig.Current.GetQuestion2ColorHex().TrimStart('#');
            // {0} and {1} are the two comma-joined score series, {2}x{3} is the image size, {4}
            // the x-axis labels, {5} and {6} the line colors, and {7} and {8} the legend texts
            // taken from the question views.
            var sUrl = string.Format("https://chart.googleapis.com/chart?chxl=1:|{4}&chxr=0,-5,100|1,0,5&chxt=y,x&chs={2}x{3}&cht=lc&chco={5},{6}&chds=0,95,-5,100&chd=t:{0}|{1}&chdl={7}|{8}&chdlp=t&chg=0,10,0,0&chls=5|5&chma=5,5,5,25",
                                    string.Join(",", measure1),
                                    string.Join(",", measure2),
                                    width,
                                    height,
                                    xAxisLabels,
                                    colorLine1,
                                    colorLine2,
                                    question1.Text,
                                    question2.Text);

            // The response is handled on the UI thread and ignored once the activity is finishing.
            AdvanchedWebClient.GetImage(null, sUrl, delegate (object sender, AdvanchedWebClient.WebResponseEventArgs args)
            {
                RunOnUiThread(() =>
                {
                    if (this.IsFinishing)
                    {
                        return;
                    }
                    try
                    {
                        // Without data, the image view keeps its earlier image. An
                        // IllegalStateException while decoding or setting the bitmap is ignored in
                        // the same way.
                        if (args.Data is not null)
                        {
                            using Bitmap bitmap = global::Android.Graphics.BitmapFactory.DecodeByteArray(args.Data, 0, args.Data.Length);
                            imageViewChart.SetImageBitmap(bitmap);
                        }
                    }
                    catch (Java.Lang.IllegalStateException)
                    {

                    }

                });
            }, null, false, false, null);
        }

        /// <summary>
        /// Uses integer division, so values are truncated. 5400 gives "1 uur", exactly 3600 gives
        /// "60 min", 90 gives "1 min", and exactly 60 gives "60 sec".
        /// </summary>
        private static string Duration(int duration)
        {
            if (duration > 3600)
                return (duration / 60 / 60) + " uur";

            if (duration > 60)
                return (duration / 60) + " min";
            return duration + " sec";
        }

    }
}
