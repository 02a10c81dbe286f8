// Stand-in for the outside library NestedHtmlWriter (no registry serves it), written from the project's callers.
namespace NestedHtmlWriter
{
	/// <summary>The document types NhQuickDocument can declare.</summary>
	public enum NhDocumentType
	{
		/// <summary>HTML 4.01 Transitional (the 1999 Recommendation).</summary>
		Html401Transitional1999,
		/// <summary>XHTML 1.0 Transitional.</summary>
		XHtml10Transitional,
	}
}
