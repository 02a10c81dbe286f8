/*
 * End-to-end tests of the administration pages (Admin.aspx, AdminFn.aspx, AdminEditDef.aspx and
 * AdminResult.aspx), run as HTTP requests against the shared site fixture. Most tests sign in as
 * the master ID "Administrator", create their own keywords through the same GET request that
 * Admin.aspx's form sends, and then check both the HTML returned and the keyword definition XML
 * written under the site's data folder. Some steps instead prepare data directly through
 * MagSiteLib after SiteData.Use points it at the site's data folder. Every test in the collection
 * shares one site and its data, so each test picks keyword and user names that no other test uses.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;
using MagSiteLib;

namespace MagSite.Tests
{
	/// <summary>
	/// The xUnit collection hands every test class in it the same SiteFixture instance, and its
	/// tests do not run in parallel. Changes such as a new master ID therefore have to be undone
	/// before the test ends.
	/// </summary>
	[Collection("site")]
	public class AdminTests
	{
		private readonly SiteFixture site;
		/// <summary>
		/// The parent passed to addKeyword for a new top-level keyword. It also stands for the top
		/// keyword itself, which cannot be deleted.
		/// </summary>
		private static readonly FullKeyword root = FullKeyword.RootKeyword;

		public AdminTests(SiteFixture site)
		{
			this.site = site;
		}

		/// <summary>
		/// Returns a new client signed in as the master ID. Every test relies on this ID still
		/// being the master, so the master-ID test switches it back before it finishes.
		/// </summary>
		private SiteClient signIn()
		{
			SiteClient client = new SiteClient(site);
			client.SignIn("Administrator", "magsite");
			return client;
		}

		/// <summary>Signs in from the sign-in page that the given page sends to.</summary>
		private SiteClient.Page signIn(SiteClient client, string id, string password, string returnUrl)
		{
			// The ReturnUrl makes the submitted sign-in form lead to the page under test. The
			// returned page is that page, as the title check on the writer's page shows.
			return client.Submit(client.Get("Logon.aspx?ReturnUrl=" + HttpUtility.UrlEncode(returnUrl)), "TextBoxID", id, "TextBoxPassword", password, "ButtonOK", "ログオン");
		}

		/// <summary>
		/// The user list is plain text with one "ID password" pair per line. The leading newline
		/// keeps the new entry off the end of a last line that has no line break.
		/// </summary>
		private void addUser(string id, string password)
		{
			File.AppendAllText(Path.Combine(site.Run, "site", "App_Data", "users.txt"), "\n" + id + " " + password + "\n");
		}

		/// <summary>The request that Admin.aspx's form for a new sub-keyword sends.</summary>
		private SiteClient.Page addKeyword(SiteClient client, FullKeyword parent, string name, string shortName)
		{
			return client.Get("AdminFn.aspx?fn=addkw&kw=" + HttpUtility.UrlEncode(parent.EncodedKeyword) + "&new=" + name + "&sk=" + shortName);
		}

		/// <summary>
		/// The definition file is named after the keyword's encoded form. For example, the
		/// sub-keyword ("AdmNew", "AdmNewSub") gets its own file next to the one for "AdmNew".
		/// </summary>
		private string defFile(params string[] components)
		{
			return Path.Combine(site.Data, "def", SiteData.Keyword(components).EncodedKeyword + ".xml");
		}

		private string def(params string[] components)
		{
			return File.ReadAllText(defFile(components));
		}

		[Fact]
		public void TheAdminPageOfAKeywordListsChildrenDraftsContentsAndFunctionsAndRobotsTxtNamesTheSiteMap()
		{
			SiteData.Use(site.Data);
			FullKeyword keyword = SiteData.Keyword("AdmPage");
			SectionDefManager.AddKeyword(keyword).Update();
			SectionDefManager.AddKeyword(SiteData.Keyword("AdmPage", "AdmPageChild")).Update();
			ItemListManager.ContentList.AddItem(new ItemID("20080401100000"), "Item of AdmPage", EBodyType.PlaneText, "Text.", keyword);
			DraftManager.ReserveDraftID(keyword);
			// The keyword, item and draft were written behind the site's back, so the site is
			// restarted. WaitFor then polls until the item shows up on the page.
			site.Restart();

			SiteClient client = signIn();
			string kw = "kw=" + HttpUtility.UrlEncode(keyword.EncodedKeyword);
			SiteClient.Page page = site.WaitFor(client, "Admin.aspx?" + kw, "Item of AdmPage");
			Assert.Contains("<title>【▲→AdmPage】管理ページ</title>", page.Body);
			Assert.Contains(">AdmPageChild</a>", page.Body);
			Assert.Contains("<h2>このキーワードの作成中コンテンツ一覧</h2>", page.Body);
			// The draft reserved above has no title, so it is listed with this placeholder text.
			Assert.Contains("(タイトル未入力)", page.Body);
			Assert.Contains("<a href=\"Content.modf?id=20080401100000\">Item of AdmPage</a>", page.Body);
			Assert.Contains("<a href=\"AdminEditDef.aspx?" + kw + "\">", page.Body);
			Assert.Contains("子キーワードを持つキーワードは削除できません。", page.Body);
			Assert.Contains("一般ライターIDの追加", page.Body);
			// The master-ID change form is not on this keyword's page. In the master-ID test it
			// does appear on the page reached just after signing in.
			Assert.DoesNotContain("マスターIDの変更", page.Body);
			Assert.Contains("Sitemap: " + site.Url("SiteMap.aspx"), client.Get("robots.txt").Body);
		}

		[Fact]
		public void AddingASubKeywordStoresItWithItsShortNameAndBadRequestsAreRefused()
		{
			SiteClient client = signIn();
			// The name and short name go into the query string unencoded, so they must be plain
			// ASCII without '&' or '+'.
			Assert.Contains("キーワード:【▲→AdmNew】の新規作成が完了しました。", addKeyword(client, root, "AdmNew", "admnew").Body);
			Assert.Contains("<shortKeyword>admnew</shortKeyword>", def("AdmNew"));
			Assert.Contains("キーワード:【▲→AdmNew→AdmNewSub】の新規作成", addKeyword(client, SiteData.Keyword("AdmNew"), "AdmNewSub", "admnewsub").Body);
			Assert.True(File.Exists(defFile("AdmNew", "AdmNewSub")));

			// In a query string "+" decodes to a space, so the keyword name is blank and the
			// request is refused as naming no keyword.
			Assert.Contains("作成するキーワードが指定されていません。", addKeyword(client, root, "+", "admnew2").Body);
			Assert.Contains("作成する短い名前が指定されていません。", addKeyword(client, root, "AdmNew2", "").Body);
			// Each refused request breaks exactly one rule. Here the short name "admnew" was
			// already taken at the start of this test. In the next line the keyword AdmNew already
			// exists, while its short name is new.
			Assert.Contains("指定された短い名前は既に使われています。", addKeyword(client, root, "AdmNew2", "admnew").Body);
			Assert.Contains("指定されたキーワードは既に存在します。", addKeyword(client, root, "AdmNew", "admnew2").Body);
			Assert.False(File.Exists(defFile("AdmNew2")));
		}

		[Fact]
		public void FillingShortNamesGivesOneToAKeywordWithout()
		{
			SiteClient client = signIn();
			addKeyword(client, root, "AdmFill", "admfill");
			// Submitting the settings form with an empty short name clears it, so the file holds
			// an empty element.
			client.Submit(client.Get("AdminEditDef.aspx?s=admfill"), "TextBoxShortKeyword", "", "ButtonSubmit", "変更する");
			Assert.Contains("<shortKeyword />", def("AdmFill"));

			SiteClient.Page page = client.Get("AdminFn.aspx?fn=fillShortKW");
			// The assigned name is "s" followed by digits and is not known in advance. It is
			// captured so it can be looked up in the file and used as the s= parameter.
			Match assigned = Regex.Match(page.Body, "キーワード【▲→AdmFill】に短い名前(s\\d+)を割り当てました。");
			Assert.True(assigned.Success, page.Body);
			Assert.Contains("<shortKeyword>" + assigned.Groups[1].Value + "</shortKeyword>", def("AdmFill"));
			Assert.Contains("<title>【▲→AdmFill】管理ページ</title>", client.Get("Admin.aspx?s=" + assigned.Groups[1].Value).Body);
		}

		[Fact]
		public void OnlyATerminalKeywordWithoutItemsOrDraftsIsDeletedAfterConfirmation()
		{
			SiteClient client = signIn();
			addKeyword(client, root, "AdmDel", "admdel");
			addKeyword(client, SiteData.Keyword("AdmDel"), "AdmDelSub", "admdelsub");
			SiteData.Use(site.Data);
			// The draft is reserved directly in the data folder, so the sub-keyword holds content
			// although it has no published item.
			ItemID draft = DraftManager.ReserveDraftID(SiteData.Keyword("AdmDel", "AdmDelSub"));

			// With neither s= nor kw= the request refers to the top keyword.
			Assert.Contains("最上位キーワードは削除できません。", client.Get("AdminFn.aspx?fn=delkwconf").Body);
			Assert.Contains("子キーワードを持つキーワードは削除できません。", client.Get("AdminFn.aspx?s=admdel&fn=delkw").Body);
			// Only the draft reserved above keeps the sub-keyword from being deleted. Removing it
			// next makes the deletion go through.
			Assert.Contains("コンテンツが含まれるキーワードを削除することはできません。", client.Get("AdminFn.aspx?s=admdelsub&fn=delkw").Body);
			Assert.True(File.Exists(defFile("AdmDel", "AdmDelSub")));

			DraftManager.Remove(draft);
			SiteClient.Page confirm = client.Get("AdminFn.aspx?s=admdelsub&fn=delkwconf");
			// In the confirmation link, the "&" between parameters is written as "&amp;".
			Assert.Contains("<a href=\"AdminFn.aspx?s=admdelsub&amp;fn=delkw\">本当に削除する</a>", confirm.Body);
			Assert.Contains("削除されたキーワード: 【▲→AdmDel→AdmDelSub】", client.Get("AdminFn.aspx?s=admdelsub&fn=delkw").Body);
			Assert.False(File.Exists(defFile("AdmDel", "AdmDelSub")));
			// With its only child gone, AdmDel is a terminal keyword now, so its page offers the
			// delete link.
			Assert.Contains("<a href=\"AdminFn.aspx?s=admdel&amp;fn=delkwconf\">このキーワードを削除する</a>", client.Get("Admin.aspx?s=admdel").Body);
		}

		[Fact]
		public void TheMasterIDChangesAfterConfirmationAndTheNewIDSignsInAsMaster()
		{
			string master = Path.Combine(site.Data, "auth", "master.xml");
			addUser("admmaster", "mpass");
			SiteClient client = signIn();
			Assert.Contains("新しいマスターIDが指定されていません。", client.Get("AdminFn.aspx?fn=changemasteridconf&new=").Body);
			SiteClient.Page confirm = client.Get("AdminFn.aspx?fn=changemasteridconf&new=admmaster");
			Assert.Contains("<a href=\"AdminFn.aspx?fn=changemasterid&amp;new=admmaster\">本当に変更する</a>", confirm.Body);
			Assert.Contains("現在のマスターID: Administrator", confirm.Body);

			Assert.Contains("マスターIDを変更しました。", client.Get("AdminFn.aspx?fn=changemasterid&new=admmaster").Body);
			Assert.Contains("<id>admmaster</id>", File.ReadAllText(master));
			// After the change, the old master's sign-in no longer reaches Admin.aspx and is sent
			// back to the sign-in page.
			Assert.Contains("Logon.aspx", client.Get("Admin.aspx").Url);

			SiteClient newMaster = new SiteClient(site);
			Assert.Contains("マスターIDの変更", newMaster.SignIn("admmaster", "mpass").Body);
			// The change is reverted so that signIn() in the other tests still gets master rights.
			newMaster.Get("AdminFn.aspx?fn=changemasterid&new=Administrator");
			Assert.Contains("<id>Administrator</id>", File.ReadAllText(master));
		}

		[Fact]
		public void AWriterIDManagesItsKeywordsOnlyAndIsRemovedAfterConfirmation()
		{
			addUser("admwriter", "wpass");
			SiteClient client = signIn();
			addKeyword(client, root, "AdmWriter", "admwriter");
			addKeyword(client, SiteData.Keyword("AdmWriter"), "AdmWriterSub", "admwritersub");
			addKeyword(client, root, "AdmOther", "admother");
			SiteClient.Page added = client.Get("AdminFn.aspx?fn=addgeneralid&kw=" + HttpUtility.UrlEncode(SiteData.Keyword("AdmWriter").EncodedKeyword) + "&new=admwriter");
			Assert.Contains("一般ライターIDを追加しました。", added.Body);
			Assert.Contains("<generalAuthorizationID>admwriter</generalAuthorizationID>", def("AdmWriter"));
			// The sub-keyword inherits the writer ID from AdmWriter, and its page marks the ID as
			// coming from the upper keyword.
			Assert.Contains("このキーワードを管理できる一般ライター権限を持つID (上位キーワード)", client.Get("Admin.aspx?s=admwritersub").Body);

			SiteClient writer = new SiteClient(site);
			SiteClient.Page page = signIn(writer, "admwriter", "wpass", "/Admin.aspx?s=admwritersub");
			Assert.Contains("<title>【▲→AdmWriter→AdmWriterSub】管理ページ</title>", page.Body);
			Assert.DoesNotContain("マスターID権限の管理機能", page.Body);
			Assert.Contains("マスター権限が必用です。", writer.Get("AdminFn.aspx?s=admwriter&fn=addgeneralid&new=other").Body);
			// A refused request ends the writer's sign-in, as the Logon.aspx check after the next
			// refusal shows. So the writer signs in again before each later step.
			signIn(writer, "admwriter", "wpass", "/Admin.aspx?s=admwriter");
			SiteClient.Page refused = writer.Get("AdminFn.aspx?s=admother&fn=delkwconf");
			Assert.Contains("<p>認証されたIDでアクセスが許可されないページ、情報、機能がリクエストされました。</p>", refused.Body);
			Assert.Contains("Logon.aspx", writer.Get("Admin.aspx?s=admwriter").Url);
			signIn(writer, "admwriter", "wpass", "/Admin.aspx?s=admwriter");
			// Opening the writer page of a keyword the writer does not manage does not lead to a
			// draft.
			Assert.DoesNotContain("draft", writer.Get("AdminWrite.aspx?s=admother").Url);
			SiteClient.Page draft = client.Get("AdminWrite.aspx?s=admother");
			signIn(writer, "admwriter", "wpass", "/Admin.aspx?s=admwriter");
			// The writer posts the master's draft form for AdmOther. Reloading the draft as master
			// shows that the title was not stored.
			writer.Submit(draft, "TextBoxTitle", "By the writer", "ButtonPreview", "確認");
			Assert.DoesNotContain("By the writer", client.Get(draft.Url).Body);

			Assert.Contains("指定された一般ライターIDが見つかりません。", client.Get("AdminFn.aspx?s=admwriter&fn=delgeneralidconf&generalid=nobody").Body);
			SiteClient.Page confirm = client.Get("AdminFn.aspx?s=admwriter&fn=delgeneralidconf&generalid=admwriter");
			Assert.Contains("<a href=\"AdminFn.aspx?s=admwriter&amp;fn=delgeneralid&amp;generalid=admwriter\">本当に削除する</a>", confirm.Body);
			Assert.Contains("削除された一般ライターID: admwriter", client.Get("AdminFn.aspx?s=admwriter&fn=delgeneralid&generalid=admwriter").Body);
			Assert.DoesNotContain("generalAuthorizationID", def("AdmWriter"));
		}

		[Fact]
		public void SigningOutLeadsToTheCoverPageAndEndsTheSignIn()
		{
			SiteClient client = signIn();
			// The URL checked is the one after redirects, so signing out ends on the cover page.
			Assert.Equal(site.Url("default.modf"), client.Get("AdminFn.aspx?fn=signout").Url);
			Assert.Contains("Logon.aspx", client.Get("Admin.aspx").Url);
		}

		[Fact]
		public void TheMessagePageShowsEachLineAndAnUnknownFunctionIsAnError()
		{
			SiteClient client = signIn();
			// The message is split at each newline, and each line becomes its own paragraph.
			SiteClient.Page page = client.Get("AdminFn.aspx?msg=" + HttpUtility.UrlEncode("First line\nSecond line"));
			Assert.Contains("<p>First line</p>", page.Body);
			Assert.Contains("<p>Second line</p>", page.Body);
			Assert.Contains("<p>(メッセージはありません)</p>", client.Get("AdminFn.aspx").Body);
			SiteClient.Page unknown = client.Get("AdminFn.aspx?fn=nosuchfunction");
			Assert.Contains("<p>エラー報告 (機能実行)</p>", unknown.Body);
			Assert.Contains("<p>未知の機能が指定されました。処理は行われません。</p>", unknown.Body);
		}

		[Fact]
		public void KeywordSettingsShowInheritedValuesAreSavedAndReadBackAndAShortNameInUseIsRefused()
		{
			SiteClient client = signIn();
			addKeyword(client, root, "AdmDef", "admdef");
			addKeyword(client, SiteData.Keyword("AdmDef"), "AdmDefSub", "admdefsub");
			client.Submit(client.Get("AdminEditDef.aspx?s=admdef"), "TextBoxTitle", "Parent title", "ButtonSubmit", "変更する");
			SiteClient.Page form = client.Get("AdminEditDef.aspx?s=admdefsub");
			// A field left empty takes the parent's value, which the sub-keyword's form shows next
			// to the field.
			Assert.Contains("空欄にした場合: <strong>Parent title</strong>", form.Body);

			// Checked checkboxes are sent as "on". The header checkbox is stored as XhtmlByText,
			// and with the footer checkbox set the footer markup reaches the cover page unescaped.
			SiteClient.Page saved = client.Submit(form, "TextBoxTitle", "Sub title", "CheckBoxHeaderTextType", "on",
				"TextBoxFootText", "<b>Bold</b> footer", "CheckboxFootTextType", "on",
				"TextBoxSmtpServerHostName", site.SmtpHost, "TextBoxShortKeyword", "admdefsub2", "ButtonSubmit", "変更する");
			Assert.Contains("<p>変更しました。</p>", saved.Body);
			string file = def("AdmDef", "AdmDefSub");
			Assert.Contains("<title>Sub title</title>", file);
			Assert.Contains("<headTextType>XhtmlByText</headTextType>", file);
			Assert.Contains("<smtpServerHostName>" + site.SmtpHost + "</smtpServerHostName>", file);
			Assert.Contains("<shortKeyword>admdefsub2</shortKeyword>", file);
			// The short name was changed to admdefsub2 in the submit above, so the keyword is
			// reached by its new name from here on.
			form = client.Get("AdminEditDef.aspx?s=admdefsub2");
			Assert.Contains("value=\"Sub title\"", form.Body);
			Assert.Contains("checked=\"checked\"", form.Body);
			Assert.Contains("<b>Bold</b> footer", client.Get("default.modf?s=admdefsub2").Body);

			// The parent's short name is refused, and neither the new title nor the new short name
			// is saved.
			SiteClient.Page refused = client.Submit(form, "TextBoxTitle", "Refused title", "TextBoxShortKeyword", "admdef", "ButtonSubmit", "変更する");
			Assert.Contains("短い名前 [admdef] は既に使用されています。", refused.Body);
			Assert.Contains("<title>Sub title</title>", def("AdmDef", "AdmDefSub"));
			Assert.Contains("value=\"Sub title\"", client.Get("AdminEditDef.aspx?s=admdefsub2").Body);
		}

		[Fact]
		public void AdminResultAddsAKeywordFillsShortNamesAndShowsMessages()
		{
			SiteClient client = signIn();
			// AdminResult.aspx takes the same fn parameters as AdminFn.aspx and prints each
			// message line in its own paragraph.
			SiteClient.Page added = client.Get("AdminResult.aspx?fn=addkw&kw=" + HttpUtility.UrlEncode(root.EncodedKeyword) + "&new=AdmResult&sk=admresult");
			Assert.Contains("<p>キーワード:【▲→AdmResult】の新規作成が完了しました。</p>", added.Body);
			Assert.Contains("<shortKeyword>admresult</shortKeyword>", def("AdmResult"));

			client.Submit(client.Get("AdminEditDef.aspx?s=admresult"), "TextBoxShortKeyword", "", "ButtonSubmit", "変更する");
			Assert.Matches("<p>キーワード【▲→AdmResult】に短い名前s\\d+を割り当てました。</p>", client.Get("AdminResult.aspx?fn=fillShortKW").Body);
			Assert.Contains("<p>Hello</p>", client.Get("AdminResult.aspx?msg=Hello").Body);
		}
	}
}
