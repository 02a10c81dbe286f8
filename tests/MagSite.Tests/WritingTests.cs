/*
 * Drives the admin writing page and the pages around it on the shared running site: new drafts,
 * preview checks, body conversion, the expiry refusal on writing, editing through a duplicated
 * draft, attachments and Pic.aspx, product codes, and deletion. The constructor seeds two
 * published items once per test process through the library and restarts the site. Each test then
 * gets its own signed-in client. Results are read from the LabelPreview span, from the redirected
 * URLs and from files under the fixture's data and run folders.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;
using MagSiteLib;

namespace MagSite.Tests
{
	[Collection("site")]
	public class WritingTests
	{
		/// <summary>
		/// Opened for editing and for product codes.
		/// </summary>
		private const string published = "20070401100000";
		/// <summary>
		/// Removed by the deletion test, so it also carries a TrackBack record.
		/// </summary>
		private const string deleted = "20070402100000";
		/// <summary>
		/// Static because xUnit builds a new instance for each test; this is what keeps seeding and
		/// the restart to once per process.
		/// </summary>
		private static bool seeded;
		private readonly SiteFixture site;
		private readonly SiteClient client;

		public WritingTests(SiteFixture site)
		{
			this.site = site;
			seed();
			client = new SiteClient(site);
			client.SignIn("Administrator", "magsite");
		}

		/// <summary>Two published items in the keyword Writing, added through the library as the admin
		/// pages do (publishing itself stops at the expiry check), each with an attached file.</summary>
		private void seed()
		{
			if (seeded)
				return;
			SiteData.Use(site.Data);
			FullKeyword keyword = SiteData.Keyword("Writing");
			SectionDef def = SectionDefManager.AddKeyword(keyword);
			// The short keyword is what the s=writing parameter of the admin pages selects.
			def.GetRawSectionDef().ShortKeyword = "writing";
			def.Update();
			foreach (string id in new[] { published, deleted })
			{
				ItemListManager.ContentList.AddItem(new ItemID(id), "Item " + id, EBodyType.PlaneText, "Text of " + id, keyword);
				Item item = ItemListManager.ContentList.GetItem(new ItemID(id));
				// Registers attachment number 1; its file is written next under
				// run/ext/attach/<id>, where the site serves attachments from.
				item.AddAttahedFile(1, "doc.txt", "A document", Size.Empty, false);
				item.Update();
				string attached = Path.Combine(site.Run, "ext", "attach", id);
				Directory.CreateDirectory(attached);
				File.WriteAllText(Path.Combine(attached, "doc.txt"), "document");
			}
			// Gives the deleted item a tb folder, so the deletion test can check that it goes
			// away.
			new TrackBackRecord(new ItemID(deleted), "ping", "excerpt", "http://example.com/", "blog", IPAddress.Loopback, new DateTime(2007, 4, 3)).Update();
			// seeded is set only after the restarted site serves the published item, so a failed
			// start seeds again on the next test.
			site.Restart();
			site.WaitFor(new SiteClient(site), "Content.modf?id=" + published, "Item " + published);
			seeded = true;
		}

		private static string message(SiteClient.Page page)
		{
			// The preview and every check message appear in this span; if the span is missing, the
			// result is an empty string.
			return Regex.Match(page.Body, "<span id=\"LabelPreview\">(.*?)</span></div>", RegexOptions.Singleline).Groups[1].Value;
		}

		private static byte[] picture(int width, int height, ImageFormat format)
		{
			// A blank bitmap of the given size, encoded in the given format, used as uploaded file
			// content.
			using (Bitmap bitmap = new Bitmap(width, height))
			using (MemoryStream stream = new MemoryStream())
			{
				bitmap.Save(stream, format);
				return stream.ToArray();
			}
		}

		[Fact]
		public void NewContentIsADraftKeptAtEveryRequestSavedListedAndDisposed()
		{
			SiteClient.Page draft = client.Get("AdminWrite.aspx?s=writing");
			// A new draft redirects to an ID made of "~draft" and eight digits, which must end the
			// URL.
			string id = Regex.Match(draft.Url, "id=(~draft[0-9]{8})$").Groups[1].Value;
			Assert.NotEqual("", id);
			client.Submit(draft, "TextBoxTitle", "Kept title", "TextBoxBody", "Kept body", "ButtonPreview", "確認");
			// The preview submission alone stores the title, so reloading the draft shows it.
			Assert.Contains("value=\"Kept title\"", client.Get(draft.Url).Body);

			SiteClient.Page admin = client.Submit(client.Get(draft.Url), "ButtonSaveDraft", "後で書く");
			Assert.Equal(site.Url("Admin.aspx?s=writing"), admin.Url);
			// In the link, the leading ~ of the draft ID is URL-encoded as %7e.
			Assert.Contains("AdminWrite.aspx?id=%7e" + id.Substring(1), admin.Body);

			admin = client.Submit(client.Get(draft.Url), "ButtonDispose", "破棄して終了");
			Assert.DoesNotContain(id.Substring(1), admin.Body);
			// Disposing removes the draft's file from draftcont.
			Assert.False(File.Exists(Path.Combine(site.Data, "draftcont", id + "_▲%2FWriting.xmlcol")));
		}

		[Fact]
		public void PreviewChecksEachBodyTypeAndConvertsToXhtml()
		{
			SiteClient.Page page = client.Get("AdminWrite.aspx?s=writing");
			// One failure for each check: empty title, blank body, unclosed XHTML tag, unknown
			// MagML command, and 30 February 2007; then plain text and XHTML that pass.
			Assert.Contains("タイトルが入力されていません。", message(client.Submit(page, "TextBoxTitle", "", "TextBoxBody", "x", "ButtonPreview", "確認")));
			Assert.Contains("本文が入力されていません。", message(client.Submit(page, "TextBoxTitle", "T", "TextBoxBody", " ", "ButtonPreview", "確認")));
			Assert.Contains("does not match the end tag", message(client.Submit(page, "TextBoxTitle", "T", "TextBoxBody", "<p>open", "DropDownListBodyType", "XHTML", "ButtonPreview", "確認")));
			Assert.Contains("MagMLの記述エラーが検出されました。", message(client.Submit(page, "TextBoxTitle", "T", "TextBoxBody", "$$nosuch x$$!", "DropDownListBodyType", "MagML", "ButtonPreview", "確認")));
			Assert.Contains("2007年2月に30日はありません。", message(client.Submit(page, "TextBoxTitle", "T", "TextBoxBody", "x", "TextBoxYear", "2007", "TextBoxMonth", "2", "TextBoxDay", "30", "ButtonPreview", "確認")));
			Assert.Contains("<p>plain &amp; text</p>", message(client.Submit(page, "TextBoxTitle", "T", "TextBoxBody", "plain & text", "DropDownListBodyType", "PlaneText", "ButtonPreview", "確認")));
			Assert.Contains("<p>marked up</p>", message(client.Submit(page, "TextBoxTitle", "T", "TextBoxBody", "<p>marked up</p>", "DropDownListBodyType", "XHTML", "ButtonPreview", "確認")));

			// Conversion puts the XHTML into the body text box, so it shows up escaped, and
			// switches the body type to XHTML.
			SiteClient.Page converted = client.Submit(page, "TextBoxTitle", "T", "TextBoxBody", "line one$$category Notes$$!", "DropDownListBodyType", "MagML", "ButtonToXhtml", "XHTMLに変換");
			Assert.Contains("&lt;p&gt;line one&lt;/p&gt;", converted.Body);
			Assert.Contains("<option selected=\"selected\" value=\"XHTML\">", converted.Body);
			converted = client.Submit(page, "TextBoxTitle", "T", "TextBoxBody", "a < b", "DropDownListBodyType", "PlaneText", "ButtonToXhtml", "XHTMLに変換");
			// "a < b" is escaped twice: once to &lt; in the XHTML, then again as text box content,
			// giving &amp;lt;.
			Assert.Contains("&lt;p&gt;a &amp;lt; b&lt;/p&gt;", converted.Body);
		}

		[Fact]
		public void WritingANewOrAnEditedItemIsRefusedByTheExpiryCheckAndTheDraftStays()
		{
			SiteClient.Page draft = client.Get("AdminWrite.aspx?s=writing");
			SiteClient.Page refused = client.Submit(draft, "TextBoxTitle", "New", "TextBoxBody", "Body", "ButtonWrite", "書き込む");
			Assert.Contains("利用期限を過ぎているため、利用することはできません。", message(refused));
			// A refused write stays on the same draft URL, and the draft keeps the new title.
			Assert.Equal(draft.Url, refused.Url);
			Assert.Contains("value=\"New\"", client.Get(draft.Url).Body);

			SiteClient.Page edited = client.Get("AdminWrite.aspx?id=" + published);
			refused = client.Submit(edited, "TextBoxTitle", "Changed", "ButtonWrite", "書き込む");
			Assert.Contains("利用期限を過ぎているため、利用することはできません。", message(refused));
			// The published item is unchanged after a refused edit.
			Assert.Contains("<h1>Item " + published + "</h1>", client.Get("Content.modf?id=" + published).Body);
		}

		[Fact]
		public void EditingAPublishedItemOpensItsDuplicatedDraftWithItsAttachments()
		{
			SiteClient.Page edited = client.Get("AdminWrite.aspx?id=" + published);
			// The duplicated draft's ID is "7007" plus the published ID from its fifth character:
			// 20070401100000 becomes 70070401100000.
			Assert.Equal(site.Url("AdminWrite.aspx?id=7007" + published.Substring(4)), edited.Url);
			Assert.Contains("value=\"Item " + published + "\"", edited.Body);
			Assert.Contains("Text of " + published, edited.Body);
			Assert.Contains("<option value=\"1: A document (doc.txt)\">", edited.Body);
			// The attachment is copied to the draft's own attach folder.
			Assert.True(File.Exists(Path.Combine(site.Run, "ext", "attach", "7007" + published.Substring(4), "doc.txt")));
			Assert.Contains("name=\"TextBoxYear\" disabled=\"disabled\"", edited.Body);
		}

		[Fact]
		public void AttachedFilesAreUploadedResizedRenamedDeletedAndShownByPic()
		{
			SiteClient.Page page = client.Get("AdminWrite.aspx?s=writing");
			string id = Regex.Match(page.Url, "id=(.*)$").Groups[1].Value;
			page = client.SubmitFile(page, "FileUpload", "wide.png", picture(700, 350, ImageFormat.Png), "TextBoxFileTitle", "Wide picture", "ButtonSendFile", "アップロード");
			Assert.Contains("アップロード完了", message(page));
			page = client.SubmitFile(page, "FileUpload", "small.bmp", picture(100, 50, ImageFormat.Bmp), "TextBoxFileTitle", "Small bitmap", "ButtonSendFile", "アップロード");
			page = client.SubmitFile(page, "FileUpload", "notes.txt", new byte[] { 65 }, "TextBoxFileTitle", "Notes", "ButtonSendFile", "アップロード");
			string ext = Path.Combine(site.Run, "ext");
			// A 700x350 PNG gets resized copies in folders named 120, 300 and 600; the sort makes
			// the order fixed.
			string[] widths = Array.ConvertAll(Directory.GetDirectories(Path.Combine(ext, "resize", id)), Path.GetFileName);
			Array.Sort(widths);
			Assert.Equal(new[] { "120", "300", "600" }, widths);
			// The uploaded BMP is stored as a PNG under the same base name.
			Assert.True(File.Exists(Path.Combine(ext, "attach", id, "small.png")));
			Assert.Contains("ファイルの説明が入力されていません。", message(client.SubmitFile(page, "FileUpload", "other.txt", new byte[] { 65 }, "TextBoxFileTitle", "", "ButtonSendFile", "アップロード")));

			// Files are picked by their list text "number: title (file name)"; renaming changes
			// only the title.
			page = client.Submit(page, "ListBoxFiles", "1: Wide picture (wide.png)", "TextBoxFileNewName", "Renamed", "ButtonChangeNameOfFile", "変更");
			page = client.Submit(page, "ListBoxFiles", "3: Notes (notes.txt)", "ButtonFileDelete", "削除");
			Assert.Contains("<option value=\"1: Renamed (wide.png)\">", page.Body);
			Assert.DoesNotContain("<option value=\"3: Notes (notes.txt)\">", page.Body);
			Assert.False(File.Exists(Path.Combine(ext, "attach", id, "notes.txt")));

			// w=300 picks that resized copy; the page also links the 600x300 size.
			SiteClient.Page pic = client.Get("Pic.aspx?id=" + id + "&n=1&w=300");
			Assert.Contains("<img class=\"attachedPicture\" src=\"/ext/resize/" + id + "/300/wide.png\" alt=\"Renamed\" />", pic.Body);
			Assert.Contains("600x300</a>", pic.Body);
			Assert.Equal(HttpStatusCode.OK, client.Get("ext/resize/" + id + "/300/wide.png").Status);
			// Without ret, the back link goes to the item's content page; a mailto ret does not
			// become a link.
			Assert.Contains("[<a href=\"Content.modf?id=" + published + "\">戻る</a>]", client.Get("Pic.aspx?id=" + published + "&n=1").Body);
			Assert.DoesNotContain("href=\"mailto:", client.Get("Pic.aspx?id=" + id + "&n=1&ret=mailto:writer@example.com").Body);
			// Asking for file number 9, which does not exist, gives a server error.
			Assert.Equal(HttpStatusCode.InternalServerError, client.Get("Pic.aspx?id=" + id + "&n=9").Status);
		}

		[Fact]
		public void ProductCodesAreShownFromTheProductService()
		{
			SiteClient.Page page = client.Get("AdminWrite.aspx?s=writing");
			// The first code gets a product title in the preview; the second gets a no-match
			// message that names the code.
			string preview = message(client.Submit(page, "TextBoxTitle", "T", "TextBoxBody", "x", "PeruAsin1", "4000000001", "PeruAsin2", "4999999999", "ButtonPreview", "確認"));
			Assert.Contains("<h2 class=\"peruTitle\">An Example Book</h2>", preview);
			Assert.Contains("There are no exact matches for the search: 4999999999", preview);

			SiteData.Use(site.Data);
			Item item = ItemListManager.ContentList.GetItem(new ItemID(published));
			// A code added to the stored item shows up only after a restart, so the test waits for
			// the product title on the content page.
			item.PeruAsin.Add("4000000002");
			item.Update();
			site.Restart();
			SiteClient.Page content = site.WaitFor(client, "Content.modf?id=" + published, "An Example Album");
			Assert.Contains("<a href=\"http://www.example.com/product/4000000002\">この商品を購入する</a>", content.Body);
		}

		[Fact]
		public void DeletingContentRemovesItsFilesAndItsEntries()
		{
			SiteClient.Page draft = client.Get("AdminWrite.aspx?s=writing");
			string draftID = Regex.Match(draft.Url, "id=(.*)$").Groups[1].Value;
			// The confirmation page links to the real delete for the same ID; deleting a draft
			// removes its draftcont file.
			Assert.Contains("AdminFn.aspx?fn=delcont&amp;id=" + draftID, client.Get("AdminFn.aspx?fn=delcontconf&id=" + draftID).Body);
			Assert.Contains("コンテンツの削除は完了しました。", client.Get("AdminFn.aspx?fn=delcont&id=" + draftID).Body);
			Assert.Empty(Directory.GetFiles(Path.Combine(site.Data, "draftcont"), draftID + "_*.xmlcol"));

			// The deleted item is viewed first, so the check of the access ranking files at the
			// end covers an item that had been accessed.
			client.Get("Content.modf?id=" + deleted);
			Assert.Contains("Item " + deleted, client.Get("AdminFn.aspx?fn=delcontconf&id=" + deleted).Body);
			Assert.Contains("コンテンツの削除は完了しました。", client.Get("AdminFn.aspx?fn=delcont&id=" + deleted).Body);
			Assert.DoesNotContain(deleted, client.Get("Admin.aspx?s=writing").Body);
			// Deleting a published item removes its stored file, its attachments folder and its tb
			// folder, and drops it from the admin list.
			Assert.Empty(Directory.GetFiles(Path.Combine(site.Data, "cont"), deleted + "_*.xmlcol"));
			Assert.False(Directory.Exists(Path.Combine(site.Run, "ext", "attach", deleted)));
			Assert.False(Directory.Exists(Path.Combine(site.Data, "tb", deleted)));
			// The ranking files are read only after a three-second wait, then checked for the
			// deleted ID.
			System.Threading.Thread.Sleep(3000);
			foreach (string ranking in Directory.GetFiles(Path.Combine(site.Data, "contacc"), "*.acc"))
				Assert.DoesNotContain(deleted, File.ReadAllText(ranking));
		}
	}
}
