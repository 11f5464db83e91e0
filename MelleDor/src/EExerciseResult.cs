/*
 * Shows the results of one exercise program in a Xamarin.Forms page hosted as a fragment. OnCreate
 * reads the program id, type and title from the launching intent and closes the screen when no id
 * was passed. Otherwise it builds the page, colours its header to match the activity, places the
 * page's fragment in page_container and then hands the page its program details.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Webkit;
using MelleDor.BL;
using MelleDor.BL.Managers;
using MelleDor.Core;
using MelleDor.Core.Pages;
using MelleDor.Core.Model;
using MelleDor.Core.Utils;
using MelleDor.Core.Utils.Web;
using MelleDor.Helpers;
using MelleDor.XForms;
using LorroTiaLocalization;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;

namespace MelleDor
{
	[Activity(Label = "Result title", ConfigurationChanges =ConfigChanges.Orientation|ConfigChanges.Keyboard|ConfigChanges.KeyboardHidden, Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
	[Security(Level = AccessLevel.PR2)]
	[Menu(MenuVisible = true, MenuIsBack = true)]
	[XamarinForms(Init = true)]
	public class EExerciseResult : BasePracticeActivity
	{
		private View _content;
		/// <summary>
		/// Static, so other code can reach the current page. Each OnCreate that gets past the id
		/// check replaces it.
		/// </summary>
		public static EExerciseResultsPage ResultsPage;
		private static AndroidX.Fragment.App.Fragment ResultPageFragment = null;
		private int programId;
		private String programTitle;
		private String programType;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.exercise_results);
			_content = GetContentView();

			InitializeHeaderTitle();

			programId = this.Intent.GetIntExtra("program", 0);
			programType = this.Intent.GetStringExtra("type");
			programTitle = this.Intent.GetStringExtra("title");

			// GetIntExtra returns the default 0 when the extra is absent, so a missing id and an
			// id of 0 both close the screen before any page is built.
			if (programId == 0)
			{
				Finish();
				return;
			}

			// A title that is null, empty or only whitespace is replaced by a translated default,
			// so the page always gets text to show.
			if (String.IsNullOrWhiteSpace(programTitle))
			{
				programTitle = TranslationManager.Translate("Program title");
			}


			ResultsPage = new EExerciseResultsPage();
			var color = HeaderBackgroundColor.ToColor();
			ResultsPage.SetHeaderColor(color);
			ResultPageFragment = ResultsPage.CreateSupportFragment(this);

			var fragmentManager = this.GetFragmentManager();
			var fragmentTransaction = fragmentManager.BeginTransaction();
			fragmentTransaction.Replace(Resource.Id.page_container, ResultPageFragment);
			fragmentTransaction.Commit();

			// The page gets its program details only after its fragment has been committed to the
			// container.
			ResultsPage.Init(programId, programType, programTitle);
			HideProgress();
		}

	}
}
