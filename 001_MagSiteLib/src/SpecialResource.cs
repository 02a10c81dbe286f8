/*
 * Holds fixed strings for an external product-code feature: setting key names, a site name and
 * address, and Japanese display text. This includes an HTML help block for the entry menu that
 * explains how to look up and enter a product code, or the ISBN for books.
 */
namespace MagSiteLib {
	public class SpecialResource {
		public const string Peru = "amazon";
		public const string PeruAssociateID = "amazonAssociateID";
		public const string PeruAsin = "amazonAsin";
		public const string PeruCoJp = "Amazon.co.jp";
		public const string PeruUrl = @"http://www.amazon.co.jp/";
		public const string PeruAssociateProgram = "Amazon Associate Program";
		public const string PeruAssociateIDJ = "Amazon アソシエイトID";
		public const string PeruWriteMenu =
			"<h2>Amazon.co.jpのASINコード</h2>\r\n" +
			"<p><a href=\"http://www.amazon.co.jp/\">Amazon.co.jp</a>より書籍、CD、DVD、ゲームなどの情報を取得して表示させることができます。" +
			"<a href=\"http://www.amazon.co.jp/\">Amazon.co.jp</a>の製品情報ページよりASINコードを調べて入力してください。書籍の場合はISBNコードです。</p>";
		public const string PeruCode = "ASINコード";
		public const string VersionSuffix = "";
	}
}
