/*
 * Backs a form for sending a message to a content's author. Page_Load resolves the item from the
 * ID text box, which is seeded from the id query parameter, and fills the labels and the style
 * sheet. ButtonSend_Click mails the name, address and body to the section administrator. For an
 * unknown ID, Page_Load shows an error and the send button does nothing.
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
	/// <summary>
	/// toauthor の概要の説明です。
	/// </summary>
	public class toauthor : System.Web.UI.Page
	{
		/// <summary>
		/// Style sheet URL for the page. It stays default.css when no valid item is found;
		/// otherwise the section's StyleSheetURI replaces it.
		/// </summary>
		public string CssUrl = "default.css";
		
		protected System.Web.UI.WebControls.TextBox TextBoxName;
		protected System.Web.UI.WebControls.TextBox TextBoxMailAddress;
		protected System.Web.UI.WebControls.TextBox TextBoxBody;
		protected System.Web.UI.WebControls.Label LabelMessage;
		protected System.Web.UI.WebControls.Button ButtonSend;
		protected System.Web.UI.WebControls.Label LabelAbout;
		protected System.Web.UI.WebControls.Label LabelAuthorName;
		protected System.Web.UI.WebControls.TextBox TextBoxID;
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			// The query id is copied only while the box is empty, so on a postback the ID posted
			// in the form is kept.
			if ( TextBoxID.Text.Trim().Length == 0 )
			{
				TextBoxID.Text = Request["id"];
			}
			
			ItemID itemID = new ItemID(TextBoxID.Text);
			Item item = ItemListManager.ContentList.GetItem(itemID);

			if ( item.IsDummyItem() == true )
			{
				LabelMessage.Text = "適切なIDが指定されていません。送信できません。";
				LabelAuthorName.Text = "";
				LabelAbout.Text = "";
			}
			else
			{
				SectionDef section = SectionDefManager.GetSectionDef(item.Keyword);
				CssUrl = section.StyleSheetURI;

				// Subject and administrator name are HTML-encoded before going into the labels.
				LabelAbout.Text = Server.HtmlEncode(item.Subject);
				LabelAuthorName.Text = Server.HtmlEncode(section.AdminstratorName);
				LabelMessage.Text = "";
			}
		}

		#region Web フォーム デザイナで生成されたコード
		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: この呼び出しは、ASP.NET Web フォーム デザイナで必要です。
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{    
			this.ButtonSend.Click += new System.EventHandler(this.ButtonSend_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	   
		private string getContentUrl(ItemID itemID)
		{
			string myUrl = Request.Url.AbsoluteUri;
			// Cuts the request URL at the last toauthor.aspx and appends Content.modf?id= with the
			// item's ID, so .../toauthor.aspx?id=ABC gives .../Content.modf?id=ABC.
			int slash = myUrl.LastIndexOf("toauthor.aspx");
			if ( slash < 0 )
			{
				return "unknown";
			}
			
			return myUrl.Substring(0, slash) + "Content.modf?id=" + itemID.ID;
		}

		private void sendAdministrator(ItemID itemID)
		{
			Item item = ItemListManager.ContentList.GetItem(itemID);
			SectionDef section = SectionDefManager.GetSectionDef(item.Keyword);
			System.Text.StringBuilder message = new System.Text.StringBuilder();
			
			message.Append( section.Title );
			message.Append( "のコンテンツにコメントが送信されました。\r\n" );
			message.Append( "\r\n" );
			message.Append( "ID: " );
			message.Append( itemID.ToString() );
			message.Append( "\r\n" );
			message.Append( "Subject: " );
			message.Append( item.Subject );
			message.Append( "\r\n" );
			message.Append( "Keyword: " );
			message.Append( WriteLib.KeywordToHumanReadableString(item.Keyword) );
			message.Append( "\r\n" );

			message.Append( "URL: " );
			message.Append( getContentUrl(itemID) );
			message.Append( "\r\n" );

			message.Append( "\r\n" );
			message.Append( "名前: " );
			message.Append( TextBoxName.Text );
			message.Append( "\r\n" );
			message.Append( "メールアドレス: " );
			message.Append( TextBoxMailAddress.Text );
			message.Append( "\r\n" );
			message.Append( "本文:\r\n" );
			
			// The body is split into lines of at most 40 characters, so a 90-character body gives
			// lines of 40, 40 and 10.
			int cur = 0;
			while ( cur < TextBoxBody.Text.Length )
			{
				int length = Math.Min(40, TextBoxBody.Text.Length - cur);
				message.Append( TextBoxBody.Text.Substring(cur, length) );
				message.Append( "\r\n" );
				cur += length;
			}

			message.Append( "\r\n" );
			
			// 送信
			MailSender.Send(section.AdminstratorMailAddress, section.AdminstratorMailAddress, ("著者向け、" + section.Title + "メッセージ送信通知"), message.ToString(), section.SmtpServerHostName, new string[0]);
		}

		private void ButtonSend_Click(object sender, System.EventArgs e)
		{
			if ( TextBoxBody.Text.Trim().Length == 0 )
			{
				LabelMessage.Text = "本文に何も入力されていません。少なくとも本文に入力してください。";
				return;
			}
			// An unknown ID returns silently here because Page_Load, which runs before click
			// events, has already set the error message.
			if ( ItemListManager.ContentList.GetItem(new ItemID(TextBoxID.Text)).IsDummyItem() == true )
			{
				return;
			}
			
			sendAdministrator(new ItemID(TextBoxID.Text));
			LabelMessage.Text = "メッセージの送信を完了しました。";
			// The body is cleared only on a successful send, so a repeat click without new text is
			// caught by the empty-body check.
			TextBoxBody.Text = "";
		}
	}
}
