using System;
using System.IO;
using NestedHtmlWriter;
using AWebProcedureFramework;

namespace MagSiteLib
{
	/// <summary>HTML出力するドキュメント</summary>
	public class MyOutputDocument : NhQuickDocument
	{
		/// <summary>コンストラクタ</summary>
		public MyOutputDocument(
			TextWriter writer ,
			String name ,
			FullKeyword keyword ) : base(
			writer ,
			name ,
			ItemListManager.ContentList.IsKeyword( keyword ) ?
			SectionDefManager.GetSectionDef(keyword).StyleSheetURI :
			"default.css" ,
			"text/css" ,
			"ja-JP" ,
			NhDocumentType.XHtml10Transitional)
		{}
	}
}
