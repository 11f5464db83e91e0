/*
 * Shows a practice's news items in a list and opens a tapped item's link in the in-app browser.
 * OnStart loads the account and practice and fills the list once. It then creates a
 * SyncDataManager whose Completed event calls UpdateScreenData again. OnResume starts a news sync
 * unless the lock screen is open. The adapter and UpdateScreenData share one list instance, so
 * refreshing means replacing that list's contents and invalidating the adapter.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using MelleDor.Adapters;
using MelleDor.Core;
using MelleDor.Core.Model;
using Newtonsoft.Json;
using LorroTiaLocalization;
using Android.Graphics.Drawables;
using MelleDor.Core.BusinessLayer;
using MelleDor.Core.Interfaces;
using LogPriority = Android.Util.LogPriority;

namespace MelleDor
{
	[Activity(Label = "Practice news", ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize | global::Android.Content.PM.ConfigChanges.ScreenLayout | global::Android.Content.PM.ConfigChanges.KeyboardHidden,
		Icon = "@drawable/icon", Theme = "@style/Theme.MyTheme")]
	[Security(Level = AccessLevel.PracticeNews)]
	[MenuAttribute(MenuVisible = true)]
	public class News : BasePracticeActivity
	{
		/// <summary>
		/// The list view and adapter are created in OnCreate and disposed in OnDestroy.
		/// </summary>
		ListView listView;
		/// <summary>
		/// Shared with the adapter by reference, so it is cleared and refilled in place rather than
		/// reassigned.
		/// </summary>
		List<NewsItem3> list = new List<NewsItem3>();
		Account account;
		Practice practice;
		SyncDataManager sync;
		NewsItemAdapter adapter;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			SetContentView(Resource.Layout.news);
			View _content = this.GetContentView();

			InitializeHeaderTitle(false);

			listView = (ListView)_content.FindViewById(Resource.Id.lstNews);
			adapter = new NewsItemAdapter(this, list);

			listView.Divider = null;
            listView.DividerHeight = 1;
			listView.Adapter = adapter;
			listView.ChoiceMode = ChoiceMode.Single;
			listView.ItemClick += (sender, e) =>
				{
					// ElementAtOrDefault returns null for a position outside the list, so a click
					// that arrives after the list shrank is ignored.
					if (list.ElementAtOrDefault(e.Position) == null)
						return;

					var news = list[(e.Position)];
					// Items without a URL do nothing when tapped.
					var url = news?.GetUrl();
					if(url != null)
					{
						System.Console.WriteLine("ITEM CLICKED" + url);
						var browser = new Intent();
						browser.SetClass(this, typeof(Browser));
						// The browser activity receives the absolute URI as a string, plus a flag
						// marking the launch as coming from here.
						browser.PutExtra("url", url.AbsoluteUri);
						browser.PutExtra("fromHome", true);
						StartActivity(browser);
					}
				};
		}

		protected override void OnStart()
		{
			base.OnStart();
			account = this.GetAccount();
			practice = account.GetPractice();
			InitializePracticeData(account, practice);
			// First fill comes from the cached client, before any sync has finished.
			UpdateScreenData(null, null);

			sync = new SyncDataManager(account);
			// Each later sync completion refetches and redraws the list through the same method.
			sync.Completed += UpdateScreenData;
		}

		protected override void OnResume()
		{
			base.OnResume();
			if (lockscreenOpen) { return; }

			// Skipped when OnStart has not yet created the manager, and skipped while the lock
			// screen is open.
			if (sync != null) { sync.Sync(Core.SyncFlags.NewsItems, new TimeSpan(0, 5, 0)); }
		}

		protected async void UpdateScreenData(object sender, System.ComponentModel.RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
		{
			var client = new CachedDataClient();
			// The fetch is awaited off the UI thread; only the list update below is moved back
			// onto it.
			List<NewsItem3> data = await client.Fetch<List<NewsItem3>>($"{Webservice.BaseUrlV1}/news", 5);
		
			RunOnUiThread(() =>
			{
				// The activity may close while the fetch runs, so its views are left alone in that
				// case.
				if (IsFinishing)
					return;
		
				try
				{
					if (data == null)
					{
						// An empty response becomes one placeholder item dated now, so the list
						// never renders blank.
						data = new List<NewsItem3>
							{
								new NewsItem3()
								{
									Title = "Er zijn geen praktijkberichten.",
									Text = "Er zijn geen praktijkberichten.",
									Date = DateTime.Now
								}
							};
					}
		
					list.Clear();
					list.AddRange(data);
					InvalidateAdapter(adapter);
				}
				catch (ArgumentNullException)
				{
		
					global::Android.Util.Log.WriteLine(LogPriority.Debug, "[LorroTia]",
						"Data is NULL in UpdateScreenData");
				}
			});
		}

		protected override void OnDestroy()
		{
			var disposables = new List<IDisposable>();
			// Entries that are still null, for example if OnCreate did not finish, are skipped by
			// the loop below.
			disposables.Add(adapter);
			disposables.Add(listView);

			foreach (var disposable in disposables)
			{
				if (disposable != null)
					disposable.Dispose();
			}

			base.OnDestroy();
		}

	}
}
