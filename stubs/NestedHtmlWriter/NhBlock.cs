// Stand-in for the outside library NestedHtmlWriter (no registry serves it), written from the project's callers.
using System.IO;

namespace NestedHtmlWriter
{
	/// <summary>An element holding block content (body, div, td, form).</summary>
	public class NhBlock : NhElement
	{
		internal NhBlock(TextWriter writer, NhElement parent, string tagName)
			: base(writer, parent, tagName, false, true)
		{
		}

		public NhP CreateP()
		{
			return new NhP(Writer, this);
		}

		public NhDiv CreateDiv()
		{
			return new NhDiv(Writer, this);
		}

		/// <summary>Opens &lt;h1&gt; to &lt;h6&gt;.</summary>
		public NhHx CreateHx(int level)
		{
			return new NhHx(Writer, this, level);
		}

		public NhTable CreateTable()
		{
			return new NhTable(Writer, this);
		}

		/// <summary>Opens &lt;form action="action"&gt;.</summary>
		public NhForm CreateForm(string action)
		{
			NhForm form = new NhForm(Writer, this);
			form.WriteAttribute("action", action);
			return form;
		}

		/// <summary>Writes &lt;p&gt; holding the escaped text.</summary>
		public void WritePText(string text)
		{
			using (NhP p = CreateP()) {
				p.WriteText(text);
			}
		}

		/// <summary>Writes &lt;hN&gt; holding the escaped text.</summary>
		public void WriteHxText(int level, string text)
		{
			using (NhHx hx = CreateHx(level)) {
				hx.WriteText(text);
			}
		}

		/// <summary>Writes markup verbatim, without escaping.</summary>
		public void WriteRawString(string markup)
		{
			BeginContent();
			Writer.Write(markup);
		}
	}

	public class NhDiv : NhBlock
	{
		/// <summary>Opens a div inside parent, or a stand-alone div when parent is null.</summary>
		public NhDiv(TextWriter writer, NhBlock parent) : base(writer, parent, "div")
		{
		}
	}

	/// <summary>A td holding block content.</summary>
	public class NhTdBlock : NhBlock
	{
		internal NhTdBlock(TextWriter writer, NhTr parent) : base(writer, parent, "td")
		{
		}
	}

	public class NhForm : NhBlock
	{
		internal NhForm(TextWriter writer, NhBlock parent) : base(writer, parent, "form")
		{
		}

		/// <summary>Adds method="get".</summary>
		public void WriteGetMethod()
		{
			WriteAttribute("method", "get");
		}
	}
}
