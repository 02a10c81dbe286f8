/*
 * Escapes & before <, so the &lt; it inserts is not escaped a second time.
 */
using System;

namespace MagSiteLib {
	public class XmlUtility {
		public static string EscapeStringByPredefinedEntities(string src) {
			src = src.Replace("&", "&amp;");
			src = src.Replace("<", "&lt;");
			return src;
		}
	}
}
