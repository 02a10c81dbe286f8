/*
 * Formats a time as UTC in ISO 8601 form with a literal Z suffix.
 */
using System;
using NestedHtmlWriter;
using System.Web;

namespace MagSiteLib {
	public class RssUtility {
		public static string FormatRssDate(DateTime datetime) {
			return datetime.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
		}
	}
}
