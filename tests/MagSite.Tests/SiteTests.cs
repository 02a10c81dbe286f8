/*
 * Checks sign-in on the shared started site: an anonymous request for Admin.aspx ends on the logon
 * page, a wrong password is refused, and the right one lands on the root admin page.
 */
using System.Net;
using Xunit;

namespace MagSite.Tests
{
	[Collection("site")]
	public class SiteTests
	{
		private readonly SiteFixture site;

		public SiteTests(SiteFixture site)
		{
			this.site = site;
		}

		[Fact]
		public void SigningInLandsOnTheRootAdminPageAndAWrongPasswordIsRefused()
		{
			SiteClient anonymous = new SiteClient(site);
			Assert.Contains("Logon.aspx?ReturnUrl=%2fAdmin.aspx", anonymous.Get("Admin.aspx").Url);

			SiteClient.Page refused = anonymous.SignIn("Administrator", "wrong");
			Assert.Contains("IDまたはパスワードが違うため、ログオンできません。", refused.Body);

			// A new client is used, so no cookies from the refused attempt carry over.
			SiteClient.Page admin = new SiteClient(site).SignIn("Administrator", "magsite");
			Assert.Equal(site.Url("Admin.aspx"), admin.Url);
			Assert.Contains("<title>【▲】管理ページ</title>", admin.Body);
			Assert.Contains("マスターID権限の管理機能", admin.Body);
		}
	}
}
