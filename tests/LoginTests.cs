/*
 * These tests exercise the login form through harness commands. They read back the screen text,
 * the current dialog and what DiskCache holds: the login response, saved settings, the chosen
 * environment and the decode data. Each test starts its own Harness and disposes it at the end.
 */
using System;
using System.IO;
using System.Linq;
using AndroidStandIn;
using IXBENO.Mobile;
using IXBENO.Mobile.Service.Models.DecodeCache;
using Xunit;

namespace IXBENO.Tests
{
	public class LoginTests
	{
		[Fact]
		public void TheRightPasswordReachesTheMenu()
		{
			using (var h = new Harness())
			{
				h.Launch();
				// Login returns the screen text, in which the menu's View Appraisals button
				// appears once the login has succeeded.
				var screen = h.Login();
				Assert.Contains("AppraisalList \"View Appraisals\"", screen);
				Assert.Equal(Harness.User, DiskCache.LoginResponseCache.Content.UserName);
			}
		}

		[Fact]
		public void AWrongOrEmptyPasswordShowsLoginFailedAndStaysOnTheForm()
		{
			using (var h = new Harness())
			{
				h.Launch();
				// The empty and the wrong password both go through the same form, one after the
				// other.
				foreach (var password in new[] { "", "Wrong#9" })
				{
					// The password is quoted so an empty one is still passed as an argument to
					// type.
					h.Do("wait txtUserName", "type txtUserName " + Harness.User, "type txtPassword \"" + password + "\"", "tap btnLogin", "wait Login Failed");
					Assert.Equal("The email address or password is incorrect.", Phone.CurrentDialog.Message);
					var screen = h.Do("answer Ok");
					Assert.Contains("btnLogin Button", screen);
					// A failed attempt leaves no login response cached.
					Assert.Null(DiskCache.LoginResponseCache.Content);
				}
			}
		}

		[Fact]
		public void RememberMeLogsTheUserInAfterARestart()
		{
			using (var h = new Harness())
			{
				h.Launch();
				// chkRememberMe is ticked before logging in, so the restart below goes straight to
				// the appraisals.
				h.Do("wait txtUserName", "type txtUserName " + Harness.User, "type txtPassword " + Harness.Password, "tap chkRememberMe", "tap btnLogin", "wait View Appraisals");
				h.Restart();
				var screen = h.Do("wait View Appraisals");
				Assert.Contains("AppraisalList \"View Appraisals\"", screen);
			}
		}

		[Fact]
		public void SwitchUserGoesBackToTheFormAndTheNextStartShowsIt()
		{
			using (var h = new Harness())
			{
				h.Launch();
				h.Do("wait txtUserName", "type txtUserName " + Harness.User, "type txtPassword " + Harness.Password, "tap chkRememberMe", "tap btnLogin", "wait View Appraisals");
				// Switch User clears RememberMe, which is why the later restart shows the form and
				// has no cached login.
				var screen = h.Do("menu", "tap Switch User", "wait txtUserName");
				Assert.StartsWith("--- LoginPage", screen);
				Assert.False(DiskCache.SavedSettings.Content.RememberMe);
				h.Restart();
				screen = h.Do("wait txtUserName");
				Assert.StartsWith("--- LoginPage", screen);
				Assert.Null(DiskCache.LoginResponseCache.Content);
			}
		}

		[Fact]
		public void ATesterPicksQAAndATesterLockedToQAGetsItWhateverIsPicked()
		{
			using (var h = new Harness())
			{
				h.Launch();
				// Typing the manager's address alone makes the "Connect To" picker appear,
				// offering Production and QA.
				var screen = h.Do("wait txtUserName", "type txtUserName manager@northgate-motors.example");
				Assert.Contains("\"Connect To\"", screen);
				Assert.Contains("of Production | QA", screen);
				// The menu title carries the environment marker, and MobileService.Environment
				// follows the choice made.
				h.Do("pick pickEnvironments QA", "type txtPassword Manage#2", "tap btnLogin", "wait View Appraisals ** ENV: QA**");
				Assert.Equal(IXBENOEnvironment.QA, MobileService.Environment);

				h.Do("menu", "tap Switch User", "wait txtUserName", "pick pickEnvironments Production", "type txtUserName tester@northgate-motors.example");
				// The picker is hidden for the tester's address, yet the login still lands on QA
				// even though Production was picked last.
				Assert.DoesNotContain("Connect To", h.Screen);
				h.Do("type txtPassword Tester#3", "tap btnLogin", "wait View Appraisals ** ENV: QA**");
				Assert.Equal(IXBENOEnvironment.QA, MobileService.Environment);
			}
		}

		[Fact]
		public void TheDecodeDataOfElevenYearsIsDownloadedAfterALogin()
		{
			using (var h = new Harness())
			{
				h.Launch();
				// Range(start, 11) gives eleven consecutive years ending at the current one, none
				// of which has decode data before login.
				var years = Enumerable.Range(DateTime.Now.Year - 10, 11).ToList();
				Assert.All(years, y => Assert.True(DiskCache.IsDecodeCacheRefreshMandatory(y)));
				h.Login();
				// After login, every one of those years stops needing a mandatory refresh.
				Harness.Eventually(() => years.All(y => !DiskCache.IsDecodeCacheRefreshMandatory(y)));

				// what the service holds for one of those years is what the app reads back
				var data = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")).FromJson<IXBENO.Stubs.MobileService.Data>();
				// Takes the first Canadian row that falls within the downloaded years.
				var row = data.DecodeData.First(d => d.Country == "CA" && years.Contains(d.Year));
				var cache = DiskCache.GetDecodeCache(row.Year);
				// Item1, Item2 and Item3 of the cache are each looked up by the row's Key and
				// compared field by field with the service's row.
				Assert.Equal(row.Vehicles.Select(v => v.FT), cache.Item1.Single(k => k.Key == row.Key).Value.Select(v => v.FT));
				Assert.Equal(row.Transmissions.Select(t => t.D), cache.Item2.Single(k => k.Key == row.Key).Value.Select(t => t.D));
				Assert.Equal(row.Equipment, cache.Item3.Single(k => k.Key == row.Key).Value.EQ);
				Assert.False(DiskCache.IsDecodeCacheRefreshMandatory(row.Year));
			}
		}
	}
}
