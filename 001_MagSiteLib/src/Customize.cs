using System;

namespace MagSiteLib {
	/// <summary>
	/// Customizableって感じのクラスを集めたり。
	/// </summary>
	public class Customize {

		/// <summary>
		/// データをどこに置くかを規定する。というか、ここだけ汎用に変更する
		/// </summary>
		public const string DataRoot = @"c:\MagSiteData";

		/// <summary>
		/// 言葉の単位っぽいもの
		/// </summary>
		public const string DefaultLanguageCode = "ja-JP";

		/// <summary>
		/// 文書型
		/// </summary>
		public const NestedHtmlWriter.NhDocumentType DocumentType = NestedHtmlWriter.NhDocumentType.Html401Transitional1999;

		/// <summary>
		/// 日付の変更。
		/// </summary>
		public static DateTime DateTimeToUse;
	}
}
