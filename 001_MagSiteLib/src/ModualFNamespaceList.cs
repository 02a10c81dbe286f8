/*
 * The XML namespaces that the ModulaF handlers write.
 */
namespace MagSiteLib
{
	public class ModualFNamespaceList
	{
		public const string Interim = "http://www.sellavio.co.jp/xmlns/modulaf/interim";
		public const string Xhtml = "http://www.w3.org/1999/xhtml";
		public const string WordRef = "http://www.sellavio.co.jp/xmlns/modulaf/wordref";
	}
}
