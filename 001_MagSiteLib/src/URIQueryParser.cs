/*
 * Reads typed values from page query parameters under short keys. Each parser gives a fixed
 * default when its key is missing: no item for id, 0 for numbers, the root keyword for keywords,
 * and an empty string for fn and ret. ParseIDIncludingAboutKeywordID falls back from the item id
 * to the keyword's about item.
 */
using System.Collections.Specialized;

namespace MagSiteLib {
	public class URIQueryParser {
		private const string id = "id";
		private const string n = "n";
		private const string s = "s";
		private const string kw = "kw";
		private const string w = "w";
		private const string fn = "fn";
		private const string ret = "ret";
		public static ItemID ParseID(NameValueCollection request) {
			if (request[id] == null || request[id].Length == 0) {
				return ItemID.NoItem;
			}
			return new ItemID(request[id]);
		}
		public static ItemID ParseIDIncludingAboutKeywordID(NameValueCollection request) {
			ItemID itemID = ParseID(request);
			if (!itemID.IsNoItem()) {
				return itemID;
			} else {
				return ItemListManager.ContentList.GetAboutKeywordID(ParseKeyword(request));
			}
		}
		private static int parseInteger(NameValueCollection request, string name) {
			// An absent or empty value gives 0; a non-numeric one makes int.Parse throw
			// FormatException.
			if (request[name] != null && request[name].Length > 0) {
				return int.Parse(request[name]);
			} else {
				return 0;
			}
		}
		public static int ParseNumber(NameValueCollection request) {
			return parseInteger(request, n);
		}
		public static int ParseWidth(NameValueCollection request) {
			return parseInteger(request, w);
		}
		public static FullKeyword ParseKeyword(NameValueCollection request, FullKeyword defaultKeyword) {
			// kw takes precedence over the short form s, and only absence is checked, so an empty
			// kw still builds a keyword.
			if (request[kw] != null) {
				return new FullKeyword(request[kw]);
			}
			if (request[s] != null) {
				return SectionDefManager.ShortKeywordToKeyword(request[s]);
			}
			return defaultKeyword;
		}
		public static FullKeyword ParseKeyword(NameValueCollection request) {
			return ParseKeyword(request, FullKeyword.RootKeyword);
		}
		public static string ParseFn(NameValueCollection request) {
			if (request[fn] == null) {
				return "";
			}
			return request[fn];
		}
		public static string ParseRet(NameValueCollection request) {
			if (request[ret] == null) {
				return "";
			}
			return request[ret];
		}
	}
}
