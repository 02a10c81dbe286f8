// Stand-in for the outside library NestedHtmlWriter (no registry serves it), written from the project's callers.
using System.IO;

namespace NestedHtmlWriter
{
	/// <summary>&lt;img ... /&gt;: attributes only, closed by Dispose.</summary>
	public class NhImg : NhElement
	{
		internal NhImg(TextWriter writer, NhInline parent) : base(writer, parent, "img", true, false)
		{
		}
	}

	/// <summary>&lt;input ... /&gt;: attributes only, closed by Dispose.</summary>
	public class NhInput : NhElement
	{
		internal NhInput(TextWriter writer, NhInline parent) : base(writer, parent, "input", true, false)
		{
		}
	}
}
