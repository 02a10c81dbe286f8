/*
 * Serves an RSS 1.0 (RDF) feed for the keyword given in the request. The channel gets a title
 * built from the section title, a link to the keyword's default page, the creator, and the newest
 * item's date. Up to 15 of the newest items under the keyword and its sub-keywords are then
 * listed. The same sorted ItemID array drives both the rdf:Seq list in the channel and the item
 * elements after it, so each li resource matches an item's rdf:about. The XML is streamed straight
 * to the response as UTF-8.
 */
using System;
using System.Data;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MagSiteLib;

namespace MagSite
{
	/// <summary>
	/// rss の概要の説明です。
	/// </summary>
	public class rss : System.Web.UI.Page
	{
		private const string rss10ns = "http://purl.org/rss/1.0/";
		private const string rdfns = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
		private const string dcns = "http://purl.org/dc/elements/1.1/";
		
		private void Page_Load(object sender, System.EventArgs e)
		{	
			FullKeyword keyword = URIQueryParser.ParseKeyword(Request.Params);
			SectionDef section = SectionDefManager.GetSectionDef(keyword);
			
			string topTitle = section.Title;
			string subTitle = "";
			string title = topTitle;
			
			// Below the root, the last keyword segment is appended in brackets; at the root, the
			// title is just the section title.
			if (keyword.IsRootKeyword() == false)
			{
				subTitle = keyword.Keywords[keyword.Keywords.Length - 1];
				title = topTitle + " 【" + subTitle + "】";
			}

			Response.ContentType = "application/xml";
			Response.ContentEncoding = System.Text.Encoding.UTF8;

			System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(Response.OutputStream, System.Text.Encoding.UTF8);
			try
			{
				// Start
				writer.WriteStartDocument(); 
				writer.Formatting = System.Xml.Formatting.Indented;
				writer.WriteStartElement("rdf", "RDF", rdfns);
				writer.WriteAttributeString("xmlns", null, rss10ns);
				writer.WriteAttributeString("xmlns", "dc", null, dcns);
				writer.WriteAttributeString("xml", "lang", null, "ja");

				// <channel> セクション
				writer.WriteStartElement("channel", rss10ns);
				// rdf:about on the channel is the feed's own absolute request URL.
				writer.WriteAttributeString("about", rdfns, Request.Url.AbsoluteUri);
				
				writer.WriteElementString("title", rss10ns, title + " Update Information");
				
				// リンクを作成
				// contentから相対的なリンクではいけないので、
				string linkUri;
				// The link is built as an absolute URL from the request URL, and the keyword
				// parameter is added only below the root.
				if (keyword.IsRootKeyword() == true)
				{
					linkUri = WriteLib.CreateMyUri(Request.Url, "default.modf", "");
				}
				else
				{
					linkUri = WriteLib.CreateMyUri(Request.Url, "default.modf", WriteLib.BuildKeywordParameter(keyword));
				}
				writer.WriteElementString("link", rss10ns, linkUri);

				writer.WriteElementString("title", dcns, title);
				writer.WriteElementString("creator", dcns, section.AdminstratorName);
				
				// 更新日時を、指定キーワード下の最新の更新時刻に。
				ItemID lastestCreatedID = ItemListManager.ContentList.GetLatestItemID(keyword);
				// When no item exists under the keyword, the channel carries no dc:date at all.
				if (lastestCreatedID.IsNoItem() == false)
				{
					DateTime lastestDateTime = lastestCreatedID.GetDateTime();
					writer.WriteElementString("date", dcns, RssUtility.FormatRssDate(lastestDateTime));
				}
				
				writer.WriteElementString("language", dcns, "ja");
				
				writer.WriteElementString("description", rss10ns, "このRSSデータは、指定キーワード下の最近の更新15コンテンツです。");

				// <items>セクション:

				writer.WriteStartElement("items", rss10ns);
				writer.WriteStartElement("Seq", rdfns);

				ItemID[] items = ItemListManager.ContentList.GetItemIDsIncludingSubKeywords(keyword);
				// After the ascending sort, both loops read from the last element backwards and
				// take at most requestedMax. With 20 IDs they visit indices 19 down to 5; with 3
				// IDs they visit indices 2 down to 0.
				Array.Sort(items);

				const int requestedMax = 15;
				// write <li>'s, starting from the latest one.
				int count = 0;
				int current = items.Length - 1;
				while (count < requestedMax && current >= 0)
				{
					string contentAbsoluteUrl = WriteLib.BuildContentAbsoluteUrl(Request.Url,items[current]);
					writer.WriteStartElement("li", rdfns);
					writer.WriteAttributeString("rdf", "resource", rdfns, contentAbsoluteUrl);
					writer.WriteEndElement();
					count++;
					current--;
				}

				writer.WriteEndElement(); // <Seq>
				writer.WriteEndElement(); // <items>

				writer.WriteEndElement(); // <channel>

				// write <item>'s, starting from the latest one.
				count = 0;
				// The counters are reset so this pass visits exactly the same IDs, in the same
				// order, as the Seq list.
				current = items.Length - 1;
				while (count < requestedMax && current >= 0)
				{
					string contentAbsoluteUrl = WriteLib.BuildContentAbsoluteUrl(Request.Url,items[current]);
					writer.WriteStartElement("item", rss10ns);
					writer.WriteAttributeString("rdf", "about", rdfns, contentAbsoluteUrl);
					Item item = ItemListManager.ContentList.GetItem(items[current]);
					string subject = item.Keyword.Keywords[item.Keyword.Keywords.Length - 1];
					// The description joins the readable keyword path and the item's digest text
					// with CRLF line breaks.
					string description = "キーワード: " + WriteLib.KeywordToHumanReadableString(item.Keyword) + "\r\n" + "本文先頭:\r\n" + item.GetDigestText();
					writer.WriteElementString("title", rss10ns, item.Subject);
					writer.WriteElementString("link", rss10ns, contentAbsoluteUrl);
					writer.WriteElementString("description", rss10ns, description);

					writer.WriteElementString("date", dcns, RssUtility.FormatRssDate(items[current].GetDateTime()));
					writer.WriteElementString("subject", dcns, WriteLib.KeywordToShortHumanReadableString(item.Keyword));
					
	
					writer.WriteEndElement(); // end of </item>
					count++;
					current--;
				}
				
				writer.WriteEndElement(); // </rdf:RDF>
				
				writer.WriteEndDocument();
			}
			finally
			{
				// Flushing in finally pushes whatever has been written to the output stream even
				// if a step above throws.
				writer.Flush();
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
