/*
 * Receives TrackBack pings posted to tb.aspx/<item id>. The item ID is taken from the path info.
 * The request must be a POST, carry UTF-8 or no charset, and have non-blank title, excerpt, url
 * and blog_name, and the sender's page must contain the item ID. An accepted ping is stored as a
 * TrackBackRecord, answered with an error-free XML response, and reported to the section
 * administrator by mail. Each rejection writes an XML error response and returns at once.
 */
using System;
using System.Web;
using System.Net;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MagSiteLib;

namespace MagSite
{
	/// <summary>
	/// TrackBackPage の概要の説明です。
	/// </summary>
	public class TrackBackPage : System.Web.UI.Page
	{
		private const string spamRejectMessage = "Trackback Spam Rejection: Your trackback may not include URL for our contents, so your request was rejected. 送信されたトラックバックには、対象となったコンテンツへのURLを検出できませんでした。そのため、リクエストはリジェクトされました。対象となったコンテンツへの参照(URL)を持たないURLからのリクエストはトラックバック スパムと見なし、受け付けない運用を行っています。";
		
		/// <summary>
		/// Rebuilds the content page URL by cutting the request URL at the last tb.aspx/ and
		/// appending the rest as the id query. For example, .../tb.aspx/ABC becomes
		/// .../Content.modf?id=ABC, and a URL without tb.aspx/ gives unknown.
		/// </summary>
		private string getContentUrl()
		{
			string myUrl = Request.Url.AbsoluteUri;
			int slash = myUrl.LastIndexOf("tb.aspx/");
			if ( slash < 0 )
			{
				return "unknown";
			}
			
			return myUrl.Substring(0, slash) + "Content.modf?id=" + myUrl.Substring(slash + "tb.aspx/".Length);
		}
			
		/// <summary>
		/// Mails a report of the ping, covering the target item and the received record, from and
		/// to the section's administrator address through the section's SMTP host.
		/// </summary>
		private void sendAdministrator(ItemID itemID, TrackBackRecord record)
		{
			Item item = ItemListManager.ContentList.GetItem(itemID);
			SectionDef section = SectionDefManager.GetSectionDef(item.Keyword);
			
			System.Text.StringBuilder message = new System.Text.StringBuilder();
			
			message.Append( section.Title );
			message.Append( "のコンテンツへのトラックバックを受信しました。\r\n" );
			message.Append( "\r\n" );
			message.Append( "●受信対象となったコンテンツ\r\n");
			message.Append( "ID: " );
			message.Append( itemID.ToString() );
			message.Append( "\r\n" );
			message.Append( "URL: " );
			message.Append( getContentUrl() );
			message.Append( "\r\n" );
			message.Append( "Subject: " );
			message.Append( item.Subject );
			message.Append( "\r\n" );
			message.Append( "Keyword: " );
			message.Append( WriteLib.KeywordToHumanReadableString(item.Keyword) );
			message.Append( "\r\n" );
			message.Append( "\r\n" );
			
			message.Append( "●受信されたトラックバック内容\r\n" );
			message.Append( "タイトル: " );
			message.Append( record.Title );
			message.Append( "\r\n" );
			message.Append( "サイト名: " );
			message.Append( record.SiteName );
			message.Append( "\r\n" );
			message.Append( "URL: " );
			message.Append( record.Url );
			message.Append( "\r\n" );
			message.Append( "IPアドレス: " );
			message.Append( record.IpAddress.ToString() );
			message.Append( "\r\n" );
			message.Append( "概要: ");
		
			// The excerpt is broken into lines of at most 36 characters. An 80-character excerpt
			// becomes lines of 36, 36 and 8, and an empty one adds no line.
			int cur = 0;
			while ( cur < record.Excerpt.Length )
			{
				int length = Math.Min(36, record.Excerpt.Length - cur);
				message.Append( record.Excerpt.Substring(cur, length) );
				message.Append( "\r\n" );
				cur += length;
			}
			
			message.Append( "\r\n" );
			message.Append( MagSiteLib.Version.PoweredByFullName );
			message.Append( "\r\n" );
				
			// 送信
			MailSender.Send(section.AdminstratorMailAddress, section.AdminstratorMailAddress, (section.Title + " トラックバック受信レポート"), message.ToString(), section.SmtpServerHostName, new string[0]);
		}

		// エラーメッセージを返す
		private void writeTrackBackResponse(bool errorState, string message)
		{
			// Writes a TrackBack reply document: error is 1 with a message element on failure, and
			// 0 with no message on success.
			Response.ContentType = "application/xml";
			Response.ContentEncoding = System.Text.Encoding.UTF8;

			System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(Response.OutputStream, System.Text.Encoding.UTF8);
			try
			{
				// Start
				writer.WriteStartDocument(); 
				writer.Formatting = System.Xml.Formatting.Indented;
				writer.WriteStartElement("response");

				writer.WriteElementString("error", (errorState == true) ? "1" : "0" );
				if ( errorState == true)
				{
					writer.WriteElementString("message", message);
				}

				writer.WriteEndElement(); // Finish
				writer.WriteEndDocument();
			}
			finally
			{
				writer.Flush();
			}
		}
		
		// 簡易チェック
		private string simpleCheck(string name)
		{
			// A parameter that is missing or only whitespace counts as absent. The error response
			// is written here, and the empty return tells Page_Load to stop.
			if ( Request[name] != null && Request[name].Trim().Length > 0 )
			{
				return Request[name].Trim();
			}

			writeTrackBackResponse(true, "パラメータ [" + name + "]が指定されていません。TrackBack pingは受け付けられませんでした。");
			return string.Empty;
		}

		/// <summary>
		/// Returns true only after it has already written the error response, so the caller must
		/// simply return; false means nothing has been written yet. The url must parse and use http
		/// or https, and the page it points to must contain the item's ID string.
		/// </summary>
		private bool isSpam(ItemID itemID, string url)
		{
			Uri target;
			try
			{
				target = new Uri(url);
			}
			catch (UriFormatException)
			{
				writeTrackBackResponse(true, url + "への通信に失敗しました。TrackBack pingは受け付けられませんでした。");
				return true;
			}

			if ( target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps )
			{
				writeTrackBackResponse(true, url + "への通信に失敗しました。TrackBack pingは受け付けられませんでした。");
				return true;
			}

			WebClient client = new WebClient();
			client.Headers.Add("user-agent",MagSiteLib.Version.FullName);

            try
            {
                // The body is decoded as ISO-8859-1, which maps every byte to one character, so an
                // ASCII ID is found whatever encoding the sender's page uses.
                using (System.IO.TextReader reader = new System.IO.StreamReader(client.OpenRead(target.AbsoluteUri), System.Text.Encoding.GetEncoding("ISO-8859-1")))
                {
                    string response = reader.ReadToEnd();
                    if (response.IndexOf(itemID.ID) >= 0)
                    {
                        // つつがなく receive できた。
                        return false;
                    }
                    else
                    {
                        writeTrackBackResponse(true, spamRejectMessage);
                        return true;
                    }
                }
            }
            catch (System.IO.IOException)
            {
                writeTrackBackResponse(true, url + "への通信に失敗しました。TrackBack pingは受け付けられませんでした。");
                return true;
            }
            catch (WebException)
            {
                writeTrackBackResponse(true, url + "への通信に失敗しました。TrackBack pingは受け付けられませんでした。");
                return true;
            }
		}
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			// PathInfo is the part after tb.aspx, such as /ABC; the leading slash is dropped to
			// leave ABC.
			string itemIDString = Request.PathInfo;
			if ( itemIDString.StartsWith("/") )
			{
				itemIDString = itemIDString.Substring(1);
			}

			ItemID itemID = new ItemID(itemIDString);

			// POSTリクエストだけ受け付ける
			if ( Request.HttpMethod.ToUpper() != "POST" )
			{
				writeTrackBackResponse(true, "[" + Request.HttpMethod.ToString() + "]リクエストを受信しました。POSTリクエストのみを受け付けます。TrackBack pingは受け付けられませんでした。");
				return;
			}
			
			// charset のチェック。相手が指定してきたらUTF-8のみ受け付けることにする。
			if ( Request["charset"] != null && Request["charset"].Trim().Length > 0 )
			{
				string charset = Request["charset"].Trim();
				if ( charset.ToUpper() != "UTF-8" )
				{
					writeTrackBackResponse(true, "charset=[" + charset +"]のリクエストを受信しました。UTF-8のみを受け付けます。TrackBack pingは受け付けられませんでした。");
					return;
				}
			}
			
			// 簡易チェック
            string title = simpleCheck("title");
			if ( title == string.Empty )
                return;

            string excerpt = simpleCheck("excerpt");
			if ( excerpt == string.Empty )
                return;

            string url = simpleCheck("url");
			if ( url == string.Empty )
                return;

            string blog_name = simpleCheck("blog_name");
			if ( blog_name == string.Empty )
                return;

			// Spamリジェクション
			// url 先の内容に itemID の文字列が含まれているかどうかをチェック
			if ( isSpam(itemID, url) == true )
				return;
			
			TrackBackRecord record = new TrackBackRecord(
				itemID, title, excerpt, url, blog_name,
                System.Net.IPAddress.Parse(Request.UserHostAddress),
				DateTime.Now);

			// The existence check and AddRecord run under one lock on ContentList, so no other
			// code locking that object runs between them.
			lock (ItemListManager.ContentList)
			{
				// 存在チェック
				if ( ItemListManager.ContentList.IsExist(itemID) == false )
				{
					writeTrackBackResponse(true, "ID: [" + itemIDString + "]は存在しません。TrackBack pingは受け付けられませんでした。");
					return;
				}

				TrackBackRecordManager.AddRecord(itemID, record);
			}
			
			// 正常受信レスポンスを返す
			writeTrackBackResponse(false, "");

			// システム管理者にメールを送る
			// ここでエラーが発生しても本処理は取り消さないことにする。
			try
			{
				// Mail is sent only after the success response is written, so a mail failure,
				// swallowed below, cannot change what the sender received.
				sendAdministrator(itemID, record);
			}
			catch (Exception)
			{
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
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion
	}
}
