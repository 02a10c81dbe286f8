// Stand-in for the outside library NestedHtmlWriter (no registry serves it), written from the project's callers.
using System;
using System.IO;

namespace NestedHtmlWriter
{
	/// <summary>An element holding inline content (p, span, a, hN, td, th). No whitespace is added inside.</summary>
	public abstract class NhInline : NhElement
	{
		internal NhInline(TextWriter writer, NhElement parent, string tagName)
			: base(writer, parent, tagName, false, false)
		{
		}

		/// <summary>Writes escaped text.</summary>
		public void WriteText(string text)
		{
			BeginContent();
			Writer.Write(NhUtil.QuoteText(text));
		}

		public NhA CreateA()
		{
			return new NhA(Writer, this);
		}

		public NhSpan CreateSpan()
		{
			return new NhSpan(Writer, this);
		}

		public NhImg CreateImg()
		{
			return new NhImg(Writer, this);
		}

		public NhInput CreateInput()
		{
			return new NhInput(Writer, this);
		}

		/// <summary>Writes &lt;a href="href"&gt;text&lt;/a&gt;.</summary>
		public void WriteAText(string href, string text)
		{
			using (NhA a = CreateA()) {
				a.WriteAttribute("href", href);
				a.WriteText(text);
			}
		}

		/// <summary>Writes &lt;img src="src" alt="alt" /&gt;.</summary>
		public void WriteImg(string src, string alt)
		{
			using (NhImg img = CreateImg()) {
				img.WriteAttribute("src", src);
				img.WriteAttribute("alt", alt);
			}
		}

		/// <summary>Writes &lt;br /&gt;.</summary>
		public void WriteBr()
		{
			BeginContent();
			Writer.Write("<br />");
		}
	}

	public class NhP : NhInline
	{
		internal NhP(TextWriter writer, NhBlock parent) : base(writer, parent, "p")
		{
		}
	}

	public class NhSpan : NhInline
	{
		internal NhSpan(TextWriter writer, NhInline parent) : base(writer, parent, "span")
		{
		}
	}

	public class NhA : NhInline
	{
		internal NhA(TextWriter writer, NhInline parent) : base(writer, parent, "a")
		{
		}
	}

	/// <summary>A heading, h1 to h6.</summary>
	public class NhHx : NhInline
	{
		internal NhHx(TextWriter writer, NhBlock parent, int level) : base(writer, parent, HeadingTag(level))
		{
		}

		private static string HeadingTag(int level)
		{
			if (level < 1 || level > 6)
				throw new ArgumentOutOfRangeException("level", level, "A heading level is 1 to 6.");
			return "h" + level.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	/// <summary>A td holding inline content.</summary>
	public class NhTdInline : NhInline
	{
		internal NhTdInline(TextWriter writer, NhTr parent) : base(writer, parent, "td")
		{
		}
	}

	/// <summary>A th holding inline content.</summary>
	public class NhThInline : NhInline
	{
		internal NhThInline(TextWriter writer, NhTr parent) : base(writer, parent, "th")
		{
		}
	}
}
