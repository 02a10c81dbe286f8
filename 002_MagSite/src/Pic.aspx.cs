/*
 * Renders an HTML page for one attached picture of an item. It looks up the item by the id
 * parameter and picks the attached file whose Number matches the number parameter. It then writes
 * a heading, the image, a back link, the size menu, a horizontal line and the footer through
 * MyOutputDocument. An unknown number throws ApplicationException rather than rendering an empty
 * page.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using MagSiteLib;
using NestedHtmlWriter;

namespace MagSite
{
	/// <summary>
	/// Pic の概要の説明です。
	/// </summary>
	public class Pic : System.Web.UI.Page
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
			int number = URIQueryParser.ParseNumber(Request.Params);
			
			Item item = GeneralContentsHandler.GetItem(URIQueryParser.ParseID(Request.Params));
			
			// looking for a corresponding attached file
			Item.AttachedFile attachedFile = null;
			foreach (Item.AttachedFile file in item.AttachedFiles)
			{
				if (file.Number == number)
				{
					attachedFile = file;
					break;
				}
			}
			
			if (attachedFile == null)
			{
				throw new System.ApplicationException("指定番号[" + number + "]の添付ファイルが見つかりません。");
			}
			
			SectionDefManager.GetSectionDef(item.Keyword);
			
			using (MyOutputDocument output = new MyOutputDocument(Response.Output, attachedFile.Name, item.Keyword))
			{
				output.B.WriteHxText( 1, attachedFile.Name );
				using (NhP picture = output.B.CreateP())
				{
					using (NhImg img = picture.CreateImg())
					{
						int width = URIQueryParser.ParseWidth(Request.Params);
						// A requested width equal to the picture's own pixel width is passed to
						// CreateAttachedFileURI as 0 instead.
						if ( width == attachedFile.PixelSize.Width )
						{
							width = 0;
						}
						img.WriteClassAttr("attachedPicture");
						img.WriteAttribute("src", WriteLib.CreateAttachedFileURI(item.ItemID, attachedFile.FileName, width));
						img.WriteAttribute("alt", attachedFile.Name);
					}
				}
				
				using (NhP menu = output.B.CreateP())
				{
					string backReturn = string.Empty;
					// An explicit ret parameter wins. Otherwise only normal, about-keyword and
					// common-notice items get a default link back to their Content.modf page, and
					// any other item gets none.
					if (URIQueryParser.ParseRet( Request.Params ).Length > 0)
					{
						backReturn = URIQueryParser.ParseRet( Request.Params );
					}
					else
					{
						if ( (item.ItemID.IsNormalItemID() == true) || (item.ItemID.IsAboutKeywordItemID() == true) || (item.ItemID.IsCommonNoticeItemID() == true) )
						{
							backReturn = "Content.modf?id=" + item.ItemID;
						}
					}
				
					// The back link is written only when it is non-empty and contains no '/', '<'
					// or ':'. For example, Content.modf?id=X passes, while any value with a scheme
					// is dropped because of its ':'. The size menu receives backReturn either way.
					if (backReturn != string.Empty && backReturn.IndexOf('/') < 0 && backReturn.IndexOf('<') < 0 && backReturn.IndexOf(':') < 0)
					{
						menu.WriteText("[");
						menu.WriteAText(backReturn, "戻る");
						menu.WriteText("]");
					}
					WriteLib.CreatePictureSizeMenuItem( menu, item.ItemID, attachedFile, backReturn );
				}
									
				WriteLib.WriteHorizontalLine( output.B );
				WriteLib.WriteNormalFooter( output.B, item.Keyword );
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
