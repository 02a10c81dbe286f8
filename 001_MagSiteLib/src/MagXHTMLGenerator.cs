/*
 * Renders a MagML tree as an XHTML fragment. A line with content becomes a paragraph, and an empty
 * line the separator between paragraphs (in ModulaF mode the interim element that ModulaF pages
 * use, written with the it prefix those pages bind). Two markups are known:
 *   $$category name$$!  files the content under the category "name" and shows nothing;
 *   $$file number$$!    shows the attached file of that number, a picture as a linked image and
 *                       any other file as a link, and leaves it out of the attached-file menu;
 *                       every file given that the body does not place is put back in the menu.
 * An unknown markup, a bad parameter or an error node from the parser is shown as an error text
 * and sets EncountedError.
 */
using System;
using System.Collections;
using System.Text;
using System.Web;

namespace MagSiteLib
{
	/// <summary>MagMLからXHTMLの断片を作る</summary>
	public class MagXHTMLGenerator
	{
		public readonly string XhtmlFragmentString;
		public readonly bool EncountedError;
		public readonly ArrayList Categories = new ArrayList();

		private readonly MagAttachedFileInformations attachedFileInformations;
		private readonly bool preview;
		private bool error;

		public MagXHTMLGenerator(MagNode tree, MagAttachedFileInformations attachedFileInformations, bool modulafMode, bool preview)
		{
			this.attachedFileInformations = attachedFileInformations;
			this.preview = preview;
			foreach (Item.AttachedFile file in attachedFileInformations.AttachedFiles)
			{
				file.DisabledInMenu = false;
			}
			StringBuilder builder = new StringBuilder();
			foreach (MagNode line in tree.Children)
			{
				if (line.Children.Length == 0)
				{
					builder.Append(modulafMode ? "<it:whiteSeparatorBetweenParagraphs />\r\n" : "<div class=\"spaceBetweenPara\"></div>\r\n");
				}
				else if (line.Children[0].Type == EMagNodeType.BlockMarkup)
				{
					writeMarkup(builder, line.Children[0]);
					builder.Append("\r\n");
				}
				else
				{
					builder.Append("<p>");
					foreach (MagNode node in line.Children)
					{
						writeInline(builder, node);
					}
					builder.Append("</p>\r\n");
				}
			}
			XhtmlFragmentString = builder.ToString();
			EncountedError = error;
		}

		private static string quote(string s)
		{
			return HttpUtility.HtmlEncode(s).Replace("'", "&#39;");
		}

		private void writeError(StringBuilder builder, string text)
		{
			error = true;
			builder.Append("<span class=\"magMLError\">");
			builder.Append(quote(text));
			builder.Append("</span>");
		}

		private void writeInline(StringBuilder builder, MagNode node)
		{
			switch (node.Type)
			{
				case EMagNodeType.InlineMarkup:
					writeMarkup(builder, node);
					break;
				case EMagNodeType.ErrorText:
					writeError(builder, node.Value);
					break;
				default:
					builder.Append(quote(node.Value));
					break;
			}
		}

		private void writeMarkup(StringBuilder builder, MagNode markup)
		{
			string parameter = markup.Children[0].Value.Trim();
			switch (markup.Value)
			{
				case "category":
					if (parameter.Length == 0)
					{
						writeError(builder, "$$category$$!");
					}
					else if (!Categories.Contains(parameter))
					{
						Categories.Add(parameter);
					}
					break;
				case "file":
					writeAttachedFile(builder, parameter);
					break;
				default:
					writeError(builder, "$$" + markup.Value + " " + parameter + "$$!");
					break;
			}
		}

		private Item.AttachedFile findAttachedFile(string parameter)
		{
			foreach (Item.AttachedFile file in attachedFileInformations.AttachedFiles)
			{
				if (file.Number.ToString() == parameter)
				{
					return file;
				}
			}
			return null;
		}

		private void writeAttachedFile(StringBuilder builder, string parameter)
		{
			Item.AttachedFile file = findAttachedFile(parameter);
			if (file == null)
			{
				writeError(builder, "$$file " + parameter + "$$!");
				return;
			}
			file.DisabledInMenu = true;

			ItemID itemID = attachedFileInformations.ItemID;
			builder.Append("<a href=\"");
			if (FileExtentionManager.IsBitmap(file.FileName))
			{
				int[] widths = ResizeManager.GetResizeWidths();
				int linkWidth = (widths[2] < file.PixelSize.Width) ? widths[2] : 0;
				int imageWidth = (widths[1] < file.PixelSize.Width) ? widths[1] : 0;
				builder.Append(quote(WriteLib.CreateAttachedFileURIForPic(itemID, file.Number, linkWidth, string.Empty)));
				builder.Append(preview ? "\" target=\"_blank\">" : "\">");
				builder.Append("<img class=\"attachedPicture\" src=\"");
				builder.Append(quote(WriteLib.CreateAttachedFileURI(itemID, file.FileName, imageWidth)));
				builder.Append("\" alt=\"");
				builder.Append(quote(file.Name));
				builder.Append("\" />");
			}
			else
			{
				builder.Append(quote(WriteLib.CreateAttachedFileURI(itemID, file.FileName, 0)));
				builder.Append("\">");
				builder.Append(quote(file.Name));
			}
			builder.Append("</a>");
		}
	}
}
