// Stand-in for the outside library NestedHtmlWriter (no registry serves it), written from the project's callers.
using System.Text;

namespace NestedHtmlWriter
{
	/// <summary>Helpers for text written by hand next to the writer classes.</summary>
	public static class NhUtil
	{
		/// <summary>
		/// Escapes text for element content and for attribute values in either single or double quotes:
		/// &amp;, &lt;, &gt;, " and ' are replaced by references valid in both HTML and XML. Null gives "".
		/// </summary>
		public static string QuoteText(string text)
		{
			if (string.IsNullOrEmpty(text))
				return string.Empty;
			StringBuilder builder = new StringBuilder(text.Length + 16);
			foreach (char c in text) {
				switch (c) {
				case '&': builder.Append("&amp;"); break;
				case '<': builder.Append("&lt;"); break;
				case '>': builder.Append("&gt;"); break;
				case '"': builder.Append("&quot;"); break;
				case '\'': builder.Append("&#39;"); break;
				default: builder.Append(c); break;
				}
			}
			return builder.ToString();
		}
	}
}
