/*
 * Renders an admin result page chosen by the request's function value: add a child keyword, assign
 * short names to keywords that lack one, echo a msg parameter, or report an unknown function.
 * Page_Load parses the current keyword and function from the request, then dispatches to one
 * branch. Each branch ends by writing a full XHTML document to the response through
 * showMesssageSub or error, and both of those finish with a horizontal line and an admin footer
 * for a keyword. The add path checks the new and sk parameters first and stops with an error page
 * at the first one that is missing or blank.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using NestedHtmlWriter;
using MagSiteLib;
using System.Collections;

namespace MagSite {
	public class AdminResult : System.Web.UI.Page {
		private void addKeyword(FullKeyword keyword){
			// チェック
			if (Request["new"] == null) {
				error(keyword, "作成するキーワードが指定されていません。");
				return;
			}
			// A parameter that is only whitespace gets the same message as a missing one.
			if (Request["new"].Trim().Length == 0) {
				error(keyword, "作成するキーワードが指定されていません。");
				return;
			}
			if (Request["sk"] == null) {
				error(keyword, "作成する短い名前が指定されていません。");
				return;
			}
			if (Request["sk"].Trim().Length == 0) {
				error(keyword, "作成する短い名前が指定されていません。");
				return;
			}
			// 処理
			String[] newKeyword = new String[keyword.Keywords.Length +1];
			// Copies the current keyword's parts, and the trimmed new name fills the one extra
			// slot, so a two-part keyword yields a three-part child.
			for (int i=0; i<keyword.Keywords.Length; i++) {
				newKeyword[i] = keyword.Keywords[i];
			}
			newKeyword[keyword.Keywords.Length] = Request["new"].Trim();
			FullKeyword fullKeyword = new FullKeyword(newKeyword);
			String newShortKeyword = Request["sk"].Trim();
			// The keyword is added with its section definition, and the short name only persists
			// once Update is called.
			SectionDef newSectionDef = SectionDefManager.AddKeyword(fullKeyword);
			newSectionDef.GetRawSectionDef().ShortKeyword = newShortKeyword;
			newSectionDef.Update();
			// レポート作成
			showMesssageSub(fullKeyword, "キーワード:"+WriteLib.KeywordToHumanReadableString(fullKeyword) + "の新規作成が完了しました。");
		}

		private void fillShortKeyword(){
			ArrayList messages = new ArrayList();
			FullKeyword[] allKeywords = ItemListManager.ContentList.GetKeywordList();
			foreach (FullKeyword keyword in allKeywords) {
				// Root and no-keyword entries are skipped, so they never receive a short name.
				if (keyword.IsRootKeyword() || keyword.IsNoKeyword()) continue;
				SectionDef sectionDef = SectionDefManager.GetSectionDef(keyword);
				// Only definitions whose short name is the empty string get a new one, and each
				// assignment is persisted by Update and reported.
				if (sectionDef.ShortKeyword == "") {
					sectionDef.GetRawSectionDef().ShortKeyword = ShortKeywordFinder.GetNewShortKeyword();
					sectionDef.Update();
					messages.Add(String.Format("キーワード{0}に短い名前{1}を割り当てました。", WriteLib.KeywordToHumanReadableString(keyword), sectionDef.ShortKeyword));
				}
			}
			// The report uses the root keyword for its footer, and if nothing was assigned the
			// page shows only the title, line and footer.
			showMesssageSub(FullKeyword.RootKeyword, (String[])messages.ToArray(typeof(String)));
		}

		private void showMesssageSub(FullKeyword keyword, String[] messages) {
			String title = "処理結果のレポート";

			using (NhQuickDocument doc = new NhQuickDocument(Response.Output, title, "default.css", "text/css",
				"ja-JP", NhDocumentType.XHtml10Transitional)) {
				using (NhHx hx = doc.B.CreateHx(1)) {
					hx.WriteText(title);
				}
				foreach (String message in messages) {
					doc.B.WritePText(message);
				}
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		private void showMesssageSub(FullKeyword keyword, String message) {
			// Wraps a single message so both overloads share one rendering path.
			showMesssageSub(keyword, new String[]{message});
		}

		private void showMesssage(FullKeyword keyword){
			String message = "(メッセージはありません)";
			// Without a msg parameter, a fixed placeholder message is shown instead.
			if (Request["msg"] != null) {
				message = Request["msg"];
			}
			showMesssageSub(keyword, message);
		}
		private void error(FullKeyword keyword,String message) {
			String title = "エラー報告";

			using (NhQuickDocument doc = new NhQuickDocument(Response.Output, title, "default.css", "text/css",
				"ja-JP", NhDocumentType.XHtml10Transitional)) {
				doc.B.WriteHxText(1, title);
				doc.B.WritePText(message);
				WriteLib.WriteHorizontalLine(doc.B);
				WriteLib.WriteAdminFooter(doc.B, keyword);
			}
		}

		private void Page_Load(object sender, System.EventArgs e) {
			FullKeyword keyword = URIQueryParser.ParseKeyword(Request.Params);

			switch (URIQueryParser.ParseFn(Request.Params)) {
				// キーワード新規作成
				case "addkw":
					addKeyword(keyword);
					break;
				// 短い名前の自動補完
				case "fillShortKW":
					fillShortKeyword();
					break;
				// An empty function value shows the message page rather than the unknown-function
				// error.
				case "":
					showMesssage(keyword);
					break;
				default:
					error(keyword, "未知の機能が指定されました。処理は行われません。");
					break;
			}
		}


		protected override void OnInit(EventArgs e) {
			// CODEGEN: この呼び出しは、ASP.NET Web フォーム デザイナに必要です。
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。コード エディタでこのメソッドの内容を 
		/// 変更しないでください。
		/// </summary>
		private void InitializeComponent() {   
			this.Load += new System.EventHandler(this.Page_Load);
		}
	}
}
