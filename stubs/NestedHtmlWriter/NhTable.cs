// Stand-in for the outside library NestedHtmlWriter (no registry serves it), written from the project's callers.
using System.IO;

namespace NestedHtmlWriter
{
	public class NhTable : NhElement
	{
		internal NhTable(TextWriter writer, NhBlock parent) : base(writer, parent, "table", false, true)
		{
		}

		public NhTr CreateTr()
		{
			return new NhTr(Writer, this);
		}
	}

	public class NhTr : NhElement
	{
		internal NhTr(TextWriter writer, NhTable parent) : base(writer, parent, "tr", false, true)
		{
		}

		public NhTdInline CreateTdInline()
		{
			return new NhTdInline(Writer, this);
		}

		public NhTdBlock CreateTdBlock()
		{
			return new NhTdBlock(Writer, this);
		}

		public NhThInline CreateThInline()
		{
			return new NhThInline(Writer, this);
		}
	}
}
