/*
 * Turns keywords into text that is safe in file names, and back, by writing each reserved
 * character, including % itself and _, as % plus two hex digits.
 */
using System;
using System.Text;

namespace MagSiteLib {
	public class KeywordFileNameEncoder {
		const string reserved = @"<>:""/\|?*%_";
		public static string Encode(string s) {
			StringBuilder result = new StringBuilder();
			foreach (char c in s) {
				if (reserved.IndexOf(c) >= 0) {
					result.Append('%');
					// For example "a/b" becomes "a%2Fb". Escaping % as well keeps Decode
					// unambiguous.
					result.Append(String.Format("{0:X2}", (int)c));
					continue;
				}
				result.Append(c);
			}
			return result.ToString();
		}
		public static string Decode(string s) {
			StringBuilder result = new StringBuilder();
			for (int i = 0; i < s.Length; i++) {
				if (s[i] == '%') {
					// Every % is expected to be followed by two hex digits, as Encode produces.
					int c = int.Parse(s.Substring(i + 1, 2), System.Globalization.NumberStyles.HexNumber);
					result.Append((char)c);
					i += 2;
					continue;
				}
				result.Append(s[i]);
			}
			return result.ToString();
		}
	}
}
