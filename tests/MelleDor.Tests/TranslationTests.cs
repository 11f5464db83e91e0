using LorroTiaLocalization;
using Xunit;

namespace MelleDor.Tests
{
	public class TranslationTests
	{
		[Fact]
		public void TranslatesAKeyFromTheResources()
		{
			// TranslationManager is called statically and its culture persists, so each test sets
			// it first.
			TranslationManager.SetCulture("nl-NL");
			Assert.Equal("Frequently asked questions", TranslationManager.Translate("Menu FAQ"));
			Assert.Equal("nl-NL", TranslationManager.GetCulture().Name);
		}

		[Fact]
		public void UnknownKeyComesBackUnchanged()
		{
			TranslationManager.SetCulture("nl-NL");
			Assert.Equal("No such key here", TranslationManager.Translate("No such key here"));
		}

		[Fact]
		public void UnknownCultureFallsBackToEnglish()
		{
			// An invalid name falls back to "en", and keys then give the English text.
			TranslationManager.SetCulture("not a culture!");
			Assert.Equal("en", TranslationManager.GetCulture().Name);
			Assert.Equal("Log in", TranslationManager.Translate("Login Login"));
		}
	}
}
