/*
 * Runs one administrative function per request, chosen by the fn parameter. The functions cover
 * deleting content, keywords and writer IDs, adding keywords, filling in short names, changing the
 * master ID, and handling pending and received TrackBacks. Page_Load first resolves the
 * per-request fields keyword and itemID, then checks access, maps fn to an integer through a
 * shared static table, and calls the matching method. Destructive actions take two requests: a
 * confirm method checks the input and writes a link or form that calls this page again with the
 * execute fn, and the execute method repeats the same checks before changing anything. Each method
 * sets myName before its checks, and any errorPageException or NotPermittedException ends in
 * error(), which titles the report page with that name.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MagSiteLib;
using NestedHtmlWriter;
using AWebProcedureFramework;

namespace MagSite
{
	/// <summary>
	/// 各種機能実行プログラム。
	/// </summary>
	public class AdminFn : System.Web.UI.Page
	{
		/// <summary>
		/// 動作オプションのうち、メソッドを特定する引数名などから、そのメソッドに対応する
		/// 内部値へのハッシュ。クラスの実行専用領域に配置される。このハッシュに反映していないのは
		/// ログオフのsignoutと、表示するメッセージの名前のmsg。
		/// </summary>
		private static Hashtable internalCodeFnHash;

		/// <summary>
		/// 実行中の機能の名前。エラー報告の表示に使われる。
		/// </summary>
		private string myName = "機能実行";

		/// <summary>
		/// 対象キーワード。
		/// </summary>
		private FullKeyword keyword = FullKeyword.NoKeyword;

		/// <summary>
		/// 処理対象のコンテンツのID。
		/// </summary>
		private ItemID itemID = ItemID.NoItem;

		/// <summary>
		/// 人が読むための日付の書式。
		/// </summary>
		private const string dateTimeFormatForHuman = "yyyy年MM月dd日HH時mm分ss秒";

		/// <summary>
		/// 受信トラックバックを特定するための日付の書式。
		/// </summary>
		private const string dateTimeFormatForID = "yyyyMMddHHmmss";

		/// <summary>
		/// メッセージを表示する。showMesssage(string[] message)に、message文字列を行ごとに\nで
		/// 分割して配列にしたものを渡す。
		/// </summary>
		/// <param name="message"></param>
		private void showMesssageSub(string message)
		{
			// The line-by-line reader splits on \n, \r\n or \r, so "a\nb" gives two paragraphs and
			// a trailing newline adds no empty line; an empty message yields no lines, leaving
			// only the heading and footer.
			ArrayList messageArray = new ArrayList();
			StringReader messageString = new StringReader(message);
			while (true)
			{
				string oneLine=messageString.ReadLine();
				if (oneLine == null) break;
				messageArray.Add(oneLine);
			}
			// Hands the collected lines to the array overload, which renders each one as its own
			// paragraph.
			showMesssageSub((string[])messageArray.ToArray(typeof(string)));
		}

		/// <summary>
		/// 指定されたメッセージを表示する。
		/// </summary>
		/// <param name="messages"></param>
		private void showMesssageSub(string[] messages)
		{
			/* 標準のHTML出力 */
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, "処理結果のレポート", keyword))
			{
				/* ブロックレベル要素 */
				using (NhHx h2 = doc.B.CreateHx(1))
				{
					// The heading text is fixed for every report; the function name appears only
					// in the first message line that error() adds.
					h2.WriteText("処理結果のレポート");
				}
				// Messages are written in array order, one paragraph each, with no escaping or
				// joining done here.
				foreach (string message in messages)
				{
					doc.B.WritePText(message);
				}
				/* 管理画面フッタ */
				WriteLib.WriteHorizontalLine(doc.B);
				// The footer uses the current keyword field, so a method that reassigned keyword
				// (addKeyword does) gets a footer for the new keyword.
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		/// <summary>
		/// メッセージを表示する。メッセージは、リクエストのmsgにある文字列を使う。
		/// </summary>
		private void showMesssage()
		{
			// Used only when the request carries no msg value at all; an empty msg is shown as an
			// empty paragraph instead.
			string msg="(メッセージはありません)";

			/* REQUESTから値を取得する */
			if (Request["msg"] != null) {
				// The Request indexer searches query string, form, cookies and server variables,
				// so msg may come from any of them.
				msg = Request["msg"];
			}

			/* データの読み込み×2だが、サブ呼び出しなので我慢 */
			showMesssageSub(msg);
		}

		//--------------------------------------------------------------------------------
		// 関数群
		//--------------------------------------------------------------------------------

		/// <summary>
		/// エラーを表示する。showMesssage(string[] message)に、1行目にタイトルを付け加えて
		/// 配列にしたものを渡す。
		/// </summary>
		/// <param name="message"></param>
		private void error(string message)
		{
			// The title line embeds myName as set by the calling method, e.g. a failure in
			// addKeyword produces "エラー報告 (キーワードの追加)" followed by the message.
			string[] messages = new string[]{"エラー報告 ("+myName+")", message};
			showMesssageSub(messages);
		}

		/// <summary>
		/// 新規キーワードを追加する機能。
		/// </summary>
		private void addKeyword()
		{
			// Set before any check so that every error() call below is labelled with this
			// function's name.
			myName = "キーワードの追加";

			/* nullでないこと */
			if (Request["new"] == null) {
				// A missing parameter and a whitespace-only one (next check) produce the same
				// message; both checks must stay before the Trim calls further down.
				error("作成するキーワードが指定されていません。追加は行われません。");
				return;
			}

			/* nullまたは空でないこと */
			if (Request["new"].Trim().Length == 0) {
				error("作成するキーワードが指定されていません。追加は行われません。");
				return;
			}

			/* nullでないこと */
			if (Request["sk"] == null) {
				// The short name is validated the same way as the keyword name: present, then
				// non-blank after Trim.
				error("作成する短い名前が指定されていません。追加は行われません。");
				return;
			}

			/* nullまたは空でないこと */
			if (Request["sk"].Trim().Length == 0) {
				error("作成する短い名前が指定されていません。追加は行われません。");
				return;
			}

			/* 短い名前として登録されていないこと */
			if (ShortKeywordFinder.IsShortKeyword(Request["sk"].Trim())) {
				// Uniqueness is tested on the trimmed value, the same value that is stored later.
				error("指定された短い名前は既に使われています。追加は行われません。");
				return;
			}

			/* キーワードを作る */
			string[] newKeywordArray = new string[this.keyword.Keywords.Length + 1];
			int j;
			for (j=0; j<this.keyword.Keywords.Length ; ++j) {
				newKeywordArray[j] = this.keyword.Keywords[j];
			}
			newKeywordArray[this.keyword.Keywords.Length] = Request["new"].Trim();
			FullKeyword newKeyword = new FullKeyword(newKeywordArray);

			/* 既に登録されているか調べる */
			if (ItemListManager.ContentList.IsKeyword(newKeyword)) {
				error("指定されたキーワードは既に存在します。追加は行われません。");
				return;
			}
			// The short name is re-read and trimmed here; the uniqueness check above used the same
			// trimmed value.
			string newShortIndex = Request["sk"].Trim();

			/* 登録する */
			SectionDef sectionDef = SectionDefManager.AddKeyword(newKeyword);
			// AddKeyword returns the section definition for the new keyword; its short name is
			// written into the raw definition and then Update is called to apply it.
			sectionDef.GetRawSectionDef().ShortKeyword = newShortIndex;
			sectionDef.Update();
			// Switching the field makes the report page and its footer refer to the newly created
			// keyword.
			keyword = newKeyword;

			/* メッセージを表示する */
			showMesssageSub("キーワード:"+WriteLib.KeywordToHumanReadableString(newKeyword)+"の新規作成が完了しました。");
		}

		/// <summary>
		/// 短い名前が登録されていないすべてのキーワードについて、短い名前を割り当てる処理。
		/// </summary>
		private void fillShortKeyword()
		{
			// Collects one report line per keyword that receives a short name, framed by a start
			// line and a completion line.
			ArrayList resultMessages = new ArrayList();
			resultMessages.Add("短い名前が登録されていない全てのキーワードについて短い名前を割り当てます。");

			/* キーワードを1つずつ入れ替える。 */
			FullKeyword[] keywords = ItemListManager.ContentList.GetKeywordList();
			// This loop variable hides the keyword field, so inside the loop keyword means the
			// listed keyword, not the request's keyword.
			foreach(FullKeyword keyword in keywords) {
				/* 基本ルートキーワードかnoKeywordならパス */
				if (keyword.IsRootKeyword() || keyword.IsNoKeyword()) continue;

				/* キーワードならば、短い名前が登録されているか確認し、						*/
				/* もし登録されていなければ、キーワードに新しい短い名前を割り当て、取り直す */
				SectionDef sectionDef = SectionDefManager.GetSectionDef(keyword);
				// An empty string marks a keyword with no short name; keywords that already have
				// one are left untouched, so a second run adds nothing for keywords filled by the
				// first.
				if (sectionDef.ShortKeyword == "") {
					// A fresh short name comes from ShortKeywordFinder and is stored through the
					// raw definition, then applied with Update.
					sectionDef.GetRawSectionDef().ShortKeyword = ShortKeywordFinder.GetNewShortKeyword();
					sectionDef.Update();
					// The short name in the message is read back from the section definition after
					// Update.
					resultMessages.Add(string.Format("キーワード{0}に短い名前{1}を割り当てました。", WriteLib.KeywordToHumanReadableString(keyword), sectionDef.ShortKeyword));
				} 
			}

			// The report is shown even when no keyword needed a name, in which case it holds only
			// the start and completion lines.
			resultMessages.Add("完了しました。");
			showMesssageSub((string[])resultMessages.ToArray(typeof(string)));
		}

		/// <summary>
		/// 削除が可能なキーワードかどうかを事前チェックする機能。
		/// </summary>
		private bool deleteKeywordCheckSub(FullKeyword keyword, NhBlock block)
		{
			/* ルートを削除しようとした場合は、エラーページに飛ばして終了する */
			if (keyword.IsRootKeyword()) {
				// Checks run in a fixed order, root, then child keywords, then contained items,
				// and the first one that fails writes its reasons into the given block and returns
				// false. Both the confirm page and the delete step call this, so the deletion
				// re-checks the keyword's state at execution time.
				block.WritePText("このキーワードは削除できません。");
				block.WritePText("最上位キーワードは削除できません。");
				return false;
			}

			/* 末端キーワードでなければ、エラーページに飛ばして終了する */
			if (! ItemListManager.ContentList.IsTerminalKeyword(keyword)) {
				block.WritePText("このキーワードは削除できません。");
				block.WritePText("子キーワードを持つキーワードは削除できません。");
				block.WritePText("たとえば、▲→A→Bというキーワードがあるとき、Aを削除するには、先にBを削除する必要があります。");
				return false;
			}

			/* 中にコンテンツがあれば、エラーページに飛ばして終了する */
			if (! GeneralContentsHandler.IsNoItemKeyword(keyword)) {
				block.WritePText("このキーワードは削除できません。");
				block.WritePText("コンテンツが含まれるキーワードを削除することはできません。");
				block.WritePText("コンテンツには、作成中のドラフトコンテンツを含みます。");
				block.WritePText("このキーワードを削除するには、先にこのキーワードに属するコンテンツを削除して下さい。");
				return false;
			}
			return true;
		}
		
		/// <summary>
		/// 特定のキーワードを削除する機能。削除確認メッセージを出して、実際の削除をしに行く。
		/// </summary>
		private void deleteKeywordConfirm()
		{
			// Here myName is also used as the page title and heading.
			myName = "キーワード削除確認";

			/* 標準のHTML出力 */
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, keyword))
			{
				/* ブロックレベル要素 */
				doc.B.WriteHxText(1, myName);
				// When the check fails, its reasons replace the confirmation text and link, but
				// the footer is still written.
				if (deleteKeywordCheckSub(this.keyword, doc.B)) {
					doc.B.WritePText("キーワードを削除しようとしています。");
					doc.B.WritePText("本当に削除する場合は、下記の「本当に削除する」のリンクをクリックしてください。");
					doc.B.WritePText("削除しない場合は他のページへ移動してください。");
					using (NhP p = doc.B.CreateP())
					{
						p.WriteText("[");
						using (NhA a = p.CreateA())
						{
							// The link points back to this page with fn=delkw and the current
							// keyword, so the delete step sees the same keyword after Page_Load
							// resolves it.
							WriteLib.WriteHrefAttr(a, keyword, ItemID.NoItem, "AdminFn.aspx", "delkw");
							a.WriteText("本当に削除する");
						}
						p.WriteText("]");
					}
					using (NhP p = doc.B.CreateP())
					{
						p.WriteText("削除対象のキーワード: ");
						p.WriteText(WriteLib.KeywordToHumanReadableString(keyword));
					}
				}

				/* 管理画面フッタ */
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		/// <summary>
		/// 特定のキーワードを削除する機能。実際の削除をする。
		/// </summary>
		private void deleteKeyword()
		{
			// Deletion re-runs deleteKeywordCheckSub instead of trusting the confirm page, because
			// the keyword may have gained children or items in between.
			myName = "キーワード削除実行";

			/* 標準のHTML出力 */
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, keyword))
			{
				/* ブロックレベル要素 */
				doc.B.WriteHxText(1, myName);
				if (deleteKeywordCheckSub(this.keyword, doc.B))
				{
					// The keyword is removed from four stores in turn: access ranking, section
					// definitions, the content index and the short name registry.
					KeywordAccessRanking.RemoveKeyword(this.keyword);
					SectionDefManager.RemoveByKeyword(this.keyword);
					ItemListManager.ContentList.RemoveKeywordFromIndexes(this.keyword);
					ShortKeywordFinder.RemoveByKeyword(this.keyword);
					doc.B.WritePText("キーワードは削除されました。");
					using (NhP ph = doc.B.CreateP())
					{
						ph.WriteText("削除されたキーワード: ");
						ph.WriteText(WriteLib.KeywordToHumanReadableString(keyword));
					}
				}

				/* 管理画面フッタ */
				WriteLib.WriteHorizontalLine(doc.B);
				// The footer gets NoKeyword because the keyword in the field has just been
				// removed.
				WriteLib.WriteAdminFooter(doc.B, FullKeyword.NoKeyword);
			}
		}

		/// <summary>
		/// コンテンツ削除の事前確認処理。
		/// </summary>
		private void deleteContentConfirm()
		{
			// itemID was parsed by Page_Load; this method only validates and displays it.
			myName = "コンテンツ削除確認";

			/* IDが指定されていない場合は、エラーページを表示する */
			if (this.itemID.IsNoItem()) {
				// NoItem means the request carried no usable id.
				error("IDが指定されていません。処理は行われません。");
				return;
			}

			/* idから、指定されたコンテンツを読み出す。存在しない場合はエラーページを表示する */
			Item delObj = GeneralContentsHandler.GetItem(itemID);
			// GetItem signals an unknown id with a dummy item, which this check turns into an
			// error page.
			if (delObj.IsDummyItem()) {
				error("指定IDに該当するコンテンツはありません。処理は行われません。");
				return;
			}

			/* 削除を確認する */
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, delObj.Keyword))
			{
				/* ブロックレベル要素 */
				doc.B.WriteHxText(1, myName);
				doc.B.WritePText("コンテンツを削除しようとしています。");
				doc.B.WritePText("本当に削除する場合は、下記の「本当に削除する」のリンクをクリックしてください。");
				doc.B.WritePText("削除しない場合は他のページへ移動してください。");
				using (NhP p = doc.B.CreateP())
				{
					// The execute link carries only fn and the raw id; Page_Load will derive the
					// keyword from the item again.
					p.WriteAText("AdminFn.aspx?fn=delcont&id=" + itemID.ID, "本当に削除する");
				}
				doc.B.WriteHxText(2, "削除対象のコンテンツ");
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("キーワード: ");
					p.WriteText(WriteLib.KeywordToHumanReadableString(delObj.Keyword));
				}
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("日付: ");
					// Drafts take their date from DraftManager's timestamp for the id, while
					// published items use the item's own Date.
					if (itemID.IsDraftItemID()) 
						p.WriteText(DraftManager.GetItemTimeStamp(itemID).ToString(dateTimeFormatForHuman));
					else
						p.WriteText(delObj.Date.ToString(dateTimeFormatForHuman));
				}
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("タイトル: ");
					p.WriteText(delObj.Subject);
				}
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("ダイジェスト: ");
					p.WriteText(delObj.GetDigestText());
				}

				/* 管理画面フッタ */
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, delObj.Keyword);
			}
		}

		/// <summary>
		/// コンテンツ削除の実処理。
		/// </summary>
		private void deleteContent()
		{
			// Execution repeats both id checks from the confirm step because it can be requested
			// directly.
			myName = "コンテンツ削除実行";

			/* IDが指定されていない場合は、エラーページを表示する */
			if (this.itemID.IsNoItem()) {
				error("IDが指定されていません。処理は行われません。");
				return;
			}

			/* idから、指定されたコンテンツを読み出す。存在しない場合はエラーページを表示する */
			Item delObj = GeneralContentsHandler.GetItem(itemID);
			if (delObj.IsDummyItem()) {
				error("指定IDに該当するコンテンツはありません。処理は行われません。");
				return;
			}

			/* 削除実行 */
			if (this.itemID.IsDraftItemID()) {
				/* ドラフトの削除 */
				DraftManager.Remove(this.itemID);
			} else {
				/* カテゴリから参照されているか確認し、されていれば削除する */
				foreach (string category in delObj.GetCategoryNames()) {
					// For published items, the id is removed from each category the item names and
					// each category is updated; drafts skip this step and are removed through
					// DraftManager only.
					CategoryManager.OnlyOneCache.GetCategory(category).Remove(itemID.ID);
					CategoryManager.OnlyOneCache.GetCategory(category).Update();
				}

				/* コンテンツの削除 */
				ItemListManager.ContentList.Remove(this.itemID);
			}
			// After deletion the id is cleared; keyword still holds the deleted item's keyword
			// from Page_Load, so the footer links to that keyword.
			this.itemID = ItemID.NoItem;

			/* 戻るように指示する */
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, keyword))
			{
				/* ブロックレベル要素 */
				doc.B.WriteHxText(1, myName);
				doc.B.WritePText("コンテンツの削除は完了しました。");

				/* 管理画面フッタ */
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		/// <summary>
		/// マスターID変更作業指示文を表示する
		/// </summary>
		private void writeMasterIDInfo(NhBlock block)
		{
			// Shared by the confirm and execute pages; it echoes the raw new parameter, while
			// changeMasterID stores the trimmed value.
			using (NhP p = block.CreateP())
			{
				p.WriteText("新しいのマスターID: ");
				p.WriteText(Request["new"]);
			}
			block.WriteHxText(2, "ご注意 (必ずお読み下さい)");
			block.WritePText("　マスターIDは、マスター権限の認証の対象となるIDです。一般の書き込み用のIDとは異なるものです。");
			block.WritePText("　認証可能なIDの中から、1つのID名を指定してください。");
			block.WritePText("　マスターIDを存在しないIDに変更することができます。その場合、マスターIDで認証することが不可能になります。変更は慎重に行ってください。誤ったIDを設定した場合の回復の手順は、readme.txtを参照してください。");
			block.WritePText("　マスターIDの変更に成功すると、認証情報が無効になり、再度ログオンが要求されます。これは正常な動作ですので、新しいIDでログオンし直してください。");
		}

		/// <summary>
		/// マスターID変更の事前確認処理。
		/// </summary>
		private void changeMasterIDConfirm()
		{
			// The master permission check comes before the parameter check, so the parameter is
			// validated only after that call returns.
			myName = "マスターID変更確認";

			/* マスター認証 */
			Authorization.ConfirmMasterAccessPermission(User.Identity.Name);

			/* newがnullまたは空のとき、エラーページを表示する */
			if (Request["new"] == null || Request["new"].Trim().Length == 0)
			{
				// Null and whitespace-only values are both rejected with the same message.
				error("新しいマスターIDが指定されていません。変更は行われません。");
				return;
			}

			/* 変更を確認する */
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, FullKeyword.NoKeyword))
			{
				/* ブロックレベル要素 */
				doc.B.WriteHxText(1, myName);
				doc.B.WritePText("マスターIDを変更しようとしています。");
				doc.B.WritePText("本当に変更する場合は、下記の「本当に変更する」のリンクをクリックしてください。");
				doc.B.WritePText("変更しない場合は他のページへ移動してください。");
				using (NhP p = doc.B.CreateP())
				{
					// The new ID is URL-encoded into the link, so characters such as spaces or &
					// arrive intact in the execute request.
					StringBuilder hrefString = new StringBuilder();
					hrefString.Append("AdminFn.aspx");
					hrefString.Append("?fn=changemasterid&new=");
					hrefString.Append(Server.UrlEncode(Request["new"]));
					p.WriteText("[");
					p.WriteAText(hrefString.ToString(), "本当に変更する");
					p.WriteText("]");
				}
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("現在のマスターID: ");
					// The current master ID is shown next to the link so the two can be compared
					// before confirming.
					p.WriteText(AuthMasterFile.ID);
				}
				writeMasterIDInfo(doc.B);

				/* 管理画面フッタ */
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, FullKeyword.NoKeyword);
			}
		}

		/// <summary>
		/// マスターID変更の実処理。
		/// </summary>
		private void changeMasterID()
		{
			// Execution repeats the master check and parameter check, since it can be requested
			// without the confirm page.
			myName = "マスターID変更";

			/* マスター認証 */
			Authorization.ConfirmMasterAccessPermission(User.Identity.Name);

			/* newがnullまたは空のとき、エラーページを表示する */
			if (Request["new"] == null || Request["new"].Trim().Length == 0)
			{
				error("新しいマスターIDが指定されていません。変更は行われません。");
				return;
			}

			/* 変更を実行する */
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, FullKeyword.NoKeyword))
			{
				/* ブロックレベル要素 */
				doc.B.WriteHxText(1, myName);
				// The trimmed value is stored and applied with Update before the page is written;
				// after the page the user is signed out, so the next request requires logon with
				// the new ID.
				AuthMasterFile.ID = Request["new"].Trim();
				AuthMasterFile.Update();
				doc.B.WritePText("マスターIDを変更しました。");
				writeMasterIDInfo(doc.B);

				/* 管理画面フッタ */
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, FullKeyword.NoKeyword);
			}

			/* ログオフする */
			FormsAuthentication.SignOut();
		}

		/// <summary>
		/// 新一般ライターID追加の実処理。
		/// </summary>
		private void addGeneralID()
		{
			// Requires master permission, then a non-blank new parameter.
			myName = "一般ライターIDの追加";

			/* マスター認証 */
			Authorization.ConfirmMasterAccessPermission(User.Identity.Name);

			/* generalIDがnullまたは空のとき、エラーページを表示する */
			if (Request["new"] == null || Request["new"].Trim().Length == 0)
			{
				error("新しい一般ライターIDが指定されていません。指定は行われません。");
				return;
			}

			/* 変更を実行する */
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, keyword))
			{
				/* ブロックレベル要素 */
				doc.B.WriteHxText(1, myName);
				// The ID is added to the general writer list of the current keyword's section
				// definition and applied with Update.
				SectionDef sd = SectionDefManager.GetSectionDef(this.keyword);
				sd.GetRawSectionDef().GeneralAuthrizationIDs.Add(Request["new"].Trim());
				sd.Update();
				doc.B.WritePText("一般ライターIDを追加しました。");
				doc.B.WritePText("追加されたID:");
				doc.B.WritePText(Request["new"].Trim());

				/* 管理画面フッタ */
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, this.keyword);
			}

		}

		/// <summary>
		/// 一般ライターID削除の事前確認処理。
		/// 削除確認メッセージを出して、実際の削除をしに行く。
		/// </summary>
		private void deleteGeneralIDConfirm()
		{
			// The section definition is loaded before the master check; it is needed below to test
			// whether the ID exists.
			myName = "一般ライターID削除確認";

			/* 一般IDを読み出す */
			SectionDef sd = SectionDefManager.GetSectionDef(this.keyword);

			/* マスター認証 */
			Authorization.ConfirmMasterAccessPermission(User.Identity.Name);

			/* generalIDがnullまたは空のとき、エラーページを表示する */
			if (Request["generalid"] == null || Request["generalid"].Trim().Length == 0)
			{
				error("削除する一般ライターIDが指定されていません。削除は行われません。");
				return;
			}

			/* 実際に一致するIDがあるか確認し、なければエラーページを表示する */
			if (! sd.GetRawSectionDef().GeneralAuthrizationIDs.Contains(Request["generalid"].Trim()))
			{
				// The trimmed generalid must appear in the keyword's writer list, so a confirm
				// link is only offered for an ID that can actually be removed.
				error("指定された一般ライターIDが見つかりません。削除は行われません。");
				return;
			}

			/* 標準のHTML出力 */
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, keyword))
			{
				/* ブロックレベル要素 */
				doc.B.WriteHxText(1, myName);
				doc.B.WritePText("一般ライターIDを削除しようとしています。");
				doc.B.WritePText("本当に削除する場合は、下記の「本当に削除する」のリンクをクリックしてください。");
				doc.B.WritePText("削除しない場合は他のページへ移動してください。");
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("[");
					using (NhA a = p.CreateA())
					{
						// Besides keyword and fn=delgeneralid, the link carries generalid as an
						// extra name and value pair holding the trimmed ID.
						WriteLib.WriteHrefAttr(a, keyword, ItemID.NoItem, "AdminFn.aspx", "delgeneralid",
							"generalid", Request["generalid"].Trim());
						a.WriteText("本当に削除する");
					}
					p.WriteText("]");
				}
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("削除対象の一般ライターID: ");
					p.WriteText(Request["generalid"].Trim());
				}

				/* 管理画面フッタ */
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, this.keyword);
			}

		}
		
		/// <summary>
		/// 一般ライターID削除の実処理。
		/// </summary>
		private void deleteGeneralID()
		{
			// The execute step repeats the null, blank and membership checks from the confirm step
			// before removing anything.
			myName = "一般ライターID削除実行";

			/* 一般IDを読み出す */
			SectionDef sd = SectionDefManager.GetSectionDef(this.keyword);

			/* マスター認証 */
			Authorization.ConfirmMasterAccessPermission(User.Identity.Name);

			/* generalIDがnullまたは空のとき、エラーページを表示する */
			if (Request["generalid"] == null || Request["generalid"].Trim().Length == 0)
			{
				error("削除する一般ライターIDが指定されていません。削除は行われません。");
				return;
			}

			/* 実際に一致するIDがあるか確認し、なければエラーページを表示する */
			if (! sd.GetRawSectionDef().GeneralAuthrizationIDs.Contains(Request["generalid"].Trim()))
			{
				error("指定された一般ライターIDが見つかりません。削除は行われません。");
				return;
			}

			/* 標準のHTML出力 */
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, keyword))
			{
				/* ブロックレベル要素 */
				doc.B.WriteHxText(1, myName);
				// Removal and Update happen inside the output block, after the heading has already
				// been written.
				sd.GetRawSectionDef().GeneralAuthrizationIDs.Remove(Request["generalid"].Trim());
				sd.Update();
				doc.B.WritePText("一般ライターIDが削除されました。");
				using (NhP ph = doc.B.CreateP())
				{
					ph.WriteText("削除された一般ライターID: ");
					ph.WriteText(Request["generalid"].Trim());
				}

				/* 管理画面フッタ */
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, this.keyword);
			}
		}



		/// <summary>
		/// TrackBack URL削除系で使われる、TrackBack URLを特定する処理。
		/// </summary>
		/// <returns></returns>
		private string getTrackBackUrlToDelete()
		{
			/* urlのチェック */
			if (Request["url"] == null || Request["url"].Trim().Length == 0) {
				// Failures are thrown rather than returned; Page_Load catches errorPageException
				// and shows the message under the caller's myName.
				throw new errorPageException("削除するTrackBack ping URLが指定されていません。削除は行われません。");
			}
			string trackBackUrl = Request["url"].Trim();

			/* 現在ペンディング指定されている発行予定URLかどうかチェックする */
			Item item = GeneralContentsHandler.GetItem(itemID);
			// The trimmed URL must exactly match an entry in the item's pending TrackBack list;
			// any other URL is rejected.
			if (! item.GetPendingTrackBackUrls().Contains(trackBackUrl)) {
				throw new errorPageException("指定されたTrackBack ping URLが見つかりません。削除は行われません。");
			}

			// The returned value is the trimmed URL, the same string that was matched.
			return trackBackUrl;
		}

		/// <summary>
		/// TrackBack ping URLの削除要求指示を出して、実際の削除をしに行く。
		/// </summary>
		private void deleteTrackBackRequestConfirm()
		{
			// The page uses item.Keyword instead of the keyword field, so its title context
			// follows the item being edited.
			myName = "TrackBack ping URL削除確認";

			/* itemIDとURLがあってるか分からないけど、処理できるからok。*/
			Item item = GeneralContentsHandler.GetItem(itemID);
			// Validation happens before the document is opened, so on failure only the error page
			// is written.
			string trackBackUrl = getTrackBackUrlToDelete();

			/* 標準のHTML出力 */
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, item.Keyword))
			{
				/* ブロックレベル要素 */
				doc.B.WriteHxText(1, myName);
				doc.B.WritePText("削除するURL: " + trackBackUrl);
				doc.B.WritePText("本当に削除する場合は、以下の[本当に削除する]をクリックして下さい。");
				doc.B.WritePText("削除しない場合は、以下の[削除しないでTrackBack ping送信を続ける]をクリックして下さい。これを選択した場合、このURLは、「過去に送信エラーでペンディング指定されたトラックバック一覧」に残されます。");
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("[");
					// The URL is encoded with HttpUtility.UrlEncode so its own query characters do
					// not break the outer query string.
					p.WriteAText("AdminFn.aspx?fn=deltbreq&id=" + item.ItemID + "&url="+ HttpUtility.UrlEncode(trackBackUrl), "本当に削除する");
					p.WriteText("][");
					// The second link continues the TrackBack sending procedure for the same item
					// and leaves the URL pending.
					p.WriteAText(WriteLib.BuildUrlToSendingTrackBackProcedure(TrackBackProcedure.TrackBackSendWebProcItem, item.ItemID), "削除しないでTrackBack ping送信を続ける");

					p.WriteText("]");
				}
				// The same warning closes both the confirm and the result pages of this TrackBack
				// flow.
				doc.B.WritePText(deletingTrackBackUrlWarnText);
			}
		}

		/// <summary>
		/// 削除系の注意書き
		/// </summary>
		private const string deletingTrackBackUrlWarnText = "Webブラウザの、進む、戻る、お気に入りなどの操作は行わないよう、お願いいたします。これを行うと、これ以後のTrackBack ping送信が行われなくなります。送信が行われなかったTrackBack ping URLは「過去に送信エラーでペンディング指定されたトラックバック一覧」に残ります。再度コンテンツの編集を選び、URLを「トラックバック送信対象となるトラックバックURL」に移動させた後に、「書き込む」ボタンをクリックすると再送信できます。";

		/// <summary>
		/// TrackBack ping URLの削除要求を削除する実処理
		/// </summary>
		private void deleteTrackBackRequest()
		{
			// The URL is re-validated against the pending list at execution time by
			// getTrackBackUrlToDelete.
			myName = "TrackBack ping URL削除実行";

			/* 処理する */
			Item item = GeneralContentsHandler.GetItem(itemID);
			string trackBackUrl = getTrackBackUrlToDelete();
			// Removal and Update are done while holding a lock on the Item object, so they do not
			// interleave with other code that locks the same instance.
			lock (item) {
				item.RemovePendingTrackBackUrl(trackBackUrl);
				item.Update();
			}

			/* HTML表示 */
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, item.Keyword))
			{
				/* ブロックレベル要素 */
				doc.B.WriteHxText(1, myName);
				// After deletion the user is sent back into the TrackBack sending procedure for
				// this item.
				doc.B.WritePText("TrackBack ping URLは正常に削除されました。。");
				doc.B.WritePText("削除されたURL: " + trackBackUrl);
				doc.B.WritePText("下記の[TrackBack ping送信を続ける]をクリックして作業を続けて下さい。");
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("[");
					p.WriteAText(WriteLib.BuildUrlToSendingTrackBackProcedure(TrackBackProcedure.TrackBackSendWebProcItem, item.ItemID), "TrackBack ping送信を続ける");
					p.WriteText("]");
				}
				doc.B.WritePText(deletingTrackBackUrlWarnText);
			}
		}

		/// <summary>
		/// 一覧表示処理用のThセルを書く
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="text"></param>
		/// <returns></returns>
		private void writeThText(NhTr tr, string text) 
		{
			// Writes a header cell holding plain text.
			using (NhThInline th = tr.CreateThInline())
			{
				th.WriteText(text);
			}
		}

		/// <summary>
		/// 一覧表示処理用のTdセルを書く
		/// </summary>
		/// <param name="tr"></param>
		/// <param name="text"></param>
		/// <returns></returns>
		private void writeTdText(NhTr tr, string text) 
		{
			// Writes a data cell holding plain text.
			using (NhTdInline td = tr.CreateTdInline())
			{
				td.WriteText(text);
			}
		}

		/// <summary>
		/// http または https のURLかどうかを調べる。
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
		private static bool isWebUrl(string url)
		{
			if (url == null) return false;
			string lowerUrl = url.Trim().ToLower();
			return lowerUrl.StartsWith("http://") || lowerUrl.StartsWith("https://");
		}

		/// <summary>
		/// 受信トラックバック一覧表示処理。
		/// </summary>
		private void trackBackList()
		{
			// The item comes from itemID; unlike the delete functions, no dummy-item check is made
			// here.
			myName = "受信トラックバック一覧";

			Item item = GeneralContentsHandler.GetItem(itemID);

			/* 標準のHTML出力 */
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, item.Keyword))
			{
				/* ブロックレベル要素 */
				doc.B.WriteHxText(1, myName);
				doc.B.WriteHxText(2, "対象コンテンツ");
				doc.B.WritePText("キーワード: " + WriteLib.KeywordToHumanReadableString(item.Keyword));
				doc.B.WritePText("日付: " + item.Date.ToString(dateTimeFormatForHuman));
				doc.B.WritePText("タイトル: " + item.Subject);
				doc.B.WritePText("ダイジェスト: " + item.GetDigestText());
				// The form submits with GET, so the checkbox names end up in the query string,
				// which is the only place getRecievedTrackBackList looks.
				using (NhForm form = doc.B.CreateForm("AdminFn.aspx"))
				{
					form.WriteGetMethod();

					form.WriteHxText(2, "受信トラックバック");
					using (NhTable table = form.CreateTable())
					{
						/* ヘッダ */
						using (NhTr tr = table.CreateTr())
						{
							writeThText(tr, "受信日付");
							writeThText(tr, "タイトル");
							writeThText(tr, "概要");
							writeThText(tr, "URL");
							writeThText(tr, "サイト名");
							writeThText(tr, "IPアドレス");
							writeThText(tr, "削除");
						}

						/* 個々の要素 */
						TrackBackRecord[] trackBackRecords = TrackBackRecordManager.GetRecords(item.ItemID);
						// Rows are written in reverse array order, e.g. three records are shown as
						// indices 2, 1, 0.
						for (int i=0; i<trackBackRecords.Length; i++) 
						{
							TrackBackRecord trackBackRecord = trackBackRecords[trackBackRecords.Length-i-1];
							using (NhTr tr = table.CreateTr())
							{
								writeTdText(tr, trackBackRecord.RecievedDateTime.ToString(dateTimeFormatForHuman));
								writeTdText(tr, trackBackRecord.Title);
								writeTdText(tr, trackBackRecord.Excerpt);
								using (NhTdInline td = tr.CreateTdInline())
								{
									// Only http and https URLs become links; any other value is
									// written as plain text.
									if (isWebUrl(trackBackRecord.Url))
										td.WriteAText(trackBackRecord.Url, trackBackRecord.Url);
									else
										td.WriteText(trackBackRecord.Url);
								}
								writeTdText(tr, trackBackRecord.SiteName);
								writeTdText(tr, trackBackRecord.IpAddress.ToString());
								using (NhTdInline td = tr.CreateTdInline())
								{
									using (NhInput input = td.CreateInput())
									{
										input.WriteAttribute("type", "checkbox");
										// A record is identified only by "rtb" plus its receipt
										// time as 14 digits (to the second); the delete steps map
										// this name back to records by that time.
										input.WriteAttribute("id", "rtb" + trackBackRecord.RecievedDateTime.ToString(dateTimeFormatForID));
										input.WriteAttribute("name", "rtb" + trackBackRecord.RecievedDateTime.ToString(dateTimeFormatForID));
									}
								}
							}
						}
					}
					using (NhP p = form.CreateP())
					{
						using (NhInput input = p.CreateInput())
						{
							// Hidden fields carry the item id and fn=deltbrcvconf, so submitting
							// leads to the confirm step for the same item.
							input.WriteAttribute("type", "hidden");
							input.WriteAttribute("id", "id");
							input.WriteAttribute("name", "id");
							input.WriteAttribute("value", item.ItemID.ID);
						}
						using (NhInput input = p.CreateInput())
						{
							input.WriteAttribute("type", "hidden");
							input.WriteAttribute("id", "fn");
							input.WriteAttribute("name", "fn");
							input.WriteAttribute("value", "deltbrcvconf");
						}
						using (NhInput input = p.CreateInput())
						{
							input.WriteAttribute("type", "submit");
							input.WriteAttribute("id", "ButtonSubmit");
							input.WriteAttribute("name", "ButtonSubmit");
							input.WriteAttribute("value", "チェックした受信トラックバックを削除する");
						}
					}
				}

				/* 管理画面フッタ */
				WriteLib.WriteHorizontalLine(doc.B);
				// The footer uses the keyword field resolved in Page_Load, not item.Keyword.
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		/// <summary>
		/// 削除対象の受信トラックバックを受け取って接続する
		/// </summary>
		/// <param name="request"></param>
		/// <param name="trackBackRecords"></param>
		/// <returns></returns>
		private ArrayList getRecievedTrackBackList(HttpRequest request, TrackBackRecord[] trackBackRecords)
		{
			// Collects the receipt times of checked records that actually exist for the item, in
			// query string key order.
			ArrayList consistentRecievedDates = new ArrayList();
			foreach (string key in request.QueryString.Keys)
			{
				/* "rtb"から始まっていたら対象。日付はyyyyMMddHHmmss形式に直って帰ってくる */
				if (key.StartsWith("rtb")) {
					DateTime recievedDateTime;
					try {
						// The three-letter prefix is stripped and the rest must match the 14-digit
						// format exactly; keys that do not parse are skipped silently.
						recievedDateTime = DateTime.ParseExact(key.Substring(3), dateTimeFormatForID, null);
					}
					catch (FormatException) {
						continue;
					}
					foreach (TrackBackRecord trackBackRecord in trackBackRecords) 
					{
						// The match is exact DateTime equality; a time is added once for each
						// record that has it, so two records received in the same second add it
						// twice.
						if (trackBackRecord.RecievedDateTime == recievedDateTime) {
							consistentRecievedDates.Add(recievedDateTime);
						}
					}
				}
			}
			return consistentRecievedDates;
		}

		/// <summary>
		/// 削除対象の受信トラックバックのリストをブロックに出力する。
		/// </summary>
		/// <param name="block"></param>
		/// <param name="list"></param>
		/// <param name="trackBackRecords"></param>
		private void writeRecievedTrackBackList(NhBlock block, ArrayList list, TrackBackRecord[] trackBackRecords, bool doRemove)
		{
			// For each selected time, every record with that time is printed, and when doRemove is
			// true it is also removed.
			foreach (DateTime recievedDateTime in list)
			{
				foreach (TrackBackRecord trackBackRecord in trackBackRecords) 
				{
					if (trackBackRecord.RecievedDateTime == recievedDateTime)
					{
						block.WriteHxText(3, trackBackRecord.Title);
						block.WritePText("受信日付: " + trackBackRecord.RecievedDateTime.ToString(dateTimeFormatForHuman));
						block.WritePText("サイト名: " + trackBackRecord.SiteName);
						block.WritePText("概要: " + trackBackRecord.Excerpt);
						if (doRemove) {
							// Removal uses the itemID field and the receipt time; the records
							// array was fetched beforehand, so removing does not change what this
							// loop iterates.
							TrackBackRecordManager.RemoveRecord(itemID, recievedDateTime);
							block.WritePText("結果: 削除されました");
						}
					}
				}
			}
		}

		/// <summary>
		/// 受信トラックバック削除確認ページ。
		/// </summary>
		private void deleteTrackBackRecievedConfirm()
		{
			myName = "受信トラックバック削除確認";

			// The record list is fetched once and used both to validate the checked names and to
			// print details.
			Item item = GeneralContentsHandler.GetItem(itemID);
			TrackBackRecord[] allTrackBackRecords = TrackBackRecordManager.GetRecords(item.ItemID);
			ArrayList consistentRecievedDates = getRecievedTrackBackList(Request, allTrackBackRecords);
			// An empty result covers no checkboxes, unparsable names, and times that match no
			// record.
			if (consistentRecievedDates.Count == 0)
			{
				error("削除指定された有効な受信トラックバックが1つも見つかりません。");
				return;
			}

			/* 標準のHTML出力 */
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, item.Keyword))
			{
				/* ブロックレベル要素 */
				doc.B.WriteHxText(1, myName);
				doc.B.WritePText("受信トラックバックを削除しようとしています。");
				doc.B.WritePText("本当に削除する場合は、下記の「本当に削除する」のリンクをクリックしてください。");
				doc.B.WritePText("削除しない場合は他のページへ移動してください。");
				doc.B.WritePText("削除した受信トラックバックは戻りません。十分に注意して操作して下さい。");
				using (NhP p = doc.B.CreateP())
				{
					p.WriteText("[");
					using (NhA a = p.CreateA())
					{
						// The execute link rebuilds the query with one rtb key per validated time
						// and the value "on", as a checked box would send, so the delete step
						// parses it the same way.
						StringBuilder hrefBuilder = new StringBuilder();
						hrefBuilder.Append("AdminFn.aspx");
						hrefBuilder.Append("?fn=deltbrcv&id=");
						hrefBuilder.Append(item.ItemID);
						foreach (DateTime recievedDateTime in consistentRecievedDates) 
						{
							hrefBuilder.Append("&rtb");
							hrefBuilder.Append(recievedDateTime.ToString(dateTimeFormatForID));
							hrefBuilder.Append("=on");
						}
						a.WriteAttribute("href", hrefBuilder.ToString());
						a.WriteText("本当に削除する");
					}
					p.WriteText("]");
				}
				doc.B.WriteHxText(2, "削除対象の受信トラックバック");
				// false means the list is only displayed; nothing is removed on this page.
				this.writeRecievedTrackBackList(doc.B, consistentRecievedDates, allTrackBackRecords, false);
				
				/* 管理画面フッタ */
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		/// <summary>
		/// 受信トラックバック削除実処理
		/// </summary>
		private void deleteTrackBackRecieved()
		{
			myName = "受信トラックバックの削除";

			// The selection is re-read from this request's query string and re-validated against
			// the current records before anything is removed.
			Item item = GeneralContentsHandler.GetItem(itemID);
			TrackBackRecord[] allTrackBackRecords = TrackBackRecordManager.GetRecords(item.ItemID);
			ArrayList consistentRecievedDates = getRecievedTrackBackList(Request, allTrackBackRecords);
			if (consistentRecievedDates.Count == 0)
			{
				error("削除指定された有効な受信トラックバックが1つも見つかりません。");
				return;
			}

			/* 標準のHTML出力 */
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, myName, item.Keyword))
			{
				/* ブロックレベル要素 */
				doc.B.WriteHxText(1, myName);
				doc.B.WriteHxText(2, "削除対象の受信トラックバック");
				// true removes each listed record while printing it, with a result line per
				// removal.
				this.writeRecievedTrackBackList(doc.B, consistentRecievedDates, allTrackBackRecords, true);

				/* 管理画面フッタ */
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		/// <summary>
		/// TrackBack送信待ち画面を出す処理。
		/// </summary>
		private void trackBackWait()
		{
			// The target URL is built from itemID as resolved by Page_Load, before the re-parse
			// below.
			string goToUrl = "AdminFn.aspx?fn=tbgo&id=" + itemID.ToString();
			// When the external document root differs from the application path (ignoring case),
			// the wait page is skipped and the browser goes straight to tbgo.
			if (FileLayout.ExternalDocumentRootDirectory.ToLower() != HttpRuntime.AppDomainAppPath.ToLower()) 
			{
				Response.Redirect(goToUrl);
				return;
			}

			// Re-parses the id from the same request parameters that Page_Load used.
			this.itemID = URIQueryParser.ParseID(Request.Params);
			// The REFRESH header makes the browser load tbgo for this item after 15 seconds, e.g.
			// "15; URL=AdminFn.aspx?fn=tbgo&id=...".
			Response.AppendHeader("REFRESH", 15 + "; URL=" + goToUrl);

			/* 標準のHTML出力 */
			using (NhQuickDocument doc = new MyOutputDocument(Response.Output, "TrackBack ping送信待ち", FullKeyword.NoKeyword))
			{
				/* ブロックレベル要素 */
				doc.B.WriteHxText(1, "TrackBack ping送信待ち");
				doc.B.WritePText("TrackBack ping送信待ち……");
				using(NhP p = doc.B.CreateP())
				{
					// The warning paragraph gets the error class so the stylesheet can set it
					// apart.
					p.WriteClassAttr("error");
					p.WriteText("送信終了までWebブラウザを操作しないでお待ち下さい。Webブラウザの進む、戻るなどのボタンや、お気に入りを操作しないようにお願いいたします。");
				}


				/* 管理画面フッタ */
				WriteLib.WriteHorizontalLine(doc.B);
			}
		}

		/// <summary>
		/// TrackBack送信待ち画面画面から飛ばされてくる、送信要求実行処理。
		/// </summary>
		private void trackBackGo()
		{
			// Only redirects; the TrackBack sending itself is done by the procedure that the built
			// URL names.
			this.itemID = URIQueryParser.ParseID(Request.Params);
			Response.Redirect(WriteLib.BuildUrlToSendingTrackBackProcedure(TrackBackProcedure.TrackBackSendWebProcItem, itemID));
		}

///////////////////////////////////////////////////////////////////////////////
		//--------------------------------------------------------------------------------
		// Webフォーム イベント内部実装
		//--------------------------------------------------------------------------------

		private void Page_Load(object sender, System.EventArgs e)
		{
			/* 動作モード */
			lock (typeof(AdminFn))
			{
				// The table is built once under a lock on the type and then shared read-only by
				// all requests; the capacity is 20*10/9+1 = 23 in integer arithmetic.
				if (internalCodeFnHash == null)
				{
					internalCodeFnHash = new Hashtable(20*10/9+1);
					/* 個々の機能に合わせたハッシュの設定 */
					internalCodeFnHash.Add("proc",0);
					internalCodeFnHash.Add("delcontconf",1);
					internalCodeFnHash.Add("delcont",2);
					internalCodeFnHash.Add("addkw",3);
					// Hashtable keys are case-sensitive here, so fn must be "fillShortKW" exactly;
					// every code must match a case in the switch below.
					internalCodeFnHash.Add("fillShortKW",4);
					internalCodeFnHash.Add("delkwconf",5);
					internalCodeFnHash.Add("delkw",6);
					internalCodeFnHash.Add("changemasteridconf",7);
					internalCodeFnHash.Add("changemasterid",8);
					internalCodeFnHash.Add("addgeneralid",9);
					internalCodeFnHash.Add("delgeneralidconf",10);
					internalCodeFnHash.Add("delgeneralid",11);
					internalCodeFnHash.Add("deltbreqconf",12);
					internalCodeFnHash.Add("deltbreq",13);
					internalCodeFnHash.Add("tblist",14);
					internalCodeFnHash.Add("deltbrcvconf",15);
					internalCodeFnHash.Add("deltbrcv",16);
					internalCodeFnHash.Add("tbwait",17);
					internalCodeFnHash.Add("tbgo",18);
				}
			}

			/* keyword, itemIDの取得 */
			keyword = URIQueryParser.ParseKeyword(Request.Params);
			// The id is parsed even when fn does not use it; an absent id yields NoItem, for which
			// GetItem returns a dummy item.
			itemID = URIQueryParser.ParseID(Request.Params);
			Item item = GeneralContentsHandler.GetItem(itemID);
			if (! item.IsDummyItem()) {
				// A real item's own keyword overrides any keyword given in the request, so
				// permission is checked against the item's keyword.
				keyword = item.Keyword;
			}
			if (! ItemListManager.ContentList.IsKeyword(keyword)) {
				// Unknown keywords fall back to the root keyword, so later code always works with
				// a registered keyword.
				keyword = FullKeyword.RootKeyword;
			}
			// Both switches are inside the try, so errors from any function are turned into a
			// report page.
			try {
				/* msg特別読み込み。内部コンバートを行わない。
				 * signoutは、ログオフしてページ遷移する。
				 */
				switch (URIQueryParser.ParseFn(Request.Params))
				{
					// An empty fn shows the msg text and returns before the permission check.
					case "":
						showMesssage();
						return;
					// Sign-out returns before the permission check and redirects after clearing
					// the forms ticket.
					case "signout":
						FormsAuthentication.SignOut();
						Response.Redirect("default.modf");
						return;
				}
				/* 対象キーワードのアクセス権限を調べる。見つからなければExceptionが帰ってくる。 */
				Authorization.ConfirmAccessPermission(this.User.Identity.Name, this.keyword);
				/* 機能実行。機能実行の前段で各々の動作アクセス権限やマスター認証を調べている。 */
				string fn = URIQueryParser.ParseFn(Request.Params);
				// An fn missing from the table leaves fnCode null, which maps to -1 and the
				// default case, e.g. fn=xyz gives the unknown-function error.
				object fnCode = null;
				if (fn != null) {
					fnCode = internalCodeFnHash[fn];
				}
				switch (fnCode == null ? -1 : (int)fnCode)
				{
					// Code 0 hands the request, a header-appending delegate, the output writer and
					// this page to the procedure framework and returns without further output.
					case 0:
						/* proc特別読み込み(AWebProcedureFramework) */
						AWebProcedureFramework.WebProcedure.ProcessProcedurePage(this.Request,
							new AWebProcedureFramework.AppendHttpResponseHeader(this.Response.AppendHeader),
							this.Response.Output,
							this);
						return;
					case 1:
						this.deleteContentConfirm();
						break;
					case 2:
						this.deleteContent();
						break;
					case 3:
						this.addKeyword();
						break;
					case 4:
						this.fillShortKeyword();
						break;
					case 5:
						this.deleteKeywordConfirm();
						break;
					case 6:
						this.deleteKeyword();
						break;
					case 7:
						this.changeMasterIDConfirm();
						break;
					case 8:
						this.changeMasterID();
						break;
					case 9:
						this.addGeneralID();
						break;
					case 10:
						this.deleteGeneralIDConfirm();
						break;
					case 11:
						this.deleteGeneralID();
						break;
					case 12:
						this.deleteTrackBackRequestConfirm();
						break;
					case 13:
						this.deleteTrackBackRequest();
						break;
					case 14:
						this.trackBackList();
						break;
					case 15:
						this.deleteTrackBackRecievedConfirm();
						break;
					case 16:
						this.deleteTrackBackRecieved();
						break;
					case 17:
						this.trackBackWait();
						break;
					case 18:
						this.trackBackGo();
						break;
					default:
						// Thrown inside the try, so it reaches the errorPageException handler
						// below like any other function error.
						throw new errorPageException("未知の機能が指定されました。処理は行われません。");
				}
			}
			catch (errorPageException ex)
			{
				// The report title uses whatever myName holds when the exception is thrown; errors
				// raised before any function sets it show the default name.
				error(ex.Message);
				return;
			}
			catch (NotPermittedException ex)
			{
				// Access denials are shown the same way as other errors instead of propagating out
				// of the page.
				error(ex.Message);
				return;
			}
		}
		/// <summary>
		/// Private exception used to carry a user-facing message; it is thrown by
		/// getTrackBackUrlToDelete and the dispatch default and caught only in Page_Load.
		/// </summary>
		private class errorPageException : ApplicationException
		{
			public errorPageException() : base()
			{
			}
			public errorPageException(string message) : base(message)
			{
			}
			protected errorPageException(
				System.Runtime.Serialization.SerializationInfo info, 
				System.Runtime.Serialization.StreamingContext context) : base (info, context)
			{
			}
			public errorPageException(string message, Exception innerException) : base(message, innerException)
			{
			}
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Wires Page_Load to the Load event through InitializeComponent before the base
		/// initialization runs.
		/// </summary>
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN : This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
