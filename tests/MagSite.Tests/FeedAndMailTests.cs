/*
 * End-to-end tests of the site's outputs other than plain pages: the RSS feed, the site map and
 * robots.txt, mail to a keyword's administrator, the address image, and the access-ranking files
 * that the site writes in the background. Each test builds a keyword of its own through
 * MagSiteLib, restarts the shared site and then fetches pages with a SiteClient. Background output
 * is polled for rather than read at once. A separate class, outside the shared site, drives the
 * daily cleaning of ranking files directly with fixed times.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Xunit;
using MagSiteLib;

namespace MagSite.Tests
{
	[Collection("site")]
	public class FeedAndMailTests
	{
		private readonly SiteFixture site;

		public FeedAndMailTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>A keyword of its own, short name in lower case, with one item for each ID; the site rereads the data.</summary>
		private FullKeyword addKeyword(string name, string smtpHost, params ItemID[] items)
		{
			SiteData.Use(site.Data);
			FullKeyword keyword = SiteData.Keyword(name);
			RawSectionDef def = SectionDefManager.AddKeyword(keyword).GetRawSectionDef();
			// Tests address the keyword by this lower-case short name, e.g. "Feeds2006" becomes
			// s=feeds2006.
			def.ShortKeyword = name.ToLower();
			def.Title = "Title of " + name;
			def.AdminstratorName = "Author of " + name;
			def.AdminstratorMailAddress = name.ToLower() + "@example.com";
			// An empty host is passed by tests that send no mail.
			def.SmtpServerHostName = smtpHost;
			def.Update();
			foreach (ItemID item in items)
				ItemListManager.ContentList.AddItem(item, "Item " + item.ID, EBodyType.PlaneText, "Text of " + item.ID, keyword);
			site.Restart();
			return keyword;
		}

		/// <summary>The text of a file that the site writes in the background, once it holds the given text.</summary>
		private static string waitForFile(string path, string text)
		{
			// Polls at most 20 times, 500 ms apart, so about ten seconds. If the file never
			// appears, the final read throws FileNotFoundException; if it appears without the
			// text, the assertion fails on the returned text.
			for (int i = 0; i < 20 && !(File.Exists(path) && File.ReadAllText(path).Contains(text)); i++)
				Thread.Sleep(500);
			return File.ReadAllText(path);
		}

		[Fact]
		public void RssListsTheNewestItemsOfAKeywordAndItsSubKeywordsWithAbsoluteLinks()
		{
			addKeyword("Feeds2006", "", new ItemID("20060101000000"), new ItemID("20060102000000"));
			FullKeyword sub = SiteData.Keyword("Feeds2006", "Sub");
			SectionDefManager.AddKeyword(sub).Update();
			ItemListManager.ContentList.AddItem(new ItemID("20060103000000"), "Sub item", EBodyType.PlaneText, "Sub text", sub);
			site.Restart();
			SiteClient client = new SiteClient(site);

			// WaitFor retries until the sub-keyword's item shows in the feed, which proves that
			// the feed also lists sub-keywords.
			string feed = site.WaitFor(client, "rss.aspx?s=feeds2006", "Sub item").Body;
			Assert.Contains("<title>Title of Feeds2006 【Feeds2006】 Update Information</title>", feed);
			Assert.Contains("<link>" + site.Url("default.modf?s=feeds2006") + "</link>", feed);
			// The first dc:date belongs to the newest item, dated 3 January, and its subject gives
			// the keyword path.
			Assert.Contains("<dc:date>" + RssUtility.FormatRssDate(new DateTime(2006, 1, 3)) + "</dc:date>\n    <dc:subject>Feeds2006→Sub</dc:subject>", feed);
			MatchCollection links = Regex.Matches(feed, "<link>" + Regex.Escape(site.Url("Content.modf?id=")) + "(\\d+)</link>");
			// Links are listed newest first. The three IDs come out as the sub item, then the 2
			// January item, then the 1 January item.
			Assert.Equal("20060103000000 20060102000000 20060101000000", string.Join(" ", new[] { links[0], links[1], links[2] }.Select(m => m.Groups[1].Value)));

			string subFeed = client.Get("rss.aspx?kw=" + HttpUtility.UrlEncode(sub.EncodedKeyword)).Body;
			Assert.Contains("<title>Title of Feeds2006 【Sub】 Update Information</title>", subFeed);
			// The sub-keyword's own feed holds only its one item.
			Assert.Single(Regex.Matches(subFeed, "<item "));
		}

		[Fact]
		public void SiteMapListsEveryPublishedItemAndRobotsTxtNamesIt()
		{
			FullKeyword keyword = addKeyword("Map2006", "", new ItemID("20060201000000"));
			SiteClient client = new SiteClient(site);
			string map = site.WaitFor(client, "SiteMap.aspx", "20060201000000").Body;
			// The site map's lastmod comes from the UTC write time of the item's content file.
			DateTime modified = File.GetLastWriteTimeUtc(FileLayout.GetContentFileName(new ItemID("20060201000000"), keyword));
			Assert.Contains("<loc>" + site.Url("Content.modf?id=20060201000000") + "</loc>\n    <lastmod>" + RssUtility.FormatRssDate(modified) + "</lastmod>", map);

			client.SignIn("Administrator", "magsite");
			Assert.Contains("Sitemap: " + site.Url("SiteMap.aspx"), client.Get("robots.txt").Body);
		}

		[Fact]
		public void MailToTheAuthorReachesTheAdministratorAndBadFormsAreRefused()
		{
			addKeyword("Mail2006", site.SmtpHost, new ItemID("20060301000000"));
			SiteClient client = new SiteClient(site);
			SiteClient.Page form = site.WaitFor(client, "toauthor.aspx?id=20060301000000", "Item 20060301000000");
			// No item has this ID, so the form is refused.
			Assert.Contains("適切なIDが指定されていません。送信できません。", client.Get("toauthor.aspx?id=20991231000000").Body);
			Assert.Contains("Author of Mail2006", form.Body);
			Assert.Contains("本文に何も入力されていません。", client.Submit(form, "ButtonSend", "送信").Body);
			SiteClient.Page sent = client.Submit(form, "TextBoxName", "Reader2006", "TextBoxMailAddress", "reader@example.org", "TextBoxBody", "Nice item", "ButtonSend", "送信");
			Assert.Contains("メッセージの送信を完了しました。", sent.Body);
			// The fixture keeps every mail sent so far, and the one for this test is found by the
			// sender's name.
			string mail = Array.Find(site.Mails(), m => m.Contains("Reader2006"));
			Assert.Contains("To: <mail2006@example.com>", mail);
			Assert.Contains("reader@example.org", mail);
			Assert.Contains("Nice item", mail);
		}

		[Fact]
		public void TheAdministratorAddressIsShownAsAnImageOnceItIsSet()
		{
			addKeyword("Image2006", "");
			SiteClient client = new SiteClient(site);
			site.WaitFor(client, "default.modf?s=image2006", "Title of Image2006");
			client.SignIn("Administrator", "magsite");
			// The keyword starts with no address, so the contact image appears only after this
			// form sets one.
			client.Submit(client.Get("AdminEditDef.aspx?s=image2006"), "TextBoxAdminstratorMailAddress", "shown2006@example.com", "ButtonSubmit", "変更する");

			string cover = client.Get("default.modf?s=image2006").Body;
			string src = Regex.Match(cover, "<img class=\"contact\" src=\"([^\"]+)\"").Groups[1].Value;
			Assert.Equal("/ext/text/" + BitmapText.EncodeText("shown2006@example.com") + ".png", src);
			// Client paths are relative, so the leading slash of src is dropped.
			SiteClient.Page image = client.Get(src.Substring(1));
			Assert.Equal(HttpStatusCode.OK, image.Status);
			// A PNG file starts with the byte 0x89 and then "PNG". Read as text, that first byte
			// becomes U+FFFD.
			Assert.StartsWith("\uFFFDPNG", image.Body);
		}

		[Fact]
		public void AccessesToAnItemAreWrittenToTheRankingFiles()
		{
			FullKeyword keyword = addKeyword("Ranked2006", "", new ItemID("20060401000000"));
			SiteClient client = new SiteClient(site);
			site.WaitFor(client, "Content.modf?id=20060401000000", "Item 20060401000000");
			// One visit to the item today gives a file holding the item ID and the count 1.
			Assert.Equal("20060401000000\n1\n", waitForFile(FileLayout.GetContentAccessRankingFileName(keyword, DateTime.Today), "1"));
			// The top keyword's ranking file lists this keyword with its count.
			Assert.Contains(keyword + "\n1\n", waitForFile(FileLayout.GetKeywordAccessRankingFileName(FullKeyword.RootKeyword, DateTime.Today), keyword.ToString()));
		}
	}

	/// <summary>
	/// Not in the "site" collection. It runs the cleaning directly without the web site.
	/// </summary>
	public class RankingCleaningTests
	{
		[Fact]
		public void DailyCleaningMovesRankFilesThreeDaysOldToBakAndDropsOldBaks()
		{
			SiteData.Use();
			DateTime now = new DateTime(2006, 5, 10, 12, 0, 0);
			FullKeyword keyword = SiteData.Keyword("clean");
			// With now = 10 May, "old" is dated 7 May (three days back), "recent" 8 May, and the
			// keyword file 6 May. The .bak is dated 5 May.
			string old = FileLayout.GetContentAccessRankingFileName(keyword, now.AddDays(-3));
			string recent = FileLayout.GetContentAccessRankingFileName(keyword, now.AddDays(-2));
			string oldKeyword = FileLayout.GetKeywordAccessRankingFileName(keyword, now.AddDays(-4));
			string total = FileLayout.GetContentAccessTotalRankingFileName(keyword);
			string oldBak = Path.ChangeExtension(FileLayout.GetContentAccessRankingFileName(keyword, now.AddDays(-5)), ".bak");
			foreach (string file in new[] { old, recent, oldKeyword, total, oldBak })
				File.WriteAllText(file, "x");

			// Resetting the last run time to DateTime.MinValue makes the first Cleaning call below
			// do its work.
			DelayedUpdater.Reset(DateTime.MinValue);
			DelayedUpdater.Cleaning(now);
			// Files three or more days old are moved to .bak, and the total file is kept. The .bak
			// from five days back is deleted.
			Assert.Equal(new[] { false, true, false, true, false }, Array.ConvertAll(new[] { old, recent, oldKeyword, total, oldBak }, File.Exists));
			Assert.True(File.Exists(Path.ChangeExtension(old, ".bak")) && File.Exists(Path.ChangeExtension(oldKeyword, ".bak")));

			// 23 hours later "recent" is three days old by date but is still kept. A call a full
			// day after the first one moves it, so runs less than a day apart do no cleaning.
			DelayedUpdater.Cleaning(now.AddHours(23));
			Assert.True(File.Exists(recent));
			DelayedUpdater.Cleaning(now.AddDays(1));
			Assert.False(File.Exists(recent));
		}
	}
}
