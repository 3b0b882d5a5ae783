/*
 * Checks that a fresh launch shows the login form with its email, password, Login and Remember Me
 * controls.
 */
using Xunit;

namespace IXBENO.Tests
{
	public class StartTests
	{
		[Fact]
		public void TheStartShowsTheLoginForm()
		{
			using (var h = new Harness())
			{
				h.Launch();
				var screen = h.Do("wait txtUserName");
				Assert.Contains("(Email Address)", screen);
				Assert.Contains("(Password)", screen);
				Assert.Contains("\"Login\"", screen);
				Assert.Contains("Remember Me", screen);
			}
		}
	}
}
