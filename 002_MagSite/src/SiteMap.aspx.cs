/*
 * Streams a sitemaps.org urlset covering every normal item under the root keyword and its
 * sub-keywords. Each item gets one url element holding its absolute content URL, a lastmod taken
 * from the UTC last-write time of the item's content file, and a fixed monthly change frequency.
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
	/// sitemap の概要の説明です。
	/// </summary>
	public class SiteMap : System.Web.UI.Page
	{
		private const string sitemapNS = "http://www.sitemaps.org/schemas/sitemap/0.9";
		
		public static DateTime GetItemLastUpdatedDateTime(ItemID itemID)
		{		
			return DateTime.MinValue;
		}
		
		private void Page_Load(object sender, System.EventArgs e)
		{
			Response.ContentType = "application/xml";
			Response.ContentEncoding = System.Text.Encoding.UTF8;

			System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(Response.OutputStream, System.Text.Encoding.UTF8);
			try
			{
				// Start
				writer.WriteStartDocument(); 
				writer.Formatting = System.Xml.Formatting.Indented;
				writer.WriteStartElement("urlset", sitemapNS);
				
				 ItemID[] items = ItemListManager.ContentList.GetItemIDsIncludingSubKeywords(FullKeyword.RootKeyword);
				foreach (ItemID current in items)
				{
					// Items that are not normal items are skipped, so they never appear in the
					// sitemap.
					if ( current.IsNormalItemID() == true )
					{
						writer.WriteStartElement("url", sitemapNS);
						
						// URL
						writer.WriteElementString("loc", sitemapNS, WriteLib.BuildContentAbsoluteUrl(Request.Url, current));
						
						// 最終更新日
						string fileName = FileLayout.GetContentFileName(current, ItemListManager.ContentList.GetFullKeyword(current));
						// For a file that does not exist, GetLastWriteTimeUtc returns a
						// placeholder time rather than throwing, and that value is what lastmod
						// receives.
						DateTime modified = System.IO.File.GetLastWriteTimeUtc(fileName);
						// The changefreq element below is written without a namespace argument or
						// prefix, so it falls in the default sitemap namespace declared on urlset.
						writer.WriteElementString("lastmod", sitemapNS, RssUtility.FormatRssDate(modified));
						
						// 変更頻度
						writer.WriteElementString("changefreq", "monthly");
												
						writer.WriteEndElement(); // </url>
					}
				}
				
				writer.WriteEndElement(); // </urlset>
				
				writer.WriteEndDocument();
			}
			finally
			{
				writer.Flush();
			}

		}
		#region Web フォーム デザイナで生成されたコード
		override protected void OnInit(EventArgs e)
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
