// Stand-in for the outside library NestedHtmlWriter (no registry serves it), written from the project's callers.
using System;
using System.IO;

namespace NestedHtmlWriter
{
	/// <summary>
	/// One element being written. The start tag stays open for attributes until the first content,
	/// child element or Dispose; Dispose writes the end tag (or " />" for a void element).
	/// </summary>
	public abstract class NhElement : IDisposable
	{
		private readonly TextWriter writer;
		private readonly NhElement parent;
		private readonly string tagName;
		private readonly bool isVoid;
		private readonly bool breaksLines;
		private bool startTagOpen;
		private bool hasChildElement;
		private NhElement openChild;
		private bool disposed;

		/// <summary>Writes "&lt;tagName" as content of parent (null: no parent).</summary>
		/// <param name="breaksLines">true for block containers, which put a newline before each child element.</param>
		internal NhElement(TextWriter writer, NhElement parent, string tagName, bool isVoid, bool breaksLines)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");
			if (parent != null && parent.writer != writer)
				throw new ArgumentException("The parent writes to another TextWriter.", "writer");
			this.writer = writer;
			this.parent = parent;
			this.tagName = tagName;
			this.isVoid = isVoid;
			this.breaksLines = breaksLines;
			if (parent != null) {
				parent.BeginContent();
				if (parent.breaksLines)
					writer.WriteLine();
				parent.hasChildElement = true;
				parent.openChild = this;
			}
			writer.Write('<');
			writer.Write(tagName);
			startTagOpen = true;
		}

		internal TextWriter Writer
		{
			get { return writer; }
		}

		/// <summary>Closes the start tag if still open; content may follow.</summary>
		internal void BeginContent()
		{
			if (disposed)
				throw new ObjectDisposedException(tagName);
			if (openChild != null)
				throw new InvalidOperationException("<" + openChild.tagName + "> inside <" + tagName + "> is still open.");
			if (startTagOpen) {
				writer.Write('>');
				startTagOpen = false;
			}
		}

		/// <summary>Adds name="value" (value escaped) to the start tag.</summary>
		public void WriteAttribute(string name, string value)
		{
			if (disposed)
				throw new ObjectDisposedException(tagName);
			if (!startTagOpen)
				throw new InvalidOperationException("Attributes of <" + tagName + "> must be written before its content.");
			writer.Write(' ');
			writer.Write(name);
			writer.Write("=\"");
			writer.Write(NhUtil.QuoteText(value));
			writer.Write('"');
		}

		public void WriteClassAttr(string className)
		{
			WriteAttribute("class", className);
		}

		public void WriteIDAttr(string id)
		{
			WriteAttribute("id", id);
		}

		/// <summary>Writes the end tag; an element still open inside is closed first.</summary>
		public void Dispose()
		{
			if (disposed)
				return;
			if (openChild != null)
				openChild.Dispose();
			if (isVoid) {
				writer.Write(" />");
			} else {
				BeginContent();
				if (breaksLines && hasChildElement)
					writer.WriteLine();
				writer.Write("</");
				writer.Write(tagName);
				writer.Write('>');
			}
			disposed = true;
			if (parent != null && parent.openChild == this)
				parent.openChild = null;
		}
	}
}
