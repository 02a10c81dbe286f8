// Stand-in for the outside library NestedHtmlWriter (no registry serves it), written from the project's callers.
using System;
using System.IO;

namespace NestedHtmlWriter
{
	/// <summary>
	/// A whole document: the constructor writes the doctype, html, head and the body start tag;
	/// content goes into B; Dispose writes &lt;/body&gt;&lt;/html&gt;. The writer itself is not closed.
	/// </summary>
	public class NhQuickDocument : IDisposable
	{
		private readonly TextWriter writer;
		private readonly NhBlock body;
		private bool disposed;

		public NhQuickDocument(TextWriter writer, string title, string styleSheetUri, string styleSheetType, string language, NhDocumentType docType)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			this.writer = writer;
			bool xhtml;
			switch (docType) {
			case NhDocumentType.Html401Transitional1999:
				xhtml = false;
				writer.WriteLine("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.01 Transitional//EN\" \"http://www.w3.org/TR/1999/REC-html401-19991224/loose.dtd\">");
				break;
			case NhDocumentType.XHtml10Transitional:
				xhtml = true;
				writer.WriteLine("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">");
				break;
			default:
				throw new ArgumentOutOfRangeException("docType", docType, "Unknown document type.");
			}

			writer.Write("<html");
			if (xhtml)
				writer.Write(" xmlns=\"http://www.w3.org/1999/xhtml\"");
			if (!string.IsNullOrEmpty(language)) {
				string quotedLanguage = NhUtil.QuoteText(language);
				writer.Write(" lang=\"" + quotedLanguage + "\"");
				if (xhtml)
					writer.Write(" xml:lang=\"" + quotedLanguage + "\"");
			}
			writer.WriteLine(">");

			writer.WriteLine("<head>");
			writer.WriteLine("<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\" />");
			writer.WriteLine("<title>" + NhUtil.QuoteText(title) + "</title>");
			if (!string.IsNullOrEmpty(styleSheetUri)) {
				writer.Write("<link rel=\"stylesheet\"");
				if (!string.IsNullOrEmpty(styleSheetType))
					writer.Write(" type=\"" + NhUtil.QuoteText(styleSheetType) + "\"");
				writer.WriteLine(" href=\"" + NhUtil.QuoteText(styleSheetUri) + "\" />");
			}
			writer.WriteLine("</head>");

			body = new NhBlock(writer, null, "body");
		}

		/// <summary>The body.</summary>
		public NhBlock B
		{
			get { return body; }
		}

		public void Dispose()
		{
			if (disposed)
				return;
			body.Dispose();
			writer.WriteLine();
			writer.WriteLine("</html>");
			disposed = true;
		}
	}
}
