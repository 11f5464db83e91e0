using Xunit;

namespace MelleDor.Tests
{
	public class StartTests : System.IDisposable
	{
		/// <summary>
		/// xUnit builds a new class instance per test, so each test gets its own AppFixture and
		/// disposes it afterwards.
		/// </summary>
		readonly AppFixture app = new AppFixture();

		public void Dispose() => app.Dispose();

		[Fact]
		public void WithoutAnAccountTheLoginScreenShows()
		{
			Assert.Contains("== Login", app.Start());
		}

		[Fact]
		public void TheMenuKeyOnAScreenWithoutMenuDoesNothing()
		{
			app.Start();
			// Login has no menu, so this key must leave the screen unchanged.
			app.Do("menu");
			Assert.Equal("Login", app.Screen);
		}

		[Fact]
		public void AStoredAccountWithAPinIsLocked()
		{
			app.SignedIn(ServerFixture.Client());
			app.Start();
			Assert.Equal("PincodeEnter", app.Screen);

			app.EnterPin("1234");
			Assert.Equal("AccountHome", app.Screen);
			Assert.Contains("Rugoefeningen", app.Show());
		}

		[Fact]
		public void TheMenuOpensAScreen()
		{
			app.SignedIn(ServerFixture.Client());
			app.Start();
			app.EnterPin("1234");
			app.Do("menu");
			Assert.Contains("menu_title 12  TextView  \"About the app\"", app.Show());

			app.Do("tap menu_title 12");
			Assert.Equal("AboutApp", app.Screen);
		}

		[Fact]
		public void EachRoleOpensOnlyItsOwnScreens()
		{
			app.SignedIn(ServerFixture.Client());
			app.Start();
			app.EnterPin("1234");
			app.Open(typeof(DocumentScan));
			Assert.Equal("DocumentScan", app.Screen);
			// PractitionerSettings is not open to a client, so the app stays on AccountHome rather
			// than switching screens.
			app.Open(typeof(PractitionerSettings));
			Assert.Equal("AccountHome", app.Screen);
		}

		[Fact]
		public void APractitionerIsSentBackFromAPatientScreen()
		{
			app.SignedIn(ServerFixture.Practitioner());
			app.Start();
			app.EnterPin("1234");
			app.Open(typeof(DocumentScan));
			Assert.Equal("AccountHome", app.Screen);
		}
	}
}
