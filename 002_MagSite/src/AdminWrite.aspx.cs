/*
 * Lets an authorized user write a new content item, or edit an existing one, through a working
 * draft kept by DraftManager. Page_Load routes by the query ID. No ID reserves a new draft and
 * redirects to it, and a published ID is copied into a duplicated draft and redirects to that; a
 * draft ID is shown, with the form filled from the item on the first GET. When the ID is a draft
 * and the user has permission, Page_Unload copies the form back into the draft, so the stored
 * draft follows the form between postbacks. Button handlers preview, convert the body to XHTML,
 * manage attached files and trackback URLs, and on write publish the draft, send two report mails
 * and redirect.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Collections;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using NestedHtmlWriter;

using MagSiteLib;

namespace MagSite {
	/// <summary>
	/// Code-behind for the write page; the protected control fields are bound by ASP.NET to the
	/// controls with matching IDs in the markup.
	/// </summary>
	public class AdminWrite : Page {
		/// <summary>
		/// Replaced in Page_Load by the section's stylesheet URI once a draft ID is known; the
		/// redirect paths return before that and keep the default.
		/// </summary>
		public string CssUrl = "default.css";

		/// <summary>
		/// Holds NoKeyword until Page_Load reads the draft's keyword; click handlers run after
		/// Load, so they see the real value.
		/// </summary>
		private FullKeyword keyword = FullKeyword.NoKeyword;
		// ID がNoItemのときは編集用に作業ファイル領域を割り当て、それ以外ならば編集対象のコンテンツのIDを表す
		private ItemID handlingItemID = ItemID.NoItem;

		/// <summary>
		/// Placeholder put into TextBoxFileTitle; ButtonSendFile_Click treats a description equal
		/// to it the same as an empty one.
		/// </summary>
		private const string fileTitleRequestMessage = "(これからアップロードするファイルの説明を入力して下さい [必須])";
		/// <summary>
		/// Receives both the preview XHTML and status messages; setMessage replaces its whole text.
		/// </summary>
		protected Label LabelPreview;
		protected TextBox TextBoxYear;
		protected TextBox TextBoxDay;
		protected TextBox TextBoxBody;
		protected Button ButtonPreview;
		protected Button ButtonWrite;
		protected TextBox TextBoxMonth;
		protected TextBox TextBoxTitle;
		protected TextBox TextBoxHour;
		protected TextBox TextBoxMinute;
		protected TextBox TextBoxSecond;
		protected Label LabelKeyword;
		protected Button ButtonToXhtml;
		protected Button ButtonPreview2;
		protected Button ButtonSaveDraft;
		protected Button ButtonDispose;
		protected Button ButtonSendFile;
		protected System.Web.UI.HtmlControls.HtmlInputFile FileUpload;
		protected Button ButtonFileDelete;
		protected TextBox TextBoxFileNewName;
		protected ListBox ListBoxFiles;
		protected TextBox TextBoxFileTitle;
		protected Button ButtonChangeNameOfFile;
		protected DropDownList DropDownListBodyType;
		/// <summary>
		/// The sixteen ASIN boxes are collected in order by peruAsins; their non-blank trimmed
		/// values become item.PeruAsin.
		/// </summary>
		protected TextBox PeruAsin1;
		protected TextBox PeruAsin2;
		protected TextBox PeruAsin3;
		protected TextBox PeruAsin4;
		protected TextBox PeruAsin5;
		protected Label LabelPeruMenu;
		protected Panel PanelPeruMenu;
		protected Label LabelSupplyMessage;
		/// <summary>
		/// Every one of these labels gets the same caption in Page_Load.
		/// </summary>
		protected Label LabelPeruCode1;
		protected Label LabelPeruCode2;
		protected Label LabelPeruCode3;
		protected Label LabelPeruCode4;
		/// <summary>
		/// One trackback URL per line; textboxWaitingTrackBacksIntoItem copies it into the item's
		/// waiting list.
		/// </summary>
		protected TextBox TextBoxWaitingTrackBacks;
		protected ListBox ListboxPendingTrackBacks;
		protected Button ButtonDeletePendingTrackBack;
		protected Button ButtonResendPendingTrackBack;
		protected ListBox ListboxAlreadySentTrackBacks;
		protected Label LabelPeruCode6;
		protected TextBox PeruAsin6;
		protected Label LabelPeruCode7;
		protected TextBox PeruAsin7;
		protected Label LabelPeruCode8;
		protected TextBox PeruAsin8;
		protected Label LabelPeruCode9;
		protected TextBox PeruAsin9;
		protected Label LabelPeruCode10;
		protected TextBox PeruAsin10;
		protected Label LabelPeruCode11;
		protected TextBox PeruAsin11;
		protected Label LabelPeruCode12;
		protected TextBox PeruAsin12;
		protected Label LabelPeruCode13;
		protected TextBox PeruAsin13;
		protected Label LabelPeruCode14;
		protected TextBox PeruAsin14;
		protected Label LabelPeruCode15;
		protected TextBox PeruAsin15;
		protected Label LabelPeruCode16;
		protected TextBox PeruAsin16;
		protected Label LabelPeruCode5;

		#region Web フォーム デザイナで生成されたコード
		
		//CODEGEN: この呼び出しは ASP.NET Web フォーム デザイナで必要です。
		//
		protected override void OnInit(EventArgs e) {
			//
			// CODEGEN: この呼び出しは、ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要です。コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			this.ButtonPreview2.Click += new System.EventHandler(this.ButtonPreview2_Click);
			this.ButtonToXhtml.Click += new System.EventHandler(this.ButtonToXhtml_Click);
			this.ButtonSaveDraft.Click += new System.EventHandler(this.ButtonSaveDraft_Click);
			this.ButtonDispose.Click += new System.EventHandler(this.ButtonDispose_Click);
			this.ButtonPreview.Click += new System.EventHandler(this.ButtonPreview_Click);
			this.ButtonWrite.Click += new System.EventHandler(this.ButtonWrite_Click);
			this.ButtonSendFile.Click += new System.EventHandler(this.ButtonSendFile_Click);
			this.ButtonFileDelete.Click += new System.EventHandler(this.ButtonFileDelete_Click);
			this.ButtonChangeNameOfFile.Click += new System.EventHandler(this.ButtonChangeNameOfFile_Click);
			this.ButtonDeletePendingTrackBack.Click += new System.EventHandler(this.ButtonDeletePendingTrackBack_Click);
			this.ButtonResendPendingTrackBack.Click += new System.EventHandler(this.ButtonResendPendingTrackBack_Click);
			this.Unload += new System.EventHandler(this.Page_Unload);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		
		#endregion

		/// <summary>
		/// Builds a new array in field order, so index i lines up with item.PeruAsin[i] when
		/// onFirstPageLoaded fills the boxes.
		/// </summary>
		private TextBox[] peruAsins() {
			return new TextBox[] {
				PeruAsin1, PeruAsin2, PeruAsin3, PeruAsin4, PeruAsin5, PeruAsin6, PeruAsin7, PeruAsin8,
				PeruAsin9, PeruAsin10, PeruAsin11, PeruAsin12, PeruAsin13, PeruAsin14, PeruAsin15, PeruAsin16,
			};
		}

		/// <summary>
		/// Re-reads the ID from the request rather than handlingItemID, so it still tells new from
		/// edit after ButtonWrite_Click has reset handlingItemID to NoItem and calls the mail
		/// methods.
		/// </summary>
		private bool editMode {
			get {
				return URIQueryParser.ParseID(this.Request.Params).IsDuplicatedDraftItemID();
			}
		}

		/// <summary>
		/// Splits the message with ReadLine and wraps each HTML-encoded line in a p element,
		/// inserting partialTag right after "&lt;p"; for example "a\r\nb" with the error tag gives
		/// two paragraphs with class error. An empty message leaves the label empty.
		/// </summary>
		private void setMessage(string partialTag, string message) {
			StringBuilder html = new StringBuilder();
			StringReader reader = new StringReader(message);
			while (true) {
				string line = reader.ReadLine();
				if (line == null) break;
				html.Append("<p");
				html.Append(partialTag);
				html.Append(">");
				html.Append(HttpUtility.HtmlEncode(line));
				html.Append("</p>\r\n");
			}
			this.LabelPreview.Text = html.ToString();
		}
		private void setErrorMessage(string s) {
			setMessage(" class=\"error\"", s);
		}
		private void setNormalMessage(string s) {
			setMessage("", s);
		}

		/// <summary>
		/// Maps the dropdown value to EBodyType; any other value throws ApplicationException, which
		/// validation's FormatException handler does not catch.
		/// </summary>
		private EBodyType getBodyType() {
			switch (this.DropDownListBodyType.SelectedValue) {
			case "PlaneText":
				return EBodyType.PlaneText;
			case "XHTML":
				return EBodyType.XhtmlFragment;
			case "MagML":
				return EBodyType.MagML;
			default:
				throw new ApplicationException(this.DropDownListBodyType.SelectedValue + "は解釈できない本文型です。");
			}
		}

		/// <summary>
		/// Both a non-integer and an out-of-range value raise FormatException with the same text,
		/// so callers can show e.Message directly. A number beyond int range makes int.Parse throw
		/// OverflowException, which passes through unchanged.
		/// </summary>
		private int getIntegerValue(string s, int min, int max, string label) {
			int v;
			try {
				v = int.Parse(s);
			} catch (FormatException e) {
				throw new FormatException(label + "は" + min.ToString() + "以上、" + max.ToString() + "以下の整数でなければなりません。", e);
			}
			if (v < min || v > max)
				throw new FormatException(label + "は" + min.ToString() + "以上、" + max.ToString() + "以下の整数でなければなりません。");
			return v;
		}


		private void redirectToAdminMainPage() {
			// Response.Redirect with one argument ends the response, so no code after this call
			// runs.
			this.Response.Redirect(WriteLib.BuildUrlToAdminMainPage(this.keyword));
		}

		private void redirectToSendingTrackBackProcedure(ItemID targetItemID) {
			// Hands the published ID to AdminFn.aspx with fn=tbwait so it can send the waiting
			// trackbacks.
			this.Response.Redirect("AdminFn.aspx?fn=tbwait&id=" + targetItemID.ID);
		}

		/// <summary>
		/// Each field is range-checked on its own, so month 2 with day 30 passes those checks; the
		/// DateTime constructor then throws, and that is rewrapped as FormatException naming the
		/// year, month and day.
		/// </summary>
		private DateTime getDateTime() {
			int year = getIntegerValue(this.TextBoxYear.Text, 2, 9999, "年");
			int month = getIntegerValue(this.TextBoxMonth.Text, 1, 12, "月");
			int day = getIntegerValue(this.TextBoxDay.Text, 1, 31, "日");

			int hour = getIntegerValue(this.TextBoxHour.Text, 0, 23, "時");
			int minute = getIntegerValue(this.TextBoxMinute.Text, 0, 59, "分");
			int second = getIntegerValue(this.TextBoxSecond.Text, 0, 59, "秒");

			try {
				return new DateTime(year, month, day, hour, minute, second);
			} catch (ArgumentOutOfRangeException e) {
				throw new FormatException(year.ToString() + "年" + month.ToString() + "月に" + day.ToString() + "日はありません。", e);
			}
		}

		private void setDateTimeFields() {
			// Server local time, which becomes the default date of new content.
			DateTime now = DateTime.Now; // ローカル時間
			this.TextBoxYear.Text = now.Year.ToString();
			this.TextBoxMonth.Text = now.Month.ToString();
			this.TextBoxDay.Text = now.Day.ToString();
			this.TextBoxHour.Text = now.Hour.ToString();
			this.TextBoxMinute.Text = now.Minute.ToString();
			this.TextBoxSecond.Text = now.Second.ToString();
		}
	
		/// <summary>
		/// Returns one past the highest number parsed from the list texts: entries numbered 1 and 3
		/// give 4, and an empty list gives 1. Texts that ParseNumber rejects with
		/// InvalidOperationException are skipped.
		/// </summary>
		private int allocateNewFileNumber() {
			int max = 0;
			foreach (ListItem item in this.ListBoxFiles.Items) {
				try {
					if (max < Item.AttachedFile.ParseNumber(item.Text)) max = Item.AttachedFile.ParseNumber(item.Text);
				} catch (InvalidOperationException) {
				}
			}
			return max + 1;
		}

		/// <summary>
		/// CR, LF and tab are kept; every other character below U+0020 and U+FFFD through U+FFFF is
		/// flagged. The control characters are not permitted in XML 1.0.
		/// </summary>
		private bool isInvalidChar(char ch) {
			if (ch == '\r' || ch == '\n' || ch == '\t') return false;
			if (ch < 0x20) return true;
			if (0xFFFD <= ch && ch <= 0xFFFF) return true;
			return false;
		}

		private bool fixControlCode(TextBox textbox, string title) {
			string original = textbox.Text;

			bool fix = false;
			foreach (char ch in original) {
				if (isInvalidChar(ch)) {
					fix = true;
					break;
				}
			}
			if (false == fix) return false;

			StringBuilder message = new StringBuilder();
			message.AppendFormat("{0}の制御文字を空白文字に置き換えました。(注: 以下の文字数の表記は目安です)\r\n", title);

			StringBuilder sb = new StringBuilder();
			foreach (char ch in original) {
				if (isInvalidChar(ch)) {
					// {1,8:x4} prints the code as at least four lowercase hex digits,
					// right-aligned in eight columns.
					message.AppendFormat("{0}文字目の{1,8:x4}を半角空白文字に置き換えました。\r\n", sb.Length + 1, (int) ch);
					sb.Append(' ');
				} else {
					sb.Append(ch);
				}
			}

			textbox.Text = sb.ToString();
			setErrorMessage(message.ToString());			
			return true;
		}

		/// <summary>
		/// Saves the form into the draft first, then checks in order: title, body, control
		/// characters, XHTML well-formedness, and finally renders the preview. The first failure
		/// returns false with its message in LabelPreview.
		/// </summary>
		private bool validation() {
			// The draft is stored even when a later check fails, so typed text is never lost.
			updateItemWithoutAttachedFiles(this.handlingItemID);

			if (this.TextBoxTitle.Text.Trim().Length == 0) {
				setErrorMessage("タイトルが入力されていません。");
				return false;
			}
			if (this.TextBoxBody.Text.Trim().Length == 0) {
				setErrorMessage("本文が入力されていません。");
				return false;
			}

			// Each fix returns at once, so only the first affected box is reported; the rest are
			// checked on the next submission.
			if (fixControlCode(this.TextBoxTitle, "タイトル")) return false;
			if (fixControlCode(this.TextBoxBody, "本文")) return false;
			if (fixControlCode(this.TextBoxWaitingTrackBacks, "トラックバック送信対象となるトラックバックURL")) return false;

			foreach (TextBox perutext in peruAsins()) {
				if (fixControlCode(perutext, "ASINコード")) return false;
			}

			// <div>〜</div>で囲って、トップレベル要素がひとつだけになるようにして、XML DOMで妥当性検査。
			if (getBodyType() == EBodyType.XhtmlFragment) {
				// XmlDocument accepts one root element, so a missing <div> is added at either end:
				// "<p>a</p><p>b</p>" becomes "<div><p>a</p><p>b</p></div>". The check uses the
				// trimmed text, but the tags are added to the untrimmed text. The wrapped text
				// stays in the textbox, and Page_Unload stores it.
				try {
					if (!this.TextBoxBody.Text.Trim().StartsWith("<div>"))            this.TextBoxBody.Text  = "<div>"       + this.TextBoxBody.Text;
					if (!this.TextBoxBody.Text.Trim().EndsWith  ("</div>"))           this.TextBoxBody.Text +=                    "</div>";

					XmlDocument doc = new XmlDocument();
					doc.LoadXml(this.TextBoxBody.Text);
				} catch (XmlException e) {
					setErrorMessage(e.Message);
					return false;
				}
			}

            // Stays true unless MagML reports an error; the preview is rendered either way.
            bool result = true;
			try {
				// Cleared first, so a MagML error message set below sits ahead of the preview,
				// which is appended with +=.
				this.LabelPreview.Text = "";

				Item draftItem = DraftManager.GetItem(this.handlingItemID);

				string body = this.TextBoxBody.Text;
				EBodyType bodyType = getBodyType();

				if (bodyType == EBodyType.MagML) {
					MagAttachedFileInformations files = new MagAttachedFileInformations(this.handlingItemID, draftItem.AttachedFiles);
					MagML parser = new MagML();
					parser.Compile(body, files, false, true);
					body = parser.RenderedBody;
					// The compiled MagML is plain XHTML, so the preview treats it as a fragment.
					bodyType = EBodyType.XhtmlFragment;
					result = !parser.EncountedError;
					if (parser.EncountedError) setErrorMessage("MagMLの記述エラーが検出されました。このコンテンツを書き込むことはできません。");
				}

                // getDateTime can throw FormatException here; it is caught below like the other
                // input errors.
                this.LabelPreview.Text += WriteLib.BuildPreviewXhtmlFragment(this.handlingItemID, this.TextBoxTitle.Text, getDateTime(), this.keyword, body, draftItem.AttachedFiles, draftItem.PeruAsin, bodyType==EBodyType.XhtmlFragment);
			} catch (FormatException e) {
				setErrorMessage(e.Message);
				return false;
			}

            return result;
		}

		/// <summary>
		/// Replaces the waiting list with each non-blank trimmed line; ReadLine accepts both CRLF
		/// and LF endings, and an empty box leaves the list empty.
		/// </summary>
		private void textboxWaitingTrackBacksIntoItem(Item item) {
			StringReader reader = new StringReader(this.TextBoxWaitingTrackBacks.Text);
			item.ClearWaitingTrackBackUrls();
			while (true) {
				string line = reader.ReadLine();
				if (line == null) {
					return;
				}
				if (line.Trim().Length > 0) {
					item.AddWaitingTrackBackUrl(line.Trim());
				}
			}
		}

		/// <summary>
		/// The draft is always looked up by handlingItemID; targetNewItemID is used only as the ID
		/// that MagML attachment references are built for, which is how ButtonWrite_Click renders
		/// against the future published ID.
		/// </summary>
		private void updateItemWithoutAttachedFiles(ItemID targetNewItemID) {
			Item item = DraftManager.GetItem(this.handlingItemID);
			lock (item) {
				item.Subject  = this.TextBoxTitle.Text;
				item.BodyType = getBodyType();
				item.Body     = this.TextBoxBody.Text;
				// Rebuilt from the boxes, skipping blanks, so values close up: boxes 1 and 3
				// filled give a list of two.
				item.PeruAsin.Clear();
				foreach (TextBox perutext in peruAsins()) {
					if (perutext.Text.Trim().Length > 0) {
						item.PeruAsin.Add(perutext.Text.Trim());
					}
				}

				// MagML bodies are rendered now and their categories stored; the other types clear
				// the rendered fields and categories.
				if (item.BodyType == EBodyType.MagML) {
					MagAttachedFileInformations files = new MagAttachedFileInformations(targetNewItemID, item.AttachedFiles);
					MagML parser = new MagML();
					parser.Compile(item.Body, files, false);
					item.RenderedBody = parser.RenderedBody;
					item.RenderedDate = DateTime.Now;
					item.RendererName = "MagML Renderer 0.01 (MagSite1 0.73)";
					item.SetCategoryNames(parser.Categories);
				} else {
					item.RenderedBody = "";
					item.RenderedDate = DateTime.MinValue;
					item.RendererName = "";
					item.SetCategoryNames(new ArrayList());
				}

				textboxWaitingTrackBacksIntoItem(item);

				// Called while the lock is still held, after every field is set.
				item.Update();
			}
		}

		private void initializeUpload() {
			// Puts the placeholder back so the next upload needs a fresh description.
			this.TextBoxFileTitle.Text = AdminWrite.fileTitleRequestMessage;
		}

		/// <summary>
		/// The list texts come from AttachedFile.ToString; the upload, delete and rename handlers
		/// parse numbers back from them with ParseNumber.
		/// </summary>
		private void updateListBoxFiles() {
			Item item = DraftManager.GetItem(this.handlingItemID);
			lock (item) {
				this.ListBoxFiles.Items.Clear();
				foreach (Item.AttachedFile file in item.AttachedFiles) this.ListBoxFiles.Items.Add(file.ToString());
			}
		}

		private void updateListboxPendingTrackBacks() {
			Item item = DraftManager.GetItem(this.handlingItemID);
			lock (item) {
				this.ListboxPendingTrackBacks.Items.Clear();
				foreach (string url in item.GetPendingTrackBackUrls()) {
					this.ListboxPendingTrackBacks.Items.Add(url);
				}
			}
		}

		private void updateListboxAlreadySentTrackBacks() {
			Item item = DraftManager.GetItem(this.handlingItemID);
			lock (item) {
				this.ListboxAlreadySentTrackBacks.Items.Clear();
				foreach (string url in item.GetAlreadySentTrackBackUrls()) {
					this.ListboxAlreadySentTrackBacks.Items.Add(url);
				}
			}
		}

		/// <summary>
		/// Writes one URL per CRLF-terminated line, the format textboxWaitingTrackBacksIntoItem
		/// reads back.
		/// </summary>
		private void updateTextBoxWaitingTrackBacks(Item item) {
			StringBuilder sb = new StringBuilder();
			foreach (string url in item.GetWaitingTrackBackUrls()) {
				sb.Append(url);
				sb.Append("\r\n");
			}
			this.TextBoxWaitingTrackBacks.Text = sb.ToString();
		}

		/// <summary>
		/// Runs only on the first GET. Draft IDs are read from DraftManager and any other ID from
		/// ItemListManager.ContentList.
		/// </summary>
		private void onFirstPageLoaded() {
			Item item;
			if (this.handlingItemID.IsDraftItemID()) {
				this.LabelSupplyMessage.Text = HttpUtility.HtmlEncode("このページ上のボタンを使わず他のページに移動すると、最後にこのページが読み込まれた時点の内容が、作成中コンテンツとして保管されます。保管したくない場合は、「破棄して終了」ボタンを押して下さい。");
				item = DraftManager.GetItem(this.handlingItemID);
			} else {
				this.LabelSupplyMessage.Text = HttpUtility.HtmlEncode("既存のコンテンツの内容を修正できます。修正せずに終了する場合は、「破棄して終了」ボタンを押して下さい。");
				item = ItemListManager.ContentList.GetItem(this.handlingItemID);
			}
			lock (item) {
				this.TextBoxBody.Text  = item.Body;
				this.TextBoxTitle.Text = item.Subject;

				// There is no default case, so an unknown body type leaves the dropdown unchanged.
				switch (item.BodyType) {
				case EBodyType.PlaneText:	this.DropDownListBodyType.SelectedValue = "PlaneText";	break;
				case EBodyType.XhtmlFragment:		this.DropDownListBodyType.SelectedValue = "XHTML";	break;
				case EBodyType.MagML:		this.DropDownListBodyType.SelectedValue = "MagML";	break;
				}
				TextBox[] perutexts = peruAsins();
				foreach (TextBox perutext in perutexts) {
					perutext.Text = "";
				}
				// Fills at most as many boxes as exist. Extra ASINs are not shown, and because
				// updateItemWithoutAttachedFiles rebuilds the list from the boxes, they are
				// dropped at the next save.
				for (int i = 0; i < Math.Min(perutexts.Length, item.PeruAsin.Count); i++) {
					if (item.PeruAsin[i].Trim().Length > 0) {
						perutexts[i].Text = item.PeruAsin[i].Trim();
					}
				}

				// New drafts take the current time. Edits show the stored date with the boxes
				// disabled, and the year is shown as Year % 5000, so years below 5000 appear
				// unchanged.
				if (this.handlingItemID.IsUnderConstructionDraftItemID()) {
					// 新規作成では自動的にシステム日付がはいる
					setDateTimeFields();
				} else {
					// 修正の時は日付固定
					this.TextBoxYear.Text   = (item.Date.Year % 5000).ToString();
					this.TextBoxMonth.Text  =  item.Date.Month.ToString();
					this.TextBoxDay.Text    =  item.Date.Day.ToString();
					this.TextBoxHour.Text   =  item.Date.Hour.ToString();
					this.TextBoxMinute.Text =  item.Date.Minute.ToString();
					this.TextBoxSecond.Text =  item.Date.Second.ToString();
					this.TextBoxYear.Enabled   = false;
					this.TextBoxMonth.Enabled  = false;
					this.TextBoxDay.Enabled    = false;
					this.TextBoxHour.Enabled   = false;
					this.TextBoxMinute.Enabled = false;
					this.TextBoxSecond.Enabled = false;
				}

				updateTextBoxWaitingTrackBacks(item);
			}

			this.LabelKeyword.Text = WriteLib.KeywordToHumanReadableString(this.keyword);

			this.LabelPreview.Text = HttpUtility.HtmlEncode("確認ボタンを押して確認してください。");
			// The save-draft button shows only for draft IDs.
			this.ButtonSaveDraft.Visible = this.handlingItemID.IsDraftItemID(); // 既存編集では「後で書く」ボタンを無意味化

			initializeUpload();
		}

		private void Page_Load(object sender, EventArgs e) {
			// The sixteen ASIN labels, in order, all given one caption below.
			Label[] labels = new Label[] { LabelPeruCode1, LabelPeruCode2, LabelPeruCode3, LabelPeruCode4, LabelPeruCode5, LabelPeruCode6, LabelPeruCode7, LabelPeruCode8, LabelPeruCode9, LabelPeruCode10, LabelPeruCode11, LabelPeruCode12, LabelPeruCode13, LabelPeruCode14, LabelPeruCode15, LabelPeruCode16 };
			this.LabelPeruMenu.Text = "<h2>Amazon.co.jpのASINコード</h2>\r\n<p><a href=\"http://www.amazon.co.jp/\">Amazon.co.jp</a>より書籍、CD、DVD、ゲームなどの情報を取得して表示させることができます。<a href=\"http://www.amazon.co.jp/\">Amazon.co.jp</a>の製品情報ページよりASINコードを調べて入力してください。書籍の場合はISBNコードです。</p>";
			foreach (Label l in labels) {
				l.Text = "ASINコード";
			}

			// Decides which of three routes this request takes.
			this.handlingItemID = URIQueryParser.ParseID(this.Request.Params);

			// 新規作成の場合
			// idがNoItem → 新規作成中コンテンツの情報を割り当て、その内容を入力させる。
			if (this.handlingItemID.IsNoItem()) {
				// Permission is checked against the keyword from the query before a draft is
				// reserved for it.
				Authorization.ConfirmAccessPermission(this.User.Identity.Name, URIQueryParser.ParseKeyword(this.Request.Params));
				ItemID id = DraftManager.ReserveDraftID(URIQueryParser.ParseKeyword(this.Request.Params));

				// GETメソッドでリダイレクトして、このページを読み直させるために、URLを組み立てる
				String myUrl = this.Request.FilePath;
				myUrl += "?id=" + id.ID;

				// The browser reloads with the new draft ID by GET, so the next request takes the
				// draft route.
				this.Response.Redirect(myUrl);
				return;
			}

			// 既存の正式アイテムの修正の場合
			// idが正式アイテム → その内容を複製して入力に供する→idを複製用作業アイテムのidに変えてリロード
			if (this.handlingItemID.IsNormalItemID() || this.handlingItemID.IsAboutKeywordItemID() || this.handlingItemID.IsCommonNoticeItemID()) {
				// The published ID is mapped to its duplicated-draft ID, and permission is checked
				// against the published item's keyword.
				ItemID newID = this.handlingItemID.ToDuplicatedDraftItemID();
				Authorization.ConfirmAccessPermission(this.User.Identity.Name, ItemListManager.ContentList.GetItem(this.handlingItemID).Keyword);

				// 既に作成途中の同じアイテムがあれば削除
				if (DraftManager.IsExist(newID)) {
					// Any earlier copy under the same ID is discarded, so the edit starts from the
					// current published content.
					DraftManager.Remove(newID);
				}

				Item normalItem = ItemListManager.ContentList.GetItem(this.handlingItemID);
				DraftManager.AddDumplicatedDraftItem(normalItem, newID);
				
				// ID差し替えでリロードする
				String myUrl = this.Request.FilePath;
				myUrl += "?id=" + newID.ID;

				this.Response.Redirect(myUrl);
				return;
			}

			// ここに到達するときはIDが作業途中のコンテンツ
			// idが作成中もしくは修正中作業ファイル → その内容を
			//   入力に供して、idを付けたままリロード
			//

			// 以下は通常の画面表示
			// 確認画面の表示時の画面表示（validationを行うなど）は、別のイベントハンドラが行う
			this.keyword = GeneralContentsHandler.GetItem(this.handlingItemID).Keyword;
			// The section definition supplies the stylesheet for this keyword.
			SectionDef sectionDef = SectionDefManager.GetSectionDef(this.keyword);
			this.CssUrl = sectionDef.StyleSheetURI;
			
			// Checked on every request that reaches here, postbacks included, and before any click
			// handler runs.
			Authorization.ConfirmAccessPermission(this.User.Identity.Name, this.keyword);

			// On postbacks the controls keep their posted values, so reloading from the item would
			// overwrite the user's edits.
			if (!IsPostBack) {
				onFirstPageLoaded();
				updateListBoxFiles();
				updateListboxPendingTrackBacks();
				updateListboxAlreadySentTrackBacks();
			}
		}

		// 作成中文書を保管する
		private void Page_Unload(object sender, EventArgs e) {
			// After a successful write or dispose, handlingItemID is NoItem, so nothing is saved;
			// without permission nothing is saved either.
			if (this.handlingItemID.IsDraftItemID() && Authorization.HasAccessPermission(this.User.Identity.Name, this.keyword)) {
				updateItemWithoutAttachedFiles(this.handlingItemID);
			}
		}

		private void ButtonPreview_Click(object sender, EventArgs e) {
			// The result is ignored; the preview or the error message is the whole output.
			validation();
		}

		private void ButtonPreview2_Click(object sender, EventArgs e) {
			// Same action as ButtonPreview.
			validation();
		}
		/// <summary>
		/// Page_Unload stores the draft, so only the redirect is needed.
		/// </summary>
		private void ButtonSaveDraft_Click(object sender, EventArgs e) {
			// リダイレクトのみ
			redirectToAdminMainPage();
		}

		private void ButtonDispose_Click(object sender, EventArgs e) {
			// 作業ファイルを削除してリダイレクトする
			DraftManager.Remove(this.handlingItemID);
			// Setting NoItem keeps Page_Unload from saving into the draft that was just removed.
			this.handlingItemID = ItemID.NoItem;
			redirectToAdminMainPage();
		}

		private void ButtonWrite_Click(object sender, EventArgs e) {
			// validation has already stored the form into the draft and rendered the preview.
			bool validation_result = validation();
			if (false == validation_result) return;

			ItemID newItemID = ItemID.NoItem;
			try {
				// New content gets its ID from the entered date and time; the draft is re-rendered
				// against that ID before being moved into the content list.
				if (this.handlingItemID.IsUnderConstructionDraftItemID()) {
					// 新規コンテンツ書き込みの場合
					newItemID = new ItemID(this.getDateTime());
					updateItemWithoutAttachedFiles(newItemID);
					ItemListManager.ContentList.AddItemFromUnderConstructionDraftItem(this.handlingItemID, newItemID);
					// From here the draft no longer exists, so Page_Unload must not save it and
					// the error path below must redirect.
					this.handlingItemID = ItemID.NoItem;

					// ここでメールを送る
					sendAdministrator(newItemID);
					// Both mails read the item that is now in the content list.
					sendAutoReport(newItemID);

					setNormalMessage("コンテンツ追加完了");
					
				} else if (this.handlingItemID.IsDuplicatedDraftItemID()) {
					// 既存のコンテンツを修正して書き込む場合
					newItemID = this.handlingItemID.ToNormalItemID();
					if (false == ItemListManager.ContentList.IsExist(newItemID)) {
						setErrorMessage("存在しないコンテンツのIDが指定されています。書き換えることはできません。");
						return;
					}
					updateItemWithoutAttachedFiles(newItemID);
					ItemListManager.ContentList.ReplaceItemWithDuplicatedDraftItem(this.handlingItemID, newItemID);
					this.handlingItemID = ItemID.NoItem;

					// ここでメールを送る
					sendAdministrator(newItemID);
					sendAutoReport(newItemID);

					setNormalMessage("コンテンツ更新完了");
				} else {
					// Any other ID kind is reported through the catch below.
					throw new ApplicationException("無効なコンテンツのIDが指定されています。書き込むことはできません。");
				}
			} catch (Exception ex) {
				// Collects the message of the exception and each inner one, outermost first, one
				// per line.
				StringBuilder sb = new StringBuilder();
				Exception target = ex;
				while (target != null) {
					sb.Append(target.Message);
					sb.Append("\r\n");
					target = target.InnerException;
				}
				// NoItem here means the draft was already published or replaced before the
				// failure, so the page cannot show it again; the error goes to AdminFn.aspx
				// instead.
				if (this.handlingItemID.IsNoItem()) {
					this.Response.Redirect("AdminFn.aspx?msg=" + HttpUtility.UrlEncode("致命的なエラー: " + sb.ToString()) + "&" + WriteLib.BuildKeywordParameter(this.keyword));
				} else {
					setErrorMessage(sb.ToString());
				}
				return;
			}

			// メール送信後に、トラックバックがまだ送信されていなければ、送信手続きに入らせる
			if (0 == GeneralContentsHandler.GetItem(newItemID).GetWaitingTrackBackUrls().Count) {
				// With no waiting trackback URLs the flow ends at the main page; otherwise it goes
				// on to the trackback sending step.
				redirectToAdminMainPage();
			} else {
				redirectToSendingTrackBackProcedure(newItemID);
			}
		}

		/// <summary>
		/// Changes only the textbox and the dropdown; the draft picks up the new body at
		/// Page_Unload.
		/// </summary>
		private void ButtonToXhtml_Click(object sender, EventArgs e) {
			// 既にXHTMLの場合は何もしない
			if (this.DropDownListBodyType.SelectedValue == "XHTML") {
				setErrorMessage("既にXHTMLになっています。処理は行われませんでした。");
				return;
			}
			// MagMLの場合
			if (this.DropDownListBodyType.SelectedValue == "MagML") {
				// MagML is compiled against the draft's attachments; on error the body is left as
				// it was.
				MagAttachedFileInformations files = new MagAttachedFileInformations(this.handlingItemID, DraftManager.GetItem(this.handlingItemID).AttachedFiles);
				MagML parser = new MagML();
				parser.Compile(this.TextBoxBody.Text, files, false);
				if (parser.EncountedError) {
					setErrorMessage("MagMLにエラーが含まれます。処理は行われませんでした。確認ボタンをクリックして、エラー内容を確認して下さい。");
					return;
				}
				this.TextBoxBody.Text = parser.RenderedBody;
			// テキストの場合
			} else {
				// Plain text: each line goes through NhDiv.WritePText inside one div, and the
				// output is read after the using block has disposed the div.
				StringWriter writer = new StringWriter();
				StringReader sr = new StringReader(this.TextBoxBody.Text);
				using (NhDiv div = new NhDiv(writer, null)) {
					while (true) {
						string line = sr.ReadLine();
						if (line == null) break;
						div.WritePText(line);
					}
				}
				this.TextBoxBody.Text = writer.ToString();
			}
			this.DropDownListBodyType.SelectedValue = "XHTML";
		}

		/// <summary>
		/// Mails the administrator address, as both sender and recipient, a summary of the
		/// published item, attaching its content file and every attached file. editMode picks the
		/// new or updated wording.
		/// </summary>
		private void sendAdministrator(ItemID itemID) {

			Item item = ItemListManager.ContentList.GetItem(itemID);
			SectionDef def = SectionDefManager.GetSectionDef(item.Keyword);
	
			StringBuilder body = new StringBuilder();
			body.Append(def.Title);
			if (this.editMode) {
				body.Append("のコンテンツが更新されました。\r\n");
			} else {
				body.Append("にコンテンツが書き込まれました。\r\n");
			}
			body.Append("\r\n");
			body.Append("ID: ");			body.Append(itemID.ToString()				);	body.Append("\r\n");
			body.Append("Subject: ");		body.Append(item.Subject					);	body.Append("\r\n");
			body.Append("Keyword: ");		body.Append(WriteLib.KeywordToHumanReadableString(item.Keyword));	body.Append("\r\n");
			body.Append("\r\n");
			body.Append("完全な内容は添付ファイルの通りです。\r\n");
			body.Append("\r\n");
			body.Append(MagSiteLib.Version.PoweredByFullName);
			body.Append("\r\n");
			
			ArrayList attachFileNames = new ArrayList();
			attachFileNames.Add(FileLayout.GetContentFileName(itemID, item.Keyword));
			foreach (Item.AttachedFile af in item.AttachedFiles) attachFileNames.Add(FileLayout.GetAttachedFileName(itemID, af.FileName));
			MailSender.Send(def.AdminstratorMailAddress, def.AdminstratorMailAddress, "管理者向け、" + def.Title + "コンテンツ書き込みレポート", body.ToString(), def.SmtpServerHostName, (string[]) attachFileNames.ToArray(typeof(string)));
		}

		/// <summary>
		/// Sends the auto-report address a notice with keyword, title, the start of the digest text
		/// and the item URL, from the administrator address and with no attachments.
		/// </summary>
		private void sendAutoReport(ItemID itemID) {
			SectionDef def = SectionDefManager.GetSectionDef(this.keyword);
			string newItemUri = WriteLib.CreateMyUri(this.Request.Url, "Content.modf", "id=" + itemID.ID);

			Item item = ItemListManager.ContentList.GetItem(itemID);

			StringBuilder body = new StringBuilder();
			body.Append("これは");
			body.Append("MagSite1");
			body.Append("より自動送信されるレポートです。\r\n");
			body.Append(def.Title);
			if (this.editMode) {
				body.Append("のコンテンツが更新されました。\r\n");
			} else {
				body.Append("にコンテンツが書き込まれました。\r\n");
			}
			body.Append("\r\n");
			body.Append("★キーワード: \r\n");	body.Append(WriteLib.KeywordToHumanReadableString(this.keyword));	body.Append("\r\n\r\n");
			body.Append("★タイトル: \r\n");		body.Append(this.TextBoxTitle.Text		 );	body.Append("\r\n\r\n");
			string bodyText = item.GetDigestText();
			body.Append("★本文の先頭:\r\n"                             );
			// Breaks the digest into lines of 36 characters: 80 characters give lines of 36, 36
			// and 8, and an empty digest gives none.
			for (int i = 0; i < bodyText.Length; i += 36) {
				int end = Math.Min(i + 36, bodyText.Length);
				body.Append(bodyText.Substring(i, end - i));
				body.Append("\r\n");
			}
			body.Append("\r\n");
			body.Append("★URL: \r\n");
			body.Append(newItemUri);								body.Append("\r\n\r\n");
			body.Append("-- \r\n");
			body.Append(MagSiteLib.Version.PoweredByFullName);
			body.Append("\r\n");

			MailSender.Send(def.AutoReportMailAddress, def.AdminstratorMailAddress, "自動通知『" + this.TextBoxTitle.Text + "』", body.ToString(), def.SmtpServerHostName, new string[0]);
		}

		private void ButtonSendFile_Click(object sender, EventArgs e) {
			// The description is checked for control characters before anything else, so a fix
			// stops the upload.
			if (fixControlCode(this.TextBoxFileTitle, "ファイルの説明")) return;

			if (this.FileUpload.PostedFile == null || this.FileUpload.PostedFile.FileName.Trim().Length == 0) {
				setErrorMessage("ファイルが指定されていません。");
				return;
			}

			bool imageCoverted = false;
			// Path.GetFileName keeps only the base name of the name the client sent.
			string fileName = Path.GetFileName(this.FileUpload.PostedFile.FileName);

			// .bmpファイルならば、.pngに変換
			if (Path.GetExtension(fileName).ToLower() == ".bmp") {
				fileName = Path.ChangeExtension(fileName, ".png");
				imageCoverted = true;
			}

			string localFileName = FileLayout.GetAttachedFileName(this.handlingItemID, fileName);
			// An upload never overwrites a file already attached to this item.
			if (File.Exists(localFileName)) {
				setErrorMessage(fileName + "は既に存在します。ファイル名を変えて送信して下さい。");
				return;
			}

			if (this.TextBoxFileTitle.Text.Trim().Length == 0 || this.TextBoxFileTitle.Text.Trim() == fileTitleRequestMessage) {
				setErrorMessage("ファイルの説明が入力されていません。");
				return;
			}

			// Stays Size.Empty, a width of 0, for files that are not read as images.
			Size imageSize = Size.Empty;
			if (imageCoverted) {
				// The bitmap is decoded from the upload stream and written as PNG under the .png
				// name.
				System.Drawing.Image image = System.Drawing.Image.FromStream(this.FileUpload.PostedFile.InputStream);
				imageSize = image.Size;
				image.Save(localFileName, System.Drawing.Imaging.ImageFormat.Png);
				image.Dispose();
			} else {
				this.FileUpload.PostedFile.SaveAs(localFileName);
				// Other files are saved as sent; bitmaps by FileExtentionManager's rule are opened
				// only to read their size.
				if (FileExtentionManager.IsBitmap(localFileName)) {
					System.Drawing.Image image = System.Drawing.Image.FromFile(localFileName);
					imageSize = image.Size;
					image.Dispose();
				}
			}

			// Taken from the current list box entries before the lock.
			int newAttachedFileNumber = allocateNewFileNumber();
			Item item = DraftManager.GetItem(this.handlingItemID);
			lock (item) {
				// 縮小ファイルを生成する
				ResizeManager.GenerateResizedPictures(item.ItemID, fileName, imageSize.Width);
				item.AddAttahedFile(newAttachedFileNumber, fileName, this.TextBoxFileTitle.Text.Trim(), imageSize, false);
				item.Update();
			}

			setNormalMessage("アップロード完了");
			initializeUpload();
			updateListBoxFiles();
		}

		/// <summary>
		/// ListBox.SelectedValue is an empty string when nothing is selected, which the check below
		/// catches.
		/// </summary>
		private void ButtonFileDelete_Click(object sender, EventArgs e) {
			string selectedValue = this.ListBoxFiles.SelectedValue;

			if (selectedValue.Trim().Length == 0) {
				setErrorMessage("削除する項目が選択されていません。削除は行われません。");
				return;
			}

			int selectedNumber = Item.AttachedFile.ParseNumber(selectedValue);

			string fileName;
			Item item = DraftManager.GetItem(this.handlingItemID);
			lock(item) {
				fileName = "";
				foreach (Item.AttachedFile af in item.AttachedFiles) {
					// If several entries had the same number, the last one found wins.
					if (af.Number == selectedNumber) {
						fileName = af.FileName;
					}
				}
				if (fileName.Length == 0) {
					setErrorMessage("指定されたファイルが見つかりません。削除は行われません。");
					return;
				}

				// The entry is removed and stored first; the file on disk is deleted afterwards,
				// under the draft's attachment path.
				item.RemoveAttahedFile(selectedNumber);
				item.Update();

				string localFileName = FileLayout.GetAttachedFileName(this.handlingItemID, fileName);
				File.Delete(localFileName);
			}
			setNormalMessage("[" + selectedValue + "]を削除しました。");
			updateListBoxFiles();
		}

		private void ButtonChangeNameOfFile_Click(object sender, EventArgs e) {
			// The new name is checked for control characters first and is passed on untrimmed.
			if (fixControlCode(this.TextBoxFileNewName, "新しい名前")) return;

			string selectedValue = this.ListBoxFiles.SelectedValue;

			if (selectedValue.Trim().Length == 0) {
				setErrorMessage("名前を変更する項目が選択されていません。名前の変更は行われません。");
				return;
			}

			int selectedNumber = Item.AttachedFile.ParseNumber(selectedValue);

			string fileName;
			Item item = DraftManager.GetItem(this.handlingItemID);
			lock(item) {
				fileName = "";
				foreach (Item.AttachedFile af in item.AttachedFiles) {
					if (af.Number == selectedNumber) {
						fileName = af.FileName;
					}
				}
				if (fileName.Length == 0) {
					setErrorMessage("指定されたファイルが見つかりません。名前の変更は行われません。");
					return;
				}

				item.RenameNameOfAttahedFile(selectedNumber, this.TextBoxFileNewName.Text);
				item.Update();
			}
			setNormalMessage("[" + selectedValue + "]の名前を[" + this.TextBoxFileNewName.Text + "]に変更しました。");
			updateListBoxFiles();
		}

		private void ButtonDeletePendingTrackBack_Click(object sender, EventArgs e) {
			string selectedValue = this.ListboxPendingTrackBacks.SelectedValue;

			if (selectedValue.Trim().Length == 0) {
				setErrorMessage("削除するペンディングURLが選択されていません。削除は行われません。");
				return;
			}

			Item item = DraftManager.GetItem(this.handlingItemID);
			lock (item) {
				// この段階ではテキストボックスからの読み込みは行わない
				// すでに読んであるので、読み込んでは駄目
				item.RemovePendingTrackBackUrl(selectedValue);
				item.Update();
			}

			setNormalMessage("[" + selectedValue + "]をペンディングURLのリストから削除しました。");
			updateListboxPendingTrackBacks();
		}

		/// <summary>
		/// Moves the selected pending URL back into the waiting list.
		/// </summary>
		private void ButtonResendPendingTrackBack_Click(object sender, EventArgs e) {
			string selectedValue = this.ListboxPendingTrackBacks.SelectedValue;

			if (selectedValue.Trim().Length == 0) {
				setErrorMessage("送信対象に戻すペンディングURLが選択されていません。送信対象化は行われません。");
				return;
			}

			Item item = DraftManager.GetItem(this.handlingItemID);
			lock (item) {
				// Stores the box's current text first so URLs the user typed are not lost when the
				// list is rebuilt.
				textboxWaitingTrackBacksIntoItem(item);

				item.MovePendingTrackBackUrlToWaiting(selectedValue);
				item.Update();
			}

			setNormalMessage("[" + selectedValue + "]をペンディングURLのリストから、トラックバック送信対象に移動しました。");
			updateListboxPendingTrackBacks();
			// Regenerates the box from the item so the moved URL shows up in it.
			updateTextBoxWaitingTrackBacks(item);
		}
	}
}
