using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Android.StandIn;
using Com.Miritia.Pdf;
using MelleDor.Core.Pages;
using MiriTia.Core;
using MiriTia.Core.Camera;
using Xunit;

namespace MelleDor.Tests
{
	public class FormTests : IDisposable
	{
		readonly AppFixture app = new AppFixture();

		public void Dispose() => app.Dispose();

		void Home(Core.Model.Account account)
		{
			app.SignedIn(account);
			app.Start();
			app.EnterPin("1234");
		}

		/// <summary>Taps the item of the list whose shown line holds the text.</summary>
		void TapItem(string list, string text)
		{
			app.Do($"tap {list} " + Regex.Match(app.Show(), @"\[(\d+)\] [^\n]*" + Regex.Escape(text)).Groups[1].Value);
		}

		[Fact]
		public void TheFaqListsTheItemsAndOpensOne()
		{
			Home(ServerFixture.Client());
			app.Do("menu");
			app.Do("tap " + Regex.Match(app.Show(), "(menu_title \\d+)  TextView  \"Frequently asked questions\"").Groups[1].Value);
			Assert.Equal("FAQ", app.Screen);
			Assert.Contains("[2] Hoe verzet ik een afspraak?", app.Show());

			app.Do("tap listview 2");
			Assert.Equal("FAQDetail", app.Screen);
			Assert.Contains("webview  WebView  html \"Open de afspraak en kies 'Verzetten'.\"", app.Show());
		}

		[Fact]
		public void ThePublicFaqOpensFromTheLoginScreen()
		{
			app.Start();
			app.Do("tap HeaderSecondaryNavigationButton");

			lock (app.Api.Server.SyncRoot) Assert.Contains(app.Api.Server.Requests, r => r.StartsWith("GET /faq/public"));
			Assert.Equal("FAQ", app.Screen);
		}

		[Fact]
		public void TheFaqListIsFilledOnTheUiThread()
		{
			app.Start();
			var onUiThread = new List<bool>();
			lock (app.Api.Server.SyncRoot)
			{
				// The server answers the page's request once the lock is let go, so the listener sees every change.
				var page = Phone.Invoke(() =>
				{
					Xamarin.Forms.Forms.Init(Phone.Top, null);
					return new FAQPage(true);
				});
				page.Items.CollectionChanged += (sender, e) => { lock (onUiThread) onUiThread.Add(Phone.IsUiThread); };
			}
			Phone.RunUntilIdle();

			lock (onUiThread)
			{
				Assert.NotEmpty(onUiThread);
				Assert.All(onUiThread, Assert.True);
			}
		}

		[Fact]
		public void AVideoAppointmentOpensTheFaqOnItsTopic()
		{
			Home(ServerFixture.Client());
			TapItem("genericListView", "| 14:00");
			app.Do("tap text_address_Layout");

			Assert.Equal("FAQDetail", app.Screen);
			Assert.Contains("\"Hoe werkt videobellen?\"", app.Show());
		}

		[Fact]
		public void AQuestionnaireOfTheListIsFilledInAndSent()
		{
			Home(ServerFixture.Client());
			TapItem("genericListView", "Intakevragenlijst");
			var list = app.Show();
			Assert.Contains("[1] Intakevragenlijst", list);
			Assert.DoesNotContain("Tevredenheidsonderzoek", list);

			app.Do("tap listView 1");
			Assert.Equal("BriteraFormsDetail", app.Screen);
			app.Do("type q1 Pijn in de onderrug");
			app.Do("check q2_1");
			app.Do("check q3_1");
			app.Do("tap sendButton");
			Assert.Contains("message: The message has been sent.", app.Show());

			var answers = app.Api.Item("form_answers", 1);
			lock (app.Api.Server.SyncRoot)
			{
				Assert.Equal(1, (int)answers["form_id"]);
				Assert.Equal("{\"q1\":\"Pijn in de onderrug\",\"q2\":\"6 weken tot 3 maanden\",\"q3\":\"Nee\"}", answers["answers"].ToJsonString());
			}
		}

		[Fact]
		public void AFormIsOnlyItsOwnersAndTakesOnlyItsChoices()
		{
			var forms = new FormsService(app.SignedIn(ServerFixture.Client()));
			Assert.Null(forms.LoadForm(99).Result);
			Assert.False(forms.SendAnswers(1, new Dictionary<string, object> { ["q2"] = "Altijd" }).Result);
			Assert.False(forms.SendAnswers(1, new Dictionary<string, object> { ["q9"] = "Ja" }).Result);
			Assert.Null(new FormsService(ServerFixture.Practitioner()).LoadForm(1).Result);
			lock (app.Api.Server.SyncRoot) Assert.Null(app.Api.Server.Data["form_answers"]);
		}

		[Fact]
		public void ADocumentScanStopsAtTheLicenceRefusal()
		{
			Home(ServerFixture.Client());
			TapItem("genericListView", "Scan document");
			app.Do("tap scanButton");

			Assert.Contains("message: MiriTia ScanFlow: the licence key is not valid for nl.melledor.app", app.Show());
			Assert.False(MiriTia.Sdk.ScanFlow.Initialised);
		}

		[Fact]
		public void AScannerThatCannotOpenFailsTheScanInsteadOfLeavingItWaiting()
		{
			Home(ServerFixture.Client());
			TapItem("genericListView", "Scan document");
			var scan = Android.StandIn.Phone.Invoke(() => ((DocumentScan)Android.StandIn.Phone.Top).StartScanning());

			var error = Assert.ThrowsAny<AggregateException>(() => scan.Wait(TimeSpan.FromSeconds(5)));
			Assert.Contains("call ScanFlow.init with a valid licence key first", error.InnerException.Message);
		}

		[Fact]
		public void TheBindingsReturnWhatTheJavaSideHolds()
		{
			var a4 = new PDFSize(595.0, 842.0);
			Assert.Equal((595.0, 842.0), (a4.Width, a4.Height));
			Assert.Equal(new[] { "AUTO", "OFF", "ON" }, FlashMode.Values().Select(m => m.Name()));
			Assert.Equal(new[] { "NONE", "COLOR", "BLACK_WHITE", "MONOCHROME", "PHOTO" }, FilterType.Values().Select(f => f.Name()));
			Assert.Equal(4, FilterType.Photo.Code);
			Assert.Same(FilterType.ValueOf("COLOR"), FilterType.Color);
			Assert.Throws<Java.Lang.RuntimeException>(() => FlashMode.ValueOf("TORCH"));
		}
	}
}
