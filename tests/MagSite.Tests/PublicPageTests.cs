/*
 * Runs against the started site shared through the site collection fixture. Items are written into
 * its data folder through MagSiteLib, and the site is restarted so it reads them. Pages are then
 * fetched with SiteClient to check the content, cover, list and XML output, and the redirects from
 * the old .aspx addresses.
 */
using System;
using System.Net;
using Xunit;
using MagSiteLib;

namespace MagSite.Tests
{
	[Collection("site")]
	public class PublicPageTests
	{
		private readonly SiteFixture site;

		public PublicPageTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>A keyword with two items, added through the library as the admin pages do.</summary>
		private FullKeyword addKeywordWithTwoItems(string name, string shortName, ItemID older, ItemID newer)
		{
			// The library is pointed at the site's own data folder, so the items land where the
			// site reads them.
			SiteData.Use(site.Data);
			FullKeyword keyword = SiteData.Keyword(name);
			SectionDef def = SectionDefManager.AddKeyword(keyword);
			def.GetRawSectionDef().ShortKeyword = shortName;
			def.Update();
			ItemListManager.ContentList.AddItem(older, "Older item of " + name, EBodyType.PlaneText, "The first text.", keyword);
			ItemListManager.ContentList.AddItem(newer, "Newer item of " + name, EBodyType.XhtmlFragment, "<p>The second text.</p>", keyword);
			// The restart makes the site read the new keyword and items from the data folder.
			site.Restart();
			return keyword;
		}

		[Fact]
		public void CoverContentAndListPagesShowTheItemsOfAKeyword()
		{
			ItemID older = new ItemID("20040301100000");
			ItemID newer = new ItemID("20040302100000");
			addKeywordWithTwoItems("Books", "books", older, newer);
			SiteClient client = new SiteClient(site);

			// WaitFor retries because the restarted site may serve its old data at first.
			SiteClient.Page content = site.WaitFor(client, "Content.modf?id=" + newer.ID, "Newer item of Books");
			Assert.Contains("<h1>Newer item of Books</h1>", content.Body);
			Assert.Contains("<p>The second text.</p>", content.Body);
			// The content page links to the previous item in the keyword and carries trackback and
			// to-author links for the shown item.
			Assert.Contains("前: <a href=\"Content.modf?id=20040301100000\">Older item of Books</a>", content.Body);
			Assert.Contains("tb.aspx/20040302100000", content.Body);
			Assert.Contains("<a href=\"toauthor.aspx?id=20040302100000\">", content.Body);
			Assert.Contains("次: <a href=\"Content.modf?id=20040302100000\">", client.Get("Content.modf?id=" + older.ID).Body);
			client.Get("Content.modf?id=" + newer.ID);

			SiteClient.Page cover = client.Get("default.modf?s=books");
			Assert.Contains("<h2>最近のコンテンツ一覧</h2>", cover.Body);
			Assert.Contains("<a href=\"Content.modf?id=20040301100000\">Older item of Books</a>", cover.Body);
			// The cover numbers the keyword's items newest first.
			Assert.Contains("1. <a href=\"Content.modf?id=20040302100000\">Newer item of Books</a>", cover.Body);
			Assert.Contains("2. <a href=\"Content.modf?id=20040301100000\">Older item of Books</a>", cover.Body);
			Assert.Contains("<a href=\"default.modf?s=books\">Books</a>", client.Get("default.modf").Body);

			SiteClient.Page list = client.Get("List.modf?s=books");
			Assert.Contains("<h1>キーワードのコンテンツ一覧 【Books】</h1>", list.Body);
			Assert.True(list.Body.IndexOf("Newer item of Books") < list.Body.IndexOf("Older item of Books"));

			SiteClient.Page xml = client.Get("List.modf?s=books&output=xml");
			Assert.Contains("<it:contentID>20040302100000</it:contentID>", xml.Body);

			SiteClient.Page unknown = client.Get("Content.modf?id=20991231000000");
			// An unknown ID answers 200 with a rendered page rather than an error status.
			Assert.Equal(HttpStatusCode.OK, unknown.Status);
			Assert.Contains("<h1>コンテンツがありません</h1>", unknown.Body);
		}

		[Fact]
		public void OldAspxAddressesRedirectToTheModulaFPages()
		{
			SiteClient client = new SiteClient(site);
			// Redirects are not followed, so the Location header of each old address can be read.
			client.FollowRedirects = false;
			Assert.Equal("/Content.modf?id=20040302100000", client.Get("Content.aspx?id=20040302100000").Location);
			Assert.Equal("/default.modf?s=books", client.Get("default.aspx?s=books").Location);
			Assert.Equal("/List.modf", client.Get("List.aspx").Location);
		}
	}
}
