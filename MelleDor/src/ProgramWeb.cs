/*
 * Hosts a web app inside a WebView and lets its page script drive native features through a
 * JavaScript bridge. OnCreate reads the intent extras into ids, a mode and a week number,
 * configures the WebView, registers an AndroidBridge whose events feed FireEvent, and creates a
 * text-to-speech engine. OnStart rewrites the URL route for the mode and loads the page once.
 * FireEvent then dispatches page commands to speech, reminders, analytics, header state, syncing
 * and navigation, and answers back through "doBrowserStuff" events. MyUtteranceProgressListener
 * reports the end or failure of each utterance to the page.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Webkit;
using Android.Widget;
using AndroidX.Core.Content;
using LorroTiaLocalization;
using cdeutsch;
using Java.Interop;
using MelleDor.Activities;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Core.Utils.Web;
using MelleDor.Helpers;
using Microsoft.AppCenter.Crashes;
using System;
using System.Web;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MelleDor
{
	/// <summary>
	/// The ConfigurationChanges flags make rotation, keyboard and screen-size changes reach this
	/// activity without recreating it, so the loaded page and its script state survive them.
	/// </summary>
	[Activity(Label = "Exercises title", HardwareAccelerated = true, Theme = "@style/Theme.MyTheme", Icon = "@drawable/icon", ConfigurationChanges = Android.Content.PM.ConfigChanges.KeyboardHidden | Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenLayout | Android.Content.PM.ConfigChanges.ScreenSize)]
    [MelleDor.Core.Security(Level = MelleDor.Core.AccessLevel.Client)]
    [MelleDor.Core.Menu(MenuVisible = true)]
    public class ProgramWeb : BaseActivity, Android.Speech.Tts.TextToSpeech.IOnInitListener
	{
		/// <summary>
		/// Travels as the integer intent extra "showInfo" and selects which ids OnCreate fills and
		/// which route FixURL appends; TherapyOverview matches no case in either, so its ids stay
		/// -1 and its URL keeps its configured route.
		/// </summary>
		public enum ShowInfo
		{
			None,
			WeekProgram,
			Information,
            NextActivity,
            HWO,
            TherapyOverview
        }

		WebView webview;
		/// <summary>
		/// Set again in OnCreate by activity type, then rewritten by FixURL in OnStart before
		/// LoadData reads it.
		/// </summary>
		protected string Url = AppConfig.Current.HWOUrl;
		private Account account;
		private Java.Util.Locale language;
		private Button menuButton;
		Android.Speech.Tts.TextToSpeech speaker;
		/// <summary>
		/// Only handed to the progress listener, where its being non-null is one of the conditions
		/// for reporting speech results to the page.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, string> speakSettings;
		private MyUtteranceProgressListener utteranceProgressListener;
		private MySlidingPanelLayout _slidingLayout;
		bool fromHome;
		private Action<FireEventData> t2sEventListener;
		private string tag;
		/// <summary>
		/// Set once a load has been issued, so LoadData runs only on the first OnStart that gets
		/// that far.
		/// </summary>
		private bool loaded;
		/// <summary>
		/// Set only after a successful sync, so later "refresh" commands are ignored from then on.
		/// </summary>
		private bool refreshed;

		//Specific Therapy for Exercises
		private int programId = -1;

		//Specific Therapy for Information
		private int informationId = -1;
			
		//Specific Therapy
		private int therapyId = -1;

		private string currentText = "";
		/// <summary>
		/// -1 means no week; OnCreate falls back to the active program's current week when the
		/// intent gives none.
		/// </summary>
		private int weekNr = -1;

		protected ShowInfo showInfo = ShowInfo.None;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// This local shadows the field of the same name; the switch below decides which field,
			// if any, receives the "id" extra.
			int programId;

            // Create your application here
            programId = this.Intent.GetIntExtra("id", -1);
			
			int therapyId = this.Intent.GetIntExtra("subId", -1);
			showInfo = (ShowInfo)this.Intent.GetIntExtra("showInfo", (int)ShowInfo.None);

			// The "id" extra becomes therapyId for Information, WeekProgram and NextActivity and
			// programId for None and HWO; only Information also keeps "subId", as informationId.
			// Example: showInfo Information, id 12, subId 3 gives therapyId 12 and informationId
			// 3.
			switch (showInfo) {
			case ShowInfo.Information :
                Title = TranslationManager.Translate("Menu Information");
				this.therapyId = programId;
				informationId = therapyId;
				break;
			case ShowInfo.WeekProgram :
                Title = TranslationManager.Translate("Next activity");
                this.therapyId = programId;
				therapyId = -1;
				break;
			case ShowInfo.NextActivity:
                Title = TranslationManager.Translate("Next activity");
                this.therapyId = programId;
				therapyId = -1;
				break;
			case ShowInfo.None :
				this.programId = programId;
				therapyId = -1;
				break;
            case ShowInfo.HWO:
                this.programId = programId;
                therapyId = -1;
                break;
            default:
				break;
			}

            // The EExerciseWeb subclass loads its own configured base URL; every other instance
            // uses the HWO URL.
            if (this is EExerciseWeb) {
                Url = AppConfig.Current.EExerciseUrl;
            }
            else {
                Url = AppConfig.Current.HWOUrl;
            }

            SetContentView(Resource.Layout.program_web_layout);

			Android.Views.View contentView = GetContentView();

            // The TTS locale is built from the UI culture's three-letter ISO code, and a "speak"
            // command with a "lang" value can replace it later.
            language = new Java.Util.Locale(TranslationManager.GetCulture().ThreeLetterISOLanguageName);

            // set the header
            this.InitializeHeaderTitle(true);
            
			menuButton = headerStub.FindViewById<Button>(Resource.Id.menu_button);

			account = GetAccount();

			tag = Intent.GetStringExtra("tag");
			weekNr = Intent.GetIntExtra("weekNr", -1);
			// With no week in the intent, the active program supplies it; with no active program
			// the value stays -1.
			if (weekNr == -1)
			{
				if (ActiveProgram != null)
				{
					weekNr = ActiveProgram.GetCurrentWeek();
				}
				else
				{
					weekNr = -1;
				}
			}

			_slidingLayout = FindViewById<MySlidingPanelLayout>(Resource.Id.sliding_layout);

			fromHome = Intent.GetBooleanExtra("fromHome", false);
            
			webview = contentView.FindViewById<WebView>(Resource.Id.webView);
			webview.SetLayerType(Android.Views.LayerType.Hardware, null);
			var webChromeClient = new WebChromeClient();
			webview.SetWebChromeClient(webChromeClient);
            webview.Settings.SetRenderPriority(WebSettings.RenderPriority.High);
            webview.Settings.JavaScriptEnabled = true;
            webview.Settings.DomStorageEnabled = true;
            webview.Settings.DatabaseEnabled = true;
            webview.Settings.BuiltInZoomControls = true;
            webview.Settings.UseWideViewPort = true;
            webview.Settings.AllowContentAccess = true;
            webview.Settings.AllowFileAccess = true;
            webview.Settings.AllowFileAccessFromFileURLs = true;
            webview.Settings.AllowUniversalAccessFromFileURLs = true;
            webview.Settings.LoadWithOverviewMode = true;
			webview.VerticalScrollBarEnabled = true;

			// Appends the app name to the default user agent, so a default agent "X" becomes "X
			// AppName" and the page can tell it runs inside the app.
			webview.Settings.UserAgentString = String.Format("{0} {1}", webview.Settings.UserAgentString, GetString(Resource.String.AppName));

			AndroidBridge jsBridge = new AndroidBridge(this);
			// Removing before adding keeps FireEvent attached to this bridge exactly once.
			jsBridge.EventFired -= this.FireEvent;
			jsBridge.EventFired += this.FireEvent;

			// The page reaches the bridge as window.AndroidInterface; its fireEvent calls arrive
			// on a WebView background thread, which is why FireEvent posts UI work through
			// RunOnMyUIThread.
			webview.AddJavascriptInterface(jsBridge, "AndroidInterface");

            try
            {
                // Passing this as the init listener means OnInit runs when the engine is ready;
                // the third argument asks for a specific engine package.
                speaker = new Android.Speech.Tts.TextToSpeech(this, this, "com.google.android.tts");
                speaker.SetLanguage(language);

                speakSettings = new System.Collections.Generic.Dictionary<string, string>();

                // The listener starts with the empty currentText; Speak updates its text before
                // each utterance.
                utteranceProgressListener = new MyUtteranceProgressListener(this.webview, speakSettings, currentText);
                speaker.SetOnUtteranceProgressListener(utteranceProgressListener);
                speaker.SetSpeechRate(1.0f);
            }
            catch(Exception ex)
            {
                // A failure here leaves speaker or the listener null; Speak returns early when
                // speaker is null.
                Crashes.TrackError(ex);
            }
		}

        /// <summary>
        /// Switches on the showInfo field; for each handled mode it keeps everything up to the last
        /// '#' and appends a route, e.g. "base#/home" becomes "base#/information/". The configured
        /// URL must contain '#', otherwise LastIndexOf returns -1 and Substring throws. Because
        /// each appended route starts with '#/', running it again on its own result gives the same
        /// URL.
        /// </summary>
        private string FixURL(ShowInfo information)
        {
            string url = this.Url;
            switch (showInfo)
            {
                case ShowInfo.Information:
                    url = url.Substring(0, url.LastIndexOf("#"));
                    url += "#/information/";
                    break;
                case ShowInfo.WeekProgram:
                    url = url.Substring(0, url.LastIndexOf("#"));
                    // Both branches append the same route, so therapyId does not change the URL
                    // here.
                    if (this.therapyId > 0)
                    {
                        url += "#/activities/";
                    }
                    else
                    {
                        url += "#/activities/";
                    }
                    break;
                case ShowInfo.NextActivity:
                    url = url.Substring(0, url.LastIndexOf("#"));
                    if (this.therapyId > 0)
                    {
                        url += "#/activities/";
                    }
                    else
                    {
                        url += "#/activities/";
                    }
                    break;
                // Without a mode only the EExerciseWeb subclass gets the activities route; the
                // plain activity keeps the configured route.
                case ShowInfo.None:
                    if (this is EExerciseWeb) {
                        url = url.Substring(0, url.LastIndexOf("#"));
                        url += "#/activities/";
                    }
                    break;
                default:
                    break;
            }
            return url;
        }

        /// <summary>
        /// Called by the engine once it is ready; on failure it tries the device default locale, on
        /// success it applies the chosen language again, since SetLanguage in OnCreate may run
        /// before the engine is ready.
        /// </summary>
        void Android.Speech.Tts.TextToSpeech.IOnInitListener.OnInit(Android.Speech.Tts.OperationResult status)
		{
            try
            {
                // Initialize the speaker
                if (status == Android.Speech.Tts.OperationResult.Error)
                {
                    // The null check matters because the engine can report before the
                    // constructor's result has been stored in speaker.
                    if (speaker != null)
                    {
                        speaker.SetLanguage(Java.Util.Locale.Default);
                    }
                }
                if (status == Android.Speech.Tts.OperationResult.Success)
                {
                    if (speaker != null)
                    {
                        speaker.SetLanguage(language);
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

		protected override void OnStart()
		{
			base.OnStart();
			
			// Runs on every start; a second pass does not alter the URL, and LoadData uses it only
			// while nothing has loaded yet.
			Url = FixURL(this.showInfo);

			// keep the screen alive
			try
			{
				// Keeps the display on and dismisses the keyguard while exercises play; a failure
				// here is ignored so loading still happens.
				this.Window.AddFlags(Android.Views.WindowManagerFlags.KeepScreenOn | Android.Views.WindowManagerFlags.DismissKeyguard);
			}
			catch {}

			LoadData();
		}

		/// <summary>
		/// Cancels a reminder by rebuilding a PendingIntent with the same receiver and request
		/// code; Android matches pending intents without comparing extras, so the bare intent finds
		/// the one CreateReminder scheduled.
		/// </summary>
		private void RemoveReminder(int requestId)
		{
			Intent i = new Intent(this, typeof(AlarmReceiver));
			PendingIntent pendingIntent = PendingIntent.GetBroadcast(this, requestId, i, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

			AlarmManager alarmManager = (AlarmManager)GetSystemService(Context.AlarmService);
			alarmManager.Cancel(pendingIntent);
		}

		/// <summary>
		/// Instance overload that forwards this activity as the context; the default delay is 30 *
		/// 60 = 1800 seconds.
		/// </summary>
		protected virtual void CreateReminder(string title, string body, int requestId, double seconds = (30 * 60), string screen = null, string id = null)
		{
			CreateReminder(this, title, body, requestId, seconds, screen, id);
		}

		/// <summary>
		/// Schedules a one-shot broadcast to AlarmReceiver on the elapsed-realtime clock, carrying
		/// title, message, target screen, item id and the active account id, or "-1" when no
		/// account is active. UpdateCurrent makes a second call with the same requestId replace the
		/// earlier extras.
		/// </summary>
		public static void CreateReminder(Context ctx, string title, string body, int requestId, double seconds = (30 * 60), string screen = null, string id = null)
		{
			Intent i = new Intent(ctx, typeof(AlarmReceiver));
			i.PutExtra("title", title);
			i.PutExtra("message", body);
			i.PutExtra("screen", screen);
			i.PutExtra("id", id);
			i.PutExtra("uid", AccountManager.GetActiveAccount()?.Id.ToString() ?? "-1");
				
			PendingIntent pendingIntent = PendingIntent.GetBroadcast(ctx, requestId, i, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

			AlarmManager alarmManager = (AlarmManager)ctx.GetSystemService(Context.AlarmService);

			// seconds is truncated to whole seconds before scaling, so 90.7 becomes 90 and the
			// alarm fires 90000 ms after now.
			alarmManager.Set(AlarmType.ElapsedRealtime, SystemClock.ElapsedRealtime() + (long)seconds * 1000, pendingIntent);
		}

		/// <summary>
		/// Dispatches a command from page script: the key may be "command" or "Command" and its
		/// value is lowercased, so "Refresh" and "refresh" both match. Unknown commands fall
		/// through with no effect.
		/// </summary>
		private void FireEvent(cdeutsch.FireEventData args)
		{
			if (args.Data.ContainsKey("command") || args.Data.ContainsKey("Command"))
			{
				var command = (args.Data.ContainsKey("command") ? args.Data["command"] : args.Data["Command"]) as string;
				switch (command.ToLower())
				{
					case "refresh":
						this.RequestRefresh();
						break;
					case "home":
						Intent intent = new Intent(this, typeof(AccountHome));
						// On newer systems NewTask | ClearTask empties the task so AccountHome
						// becomes its root; older ones use ClearTop instead.
						if (Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb)
						{
							intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
						}
						else
						{
							intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTop);
						}

						this.RunOnMyUIThread(() =>
						{
                            this.StartActivity(intent);
							Finish();
						});

						break;
					case "speak":
						string str = string.Empty;
						if (args.Data.ContainsKey("value"))
						{
							str = (args.Data["value"]).ToString();
						}
						// A non-blank "lang" replaces the TTS locale for this and every later
						// utterance.
						if(args.Data.ContainsKey("lang"))
						{
							string lang = (args.Data["lang"]).ToString();
							if (!string.IsNullOrWhiteSpace(lang))
							{
								language = new Java.Util.Locale(lang);
								speaker?.SetLanguage(language);
							}
						}
                        this.RunOnMyUIThread(() => 
						{
							Speak(str); 
						});
						break;
					case "speed":
						string speed = "normal";
						if (args.Data.ContainsKey("value"))
						{
							speed=(args.Data["value"]).ToString();
						}					
						// Unrecognised speed values keep 1.0; "slow" gives 12/36 ≈ 0.33, "normal"
						// 15/36 ≈ 0.42 and "fast" 20/36 ≈ 0.56 of the engine's normal rate.
						float playbackSpeed = 1.0f;
						switch (speed)
						{
							case "slow":
								playbackSpeed = 12.0f/36.0f;
								break;
							case "normal":
								playbackSpeed = 15.0f/36.0f;
								break;
							case "fast":
								playbackSpeed = 20.0f/36.0f;
								break;	
							default:
								break;							
						}
						this.RunOnMyUIThread(() => 
						{
							speaker.SetSpeechRate(playbackSpeed);
						});
						break;

					case "getuser":
						BridgeUserDetails();
						break;

					case "silence":
						this.RunOnMyUIThread(() => 
						{
							if ((speaker?.IsSpeaking ?? false))
							{
                                speaker.Stop();
							}
						});
						break;

					case "test":
                        cdeutsch.JsBridge.FireEvent(this.webview, "doBrowserStuff", new { cmd = "test", text = "" });
                        break;

					// Sends the screen as role plus name, e.g. "Client/exercises"; nothing is
					// tracked when the tracker id is "-1", and any lookup or conversion error is
					// swallowed.
					case "ga_screen" :
						
						{
							try
							{
								var screenName = (args.Data["screen_name"] ?? null).ToString();
								if (AppConfig.Current.GoogleAnalyticsTrackerID != "-1")
								{
									TrackCustomView(((account.IsPractitioner ? "Practitioner" : "Client") + "/") + screenName);
								}
							}
							catch (Exception)
							{
								// catch and ignore.
							}	
						}
						break;
					
					// A null "value" falls back to -1; a value that is not numeric throws inside
					// the try and nothing is tracked.
					case "ga_timing" :
						
						{
							try
							{
								var category = (args.Data["category"] ?? "")?.ToString();
								var interval = Convert.ToInt32((args.Data["value"] ?? "-1")?.ToString());
								var timingName = (args.Data["name"] ?? null).ToString();
								var label = (args.Data["label"] ?? null).ToString();
								
								if (AppConfig.Current.GoogleAnalyticsTrackerID != "-1")
								{
									TrackTiming(category, interval, timingName, label);
								}							
							}
							catch (Exception)
							{
								// catch and ignore.
							}	
						}
						break;
					
					// Converts "number" to an integer event value; a null entry becomes -1.
					case "ga_event" : 
						
						{
							try
							{
								var category = (args.Data["category"] ?? "")?.ToString();
								var action = (args.Data["action"] ?? "")?.ToString();
								var label = (args.Data["label"] ?? null).ToString();
								var val = Convert.ToInt32((args.Data["number"] ?? "-1")?.ToString());

								if (AppConfig.Current.GoogleAnalyticsTrackerID != "-1")
								{
									TrackEvent(category, action, label, val);
								}							
							}
							catch (Exception)
							{
								// catch and ignore.
							}
						}
						break;

					// A null "seconds" entry means 1200 seconds, i.e. an alarm 20 minutes out. The
					// request code is the hash of the requestId string, so remove-reminder, which
					// hashes the same way, cancels the matching alarm.
					case "reminder":
					{
						var reminderTitle = (args.Data["title"] ?? "")?.ToString();
						var text = (args.Data["body"] ?? "")?.ToString();
						var seconds = (args.Data["seconds"] ?? "1200")?.ToString();
						var requestId = (args.Data["requestId"] ?? "")?.ToString();
						var notificationId = (args.Data["badge"] ?? "0")?.ToString();
						var screen = (args.Data["screen"] ?? "screen")?.ToString();
						var id = (args.Data["id"] ?? string.Empty)?.ToString();

						// Only these five screen names pass through to the alarm; anything else,
						// e.g. "settings", is reduced to "screen".
						if (screen != "screen" && screen != "find_practice" && screen != "hwo" && screen != "eexercise" && screen != "faq")
						{
							screen = "screen";
						}

						CreateReminder(reminderTitle, text, requestId.GetHashCode(), Convert.ToInt32(seconds), screen, id);
						break;
					}
						
					case "remove-reminder":
					{
						var requestId = (args.Data["requestId"] ?? "")?.ToString();

						RemoveReminder(requestId.GetHashCode());
						break;
					}
					// Updates the header from the page's route; the default button label "Menu"
					// matches none of State's exact cases, so it gets the menu action and the menu
					// icon.
					case "state":
						string name = "";
						string title = TranslationManager.Translate("Exercises title");
						string leftbutton = "Menu";
						if (args.Data.ContainsKey("name"))
						{
							name = args.Data["name"].ToString();
						}
						if (args.Data.ContainsKey("title"))
						{
                            title = args.Data["title"].ToString();
						}
						if (args.Data.ContainsKey("leftbutton"))
						{
							leftbutton=(args.Data["leftbutton"]).ToString();
						}
						RunOnMyUIThread(() =>
						{
							if (this._slidingLayout != null)
							{
								// Sliding the side panel is switched off only on the program
								// result route.
								if (name.ToLower() == "root.programs.detail.result")
                                {
									this._slidingLayout.SlidingEnabled = false;
                                }
								else
                                {
									this._slidingLayout.SlidingEnabled = true;
								}
							}
						});
						State(name, title, leftbutton);
						break;
					// Opens another instance of this activity for the chosen program; with no
					// "showInfo" extra it starts in None mode, so OnCreate stores the id in
					// programId.
					case "program":
						string s = "-1";
						if (args.Data.ContainsKey("value"))
						{
							s = (args.Data["value"]).ToString();
						}
						programId = Convert.ToInt32(s);
						int weekNr = -1;
						if (args.Data.ContainsKey("weekNr"))
						{
							// The cast needs the value boxed as an int; any other type throws.
							weekNr = (int)(args.Data["weekNr"]);
						}
						string tag = string.Empty;
						if (args.Data.ContainsKey("tag"))
						{
							tag = (args.Data["tag"]).ToString();
						}
						RunOnMyUIThread(() => {
							NavigateToProgram(tag, weekNr, programId);
						});
						break;
					case "programresult":
						string pid = "-1";
						if (args.Data.ContainsKey("value"))
						{
							pid = (args.Data["value"]).ToString();
						}
						programId = Convert.ToInt32(pid);

						// Shows the progress dialog, waits two seconds on a pool thread, then
						// NavigateToProgramResults hides it on the UI thread and opens the result
						// screen.
						RunOnMyUIThread(() => 
						{
							ShowProgress("Laden", "Bezig met het laden van de resultaten");
						});

						Task.Run(() =>
						{
							System.Threading.Thread.Sleep(2000);
							NavigateToProgramResults();
						});

						break;
				}
			}
		}

		/// <summary>
		/// Constructing a Uri checks the URL first; a malformed URL is caught and logged, and
		/// because loaded stays false the next OnStart tries again.
		/// </summary>
		private void LoadData()
		{
			if(this.loaded)
			{
				return;
			}
			
			try
			{
				Uri url = new Uri(this.Url);

				if(webview != null)
				{
					this.loaded = true;
					webview.LoadUrl(url.ToString());
				}
			}
			catch (Exception ex)
			{
				System.Console.WriteLine("Exception in WebRequest: " + ex.Message);
			}
		}
		
		private void RequestRefresh()
		{			
			if (this.refreshed)
			{
				return;
			}

			// Syncs exercises and recommendations for the current account and reports through
			// RefreshCompleted.
			SyncDataManager syncDataManager = new SyncDataManager(this.account);
			syncDataManager.Completed += this.RefreshCompleted;
			syncDataManager.Sync(SyncFlags.Exercises | SyncFlags.Recommendations);
		}

		/// <summary>
		/// Marks the refresh done only when the sync succeeded, yet still reloads the active
		/// program for Join2Move configurations after a failed sync.
		/// </summary>
		private void RefreshCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error == null)
			{
				this.refreshed = true;
			}
            if (AppConfig.Current.GetJoin2Move())
            {
                ActiveProgram = new EExerciseActiveProgramContainer(EExerciseManager.GetUpcomingActive(this.account).FirstOrDefault());
            }
        }

        /// <summary>
        /// Sends the page the user, device, mode and id context it needs; with no account it sends
        /// id -1, an empty key, a placeholder name and loggedIn false. sourceCode falls back to
        /// "lorrotia" when there is no account or its practice has no theme.
        /// </summary>
        private void BridgeUserDetails() {
			string username = "Onbekend";
			int accountID = -1;
			string apiKey = string.Empty;
			bool loggedIn = false;
			if (this.account != null)
			{
				accountID = account.Id;
				apiKey = account.APIKey;
				username = account.UserName;
				loggedIn = true;
			}

            cdeutsch.JsBridge.FireEvent(this.webview, "doBrowserStuff", new
            {
                type = "user",
                userTrackerId = AppConfig.Current.GoogleAnalyticsTrackerID,
                deviceId = DeviceInfo.GetDeviceID(),
                appId = AppConfig.Current.AppID,
                accountId = accountID,
                apiKey = apiKey,
                userName = username,
                join2move = (AppConfig.Current.GetJoin2Move()),
                sourceCode = account?.GetPractice().Theme ?? "lorrotia",
                languageCode = TranslationManager.GetCulture().Name,
                loggedIn,
                info = this.showInfo.ToString(),
                programId = this.programId,
                therapyId = this.therapyId,
                informationId = this.informationId,
                weekNr = this.weekNr,
                tag = this.tag
            });
        }

		/// <summary>
		/// currentText is stored even when no engine exists; QueueMode.Flush drops anything still
		/// queued so only the latest text is heard.
		/// </summary>
		public void Speak(string text)
		{			
			this.currentText = text;

			if (this.speaker == null) 
			{
				return;
			}

            if (this.speaker.IsSpeaking)
            {
                this.speaker.Stop();
            }

            // Page text arrives HTML-encoded, so "&amp;" is spoken as "&"; the listener receives
            // the decoded text it later reports back.
            text = HttpUtility.HtmlDecode(text);

			utteranceProgressListener.UpdateUtteranceProgressListener(speakSettings, text);

			if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
			{
				Bundle bundle = new Bundle();
				bundle.PutString(Android.Speech.Tts.TextToSpeech.Engine.KeyParamUtteranceId, new System.Random().Next().ToString());
				this.speaker.Speak(new Java.Lang.String(text), Android.Speech.Tts.QueueMode.Flush, bundle, "MessageId");
			}
			else
			{			
				Android.Speech.Tts.OperationResult dictStatus = speaker.Speak(text, Android.Speech.Tts.QueueMode.Flush, null);
				
				// OnDone returns early on KitKat, so on that version the completion event is sent
				// as soon as the text is queued successfully.
				if (dictStatus == Android.Speech.Tts.OperationResult.Success && Build.VERSION.SdkInt == BuildVersionCodes.Kitkat)
				{
					RunOnMyUIThread(() =>
					{
						if (this.webview != null)
						{
                            cdeutsch.JsBridge.FireEvent(this.webview, "doBrowserStuff", new { text, cmd = "speak", status = true });
                        }
					});
				}
			}
		}

		/// <summary>
		/// Rebuilds the header's left button on the UI thread: it detaches every known handler so
		/// repeated calls never stack them, then picks label, icon and action from leftButton.
		/// "back" shows a translated Back with the back icon; otherwise a launch from home shows
		/// Back wired to HomeAction; otherwise "menu" shows only the menu icon and other labels
		/// show as text.
		/// </summary>
		public void State(string name, string title, string leftButton)
		{
			RunOnMyUIThread(() =>
			{
				// set the left button action

				// NB: this looks a bit odd, but apparently for the button to ever properly become transparent,
				// the background drawable first needs to be set to null:
				// see: http://stackoverflow.com/questions/22079658/why-cant-i-clear-an-android-button-background
				menuButton.Background = null;
				
				// first remove listeners
				menuButton.Click -= MenuAction;
				menuButton.Click -= HomeAction;
				menuButton.Click -= BackAction;
				menuButton.Click -= FinishAction;
				
				string text = leftButton;
				// MenuAction is the fallback for any label other than "back", "menu" or "finish".
				EventHandler handler = MenuAction;
                if (leftButton == "back") {
					text = TranslationManager.Translate("Back");
					handler = BackAction;
				}
				else if (leftButton == "menu")
				{
					handler = MenuAction;
				}
				else if (leftButton == "finish")
				{
					handler = FinishAction;
				}
			   
				HeaderTitle = title;

				// remove the old focused listeners, in case the name has changed - they will be replaced below, if applicable
				if (fromHome)
				{
					// These handlers were already detached above, so this step changes nothing if
					// that earlier block stays.
					menuButton.Click -= HomeAction;
				}
				else if (menuButton.Text.ToLower() == "menu") 
				{
					menuButton.Click -= MenuAction;
				}
				else
				{
					menuButton.Click -= BackAction;
				}

				// set up the left button
				if (leftButton == "back") 
				{
					menuButton.Text = text;
					menuButton.Click += handler;

					using (Android.Graphics.Drawables.Drawable drawable = ContextCompat.GetDrawable(this, Resource.Drawable.btn_back))
					{
						menuButton.SetCompoundDrawablesWithIntrinsicBounds(drawable, null, null, null);
					}
				}
				else
				{
					if (fromHome)
					{
						menuButton.Text = TranslationManager.Translate("Back");
						// This branch attaches HomeAction instead of the chosen handler, so
						// "finish" from a home launch still goes home.
						menuButton.Click += HomeAction;
					}
					else
					{
						if (text.ToLowerInvariant() == "menu")
						{
							menuButton.Text = "";
							using (Android.Graphics.Drawables.Drawable drawable = ContextCompat.GetDrawable(this, Resource.Drawable.btn_menu))
							{
								menuButton.SetCompoundDrawablesWithIntrinsicBounds(drawable, null, null, null);
							}
						}
						else
						{
							menuButton.SetText(text, TextView.BufferType.Normal);
						}
						
						menuButton.Click += handler;
					}
				}
			});
		}

		/// <summary>
		/// Clears focus from the header button before opening the menu.
		/// </summary>
		public void MenuAction(object s, EventArgs e)
		{
			menuButton.ClearFocus();

			this.MenuAction();
		}

		public void FinishAction(object s, EventArgs e)
		{
			Finish();
		}

		/// <summary>
		/// Starts AccountHome without the task-clearing flags used by the "home" command, then
		/// closes this screen.
		/// </summary>
		public void HomeAction(object s, EventArgs e)
		{
			RunOnUiThread(() =>
            {
                this.StartActivity(new Intent(this, typeof(AccountHome)));
				Finish();
			});
		}

		public void MenuAction()
		{
			RunOnUiThread(() => {
				OpenMenu();
			});
		}

		/// <summary>
		/// Posts to the UI thread, pauses there 40 ms, then lets BackAction() ask the page to go
		/// back.
		/// </summary>
		public void BackAction(object s, EventArgs e)
		{
			menuButton.ClearFocus();

			RunOnUiThread(() => {
				Thread.Sleep(40);
				this.BackAction();
			});
		}

		public void BackAction()
		{
			RunOnUiThread(() => {
                // The page handles navigation itself; native code only sends the "back" command.
                cdeutsch.JsBridge.FireEvent(this.webview, "doBrowserStuff", new { cmd = "back", status= true });
            });
		}

		/// <summary>
		/// Starts a new instance of this activity with the program id, tag and week, leaving this
		/// one on the back stack.
		/// </summary>
		public void NavigateToProgram(string tag, int weekNr = -1, int programId = -1)
		{
			RunOnMyUIThread(() =>
			{
				Intent intent = new Intent();
				intent.SetClass(this, typeof(ProgramWeb));
				intent.PutExtra("id", programId);
				intent.PutExtra("tag", tag);
				intent.PutExtra("weekNr", weekNr);
                this.StartActivity(intent);
			});
		}

		public void NavigateToProgramResults()
		{
			RunOnMyUIThread(() =>
			{
				HideProgress();

				// Without a program id the progress dialog is still hidden but nothing opens.
				if (programId != -1)
				{
					Intent intent = new Intent();
					intent.SetClass(this, typeof(ProgramResult));
					intent.PutExtra("program", programId);
					intent.PutExtra("shouldSync", true);
					intent.PutExtra("navigatedFromMenu", true);
				
					this.StartActivity(intent);
				}
			});
        }
	}

    /// <summary>
    /// Reports utterance results to the page as "speak" events carrying the last text Speak set,
    /// status true when it finishes and false on a coded error.
    /// </summary>
    public class MyUtteranceProgressListener : Android.Speech.Tts.UtteranceProgressListener
    {
        private Dictionary<string, string> settings;
        private string text;
        private WebView webview;

        public MyUtteranceProgressListener(WebView wv, Dictionary<string, string> Settings, string Text)
        {
            this.webview = wv;
            this.settings = Settings;
            this.text = Text;
        }

        /// <summary>
        /// Speak calls this before each utterance so the reported text matches what is spoken.
        /// </summary>
        public void UpdateUtteranceProgressListener(Dictionary<string, string> Settings, string Text)
        {
            this.settings = Settings;
            this.text = Text;
        }

        public override void OnDone(string utteranceId)
        {          
            // hotfix for android
            if (Build.VERSION.SdkInt == BuildVersionCodes.Kitkat)
            {
                return;
            }
            if (this.webview != null && this.settings != null  && this.text != null)
            {
                cdeutsch.JsBridge.FireEvent(this.webview, "doBrowserStuff", new { text = this.text, cmd = "speak", status = true });
            }
        }

        public override void OnError(string utteranceId)
        {

        }

        public override void OnStart(string utteranceId)
        {
        }

        /// <summary>
        /// Only this overload, which carries an error code, reports failure to the page.
        /// </summary>
        public override void OnError(string utteranceId, Android.Speech.Tts.TextToSpeechError errorCode)
        {
            base.OnError(utteranceId, errorCode);

            if (this.webview != null && this.settings != null && this.text != null)
            {
                cdeutsch.JsBridge.FireEvent(this.webview, "doBrowserStuff", new { text = this.text, cmd = "speak", status = false });
            }
        }

        public override void OnBeginSynthesis( string utteranceId, int sampleRateInHz, Android.Media.Encoding audioFormat, int channelCount)
        {
            base.OnBeginSynthesis(utteranceId, sampleRateInHz, audioFormat, channelCount);
        }

        public override void OnStop(string utteranceId, bool interrupted)
        {
            base.OnStop(utteranceId, interrupted);
        }
    }

    /// <summary>
    /// Object exposed to page script: fireEvent raises EventFired with the parsed JSON payload, and
    /// ProgramWeb subscribes its FireEvent to it.
    /// </summary>
    internal class AndroidBridge : Java.Lang.Object, global::Java.Lang.IRunnable
    {
        public event HandleEvent EventFired;
        
        public AndroidBridge (Context context) {}

        public delegate void HandleEvent(FireEventData args);
        
        public void Run () {}
        
        /// <summary>
        /// Both attributes are needed for the page to see the method: JavascriptInterface allows
        /// script access, and Export publishes it to Java as "fireEvent". Only the JSON reaches
        /// subscribers; the name argument is not passed on.
        /// </summary>
        [JavascriptInterface]
        [Export("fireEvent")]
        public void FireEvent (string name, string json) { EventFired(new FireEventData(json));}
        
        [JavascriptInterface]
        [Export("addEventListener")]
        public void AddEventListener (string name, Java.Lang.Object fn) {}
    }
}
