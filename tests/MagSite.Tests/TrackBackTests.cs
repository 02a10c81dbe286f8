/*
 * Runs the site's TrackBack handling end to end against the shared running site. Each test first
 * writes a keyword and two items straight into the site's data folder through the library, then
 * restarts the site so it serves them. After that it works only through HTTP: it posts pings to
 * tb.aspx, reads the mails caught by the fixture's SMTP receiver, uses the signed-in admin pages
 * to review and delete received pings, and walks the send procedure from one notify page to the
 * next by following REFRESH headers. Each test uses its own keyword name and item IDs, so data
 * left by other tests in the shared folder does not collide.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Xunit;
using MagSiteLib;

namespace MagSite.Tests
{
	/// <summary>
	/// Shares one SiteFixture with every other class in the "site" collection; parallel runs are
	/// turned off for the whole assembly, so tests that restart the site never overlap.
	/// </summary>
	[Collection("site")]
	public class TrackBackTests
	{
		private readonly SiteFixture site;

		public TrackBackTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>
		/// A keyword whose administrator is mailed through the site's SMTP receiver, with two items:
		/// the newer item's page links the older one. Returns the newer item; restart() shows them.
		/// </summary>
		private Item addItems(string name, ItemID older, ItemID newer)
		{
			// The library calls below write into whatever data folder was last chosen, so this
			// must come first.
			SiteData.Use(site.Data);
			FullKeyword keyword = SiteData.Keyword(name);
			SectionDef def = SectionDefManager.AddKeyword(keyword);
			// Received pings are mailed to this address through the fixture's SMTP host, which is
			// how site.Mails() sees them.
			def.GetRawSectionDef().AdminstratorMailAddress = "tb@example.com";
			def.GetRawSectionDef().SmtpServerHostName = site.SmtpHost;
			def.Update();
			// The older item gets the pings; the newer one serves as the linking page that the
			// site checks each ping's url against.
			ItemListManager.ContentList.AddItem(older, "Older " + name, EBodyType.PlaneText, "Text of the older item.", keyword);
			ItemListManager.ContentList.AddItem(newer, "Newer " + name, EBodyType.PlaneText, "Text of the newer item.", keyword);
			// Returned so callers can queue TrackBack URLs on the newer item before restart()
			// makes the site load it.
			return ItemListManager.ContentList.GetItem(newer);
		}

		private void restart(string name, ItemID newer)
		{
			site.Restart();
			// Waits until the newer item's page shows its title, so the restarted site has loaded
			// the new data before the test goes on.
			site.WaitFor(new SiteClient(site), "Content.modf?id=" + newer.ID, "Newer " + name);
		}

		private SiteClient signedIn()
		{
			SiteClient client = new SiteClient(site);
			client.SignIn("Administrator", "magsite");
			return client;
		}

		private static string fields(string title, string url)
		{
			// Excerpt and blog name are fixed non-ASCII values, so the tests can check the UTF-8
			// round trip in mails and on the content page; each value is URL-encoded with UTF-8.
			return "title=" + HttpUtility.UrlEncode(title) + "&excerpt=" + HttpUtility.UrlEncode("概要です") +
				"&url=" + HttpUtility.UrlEncode(url) + "&blog_name=" + HttpUtility.UrlEncode("ブログ");
		}

		private string ping(string id, string fields)
		{
			// Uses a fresh client that is not signed in and returns the XML response body.
			return new SiteClient(site).Post("tb.aspx/" + id, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(fields)).Body;
		}

		private static void refused(string response, string message)
		{
			Assert.Contains("<error>1</error>", response);
			Assert.Contains(message, response);
		}

		/// <summary>Follows the REFRESH header of a WebProcedure notify page.</summary>
		private static SiteClient.Page refresh(SiteClient client, SiteClient.Page page)
		{
			// A REFRESH value such as "3; URL=AdminFn.aspx?...&state=result" yields everything
			// after "URL=", a URL relative to the site, which the client then fetches.
			return client.Get(page.Refresh.Substring(page.Refresh.IndexOf("URL=") + 4));
		}

		private static string link(SiteClient.Page page, string text)
		{
			// Takes the href of the first anchor whose text matches exactly and HTML-decodes it,
			// turning &amp; back into &; if there is no such anchor, the result is an empty
			// string.
			return HttpUtility.HtmlDecode(Regex.Match(page.Body, "<a href=\"([^\"]*)\">" + Regex.Escape(text) + "</a>").Groups[1].Value);
		}

		private static bool listed(SiteClient.Page page, string control, string url)
		{
			// Matches only when the URL comes first in the control: the opening text of a text
			// box, or the first option of a list box.
			return Regex.IsMatch(page.Body, "id=\"" + control + "\">\\s*(<option value=\")?" + Regex.Escape(url));
		}

		[Fact]
		public void AcceptedPingIsSavedMailedToTheAdministratorAndShownOnTheContentPage()
		{
			ItemID older = new ItemID("20050301100000");
			ItemID newer = new ItemID("20050302100000");
			addItems("TBReceive", older, newer);
			restart("TBReceive", newer);
			// Mails are counted before the ping, so the ping's own mail is the one at index mails.
			int mails = site.Mails().Length;

			// The url field points at the newer item's page, which links to the older item, so the
			// ping passes the linking check.
			string response = ping(older.ID, fields("日本語の題", site.Url("Content.modf?id=" + newer.ID)) + "&charset=UTF-8");
			Assert.Contains("<response>", response);
			Assert.Contains("<error>0</error>", response);
			// An accepted ping is stored as exactly one XML file under tb/<item ID> in the data
			// folder.
			Assert.Single(Directory.GetFiles(Path.Combine(site.Data, "tb", older.ID), "*.xml"));

			Assert.Equal(mails + 1, site.Mails().Length);
			string mail = site.Mails()[mails];
			Assert.Contains("To: <tb@example.com>", mail);
			Assert.Contains("ID: 20050301100000", mail);
			Assert.Contains("タイトル: 日本語の題", mail);

			string page = new SiteClient(site).Get("Content.modf?id=" + older.ID).Body;
			// The older item's page now shows the ping's title, blog name and excerpt, plus its
			// own TrackBack URL.
			Assert.Contains("\">日本語の題</a> From: ブログ", page);
			Assert.Contains("<p>概要です</p>", page);
			Assert.Contains(site.Url("tb.aspx/" + older.ID), page);
		}

		[Fact]
		public void PingsAreRefusedOnGetAMissingFieldAnotherCharsetAnUnknownItemAndAPageWithoutTheLink()
		{
			ItemID older = new ItemID("20050311100000");
			ItemID newer = new ItemID("20050312100000");
			addItems("TBRefuse", older, newer);
			restart("TBRefuse", newer);
			string linking = site.Url("Content.modf?id=" + newer.ID);

			// Each case below changes one thing from a valid ping: a GET request, blog_name
			// renamed so it is missing, a charset other than UTF-8, an ID with no item, and a url
			// page that does not link to the item.
			refused(new SiteClient(site).Get("tb.aspx/" + older.ID).Body, "[GET]リクエストを受信しました。");
			refused(ping(older.ID, fields("T", linking).Replace("&blog_name=", "&name=")), "パラメータ [blog_name]が指定されていません。");
			refused(ping(older.ID, fields("T", linking) + "&charset=Shift_JIS"), "UTF-8のみを受け付けます。");
			refused(ping("20050319999999", fields("T", site.Url("Content.modf?id=20050319999999"))), "ID: [20050319999999]は存在しません。");
			refused(ping(older.ID, fields("T", site.Url("Logon.aspx"))), "Trackback Spam Rejection");
			// No refused ping creates the item's tb folder.
			Assert.False(Directory.Exists(Path.Combine(site.Data, "tb", older.ID)));
		}

		[Fact]
		public void ReceivedPingsAreListedAndOnlyTheChosenOnesAreDeleted()
		{
			ItemID older = new ItemID("20050401100000");
			ItemID newer = new ItemID("20050402100000");
			addItems("TBReview", older, newer);
			restart("TBReview", newer);
			SiteClient admin = signedIn();
			string list = "AdminFn.aspx?fn=tblist&id=" + older.ID;
			ping(older.ID, fields("First", site.Url("Content.modf?id=" + newer.ID)));
			// Waiting just over one second gives the two pings different receive times, and those
			// times name their files.
			Thread.Sleep(1100);
			ping(older.ID, fields("Second", site.Url("Content.modf?id=" + newer.ID)));

			// A ping's box is named by its receive time, as its file is: one just received can be chosen at once.
			string[] files = Directory.GetFiles(Path.Combine(site.Data, "tb", older.ID), "*.xml");
			// Sorting the names by receive time puts the Second ping at index 1; its checkbox name
			// is "rtb" plus that file name.
			Array.Sort(files);
			string second = "rtb" + Path.GetFileNameWithoutExtension(files[1]);
			// Choosing only Second's box gives a confirmation page that lists Second and not
			// First.
			SiteClient.Page confirm = admin.Get("AdminFn.aspx?fn=deltbrcvconf&id=" + older.ID + "&" + second + "=on");
			Assert.Contains("<h3>Second</h3>", confirm.Body);
			Assert.DoesNotContain("<h3>First</h3>", confirm.Body);

			// Each row yields its title and checkbox name; the list puts the newer ping first.
			MatchCollection boxes = Regex.Matches(admin.Get(list).Body, "<td>(\\w+)</td>\\s*<td>概要です</td>.*?name=\"(rtb\\d{14})\"", RegexOptions.Singleline);
			Assert.Equal("Second First", boxes[0].Groups[1].Value + " " + boxes[1].Groups[1].Value);
			Assert.Equal(second, boxes[0].Groups[2].Value);
			// A confirmation with no box chosen reports that no valid ping was picked.
			Assert.Contains("削除指定された有効な受信トラックバックが1つも見つかりません。", admin.Get("AdminFn.aspx?fn=deltbrcvconf&id=" + older.ID).Body);

			Assert.Contains("結果: 削除されました", admin.Get(link(confirm, "本当に削除する")).Body);
			string after = admin.Get(list).Body;
			Assert.DoesNotContain("<td>Second</td>", after);
			Assert.Contains("<td>First</td>", after);
			// Only one of the two files is left on disk.
			Assert.Single(Directory.GetFiles(Path.Combine(site.Data, "tb", older.ID), "*.xml"));
		}

		[Fact]
		public void SendingPingsEachWaitingUrlAndMovesItToTheSentOrPendingList()
		{
			ItemID older = new ItemID("20050501100000");
			ItemID newer = new ItemID("20050502100000");
			// The peer is this site's own TrackBack URL for the older item, so sending to it
			// succeeds; bad names an item ID that does not exist, so the site refuses it.
			string peer = site.Url("tb.aspx/" + older.ID);
			string bad = site.Url("tb.aspx/20050509999999");
			Item item = addItems("TBSend", older, newer);
			item.AddWaitingTrackBackUrl(peer);
			item.AddWaitingTrackBackUrl(bad);
			item.Update();
			restart("TBSend", newer);
			SiteClient admin = signedIn();

			// tbwait leads to the send procedure's notify page, which names the first queued URL;
			// each REFRESH then sends to one URL and shows the next, until the bad URL fails.
			SiteClient.Page notify = admin.Get("AdminFn.aspx?fn=tbwait&id=" + newer.ID);
			Assert.Contains("AdminFn.aspx?fn=proc&id=20050502100000&target=tbsend&state=notify", notify.Url);
			Assert.Contains("送信先: " + peer, notify.Body);
			SiteClient.Page next = refresh(admin, notify);
			Assert.Contains("送信先: " + bad, next.Body);
			SiteClient.Page failed = refresh(admin, next);
			Assert.Contains("TrackBack pingの送信に失敗しました。", failed.Body);
			// The successful ping to the peer shows up on the older item's page.
			Assert.Contains("\">Newer TBSend</a> From: ", admin.Get("Content.modf?id=" + older.ID).Body);

			// AdminWrite shows the lists of the item's draft: its pending URL can be re-queued or deleted.
			SiteClient.Page write = admin.Get("AdminWrite.aspx?id=" + newer.ID);
			Assert.True(listed(write, "ListboxAlreadySentTrackBacks", peer) && listed(write, "ListboxPendingTrackBacks", bad));
			// Resend moves the pending URL back into the waiting text box and takes it off the
			// pending list.
			write = admin.Submit(write, "ListboxPendingTrackBacks", bad, "ButtonResendPendingTrackBack", "x");
			Assert.True(listed(write, "TextBoxWaitingTrackBacks", bad) && !listed(write, "ListboxPendingTrackBacks", bad));
			// Starts from a freshly loaded page so the delete acts on the pending list that was
			// saved.
			write = admin.Submit(admin.Get("AdminWrite.aspx?id=" + newer.ID), "ListboxPendingTrackBacks", bad, "ButtonDeletePendingTrackBack", "x");
			Assert.Contains("をペンディングURLのリストから削除しました。", write.Body);
			Assert.False(listed(write, "ListboxPendingTrackBacks", bad));
			admin.Submit(write, "ButtonDispose", "x");

			// The failure page offers to drop the failing URL; following that link only asks for
			// confirmation.
			SiteClient.Page confirm = admin.Get(link(failed, "このTrackBack URLを削除して、TrackBack pingを続ける"));
			Assert.Contains("削除するURL: " + bad, confirm.Body);
			SiteClient.Page dropped = admin.Get(link(confirm, "本当に削除する"));
			Assert.Contains("削除されたURL: " + bad, dropped.Body);
			// Confirming the same URL a second time finds nothing left to drop.
			Assert.Contains("指定されたTrackBack ping URLが見つかりません。", admin.Get(link(confirm, "本当に削除する")).Body);
			Assert.Contains("送信対象リストの全てのTrackBack URLへの送信を完了しました。", admin.Get(link(dropped, "TrackBack ping送信を続ける")).Body);
		}

		[Fact]
		public void AnAlreadySentUrlIsAskedAboutAndSentAgainOnlyWhenChosen()
		{
			ItemID older = new ItemID("20050601100000");
			ItemID newer = new ItemID("20050602100000");
			string peer = site.Url("tb.aspx/" + older.ID);
			Item item = addItems("TBResend", older, newer);
			// Moves the peer from waiting to processing to already sent, then queues it again, so
			// it is both sent and waiting.
			item.AddWaitingTrackBackUrl(peer);
			item.MoveWaitingTrackBackUrlToProcessing(peer);
			item.MoveProcessingTrackBackUrlToAlreadySent(peer);
			item.AddWaitingTrackBackUrl(peer);
			item.Update();
			restart("TBResend", newer);
			SiteClient admin = signedIn();

			// The first step after tbgo stops to ask about the already-sent URL instead of sending
			// to it, which the missing tb folder confirms.
			SiteClient.Page ask = refresh(admin, admin.Get("AdminFn.aspx?fn=tbgo&id=" + newer.ID));
			Assert.Contains("指定されたURLは、既にTrackBack ping送信を行っています。", ask.Body);
			Assert.False(Directory.Exists(Path.Combine(site.Data, "tb", older.ID)));

			SiteClient.Page resend = admin.Get(link(ask, "このTrackBack URLに対して再送信する"));
			Assert.Contains("送信先: " + peer, resend.Body);
			Assert.Contains("送信対象リストの全てのTrackBack URLへの送信を完了しました。", refresh(admin, resend).Body);
			// Choosing resend delivers exactly one ping.
			Assert.Single(Directory.GetFiles(Path.Combine(site.Data, "tb", older.ID), "*.xml"));
		}
	}
}
