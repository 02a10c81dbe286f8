/*
 * Edits the stored settings of one section, chosen by the keyword in the request parameters, on a
 * single admin form. During Init the text boxes and check boxes are filled from that section's raw
 * settings. Each paired label shows the parent section's value as the one that applies when the
 * field is left blank. Page_Load passes the user name and keyword to
 * Authorization.ConfirmAccessPermission and takes the stylesheet URL from the section. On submit
 * the form values are copied onto a freshly loaded raw section after a changed short keyword is
 * checked against those in use, and the page redirects to AdminFn.aspx with a result message.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using MagSiteLib;

namespace MagSite
{
	public class AdminEditDef : System.Web.UI.Page
	{
		protected System.Web.UI.WebControls.Label LabelKeyword;
		protected System.Web.UI.WebControls.Button ButtonSubmit;
		/// <summary>
		/// Each TextBox holds this section's own stored value, and the Label paired with it shows
		/// the parent section's value as the fallback text.
		/// </summary>
		protected System.Web.UI.WebControls.TextBox TextBoxHeadText;
		protected System.Web.UI.WebControls.Label LabelAlterHeadText;
		protected System.Web.UI.WebControls.TextBox TextBoxFootText;
		protected System.Web.UI.WebControls.Label LabelAlterFootText;
		protected System.Web.UI.WebControls.CheckBox CheckBoxHeaderTextType;
		protected System.Web.UI.WebControls.CheckBox CheckboxFootTextType;
		protected System.Web.UI.WebControls.TextBox TextBoxSystemMessageTitle;
		protected System.Web.UI.WebControls.Label LabelAlterSystemMessageTitle;
		protected System.Web.UI.WebControls.TextBox TextBoxNewContentsTitle;
		protected System.Web.UI.WebControls.Label LabelAlterNewContentsTitle;
		protected System.Web.UI.WebControls.TextBox TextBoxTopContentsTitle;
		protected System.Web.UI.WebControls.Label LabelAlterTopContentsTitle;
		protected System.Web.UI.WebControls.TextBox TextBoxTopKeywordsTitle;
		protected System.Web.UI.WebControls.Label LabelAlterTopKeywordsTitle;
		protected System.Web.UI.WebControls.TextBox TextBoxChildKeywordsTitle;
		protected System.Web.UI.WebControls.Label LabelAlterChildKeywordsTitle;
		protected System.Web.UI.WebControls.TextBox TextBoxContentsListTitle;
		protected System.Web.UI.WebControls.Label LabelAlterContentsListTitle;
		protected System.Web.UI.WebControls.TextBox TextBoxLinkTitle;
		protected System.Web.UI.WebControls.Label LabelAlterLinkTitle;
		protected System.Web.UI.WebControls.TextBox TextBoxAdminstratorMailAddress;
		protected System.Web.UI.WebControls.Label LabelAlterAdminstratorMailAddress;
		protected System.Web.UI.WebControls.TextBox TextBoxTitlePictureURI;
		protected System.Web.UI.WebControls.Label LabelAlterTitlePictureURI;
		protected System.Web.UI.WebControls.TextBox TextBoxStyleSheetURI;
		protected System.Web.UI.WebControls.Label LabelAlterStyleSheetURI;
		protected System.Web.UI.WebControls.Label LabelAlterTitle;
		protected System.Web.UI.WebControls.Label LabelAlterAdminstratorName;
		protected System.Web.UI.WebControls.Label LabelAlterSmtpServerHostName;
		protected System.Web.UI.WebControls.Label LabelAlterAutoReportMailAddress;
		protected System.Web.UI.WebControls.TextBox TextBoxAdminstratorName;
		protected System.Web.UI.WebControls.TextBox TextBoxSmtpServerHostName;
		protected System.Web.UI.WebControls.TextBox TextBoxAutoReportMailAddress;
		protected System.Web.UI.WebControls.TextBox TextBoxShortKeyword;
		protected System.Web.UI.WebControls.TextBox TextBoxPeruAssociateID;
		protected System.Web.UI.WebControls.Label LabelAlterPeruAssociateID;
		protected System.Web.UI.WebControls.TextBox TextBoxTitle;
		protected System.Web.UI.WebControls.Label LabelPeruName;
		protected System.Web.UI.WebControls.TextBox TextBoxGoogleAdSenseID;
		protected System.Web.UI.WebControls.Label LabelGoogleAdSenseID;
		protected System.Web.UI.WebControls.TextBox TextBoxGamerTag;
		protected System.Web.UI.WebControls.Label LabelGamerTag;
		protected System.Web.UI.WebControls.Panel PanelPeruMenu;
		/// <summary>
		/// InitializeComponent attaches the handlers before base.OnInit raises the Init event, so
		/// AdminEditDef_Init runs during that call; swapping the two lines would leave the Init
		/// handler unattached for this request.
		/// </summary>
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN : このコールは、ASP.NET Web フォーム デザイナで必要になります。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
			this.ButtonSubmit.Click += new System.EventHandler(this.ButtonSubmit_Click);
			this.Load += new System.EventHandler(this.Page_Load);
			this.Init += new System.EventHandler(this.AdminEditDef_Init);
		}

		/// <summary>
		/// Stays "default.css" only until Page_Load replaces it with the section's StyleSheetURI.
		/// </summary>
		public string CssUrl = "default.css";

		/// <summary>
		/// Wraps a single-line parent value as the "if left blank" hint, HTML-encoded because
		/// Label.Text is written out unescaped; for example "A&lt;b" becomes "A&amp;lt;b" inside
		/// the strong tag.
		/// </summary>
		private string createAlterText(string text)
		{
			return "<br>空欄にした場合: <strong>" + Server.HtmlEncode(text) + "</strong>";
		}

		/// <summary>
		/// Builds the same hint for multi-line values, with one bolded line per input line.
		/// </summary>
		private string createAlterMultiLineText(string text)
		{
			System.Text.StringBuilder text_builder = new System.Text.StringBuilder();
			text_builder.Append("<br>空欄にした場合: ");

			// ReadLine splits on \r\n, \n or \r and returns null at the end, so "a\nb" gives the
			// prefix followed by "<br><strong>a</strong><br><strong>b</strong>", and an empty
			// string gives only the prefix.
			System.IO.StringReader reader = new System.IO.StringReader(text);
			while (true)
			{
				string line = reader.ReadLine();
				if (line == null)
				{
					break;
				}
				text_builder.Append("<br><strong>" + Server.HtmlEncode(line) + "</strong>");
			}

			return text_builder.ToString();
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Called before any section data is read, with the same keyword the rest of the page
			// works on.
			Authorization.ConfirmAccessPermission(User.Identity.Name, URIQueryParser.ParseKeyword(Request.Params));
			FullKeyword keyword = URIQueryParser.ParseKeyword(Request.Params);
			SectionDef section_def = SectionDefManager.GetSectionDef(keyword);
			CssUrl = section_def.StyleSheetURI;
		}

		/// <summary>
		/// Filling the controls here, during Init, comes before ASP.NET loads posted form data, so
		/// on a postback the user's entries replace these values before ButtonSubmit_Click reads
		/// them.
		/// </summary>
		private void AdminEditDef_Init(object sender, System.EventArgs e)
		{
			LabelPeruName.Text = "Amazon アソシエイトID";
		
			FullKeyword keyword = URIQueryParser.ParseKeyword(Request.Params);
			// The raw definition gives the section's own stored fields. The parent's SectionDef
			// gives the values shown as fallbacks in the labels.
			RawSectionDef raw_section = SectionDefManager.GetSectionDef(keyword).GetRawSectionDef();
			SectionDef parent_section = SectionDefManager.GetSectionDef(keyword.GetParentKeyword());

			LabelKeyword.Text = Server.HtmlEncode(WriteLib.KeywordToHumanReadableString(keyword));

			TextBoxTitle.Text = raw_section.Title;
			LabelAlterTitle.Text = createAlterText(parent_section.Title);

			// The check box is ticked only for XhtmlByText; any other body type shows it unticked.
			CheckBoxHeaderTextType.Checked = (raw_section.HeadTextType == EBodyType.XhtmlByText);
			TextBoxHeadText.Text = raw_section.HeadText;
			LabelAlterHeadText.Text = createAlterMultiLineText(parent_section.HeadText);

			CheckboxFootTextType.Checked = (raw_section.FootTextType == EBodyType.XhtmlByText);
			TextBoxFootText.Text = raw_section.FootText;
			LabelAlterFootText.Text = createAlterText(parent_section.FootText);

			TextBoxFootText.Text = raw_section.FootText;
			LabelAlterFootText.Text = createAlterMultiLineText(parent_section.FootText);

			TextBoxSystemMessageTitle.Text = raw_section.SystemMessageTitle;
			LabelAlterSystemMessageTitle.Text = createAlterText(parent_section.SystemMessageTitle);

			TextBoxNewContentsTitle.Text = raw_section.NewContentsTitle;
			LabelAlterNewContentsTitle.Text = createAlterText(parent_section.NewContentsTitle);

			TextBoxTopContentsTitle.Text = raw_section.TopContentsTitle;
			LabelAlterTopContentsTitle.Text = createAlterText(parent_section.TopContentsTitle);

			TextBoxTopKeywordsTitle.Text = raw_section.TopKeywordsTitle;
			LabelAlterTopKeywordsTitle.Text = createAlterText(parent_section.TopKeywordsTitle);

			TextBoxChildKeywordsTitle.Text = raw_section.ChildKeywordsTitle;
			LabelAlterChildKeywordsTitle.Text = createAlterText(parent_section.ChildKeywordsTitle);

			TextBoxContentsListTitle.Text = raw_section.ContentsListTitle;
			LabelAlterContentsListTitle.Text = createAlterText(parent_section.ContentsListTitle);

			TextBoxLinkTitle.Text = raw_section.LinkTitle;
			LabelAlterLinkTitle.Text = createAlterText(parent_section.LinkTitle);

			TextBoxAdminstratorMailAddress.Text = raw_section.AdminstratorMailAddress;
			LabelAlterAdminstratorMailAddress.Text = createAlterText(parent_section.AdminstratorMailAddress);

			TextBoxTitlePictureURI.Text = raw_section.TitlePictureURI;
			LabelAlterTitlePictureURI.Text = createAlterText(parent_section.TitlePictureURI);

			TextBoxStyleSheetURI.Text = raw_section.StyleSheetURI;
			LabelAlterStyleSheetURI.Text = createAlterText(parent_section.StyleSheetURI);

			TextBoxAdminstratorName.Text = raw_section.AdminstratorName;
			LabelAlterAdminstratorName.Text = createAlterText(parent_section.AdminstratorName);

			TextBoxAutoReportMailAddress.Text = raw_section.AutoReportMailAddress;
			LabelAlterAutoReportMailAddress.Text = createAlterText(parent_section.AutoReportMailAddress);

			TextBoxSmtpServerHostName.Text = raw_section.SmtpServerHostName;
			LabelAlterSmtpServerHostName.Text = createAlterText(parent_section.SmtpServerHostName);

			TextBoxPeruAssociateID.Text = raw_section.PeruAssociateID;
			LabelAlterPeruAssociateID.Text = createAlterText(parent_section.PeruAssociateID);

			TextBoxGoogleAdSenseID.Text = raw_section.GoogleAdSenseID;
			LabelGoogleAdSenseID.Text = createAlterText(parent_section.GoogleAdSenseID);

			TextBoxGamerTag.Text = raw_section.GamerTag;
			LabelGamerTag.Text = createAlterText(parent_section.GamerTag);

			// The short keyword is the only field without a parent fallback label.
			TextBoxShortKeyword.Text = raw_section.ShortKeyword;
		}

		/// <summary>
		/// Builds "AdminFn.aspx?msg=...&amp;kw=..." with both values URL-encoded, so spaces,
		/// '&amp;' and non-ASCII text in the message or keyword cannot break the query string.
		/// </summary>
		private void RedirectResult(string message, FullKeyword keyword)
		{
			System.Text.StringBuilder uri = new System.Text.StringBuilder();
			uri.Append("AdminFn.aspx");
			uri.Append("?msg=");
			uri.Append(Server.UrlEncode(message));
			uri.Append("&kw=");
			uri.Append(Server.UrlEncode(keyword.EncodedKeyword));
			// Response.Redirect with one argument ends the current response, so nothing after this
			// call in the caller runs.
			Response.Redirect(uri.ToString());
		}		

		/// <summary>
		/// Reloads the raw section rather than reusing the one from Init, then overwrites every
		/// field with the posted control values.
		/// </summary>
		private void ButtonSubmit_Click(object sender, System.EventArgs e)
		{
			FullKeyword keyword = URIQueryParser.ParseKeyword(Request.Params);
			RawSectionDef raw_section = SectionDefManager.GetSectionDef(keyword).GetRawSectionDef();
			// Rejects the short keyword only when it differs from the stored one, is non-empty and
			// ShortKeywordFinder already knows it. Keeping the section's own "abc" passes even
			// though "abc" is registered, and an empty box is accepted.
			if (raw_section.ShortKeyword != TextBoxShortKeyword.Text && TextBoxShortKeyword.Text != "" && ShortKeywordFinder.IsShortKeyword(TextBoxShortKeyword.Text))
			{
				RedirectResult("短い名前 [" + TextBoxShortKeyword.Text + "] " + "は既に使用されています。Webブラウザの「戻る」ボタンで戻って変更して下さい。", keyword);
				return;
			}
			raw_section.Title = TextBoxTitle.Text;
			// A ticked box stores XhtmlByText and an unticked one stores PlaneText, mirroring how
			// Init set the check box.
			raw_section.HeadTextType = (CheckBoxHeaderTextType.Checked ? EBodyType.XhtmlByText : EBodyType.PlaneText);
			raw_section.HeadText = TextBoxHeadText.Text;
			raw_section.FootTextType = (CheckboxFootTextType.Checked ? EBodyType.XhtmlByText : EBodyType.PlaneText);
			raw_section.FootText = TextBoxFootText.Text;
			raw_section.SystemMessageTitle = TextBoxSystemMessageTitle.Text;
			raw_section.NewContentsTitle = TextBoxNewContentsTitle.Text;
			raw_section.TopContentsTitle = TextBoxTopContentsTitle.Text;
			raw_section.TopKeywordsTitle = TextBoxTopKeywordsTitle.Text;
			raw_section.ChildKeywordsTitle = TextBoxChildKeywordsTitle.Text;
			raw_section.ContentsListTitle = TextBoxContentsListTitle.Text;
			raw_section.LinkTitle = TextBoxLinkTitle.Text;
			raw_section.AdminstratorMailAddress = TextBoxAdminstratorMailAddress.Text;
			raw_section.TitlePictureURI = TextBoxTitlePictureURI.Text;
			raw_section.StyleSheetURI = TextBoxStyleSheetURI.Text;
			raw_section.AdminstratorName = TextBoxAdminstratorName.Text;
			raw_section.SmtpServerHostName = TextBoxSmtpServerHostName.Text;
			raw_section.AutoReportMailAddress = TextBoxAutoReportMailAddress.Text;
			raw_section.PeruAssociateID = TextBoxPeruAssociateID.Text;
			raw_section.GoogleAdSenseID = TextBoxGoogleAdSenseID.Text;
			raw_section.GamerTag = TextBoxGamerTag.Text;

			raw_section.ShortKeyword = TextBoxShortKeyword.Text;
			
			// Update is called once, after every field has been assigned, and before the success
			// redirect.
			raw_section.Update();

			RedirectResult("変更しました。", keyword);
		}
	}
}
