/*
 * Serves as the abstract base for the app's screens: it loads the app configuration and language,
 * styles the header and buttons, and can wrap a screen's layout in a sliding side menu built from
 * the active account's menu items. Access rules and the pincode lock are enforced on start and
 * resume, using a pause timestamp that is static and so shared across all activities. Menu
 * navigation is deferred: a click stores an intent in a static field and closes the drawer, and
 * the drawer-closed handler starts that intent and finishes the current screen. A single static
 * progress dialog is shown, updated and hidden through RunOnMyUIThread, so background threads can
 * drive it.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Content.Resources;
using AndroidX.Core.Graphics.Drawable;
using AndroidX.DrawerLayout.Widget;
using LorroTiaLocalization;
using Java.Util;
using MelleDor.Activities;
using MelleDor.Analytics;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Model;
using MelleDor.Core.Menu;
using MelleDor.Core.Utils.Web;
using MelleDor.Helpers;
using MelleDor.Net;
using MonkeyCache.FileStore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Provider;
using System.Threading;
using System.Threading.Tasks;
using MelleDor.Services;
using Android.Util;
using Android.Media;
using Android.Gms.Common;

namespace MelleDor
{
	/// <summary>
	/// Subclasses opt into the side menu, header buttons and access levels through MenuAttribute
	/// and SecurityAttribute on their own type, read here by reflection with inheritance included.
	/// </summary>
	[Activity(MainLauncher = false, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme", ScreenOrientation = ScreenOrientation.Portrait)]
	[Core.XamarinForms(Init = false)]
	public abstract class BaseActivity : TrackableActivity, Activities.INavigationBarActivity
	{
		/// <summary>
		/// Screens paused longer than this many minutes (strictly more) are sent back to the
		/// pincode screen on resume.
		/// </summary>
		private const int MAX_INACTIVE_MINUTES = 10;
		/// <summary>
		/// Request code that subclasses can pass to StartActivityForResult; this class does not
		/// handle it itself.
		/// </summary>
		protected const int REFRESH = 123;
		/// <summary>
		/// Request code whose Ok result makes OnActivityResult store the push opt-in answer on the
		/// account.
		/// </summary>
		protected const int PUSH_PERMISSION = 4891;
		/// <summary>
		/// View type ids returned by GetItemViewType and switched on in GetMenuItem.
		/// </summary>
		private const int TYPE_ITEM = 0;
		private const int TYPE_DIVIDER = 1;
		private const int TYPE_SEPARATOR = 2;
		/// <summary>
		/// Static, so it is shared by every activity; OnActivityResult clears it on any Ok result.
		/// </summary>
		protected static bool lockscreenOpen = false;
		/// <summary>
		/// Starts true for each instance; CheckAccess can only clear it, and OnStart redirects to
		/// Home when it is false.
		/// </summary>
		protected bool hasAccess = true;
		protected bool needsAccess = false;
		protected View headerStub;
		protected TextView title;
		/// <summary>
		/// Shared by all screens; MenuItemClick fills it lazily with the first upcoming program,
		/// and GetMenu passes its program to MenuManager.
		/// </summary>
		public static EExerciseActiveProgramContainer ActiveProgram = new EExerciseActiveProgramContainer(null);
		/// <summary>
		/// Static cache of the last built menu; MenuItemClick indexes it with each menu row's Tag,
		/// so it must match the rows currently on screen.
		/// </summary>
		public static List<MenuItem> menu = null;
		/// <summary>
		/// Pending navigation target, set by a menu click and consumed by the DrawerClosed handler
		/// in SetContentView once the drawer has finished closing.
		/// </summary>
		private static Intent menuIntentAfterClosed = null;
		/// <summary>
		/// One progress dialog for the whole app; ShowProgress reuses it while it is non-null and
		/// HideProgress nulls it.
		/// </summary>
		private static AlertDialog dialog;

		/// <summary>
		/// Copied from AppConfig in OnCreate so the header and content views can be coloured
		/// without reading the config again.
		/// </summary>
		protected Color HeaderBackgroundColor;
		protected Color Brand2Color;
		protected Color ContrastFgColor;
		protected Color ContentBackgroundColor;
		protected Color AccentColor;

		private string headerTitle;
		public string HeaderTitle
		{
			get
			{
				return headerTitle;
			}
			// The title view is looked up lazily, so setting the title before the header is
			// inflated only stores the text; it is shown on a later set once headerStub exists.
			set
			{
				if (title == null && headerStub != null)
				{
					title = headerStub.FindViewById<TextView>(Resource.Id.title);
				}
				headerTitle = value;
				if (title != null)
				{
					title.Text = headerTitle;
				}
			}
		}
		private MySlidingPanelLayout _slidingLayout;
		private LinearLayout _menu;
		private ViewGroup _content;
		private static long pauseTimestamp = -1;
		private bool fromMenu = false;

		/// <summary>
		/// Menu screens get the menu_main frame, and the requested layout is inflated into its
		/// content container; other screens use the layout directly and take _content from the
		/// decor view.
		/// </summary>
		public override void SetContentView(int layoutResID)
		{
			if (IsMenuEnabled(this))
			{
				base.SetContentView(Resource.Layout.menu_main);

				_slidingLayout = FindViewById<MySlidingPanelLayout>(Resource.Id.sliding_layout);
				_menu = FindViewById<LinearLayout>(Resource.Id.menu);
				_content = FindViewById<LinearLayout>(Resource.Id.content);
				// Runs after every close of the drawer; it navigates only when a menu click or
				// account switch queued an intent, and the current screen is finished so menu
				// targets do not pile up on the back stack.
				_slidingLayout.DrawerClosed += delegate (object sender, DrawerLayout.DrawerClosedEventArgs args) {
					if (menuIntentAfterClosed != null)
					{
						try
						{
							this.StartActivity(menuIntentAfterClosed);
							// Zero animations make the switch to the menu target look instant.
							this.OverridePendingTransition(0, 0);
							menuIntentAfterClosed = null;
							Finish();
						}
						catch (ActivityNotFoundException e)
						{
							GaltatoToast.ShowToast(this, e.Message, ToastType.Error);
						}
					}
				};

				//Inflate the content inside the sliding panel.
				LayoutInflater.Inflate(Resource.Layout.menu_list_main, _menu);
				//Inflate the given layout inside our linear layout.
				LayoutInflater.Inflate(layoutResID, _content);

				//Change the background color of the menu.
				_menu.SetBackgroundColor(AppConfig.Current.GetMenuBgColorRGB());

				//Change the background color of the content.
				_content.SetBackgroundColor(AppConfig.Current.GetContentBgColorRGB());

				// The menu is built right after inflation, since LoadMenuIntoView needs the
				// MenuList inside _menu.
				ReloadMenu();
			}
			else
			{
				base.SetContentView(layoutResID);
				_content = Window.DecorView.RootView.FindViewById<ViewGroup>(Resource.Id.Content);
			}
		}

		/// <summary>
		/// Shortcut for the most generic FAQ Button that should be included on all pages where it's possible to enter the FAQ
		/// </summary>
		protected void EnableFAQButton()
		{
			//hidden by default
			var _faq = FindViewById<ImageView>(Resource.Id.HeaderFaqButton);
			// The button exists only in headers that include it; screens without it are left
			// unchanged.
			if (_faq != null)
			{
				var FAQIcon = ContextCompat.GetDrawable(this, Resource.Drawable.faq_icon);
				using (FAQIcon)
				{
					_faq.SetImageDrawable(FAQIcon);
				}
				_faq.Click += FaqBtn_Click;
				_faq.Visibility = ViewStates.Visible;
			}
		}

		private void FaqBtn_Click(object sender, EventArgs e)
		{
			// The progress dialog stays up while FAQ starts; HideProgress and
			// OnConfigurationChanged are the paths in this class that remove it.
			ShowProgress(TranslationManager.Translate("Menu FAQ"), TranslationManager.Translate("Loading"), false);

			var faq = new Intent();
			// fromHome makes InitializeHeaderTitle and IsMenuEnabled treat the menu button of the
			// FAQ screen as a back button.
			faq.PutExtra("fromHome", true);
			faq.PutExtra("public", true);
			faq.SetClass(this, typeof(FAQ));

			StartActivity(faq);
		}


		/// <summary>
		/// Recreate the menu
		/// </summary>
		public void ReloadMenu()
		{
			// Rebuilds from a freshly fetched menu, so this picks up account or program changes.
			LoadMenuIntoView(_menu);
		}

		/// <summary>
		/// Get the content wrapper inside the (sliding panel) fragment
		/// View: LinearLayout
		/// </summary>
		/// <returns></returns>
		public View GetContentView()
		{
			// Re-applies the configured background each time the container is requested.
			if (_content != null) _content.SetBackgroundColor(ContentBackgroundColor);
			return _content;
		}

		public void ShowDialog()
		{
			AlertDialog.Builder alert = new AlertDialog.Builder(this);
			alert.SetTitle("Confirm delete");
			alert.SetMessage("Lorem ipsum dolor sit amet, consectetuer adipiscing elit.");
			alert.SetPositiveButton("Delete", (senderAlert, args) =>
			{
				Toast.MakeText(this, "Deleted!", ToastLength.Short).Show();
			});
			alert.SetNegativeButton("Cancel", (senderAlert, args) =>
			{
				Toast.MakeText(this, "Cancelled!", ToastLength.Short).Show();
			});
			alert.Create().Show();
		}
		/// <summary>
		/// Configuration must exist before anything else, since the colours, the cache id and the
		/// analytics all read AppConfig.Current.
		/// </summary>
		protected override void OnCreate(Bundle savedInstanceState)
		{
			if (AppConfig.Current == null)
			{
				LoadConfig(Assets);
			}
			// Gives MonkeyCache's file store a per-app id, taken from the configuration.
			Barrel.ApplicationId = AppConfig.Current.AppID;

			// This key marks an activity opened from a Firebase notification; the message id is
			// stored and reported, and fromPush is added for later screens.
			if (this.Intent.Extras != null && this.Intent.Extras.ContainsKey("google.message_id"))
			{
				MyFirebaseMessagingService.StoreReceivedPushID(this.Intent.Extras.GetString("msgId"));
				MyFirebaseMessagingService.ReportPushIDsToServer(true);
				foreach (var key in Intent.Extras.KeySet())
				{
					//Debug the hell out of this
					Android.Util.Log.Debug(AppConfig.Current.AppTitle, "Key: {0} Value: {1}", key, Intent.Extras.GetString(key));
				}
				Intent.PutExtra("fromPush", true);
			}

			//Used by xamarin essentials to be able to hook into the lifecycle and at startup
			Xamarin.Essentials.Platform.Init(this, savedInstanceState);

			HeaderBackgroundColor = AppConfig.Current.GetHeaderBgColorRGB();
			Brand2Color = AppConfig.Current.GetBrandColor2RGB();
			ContrastFgColor = AppConfig.Current.GetContrastFgColorRGB();
			ContentBackgroundColor = AppConfig.Current.GetContentBgColorRGB();
			AccentColor = AppConfig.Current.GetAccentColorRGB();
			ScreenUtils.HideTitleAndActionBar(this);

			// The firebase.test.lab system setting is read as true when the app runs in Firebase
			// Test Lab, which sets RunningInPreLaunchTest.
			if (BaseContext?.ContentResolver != null)
			{
				var result = Android.Provider.Settings.System.GetString(ContentResolver, "firebase.test.lab");
				if ("true".Equals(result?.ToLowerInvariant() ?? "false"))
				{
					AppConfig.Current.RunningInPreLaunchTest = true;
				}
			}

			// A stored lock_portrait preference switches the fixed portrait orientation to sensor
			// portrait, which also allows upside-down portrait.
			var prefs = GetSharedPreferences(PackageName, FileCreationMode.Private);
			var locked = prefs.GetBoolean("lock_portrait", false);
			if (locked)
			{
				RequestedOrientation = ScreenOrientation.SensorPortrait;
			}

			// Called last, once the configuration, colours and orientation are in place.
			base.OnCreate(savedInstanceState);
		}

		/// <summary>
		/// Reads AppConfig-store.json from the assets and picks the culture; a null AssetManager
		/// only sets nl-NL and leaves AppConfig.Current untouched.
		/// </summary>
		public static void LoadConfig(AssetManager Assets)
		{
			if (Assets == null) //means app is started for the first time.
			{
				TranslationManager.SetCulture("nl-NL");
				ExtensionMethods.Culture = TranslationManager.GetCulture();
				return;
			}
			var configFileName = "AppConfig-store.json";
			string config = string.Empty;
			using (StreamReader r = new StreamReader(Assets.Open(configFileName)))
			{
				config = r.ReadToEnd();
			}

			AppConfig.Current = new AppConfig(config);

			// Only this configuration flag allows a language other than Dutch.
			if (AppConfig.Current.GetMelteNia())
			{
				// Country is checked before language: Belgium with French gives nl-NL; Germany
				// with English goes to SetLanguage("en", "de-DE") and gives en-GB; France with
				// French falls to en-GB.
				if (Locale.Default.Country.Equals("NL") || Locale.Default.Country.Equals("BE") || Locale.Default.Language == "nl")
				{ TranslationManager.SetCulture("nl-NL"); }
				else if (Locale.Default.Country.Equals("DE") || Locale.Default.Language == "de")
				{ SetLanguage(Locale.Default.Language, "de-DE"); }
				else
				{ SetLanguage(Locale.Default.Language, "en-GB"); }
			}
			else
			{
				TranslationManager.SetCulture("nl-NL");
			}

			// Formatting helpers use the same culture as the translations.
			ExtensionMethods.Culture = TranslationManager.GetCulture();
		}

		/// <summary>
		/// A supported language code wins over the fallback; only unknown codes use defaultCulture,
		/// so SetLanguage("fr", "de-DE") gives de-DE.
		/// </summary>
		public static void SetLanguage(string lang, string defaultCulture)
		{
			switch (lang)
			{
				case "en":
					TranslationManager.SetCulture("en-GB");
					break;
				case "nl":
					TranslationManager.SetCulture("nl-NL");
					break;
				case "de":
					TranslationManager.SetCulture("de-DE");
					break;
				default:
					TranslationManager.SetCulture(defaultCulture);
					break;
			}


		}

		/// <summary>
		/// Gives a button the app's look: 14sp text, 45dp height, configured text colour and a
		/// state list of tinted copies of one background drawable.
		/// </summary>
		public static void StyleButton(Activity context, Button button)
		{
			Android.Content.Res.Resources res;
			if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb)
			{
				res = context.BaseContext.Resources;
			}
			else
			{
				res = context.Resources;
			}

			Color normal = AppConfig.Current.GetBrandColor1RGB();
			Color color = AppConfig.Current.GetButtonBgColorRGB();

			button.SetTextSize(Android.Util.ComplexUnitType.Sp, 14);
			// ApplyDimension turns 45dp into pixels for this display, because SetHeight takes
			// pixels.
			button.SetHeight((int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, 45, context.BaseContext.Resources.DisplayMetrics));
			button.SetTextColor(AppConfig.Current.GetButtonFgColorRGB());

			// A StateListDrawable uses the first state that matches, so the wildcard entry has to
			// be added last or it would hide the pressed and disabled looks.
			using (var states = new Android.Graphics.Drawables.StateListDrawable())
			{
				states.AddState(new[] { Android.Resource.Attribute.StatePressed }, GetTintedDrawable(res, Resource.Drawable.myfysio_btn_nomal, normal));
				// A negative attribute id matches the state being absent, so this entry applies to
				// disabled buttons.
				states.AddState(new[] { -Android.Resource.Attribute.StateEnabled }, GetTintedDrawable(res, Resource.Drawable.myfysio_btn_nomal, Android.Graphics.Color.Gray));
				states.AddState(Android.Util.StateSet.WildCard.ToArray(), GetTintedDrawable(res, Resource.Drawable.myfysio_btn_nomal, color));

				if (Build.VERSION.SdkInt < BuildVersionCodes.JellyBean)
				{
					button.SetBackgroundDrawable(states);
				}
				else
				{
					button.Background = states;
				}
			}
			button.SetAllCaps(false);
			// On KitKat the state list is replaced by a flat background colour, so pressed and
			// disabled states show no change there.
			if (Build.VERSION.SdkInt == BuildVersionCodes.Kitkat)
			{
				button.SetBackgroundColor(color);
			}
		}
		/// <summary>
		/// SrcIn keeps the drawable's shape and alpha but replaces its colours with the given
		/// colour.
		/// </summary>
		public static Drawable GetTintedDrawable(Android.Content.Res.Resources res, int drawableResId, Color color)
		{
			var drawable = ResourcesCompat.GetDrawable(res, drawableResId, null);
			drawable.SetColorFilter(color, PorterDuff.Mode.SrcIn);
			return drawable;
		}

		public override void OnLowMemory()
		{
			base.OnLowMemory();
			// Forces a full collection of the managed heap on the system's low-memory signal.
			System.GC.Collect(System.GC.MaxGeneration);
		}

		/// <summary>
		/// Redirects to Home when CheckAccess denies the screen, and otherwise shows at most one
		/// offline warning per configured interval.
		/// </summary>
		protected override void OnStart()
		{
			base.OnStart();
			CheckAccess();
			if (!hasAccess)
			{
				Intent i = new Intent();
				i.SetClass(this, typeof(Home));
				// ClearTop with SingleTop reuses an existing Home and removes the screens above
				// it.
				i.SetFlags(ActivityFlags.NoAnimation | ActivityFlags.ClearTop | ActivityFlags.SingleTop);
				StartActivity(i);
				Finish();
				return;
			}

			if (!Connection.HasWifiOrMobile(false))
			{
				// With a 5-minute interval, a warning at 10:00 and now 10:03, the cutoff is 9:58
				// and 10:00 is not earlier, so no toast is shown.
				if (AppConstants.LastNoInternetWarning < DateTime.Now.Subtract(new TimeSpan(0, AppConstants.LastNoInternetWarningMinutes, 0)))
				{
					GaltatoToast.ShowToast(this, "LET OP: Er is geen internetverbinding. Het kan zijn dat gegevens verouderd zijn.", ToastType.Warning);
					AppConstants.LastNoInternetWarning = DateTime.Now;
				}
			}
		}

		/// <summary>
		/// Builds "Medewerker/" or "Client/" plus the GoogleAnalyticsAttribute title, or the
		/// activity title when there is no attribute; Ignore gives an empty title.
		/// </summary>
		protected override string GetAnalyticsTitle()
		{
			var title = GetAnalyticsTitlePrefix();
			var customAttributes = (GoogleAnalyticsAttribute[])GetType().GetCustomAttributes(typeof(GoogleAnalyticsAttribute), true);
			if (customAttributes.Length > 0)
			{
				if (!string.IsNullOrWhiteSpace(customAttributes[0].Title))
				{
					title += customAttributes[0].Title;
				}
				// With an attribute whose Title is blank and Ignore false, the result is only the
				// prefix, because the activity title is not appended in this branch.
				if (customAttributes[0].Ignore == true)
				{
					title = string.Empty;
				}
			}
			else
			{
				title += Title;
			}
			return title;
		}

		protected string GetAnalyticsTitlePrefix()
		{
			var prefix = "";
			var account = GetAccount();
			if (account != null)
			{
				prefix = account.IsPractitioner ? "Medewerker/" : "Client/";
			}
			return prefix;
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		/// <summary>
		/// Caches the header on the instance so later calls skip the lookup.
		/// </summary>
		protected void SetHeaderTitle(string text)
		{
			if (headerStub == null)
			{
				headerStub = FindViewById<View>(Resource.Id.HeaderStub);
			}
			if (headerStub != null)
			{
				var titleView = headerStub.FindViewById<TextView>(Resource.Id.title);
				if (titleView != null)
				{
					titleView.SetText(text, TextView.BufferType.Normal);
				}
			}
		}
		public static void SetHeaderTitle(Activity a, string text)
		{
			var hStub = a.FindViewById<View>(Resource.Id.HeaderStub);
			if (hStub == null)
			{
				hStub = a.FindViewById<View>(Resource.Id.HeaderStub);
			}
			if (hStub != null)
			{
				var titleView = hStub.FindViewById<TextView>(Resource.Id.title);
				if (titleView != null)
				{
					titleView.SetText(text, TextView.BufferType.Normal);
				}
			}
		}
		/// <summary>
		/// Initializes the header title of the page
		/// </summary>
		/// <param name="activity"></param>
		/// <param name="forceBack"></param>
		/// <param name="noClickEvent"></param>
		/// <returns></returns>
		internal static View InitializeHeaderTitle(Activity activity, bool forceBack = false, bool noClickEvent = false)
		{
			if (activity == null)
			{
				return null;
			}

			//set the actual text title
			var titleStub = activity.FindViewById<View>(Resource.Id.HeaderStub);
			if (titleStub != null)
			{
				var titleView = titleStub.FindViewById<TextView>(Resource.Id.title);
				if (titleView != null)
				{
					titleView.SetText(TranslationManager.Translate(activity.Title), TextView.BufferType.Normal);
				}
			}

			//check the existence of the menu button here
			bool menuEnabled = true;
			bool secondaryButtonEnabled = true;
			bool hideHeader = false;
			bool menuIsBack = false;

			MenuAttribute[] customAttributes = null;
			try
			{
				// TypeLoadException while reading attributes is ignored and the defaults stay.
				customAttributes = (MenuAttribute[])activity.GetType().GetCustomAttributes(typeof(MenuAttribute), true);
			}
			catch (TypeLoadException)
			{
				/* ignore this one; for e.g. additional informations */
			}

			if (customAttributes != null && customAttributes.Length > 0)
			{
				menuEnabled = customAttributes[0].MenuVisible;
				secondaryButtonEnabled = customAttributes[0].SecondaryVisible;
				hideHeader = customAttributes[0].HideTitleBar;
				menuIsBack = customAttributes[0].MenuIsBack;
			}

			// fromHome is checked after navigatedFromMenu, so when both extras are set the button
			// becomes a back button.
			var intent = activity.Intent;
			if (intent != null)
			{
				if (intent.GetBooleanExtra("navigatedFromMenu", false))
				{
					menuIsBack = false;
				}

				if (intent.GetBooleanExtra("fromHome", false))
				{
					menuIsBack = true;
				}
			}


			if (titleStub != null)
			{
				// A hidden header skips all button setup.
				if (hideHeader)
				{
					titleStub.Visibility = ViewStates.Gone;
					return titleStub;
				}

				var menuButton = titleStub.FindViewById<Button>(Resource.Id.menu_button);
				var secondaryButton = titleStub.FindViewById<Button>(Resource.Id.HeaderSecondaryNavigationButton);

				if (menuButton != null)
				{
					if (!menuEnabled)
					{
						menuButton.Visibility = ViewStates.Invisible;
					}
					else
					{
						//Override the default menuButton but why?
						if (activity is Activities.INavigationBarActivity)
						{
							var navActivity = (Activities.INavigationBarActivity)activity;
							var customButton = navActivity.GetMenuButton();
							if (customButton != null)
							{
								// The custom button takes the default button's place and index in
								// the header.
								ReplaceView(menuButton, customButton);
							}

							// Back mode shows the house icon with the translated "Back" text on a
							// 200px wide button and calls the activity's OnBackPressed.
							if (menuIsBack)
							{
								if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.JellyBean)
								{
									menuButton.SetBackgroundDrawable(null);
								}
								else
								{
									menuButton.Background = null;
								}
								menuButton.SetCompoundDrawablesWithIntrinsicBounds(ContextCompat.GetDrawable(activity, Resource.Drawable.housewhite), null, null, null);
								menuButton.Text = TranslationManager.Translate("Back");
								menuButton.SetWidth(200);
								// noClickEvent lets a caller set up the look without adding a
								// handler, for example when the handlers already exist.
								if (!noClickEvent)
								{
									menuButton.Click += delegate
									{
										navActivity.OnBackPressed();
									};
								}
							}
							else
							{
								using (var drawableLeft = ContextCompat.GetDrawable(activity, Resource.Drawable.menu_icon))
								{
									menuButton.SetCompoundDrawablesWithIntrinsicBounds(drawableLeft, null, null, null);
								}
								menuButton.SetWidth(34);
								if (!noClickEvent)
								{
									menuButton.Click += delegate
									{
										menuButton.ClearFocus();
										// The menu opens after a 30 ms pause on a worker thread,
										// then on the UI thread, letting the button drop focus
										// before the drawer moves.
										Task.Factory.StartNew(() =>
										{
											Thread.Sleep(30);
											activity.RunOnUiThread(() =>
											{
												navActivity.OpenMenu();
											});
										}, TaskCreationOptions.LongRunning);
									};
								}
							}
						}
						else
						{
							if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.JellyBean)
							{
								menuButton.SetBackgroundDrawable(null);
							}
							else
							{
								menuButton.Background = null;
							}
							menuButton.SetCompoundDrawablesWithIntrinsicBounds(ContextCompat.GetDrawable(activity, Resource.Drawable.housewhite), null, null, null);
							menuButton.Text = TranslationManager.Translate("Back");
							menuButton.Click += delegate
							{
								activity.OnBackPressed();
							};
						}
					}



					if (!secondaryButtonEnabled)
					{
						secondaryButton.Visibility = ViewStates.Invisible;
					}
					else
					{
						// only if we're meant to be a INavigation
						if (activity is Activities.INavigationBarActivity)
						{
							Button customButton = ((Activities.INavigationBarActivity)activity).GetSecondaryButton();
							if (customButton != null)
							{
								// The custom secondary button is pinned to the right edge and
								// centred vertically in the header.
								RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(RelativeLayout.LayoutParams.WrapContent, RelativeLayout.LayoutParams.WrapContent);
								layoutParams.AddRule(LayoutRules.AlignParentRight);
								layoutParams.AddRule(LayoutRules.CenterVertical);
								customButton.LayoutParameters = layoutParams;
								ReplaceView(secondaryButton, customButton);

								if (Android.OS.Build.VERSION.SdkInt < BuildVersionCodes.JellyBean)
								{
									secondaryButton.SetBackgroundDrawable(null);
								}
								else
								{
									secondaryButton.Background = null;
								}
								secondaryButton.Visibility = ViewStates.Visible;
							}
							else
							{
								secondaryButton.Visibility = ViewStates.Invisible;
							}
						}
						else
						{
							secondaryButton.Visibility = ViewStates.Invisible;
						}
					}

					// When both buttons are only invisible they still take space; making both Gone
					// lets the header close up.
					if (menuButton.Visibility == ViewStates.Invisible && secondaryButton.Visibility == ViewStates.Invisible)
					{
						menuButton.Visibility = ViewStates.Gone;
						secondaryButton.Visibility = ViewStates.Gone;
					}
				}
			}
			return titleStub;
		}

		/// <summary>
		/// Decides whether SetContentView wraps the screen in the sliding menu; without a
		/// MenuAttribute the answer is false, unlike InitializeHeaderTitle's default of showing the
		/// menu button.
		/// </summary>
		public static bool IsMenuEnabled(Activity activity)
		{
			MenuAttribute[] customAttributes = null;
			try
			{
				customAttributes = (MenuAttribute[])activity.GetType().GetCustomAttributes(typeof(MenuAttribute), true);
			}
			catch (TypeLoadException)
			{
				/* ignore this one; for e.g. additional informations */
			}
			//check the existence of the menu button here
			var menuEnabled = false;
			var menuIsBack = false;

			if (customAttributes != null && customAttributes.Length > 0)
			{
				menuEnabled = customAttributes[0].MenuVisible;
				menuIsBack = customAttributes[0].MenuIsBack;
			}


			// Same extras as InitializeHeaderTitle, in the same order, so the header button and
			// the frame agree: MenuVisible true with fromHome gives false here and a back button
			// there.
			var intent = activity.Intent;
			if (intent != null)
			{
				if (intent.GetBooleanExtra("navigatedFromMenu", false))
				{
					menuIsBack = false;
				}

				if (intent.GetBooleanExtra("fromHome", false))
				{
					menuIsBack = true;
				}
			}

			return menuEnabled && !menuIsBack;
		}


		/// <summary>
		/// Returns the secondary header button, or null when there is no activity or header.
		/// </summary>
		internal static Button GetSecundaryButtonFromHeader(Activity activity)
		{
			if (activity == null) return null;
			var titleStub = activity.FindViewById<View>(Resource.Id.HeaderStub);
			if (titleStub == null) return null;

			return titleStub.FindViewById<Button>(Resource.Id.HeaderSecondaryNavigationButton);
		}

		internal static Button GetPrimaryButtonFromHeader(Activity activity)
		{
			if (activity == null) return null;
			var titleStub = activity.FindViewById<View>(Resource.Id.HeaderStub);
			if (titleStub == null) return null;

			return titleStub.FindViewById<Button>(Resource.Id.menu_button);
		}

		/// <summary>
		/// The replacement goes in at the original index, so the header's child order is preserved;
		/// the original view must have a ViewGroup parent.
		/// </summary>
		private static void ReplaceView(View originalView, View replaceWith)
		{
			var parent = ((ViewGroup)originalView.Parent);  //menuButton
			var index = parent.IndexOfChild(originalView);  //index
			parent.RemoveView(originalView);                //remove
			parent.AddView(replaceWith, index);             //replace
		}

		#region INavigationBaractivity
		/// <summary>
		/// Only the first call builds the header, since headerStub is set afterwards; later calls
		/// only re-apply the header colour.
		/// </summary>
		protected virtual void InitializeHeaderTitle(bool noClickEvents = false)
		{
			if (headerStub == null)
			{
				//init header title should always be called in the event of a setContentView
				headerStub = InitializeHeaderTitle(this, false, noClickEvents);
			}
			if (headerStub != null)
			{
				headerStub.SetBackgroundColor(HeaderBackgroundColor);
			}
		}

		protected Account GetAccount()
		{
			return AccountManager.GetActiveAccount();
		}

		/// <summary>
		/// Screens in the list below are open to anyone; other screens are checked against their
		/// SecurityAttribute level flags.
		/// </summary>
		protected void CheckAccess()
		{
			//global access
			if (this is Home 
				|| this is Login || this is LoginWithCode || this is LoginWithEmail || this is RegisterWithEmail 
				|| this is Intro || this is Introduction || this is PincodeSet || this is PincodeEnter 
				|| this is PincodeLost || this is PincodeLostMobileEmail || this is PincodeLostMobileBirthdate 
				|| this is UnlockApp || this is VideoCallActivity || this is FAQ || this is FAQDetail)
			{
				needsAccess = false;
				return;
			}

			//need access
			var securityAttributes = (SecurityAttribute[])GetType().GetCustomAttributes(typeof(SecurityAttribute), true);

			// A missing attribute or a level that includes Public leaves access granted.
			if (securityAttributes.Length > 0 && (securityAttributes[0].Level & AccessLevel.Public) != AccessLevel.Public)
			{
				if ((securityAttributes[0].Level & AccessLevel.Practitioner) == AccessLevel.Practitioner ||
					(securityAttributes[0].Level & AccessLevel.Patient) == AccessLevel.Patient)
				{
					needsAccess = true;
				}
				// No active account means no access, even for a level that has neither Patient nor
				// Practitioner set.
				var account = GetAccount();
				if (account == null)
				{
					hasAccess = false;
					return;
				}

				// A patient account is refused unless the level includes Patient, and a
				// practitioner unless it includes Practitioner.
				if (!account.IsPractitioner && ((securityAttributes[0].Level & AccessLevel.Patient) != AccessLevel.Patient))
				{
					hasAccess = false;
					return;
				}
				else if (account.IsPractitioner && ((securityAttributes[0].Level & AccessLevel.Practitioner) != AccessLevel.Practitioner))
				{
					hasAccess = false;
				}
			}
		}
		#endregion

		/// <summary>
		/// The listed screens do not record a pause, so leaving them does not start the inactivity
		/// timer; the timestamp is static and shared by all screens.
		/// </summary>
		protected override void OnPause()
		{
			if (!(this is PincodeEnter) && !(this is Home) && !(this is VideoCallActivity))
			{
				pauseTimestamp = DateTime.Now.Ticks;
			}
			base.OnPause();
		}

		public bool FromMenu
		{
			get
			{
				return fromMenu;
			}
		}

		/// <summary>
		/// Non-exempt screens lock when no pincode was entered in this session, or when the last
		/// recorded pause is over 10 minutes old.
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();

			if (!(this is PincodeEnter) &&
				!(this is LoginWithCode) &&
				!(this is Home) &&
				!(this is LoginWithEmail) &&
				!(this is RegisterWithEmail) &&
				!(this is Introduction) &&
				!(this is PincodeLost) &&
				!(this is UnlockApp) &&
				!(this is PincodeLostMobileEmail) &&
				!(this is PincodeLostMobileBirthdate) &&
				!(this is FAQ) &&
				!(this is FAQDetail) &&
				!(this is BriteraForms) &&
				!(this is BriteraFormsDetail))
			{
				if (!StateReminder.EnteredPincode)
				{
					StartLockScreen();
				}
				else if (pauseTimestamp != -1 && !fromMenu)
				{
					// Paused at 12:00 and resumed at 12:11 gives 11 minutes and locks; exactly 10
					// minutes does not, because the test is strictly greater.
					if (TimeSpan.FromTicks(DateTime.Now.Ticks - pauseTimestamp).TotalMinutes > MAX_INACTIVE_MINUTES)
					{
						StartLockScreen();
					}
				}
				// fromMenu is set by OnActivityResult, which Android calls before OnResume, and is
				// cleared here, so it exempts only one resume.
				fromMenu = false;
			}
		}

		/// <summary>
		/// The -1 sentinel turns off the inactivity check until the next recorded pause.
		/// </summary>
		protected void ResetPincodePauseTime()
		{
			pauseTimestamp = -1;
		}

		/// <summary>
		/// Without a pincode nothing happens; a lost pincode leads to UnlockApp and closes this
		/// screen; otherwise PincodeEnter opens for a result.
		/// </summary>
		protected void StartLockScreen(bool reopenAccountHome = false)
		{
			if (!Pincode.IsSet()) return;
			if (Pincode.IsLost())
			{
				this.StartActivity(typeof(UnlockApp));
				Finish();
				return;
			}
			if (this is PincodeEnter) return;
			var pinIntent = new Intent();
			// NoHistory keeps the pincode screen off the back stack, and ReorderToFront brings
			// back an existing instance instead of adding another.
			pinIntent.SetFlags(ActivityFlags.NoHistory | ActivityFlags.SingleTop | ActivityFlags.ReorderToFront);
			pinIntent.SetClass(this, typeof(PincodeEnter));
			if (reopenAccountHome)
			{
				// Passes AccountHome's full type name for the pincode screen to open after
				// unlocking.
				pinIntent.PutExtra("activity", typeof(AccountHome).FullName);
			}
			// Request code 0; the Ok result with pincode 2 is handled in OnActivityResult.
			StartActivityForResult(pinIntent, 0);
		}

		public const string PushChannelID = "push";
		public const string AlarmChannelID = "alarm";

		/// <summary>
		/// Notification channels exist only from API 26; each channel is created only when missing,
		/// so later changes here do not reach installed channels.
		/// </summary>
		protected void RegisterNotificationChannels()
		{
			if ((int)Android.OS.Build.VERSION.SdkInt < 26)
			{
				return;
			}
			var notificationManager = (NotificationManager)GetSystemService(NotificationService);

			if (notificationManager.GetNotificationChannel(PushChannelID) == null)
			{
				var push = new NotificationChannel(PushChannelID, "Notifications", NotificationImportance.Default);
				push.Description = AppConfig.Current.AppTitle + " notificaties";
				push.LightColor = (int)Color.Red;
				push.EnableLights(true);
				// Android reads the pattern as a delay and then alternating on and off times: no
				// delay, 1 s on, 0.5 s off, 1 s on.
				push.SetVibrationPattern(new long[] { 0, 1000, 500, 1000 });
				push.EnableVibration(true);
				var audioAttributes = new AudioAttributes.Builder()
				.SetUsage(AudioUsageKind.Notification)
				.SetContentType(AudioContentType.Sonification)
				.Build();
				// The sound comes from the app's raw pushsound resource, addressed by package name
				// and resource id.
				push.SetSound(Android.Net.Uri.Parse("android.resource://" + ApplicationContext.PackageName + "/Raw/" + Resource.Raw.pushsound), audioAttributes);
				notificationManager.CreateNotificationChannel(push);
			}

			if (notificationManager.GetNotificationChannel(AlarmChannelID) == null)
			{
				var alarm = new NotificationChannel(AlarmChannelID, "Alarm", NotificationImportance.Default);
				alarm.Description = AppConfig.Current.AppTitle + " alarm";
				alarm.LightColor = (int)Color.Blue;
				alarm.EnableLights(true);
				alarm.SetVibrationPattern(new long[] { 1000, 500, 1000, 500, 1000 });
				alarm.EnableVibration(true);
				notificationManager.CreateNotificationChannel(alarm);
			}
		}

		/// <summary>
		/// Only Ok results are handled: the lock-screen flag is cleared, and the extras can set
		/// fromMenu, mark the pincode as entered or carry the push opt-in answer.
		/// </summary>
		protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
		{
			System.Console.WriteLine("OnActivityResult Request: {0} Result: {1}", requestCode, resultCode);
			if (resultCode == Result.Ok)
			{
				lockscreenOpen = false;
				if (data == null || data.Extras == null) return;
				if (data.Extras.ContainsKey("fromMenu"))
				{
					fromMenu = data.Extras.GetBoolean("fromMenu");
				}

				// A pincode extra of 2 marks the pincode as entered for this session, so OnResume
				// stops sending the user back to the lock screen.
				if (data.Extras.ContainsKey("pincode") && data.Extras.GetInt("pincode") == 2) //destroy activity
				{
					StateReminder.EnteredPincode = true;
					lockscreenOpen = false;
				}

				// The push opt-in answer is written to the stored account, the push token is
				// reported unless the server has it already, and the cached menu is cleared so
				// GetMenu rebuilds it for the changed account.
				if (requestCode == PUSH_PERMISSION)
				{
					var account = GetAccount();
					var accepted = data.Extras.GetBoolean("accepts_push", false);
					account.PushOptInAsked = true;
					account.PushOptInAllowed = accepted;
					AccountManager.Save(account);
					AccountManager.SetActiveAccount(account);
					MyFirebaseMessagingService.ReportPushIDsToServer(false);
					menu = null;
				}
			}
			base.OnActivityResult(requestCode, resultCode, data);
		}

		/// <summary>
		/// Resource-id variant of ShowProgress; the ids are resolved to strings first.
		/// </summary>
		protected void ShowProgress(int title, int msg, bool canceble = true)
		{
			ShowProgress(this.GetString(title), this.GetString(msg), canceble);
		}

		/// <summary>
		/// A dialog still shown from an earlier call is reused, so only title and message change;
		/// the cancelable flag applies only when a new dialog is built.
		/// </summary>
		protected void ShowProgress(string title, string msg, bool canceble = true)
		{
			RunOnMyUIThread(() =>
			{
				if (this.IsFinishing) { return; }
				try
				{
					bool show = false;
					if (dialog == null)
					{
						AlertDialog.Builder builder = new AlertDialog.Builder(this);
						builder.SetCancelable(canceble);

						builder.SetView(Resource.Layout.progress);

						dialog = builder.Create();
						show = true;
					}
					dialog.SetTitle(title);
					dialog.SetMessage(msg);
					if (show)
					{
						dialog.Show();
					}
				}
				catch (Android.Views.WindowManagerBadTokenException)
				{ }
			});
		}

		/// <summary>
		/// Changes only the message of the dialog that is showing, and does nothing when no dialog
		/// exists.
		/// </summary>
		protected void UpdateProgress(string msg)
		{
			if (dialog != null)
			{
				try
				{
					RunOnMyUIThread(() =>
					{
						if (this.IsFinishing) { return; }
						// Checked again on the UI thread, since HideProgress may have cleared the
						// static dialog after this update was queued.
						if (dialog != null)
						{
							dialog.SetMessage(msg);
						}
					});
				}
				catch (NullReferenceException)
				{
					//probably no activity was set, so ignore this
				}
			}
		}

		/// <summary>
		/// Dismisses the shared dialog and clears it, so the next ShowProgress builds a new dialog
		/// for the current activity.
		/// </summary>
		protected void HideProgress()
		{
			if (dialog != null)
			{
				RunOnMyUIThread(() =>
				{
					if (dialog == null) return; // dialog was nulled OUT by run on main thread
					try
					{
						dialog.Hide();
						dialog.Dismiss();
						dialog = null;
					}
					catch //in some cases this might run into a nullreferenced first time, don't know when
					{ }
				});
			}
		}

		public override void OnConfigurationChanged(Android.Content.Res.Configuration newConfig)
		{
			base.OnConfigurationChanged(newConfig);
			// The progress dialog is removed whenever the configuration changes.
			HideProgress();
		}

		/// <summary>
		/// Always reports that the menu button is not a back button.
		/// </summary>
		public bool GetMenuButtonIsBack()
		{
			return false;
		}

		//Open the sliding menu
		public virtual void OpenMenu()
		{
			if (!_slidingLayout.IsOpen)
			{
				_slidingLayout.Open();
			}
			else
			{
				_slidingLayout.Close();
			}
		}

		/// <summary>
		/// Closing the drawer raises DrawerClosed, which starts any queued menu intent.
		/// </summary>
		public void CloseMenu()
		{
			_slidingLayout.Close();
		}

		#region Menu key
		/// <summary>
		/// The hardware menu key toggles the drawer on menu screens that are not finishing or
		/// destroyed; other keys go to the base class.
		/// </summary>
		public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
		{
			if (keyCode == Keycode.Menu && _slidingLayout != null && !IsFinishing && !IsDestroyed)
			{
				// Opens the side bar when the menu is clicked
				OpenMenu();
				return true;
			}
			return base.OnKeyDown(keyCode, e);
		}
		#endregion

		/// <summary>
		/// Checks if we are running with the same thread as our main thread and either runs
		/// the action immediatly or delegates it via our dispatcher (activity runOnUiThread delegate)
		/// </summary>
		/// <param name="action"></param>
		protected void RunOnMyUIThread(Action action)
		{
			// The thread name is compared with "main", the name of the Android UI thread, to
			// decide whether to run at once or post.
			if (Java.Lang.Thread.CurrentThread().Name == "main")
			{
				if (IsFinishing) { return; }
				try
				{
					action();
				}
				catch (Exception ex)
				{
					System.Console.WriteLine("[LorroTia] EXCEPTION " + ex.Message);
					System.Console.WriteLine("[LorroTia] STACKTRACE " + ex.StackTrace);
				}
			}
			else
			{
				var activity = this;
				this.RunOnUiThread(() =>
				{
					if (activity == null || activity.IsFinishing) { return; }
					try
					{
						action();
					}
					catch (Exception ex)
					{
						System.Console.WriteLine("[LorroTia] EXCEPTION " + ex.Message);
						System.Console.WriteLine("[LorroTia] STACKTRACE " + ex.StackTrace);
					}
				});
			}
		}

		/// <summary>
		/// Hook read by InitializeHeaderTitle; null keeps the default menu button.
		/// </summary>
		public virtual Button GetMenuButton()
		{
			return null;
		}
		/// <summary>
		/// Hook read by InitializeHeaderTitle; null hides the secondary button.
		/// </summary>
		public virtual Button GetSecondaryButton()
		{
			return null;
		}

		/// <summary>
		/// Logs which object was not found on which screen, shows the generic app error toast and
		/// closes the screen.
		/// </summary>
		protected void ExceptionOrToast(string objectName)
		{
			try
			{
				Android.Util.Log.WriteLine(Android.Util.LogPriority.Debug, "[LorroTia]", "[LorroTia] Exception: " + objectName + " not found in " + Title);
			}
			catch (IOException)
			{ }
			GaltatoToast.ShowToast(this, Resource.String.app_error, ToastType.Error);
			Finish();
		}

		/// <summary>
		/// Loads the main menu based on the row index position. It also injects the menu 
		/// title as the page title, and puts a 'selected' backdrop (also based on the 
		/// content type of the route.
		/// </summary>
		/// <param name="view"></param>
		protected void LoadMenuIntoView(View view)
		{
			LoadMenuIntoView(this, view);
		}

		/// <summary>
		/// Get the menu list
		/// </summary>
		/// <returns></returns>
		private static List<MenuItem> GetMenu()
		{
			var currentAccount = AccountManager.GetActiveAccount();
			if (currentAccount == null) { return null; }
			if (currentAccount.GetPractice() == null) { return null; }
			menu = MenuManager.GetMenu(currentAccount, ActiveProgram?.Program);
			return menu;
		}

		/// <summary>
		/// The load of the menu:
		/// View: LinearLayout
		/// </summary>
		/// <param name="context"></param>
		/// <param name="view"></param>
		public static void LoadMenuIntoView(Activity context, View view)
		{
			Activity activity = context;
			
			//Calling the GetMenu Method and loading it into the App
			menu = GetMenu();
			if (menu == null) return;

			// Tags count from 0 and the header row gets none, so each row's Tag equals its item's
			// index in menu: items [Home, divider, Appointments] get tags 0, 1 and 2.
			int tag = 0;
			if (Android.OS.Build.VERSION.SdkInt >= BuildVersionCodes.Honeycomb && activity.IsChangingConfigurations)
			{
				//If the configurations are changed there is no need to update the view again
				return;
			}
			if (activity == null || activity.IsFinishing)
			{
				return;
			}
			var account = AccountManager.GetActiveAccount();

			LinearLayout menuList = view.FindViewById<LinearLayout>(Resource.Id.MenuList);
			menuList.SetBackgroundColor(AppConfig.Current.GetMenuBgColorRGB());
			// Old rows are removed first so a reload does not append a second copy.
			menuList.RemoveAllViews();

			LinearLayout menuItemAccount = activity.LayoutInflater.Inflate(Resource.Layout.menu_main_header, menuList, false) as LinearLayout;
			menuItemAccount.SetMinimumHeight(100);
			ImageView accountImage = menuItemAccount.FindViewById<ImageView>(Resource.Id.MenuListHeaderImage);
			TextView accountText = menuItemAccount.FindViewById<TextView>(Resource.Id.MenuListHeaderText);
			ImageView accountSwitch = menuItemAccount.FindViewById<ImageView>(Resource.Id.MenuListHeaderSwitchAccount);

			//Accessibility support
			if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBean)
			{
				accountImage.ContentDescription = TranslationManager.Translate("Menu Homescreen");
				accountSwitch.ContentDescription = TranslationManager.Translate("Content Description Account Switch");
			}

			//If this is to or for an MelteNia client there is no need for account switching
			if (AppConfig.Current.GetMelteNia()){ accountSwitch.Visibility = ViewStates.Gone;}

			//Accountimage clickFunction
			accountImage.Click += delegate
			{
				Intent accountIntent = new Intent();
				accountIntent.SetFlags(ActivityFlags.ClearTop);
				accountIntent.SetClass(Android.App.Application.Context, typeof(AccountHome));
				accountIntent.PutExtra("navigatedFromMenu", true);
				context.StartActivity(accountIntent);
			};

			Practice practice = null;
			if (account != null)
			{
				accountText.Text = AppConfig.Current.GetMelteNia() ? TranslationManager.Translate("Menu Homescreen") : account.UserName;
				accountText.Click += delegate
				{
					Intent accountIntent = new Intent();
					accountIntent.SetFlags(ActivityFlags.ClearTop);
					accountIntent.SetClass(Android.App.Application.Context, typeof(AccountHome));
					accountIntent.PutExtra("navigatedFromMenu", true);
					context.StartActivity(accountIntent);
					context.OverridePendingTransition(Resource.Animation.slide_in_left, Resource.Animation.slide_out_right);
				};
				accountSwitch.SetImageResource(Resource.Drawable.menu_switch);
				// The switch to Accounts is queued and the drawer closed; the DrawerClosed handler
				// in SetContentView does the navigation.
				accountSwitch.Click += delegate
				{
					Intent changeAccount = new Intent();
					changeAccount.SetClass(Android.App.Application.Context, typeof(Accounts));
					changeAccount.PutExtra("navigatedFromMenu", true);
					menuIntentAfterClosed = changeAccount;
					(context as BaseActivity).CloseMenu();

				};
				menuList.AddView(menuItemAccount);
				practice = account.GetPractice();
			}
			//**To the PracticeIcon needs to be given dimensions (we use the settings icon determining)
			if (practice != null && practice.Icon != null)
			{
				// The icon is requested at the pixel size of 100dp from ScreenUtils.DpToPixels,
				// passed as width and height query values.
				var widthInPixels = ScreenUtils.DpToPixels(100);
				var heightInPixels = ScreenUtils.DpToPixels(100);
				accountImage.SetMaxWidth(50);
				accountImage.SetMaxHeight(50);

				var url = Webservice.ServerUrl + (practice.Icon ?? practice.Logo) + "?width=" + widthInPixels.ToString() + "&height=" + heightInPixels.ToString();
				//Using the authenticated AdvanchedWebClient.
				AdvanchedWebClient.GetImage(account, url, new AdvanchedWebClient.WebResponseEventHandler((sender, args) =>
				{
					try
					{
						// The response may arrive off the UI thread, so the view work is posted to
						// it.
						context.RunOnUiThread(() =>
						{
							if (context.IsFinishing) { return; }
							if (args.Data != null && args.Data.Length > 0)
							{
								using (var bitmap = Graphics.ReadBitmap(args.Data, false))
								{ //Where bitmap = image. -->
									// Image data that cannot be decoded gives no bitmap; the icon is then left unchanged.
									if (bitmap == null) return;
									try
									{
										// The icon is padded by 30px on each side in its edge
										// colour, then shown as a drawable with 40px rounded
										// corners.
										using (var paddedBitmap = padBitmap(bitmap, 30, 30))
										{
											using (var circularBitmapDrawable = RoundedBitmapDrawableFactory.Create(context.Resources, paddedBitmap))
											{
												circularBitmapDrawable.CornerRadius = 40f;
												accountImage.SetImageDrawable(circularBitmapDrawable);
											}
										}
										accountImage.Visibility = ViewStates.Visible;
									}
									catch (ArgumentException)
									{
										// might not set image, if error
									}
								}
							}
							else
							{
								System.Console.WriteLine("Something wrong with image data");
							}
						});
					}
					catch (System.Exception e)
					{
						Console.WriteLine("Error downloading image {0} ", e.Message);
						accountImage.Visibility = ViewStates.Invisible;
					}
				}), new AdvanchedWebClient.WebResponseEventHandler((sender, args) =>
				{
					accountImage.Visibility = ViewStates.Invisible;
				}), false, true, url);
			}
			else
			{
				accountImage.Visibility = ViewStates.Invisible;
			}

			//Loading in every menuItem
			foreach (var item in menu)
			{
				// Each item becomes a row, divider or separator view as chosen by GetItemViewType.
				View menuItem = GetMenuItem(item, menuList, context);
				menuItem.SetBackgroundColor(AppConfig.Current.GetMenuBgColorRGB());
				if (menuItem != null)
				{
					menuItem.Tag = tag++;
					menuList.AddView(menuItem);
					// Dispose releases only the managed wrapper; the view stays in menuList.
					menuItem.Dispose();
					menuItem = null;
				}
			}
		}

		#region old BaseListAdapter methods
		/// <summary>
		/// Scaling to one pixel with filtering blends the bitmap into a single colour, returned as
		/// an ARGB int.
		/// </summary>
		public static int GetDominantColor(Bitmap bitmap)
		{
			using (Bitmap newBitmap = Bitmap.CreateScaledBitmap(bitmap, 1, 1, true))
			{
				return newBitmap.GetPixel(0, 0);
			}
		}
		#endregion

		/// <summary>
		/// Returns a larger bitmap with the source centred and the border filled with the source's
		/// colour at (1, 1), so the source must be at least 2 by 2: 100x100 with 30 and 30 gives
		/// 160x160.
		/// </summary>
		public static Bitmap padBitmap(Bitmap Src, int padding_x, int padding_y)
		{
			/*
			 * This method adds padding to an image by creating a bitmap with the same size as the original, but with
			 * added padding. Padding must be given for the x and y axis separately to fill the shape correctly.
			 */
			Bitmap Dest = Bitmap.CreateBitmap(Src.Width + padding_x * 2, Src.Height + padding_y * 2, Bitmap.Config.Argb8888);

			Canvas canvas = new Canvas(Dest);
			int color = Src.GetPixel(1, 1);
			canvas.DrawColor(new Color(color));

			canvas.DrawBitmap(Src, padding_x, padding_y, null);
			return Dest;
		}

		/// <summary>
		/// Draws a white rounded rectangle, then draws the bitmap with SrcIn so it keeps only the
		/// pixels inside the rounded shape; pixels gives the corner radius.
		/// </summary>
		public static Bitmap GetRoundedCornerBitmap(Bitmap bitmap, int pixels)
		{
			Bitmap output = Bitmap.CreateBitmap(bitmap.Width, bitmap.Height, Bitmap.Config.Argb8888);
			Canvas canvas = new Canvas(output);
			Paint paint = new Paint();
			Rect rect = new Rect(0, 0, bitmap.Width, bitmap.Height);
			RectF rectF = new RectF(rect);
			float roundPx = pixels;
			paint.AntiAlias = true;
			// A transparent background, so the SrcIn mask keeps the bitmap inside the rounded corners only.
			canvas.DrawARGB(0, 0, 0, 0);
			paint.Color = Color.White;
			canvas.DrawRoundRect(rectF, roundPx, roundPx, paint);
			paint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
			canvas.DrawBitmap(bitmap, rect, rect, paint);
			return output;
		}

		/// <summary>
		/// Inflates the layout for the item's type, then fills plain items with their icon and
		/// title; separators and dividers need no data.
		/// </summary>
		private static View GetMenuItem(MenuItem menuItem, ViewGroup menuContainer, Activity activity)
		{
			int itemType = GetItemViewType(menuItem);
			View view = null;
			switch (itemType)
			{
				case TYPE_SEPARATOR:
					if (activity.LayoutInflater.Inflate(Resource.Layout.menu_main_item_separator, menuContainer, false) is LinearLayout menuSeperatorHolder) view = menuSeperatorHolder;
					break;
				case TYPE_DIVIDER:
					if (activity.LayoutInflater.Inflate(Resource.Layout.menu_main_item_divider, menuContainer, false) is LinearLayout menuDividerHolder)
					{
						view = menuDividerHolder;
						LinearLayout.LayoutParams l = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
						// Dividers are indented 10px from the left.
						l.SetMargins(10, 0, 0, 0);
						view.LayoutParameters = l;
					}
					break;
				default:
					view = activity.LayoutInflater.Inflate(Resource.Layout.menu_main_item_item, menuContainer, false) as LinearLayout;
					if (view != null)
					{
						view.SetBackgroundColor(AppConfig.Current.GetMenuBgColorRGB());
						// Removing before adding keeps a single click handler on the row.
						view.Click -= MenuItemClick;
						view.Click += MenuItemClick;
					}
					break;
			}

			switch (itemType)
			{
				case TYPE_ITEM:
					ImageView image = null;
					TextView title = null;
					if (view != null)
					{
						image = view.FindViewById(Resource.Id.menu_icon) as ImageView;
						title = view.FindViewById(Resource.Id.menu_title) as TextView;
					}
					if (image != null)
					{
						image.SetImageResource(GetResourceIconForItem((MenuNavigationItem)menuItem));
						// Menu icons are drawn at half opacity.
						image.Alpha = 0.5f;
						image.Dispose();
					}
					if (title != null)
					{
						title.Text = ((MenuNavigationItem)menuItem).Title;
						title.Dispose();
					}
					break;
				case TYPE_DIVIDER:
					break;
				case TYPE_SEPARATOR:
					break;
			}
			return view;
		}

		// get the icon to show, has some fallback functionality
		private static int GetResourceIconForItem(MenuNavigationItem item)
		{
			int resource = Resource.Drawable.logo;

			if (item == null)
			{
				return resource;
			}

			// The icon name is used as a drawable name without its ".png" ending: "calendar.png"
			// is looked up as "calendar"; GetIdentifier returns 0 when nothing matches.
			var identifier = Android.App.Application.Context.Resources.GetIdentifier(item.Icon.Replace(".png", ""), "drawable", Android.App.Application.Context.PackageName);

			if (identifier > 0)
			{
				resource = identifier;
			}

			return resource;
		}

		#region MenuItemHelpers
		/// <summary>
		/// Dividers and separators are checked by type; every other item is a navigation item.
		/// </summary>
		public static int GetItemViewType(MenuItem item)
		{
			if (item is MenuDivider)
			{
				return TYPE_DIVIDER;
			}
			if (item is MenuSeperator)
			{
				return TYPE_SEPARATOR;
			}
			return TYPE_ITEM;
		}

		/// <summary>
		/// Maps the clicked row's item to a target activity, adds the extras it needs, queues the
		/// intent and closes the drawer so DrawerClosed starts it.
		/// </summary>
		private static void MenuItemClick(object sender, EventArgs e)
		{
			View senderView = (View)sender;
			MenuNavigationItem item = null;
			if (menu == null) menu = GetMenu();

			// The row's Tag is its index in the static menu, so this relies on the cache still
			// matching the rows on screen.
			if (senderView != null && menu[(int)senderView.Tag] != null)
			{
				item = menu[(int)senderView.Tag] as MenuNavigationItem;
			}

			var account = AccountManager.GetActiveAccount();
			var practice = account.GetPractice();

			if (item == null) return;

			Intent intent = new Intent();
			
			//to switch the contact with the contactlocations if these are filled

			var activityToReturnTo = item.Screen.ToString();
			// A practice with exactly one location goes straight to that location's
			// ContactLocation page; zero or several keep the Contact screen.
			if (activityToReturnTo == "Contact")
			{
				if (practice != null && practice.HasLocations())
				{
					var practiceLocations = practice.GetLocations();
					if (practiceLocations.Count == 1)
					{
						activityToReturnTo = typeof(ContactLocation).Name;
						intent.PutExtra("location", practiceLocations[0].Id);
					}
				}
			}

			if (activityToReturnTo == "Appointments" && account.IsPractitioner)
			{
				activityToReturnTo = typeof(PractitionerAppointments).Name;
			}

			// Program info and week program both open EExerciseWeb, in different read modes;
			// without an active program the id is -1.
			if (activityToReturnTo == "ProgramInfo")
			{
				if (AppConfig.Current.GetMelteNia ()) {
					// With this configuration flag, a missing active program is filled with the
					// first upcoming active program, and the choice is kept in the static field.
					if (ActiveProgram?.Program == null) ActiveProgram = new EExerciseActiveProgramContainer(EExerciseManager.GetUpcomingActive(account).FirstOrDefault());
				}
				intent.PutExtra("showInfo", (int)ReadMode.TipsAdvice);
				intent.PutExtra("id", ActiveProgram?.Program?.Id ?? -1);
				intent.PutExtra("subId", -1);

				activityToReturnTo = typeof(EExerciseWeb).Name;
			}

			if (activityToReturnTo == "WeekProgram")
			{
				if (AppConfig.Current.GetMelteNia())
				{
					if (ActiveProgram?.Program == null) ActiveProgram = new EExerciseActiveProgramContainer(EExerciseManager.GetUpcomingActive(account).FirstOrDefault());
				}
				intent.PutExtra("showInfo", (int)ReadMode.EExercise);
				intent.PutExtra("id", ActiveProgram?.Program?.Id ?? -1);
				activityToReturnTo = typeof(EExerciseWeb).Name;
			}

			// Names are resolved as the assembly name plus "." plus the screen name, so targets
			// must live in that namespace; unknown names leave the drawer open and do nothing.
			Type resource = Type.GetType(typeof(BaseActivity).Assembly.GetName().Name + "." + activityToReturnTo);
			if (resource == null) return;

			// ClearTop brings back an existing target instance and removes the screens above it;
			// navigatedFromMenu turns the target's menu button back into the menu toggle.
			intent.SetFlags(ActivityFlags.ClearTop);
			intent.SetClass(Android.App.Application.Context, resource);
			intent.PutExtra("navigatedFromMenu", true);

			menuIntentAfterClosed = intent;
			((BaseActivity)senderView.Context)._slidingLayout.Close();
		}
		#endregion
		#region dialog methods

		/// <summary>
		/// One-button variant with no action on OK.
		/// </summary>
		public void ShowSimpleAlert(string title, string description, string okbutton) => ShowSimpleAlert(title, description, okbutton, null, null);

		public void ShowSimpleAlert(string title, string description, string okbutton, string cancelbutton, System.Action okAction)
		{
			var builder = new AlertDialog.Builder(this);
			builder.SetMessage(description).SetPositiveButton(okbutton, delegate (object sender, DialogClickEventArgs e)
			{
				if (okAction != null)
					okAction();
			});
			// The cancel button, and cancelling by tapping outside or pressing back, exist only
			// when cancel text is given.
			if (!string.IsNullOrWhiteSpace(cancelbutton))
			{
				builder.SetNegativeButton(cancelbutton, delegate (object sender, DialogClickEventArgs e)
				{
				});
				builder.SetCancelable(true);
			}
			builder.Create().Show();
		}

		/// <summary>
		/// Returns true only when Google Play Services reports success; resolvable problems are
		/// logged with their error text, and every other result returns false.
		/// </summary>
		private bool IsGooglePlayServicesInstalled()
		{
			int queryResult = GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
			if (queryResult == ConnectionResult.Success)
			{
				Log.Info("MainActivity", "Google Play Services is installed on this device.");
				return true;
			}

			if (GoogleApiAvailability.Instance.IsUserResolvableError(queryResult))
			{
				string errorString = GoogleApiAvailability.Instance.GetErrorString(queryResult);
				Log.Error("MainActivity",
						  "There is a problem with Google Play Services on this device: {0} - {1}",
						  queryResult, errorString);
			}

			return false;
		}
		#endregion
	}
}
