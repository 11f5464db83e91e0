using System;
using System.Linq;
using MelleDor.BL.Managers;
using MelleDor.Core;
using Xunit;

namespace MelleDor.Tests
{
	public class LoginTests : IDisposable
	{
		readonly AppFixture app = new AppFixture();

		public void Dispose() => app.Dispose();

		void LoginWith(string birthDate, string code, bool terms = true)
		{
			if (birthDate != null)
			{
				app.Do("tap birthday");
				app.Do("date " + birthDate);
			}
			app.Do("type verificationCode " + code);
			if (terms)
			{
				app.Do("check view_login_lblterms");
			}
		}

		void SetPin(string pin)
		{
			foreach (var digit in pin + pin)
			{
				app.Do("tap button" + digit);
			}
		}

		[Fact]
		public void APatientLogsInWithBirthDateCodeAndTerms()
		{
			app.Start();
			LoginWith("1980-04-12", "123456");
			app.Do("tap btnLogin");

			Assert.Equal("PincodeSet", app.Screen);
			var account = AccountManager.GetActiveAccount();
			Assert.Equal(101, account.Id);
			Assert.Equal(1, account.PracticeId);
			Assert.Equal("12-04-1980", account.Birthday);
			Assert.Equal("Fysiotherapie De Linde", account.GetPractice().Name);
		}

		[Fact]
		public void LoginRefusesAMissingBirthDateUntickedTermsAndAWrongCode()
		{
			app.Start();
			LoginWith(null, "123456");
			Assert.Contains("The date of birth is incorrect.", app.Do("tap btnLogin"));

			app.Do("check view_login_lblterms");
			LoginWith("1980-04-12", "123456", terms: false);
			Assert.Contains("Please accept the terms and conditions.", app.Do("tap btnLogin"));

			app.Do("check view_login_lblterms");
			app.Do("type verificationCode 999999");
			Assert.Contains("The login details are unknown.", app.Do("tap btnLogin"));
			Assert.Equal("Login", app.Screen);
			Assert.Null(AccountManager.GetActiveAccount());
		}

		[Fact]
		public void APatientLogsInWithEmailAndCode()
		{
			app.Start();
			app.Open(typeof(LoginWithEmail));
			app.Do("type editText2 anna@example.com");
			app.Do("type editText1 123456");
			app.Do("tap login");

			Assert.Equal(101, AccountManager.GetActiveAccount().Id);
			Assert.Equal("12-04-1980", AccountManager.GetActiveAccount().Birthday);
		}

		[Fact]
		public void ACodeIsRequestedByBirthDateAndMobile()
		{
			app.Start();
			app.Do("tap btn_call");
			Assert.Equal("RequestVerificationCode", app.Screen);
			app.Do("type activateDate 12-04-1980");
			app.Do("type activatePhonenumber 06-12345678");
			app.Do("tap nextBtn");

			Assert.NotEqual("123456", app.UserValue(101, "code"));
			LoginAfterRequest(app.UserValue(101, "code"));
		}

		void LoginAfterRequest(string code)
		{
			app.Do("back");
			app.Open(typeof(Login));
			LoginWith("1980-04-12", code);
			app.Do("tap btnLogin");
			Assert.Equal("PincodeSet", app.Screen);
		}

		[Fact]
		public void TheEmailVariantLogsInWithARequestedCode()
		{
			AppConfig.Current = ServerFixture.Config();
			AppConfig.Current.MelteNia = true;
			app.Open(typeof(Home));
			app.Do("tap lost");
			app.Do("type editText2 anna@example.com");
			app.Do("type editText1 0612345678");
			app.Do("tap btnLogin");

			Assert.NotEqual("123456", app.UserValue(101, "code"));
			app.Do("type editText3 " + app.UserValue(101, "code"));
			app.Do("tap button2");
			Assert.Equal("PincodeSet", app.Screen);
		}

		[Fact]
		public void APinIsSetTwiceAndAMismatchIsRefused()
		{
			app.Start();
			LoginWith("1980-04-12", "123456");
			app.Do("tap btnLogin");
			var answers = string.Concat("24681357".Select(digit => app.Do("tap button" + digit)));
			Assert.Contains("The PINs are not equal.", answers);
			Assert.False(Pincode.IsSet());

			foreach (var key in new[] { "Backspace", "Backspace", "Backspace", "Backspace", "2", "4", "6", "8" })
			{
				app.Do("tap button" + key);
			}
			Assert.True(Pincode.IsEqual("2468"));
		}

		[Fact]
		public void AWrongPinCountsAFailureAndTheRightOneUnlocks()
		{
			app.SignedIn(ServerFixture.Client());
			app.Start();
			app.EnterPin("9999");
			Assert.Equal(1, Pincode.Failures());
			Assert.Equal("PincodeEnter", app.Screen);

			app.EnterPin("1234");
			Assert.Equal(0, Pincode.Failures());
			Assert.Equal("AccountHome", app.Screen);
		}

		[Fact]
		public void ALostPinByMobileAndEmailIsReplacedAfterUnlocking()
		{
			// The first account added unlocks, not the practitioner added after it.
			var client = app.SignedIn(ServerFixture.Client());
			app.SignedIn(ServerFixture.Practitioner());
			AccountManager.SetActiveAccount(client);
			app.Start();
			app.Open(typeof(PincodeLostMobileEmail));
			app.Do("tap next");
			app.Do("type email anna@example.com");
			app.Do("type mobileNumber_input 0612345678");
			app.Do("tap button_request");
			Assert.True(Pincode.IsLost());

			app.Start();
			Assert.Equal("UnlockApp", app.Screen);
			app.Do("type verificationCode " + app.UserValue(101, "code"));
			app.Do("tap next");
			Assert.Equal("PincodeSet", app.Screen);
			Assert.False(Pincode.IsLost());
			SetPin("1357");
			Assert.True(Pincode.IsEqual("1357"));
		}

		[Fact]
		public void UnlockingWithoutABirthDateOpensOneDatePickerAfterComingBack()
		{
			var account = ServerFixture.Client();
			account.Birthday = "";
			app.SignedIn(account);
			Pincode.SetLost(true);
			app.Start();
			Assert.Equal("UnlockApp", app.Screen);
			app.Do("tap date_display");
			app.Do("date 1980-04-12");
			app.Do("home");
			app.Do("resume");
			Assert.Contains("date_display  TextView  \"12-04-1980\"", app.Show());

			app.Do("tap date_display");
			app.Do("date 1980-04-12");
			Assert.DoesNotContain("DatePickerDialog", app.Show());
		}

		[Fact]
		public void ALostPinIsRequestedByMobileAndBirthDate()
		{
			app.SignedIn(ServerFixture.Client());
			app.Start();
			app.Open(typeof(PincodeLostMobileBirthdate));
			app.Do("tap next");
			app.Do("type email 12-04-1980");
			app.Do("type mobileNumber_input 0612345678");
			app.Do("tap button_request");

			Assert.True(Pincode.IsLost());
			Assert.NotEqual("123456", app.UserValue(101, "code"));
		}

		[Fact]
		public void ALostPinByBsnNeedsAValidNumber()
		{
			app.SignedIn(ServerFixture.Client());
			app.Start();
			app.Open(typeof(PincodeLost));
			app.Do("tap pincodelost_btn_request");
			app.Do("type subtitle_bsn_input 111222334");
			app.Do("type subtitle_mobile_input 0612345678");
			app.Do("tap pincode_end_btn_request");
			Assert.False(Pincode.IsLost());

			app.Do("type subtitle_bsn_input 111222333");
			app.Do("tap pincode_end_btn_request");
			Assert.True(Pincode.IsLost());
		}

		[Fact]
		public void ChangedTermsAreReadAndAccepted()
		{
			app.SignedIn(ServerFixture.Client(), termsAccepted: 0);
			app.Start();
			app.EnterPin("1234");
			Assert.Equal("Terms", app.Screen);
			Assert.Contains("termView  WebView  html", app.Show());

			app.Do("tap okMail");
			Assert.Equal("AccountHome", app.Screen);
			Assert.Equal(AppTextManager.Get("terms").Timestamp, AccountManager.GetActiveAccount().TermsAcceptedTimestamp);
		}

		[Fact]
		public void AccountsAreSwitchedAndOneIsAdded()
		{
			app.SignedIn(ServerFixture.Practitioner());
			app.SignedIn(ServerFixture.Client());
			app.Start();
			app.EnterPin("1234");
			app.Open(typeof(Accounts));
			app.Do("tap account_name");
			Assert.Equal("AccountHome", app.Screen);
			Assert.Equal(7, AccountManager.GetActiveAccount().Id);

			app.Open(typeof(Accounts));
			app.Do("tap btn_new_account");
			Assert.Equal("LoginWithCode", app.Screen);
		}
	}
}
