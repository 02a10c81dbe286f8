/*
 * Static helpers that turn site items, keywords, attached files and product codes into HTML
 * through the NestedHtmlWriter element objects, and build the query strings and paths those links
 * use. Callers pass in a parent element, and each helper opens its child elements in using blocks,
 * so the markup nests the same way the calls do and each child is disposed before its parent.
 * WriteContentBody joins the pieces: a title row from WriteContentListTr, a plain-text body turned
 * into paragraphs line by line by MakeAutoAPara, attachment menus, and product blocks fetched
 * through the shared static peruAsinItemCache. Keyword links go through WriteHrefAttr and
 * BuildKeywordParameter, which look up the keyword's SectionDef, and item data comes from
 * GeneralContentsHandler and ItemListManager.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Web;
using System.Xml;
using System.Threading;
using NestedHtmlWriter;
using AWebProcedureFramework;

namespace MagSiteLib
{
	public class WriteLib
	{
		/// <summary>
		/// Pictures wider than this many pixels get a resized thumbnail (the first resize width) in
		/// the menu. Narrower ones are shown from the original attached file.
		/// </summary>
		private const int thumbNailPixelWidth = 120;

		/// <summary>
		/// Swaps the last path segment of the request URI for filename and replaces the whole query
		/// with parameters. For example, a path of /site/Content.modf with filename List.modf
		/// becomes /site/List.modf. With no slash in the path, lastSlash stays -1, so Substring(0,
		/// 0) keeps nothing and the path becomes just filename.
		/// </summary>
		public static string CreateMyUri (Uri requestUri, string filename, string parameters)
		{
			UriBuilder builder;
			builder = new UriBuilder (requestUri);
			int lastSlash;
			lastSlash = builder.Path.LastIndexOf ('/');
			if (lastSlash < 0)
				lastSlash = -1;
			builder.Path = builder.Path.Substring (0, lastSlash + 1) + filename;
			builder.Query = parameters;
			return builder.Uri.AbsoluteUri;
		}

		/// <summary>
		/// Gives an absolute link to the content page of an item, in the same directory as the
		/// current request.
		/// </summary>
		public static string BuildContentAbsoluteUrl (Uri requestUri, ItemID itemID)
		{
			return CreateMyUri (requestUri, "Content.modf", "id=" + itemID.ID);
		}

		/// <summary>
		/// Builds a relative link with the query id, n (file number), optional w and optional ret.
		/// A width of zero or less leaves out w. An empty returnURI leaves out ret, and any other
		/// returnURI is form-encoded because it carries its own ? and # characters. For example,
		/// Pic.aspx, item 42, file 3, width 640 and no return gives
		/// Pic.aspx?id=42&amp;n=3&amp;w=640.
		/// </summary>
		private static string createAttachedFileURI (string filename, ItemID itemID, int number, int width, string returnURI)
		{
			StringBuilder builder;
			builder = new StringBuilder ();
			builder.Append (filename);
			builder.Append ("?id=");
			builder.Append (itemID.ID);
			builder.Append ("&n=");
			builder.Append (number.ToString ());
			if (width > 0) {
				builder.Append ("&w=");
				builder.Append (width.ToString ());
			}
			if (returnURI != string.Empty) {
				builder.Append ("&ret=");
				builder.Append (HttpUtility.UrlEncode (returnURI));
			}
			return builder.ToString ();
		}

		/// <summary>
		/// Links to the picture viewer page for one attached file. CreatePictureSizeMenuItem and
		/// CreatePictureMenuItem pass width 0 to ask for the original size.
		/// </summary>
		public static string CreateAttachedFileURIForPic (ItemID itemID, int number, int width, string returnURI)
		{
			return createAttachedFileURI ("Pic.aspx", itemID, number, width, returnURI);
		}

		/// <summary>
		/// Returns true only for ASCII letters, digits and the four marks - . _ ~. myUrlPathEncode
		/// copies these bytes unchanged and escapes every other byte.
		/// </summary>
		public static bool IsUnreserved (byte b)
		{
			if (b >= (byte)'A' && b <= (byte)'Z')
				return true;
			if (b >= (byte)'a' && b <= (byte)'z')
				return true;
			if (b >= (byte)'0' && b <= (byte)'9')
				return true;
			if (b == (byte)'-')
				return true;
			if (b == (byte)'.')
				return true;
			if (b == (byte)'_')
				return true;
			if (b == (byte)'~')
				return true;
			return false;
		}

		/// <summary>
		/// Percent-encodes a string byte by byte after converting it to UTF-8, using uppercase hex.
		/// Non-ASCII characters therefore become several escapes: é is two bytes and comes out as
		/// %C3%A9, and a space becomes %20. A slash is escaped too, so the result is safe to use as
		/// a single path segment.
		/// </summary>
		private static string myUrlPathEncode (string src)
		{
			StringBuilder builder;
			builder = new StringBuilder ();
			Encoding encoding;
			encoding = Encoding.UTF8;
			byte[] bytes;
			bytes = encoding.GetBytes (src);
			foreach (byte b in bytes) {
				if (IsUnreserved (b)) {
					builder.Append ((char)b);
				} else {
					builder.AppendFormat ("%{0:X2}", b);
				}
			}
			return builder.ToString ();
		}

		/// <summary>
		/// Builds a path under the external document root. A width of 0 gives attach/{id}/{name},
		/// which serves the original file. Any other width gives resize/{id}/{width}/{name}. The
		/// file name goes through KeywordFileNameEncoder first and is then percent-encoded as one
		/// segment.
		/// </summary>
		public static string CreateAttachedFileURI (ItemID itemID, string filename, int width)
		{
			StringBuilder builder;
			builder = new StringBuilder ();
			builder.Append (FileLayout.ExternalDocumentRootURLHeader);
			if (width == 0) {
				builder.Append ("attach/");
				builder.Append (itemID.ID);
			} else {
				builder.Append ("resize/");
				builder.Append (itemID.ID);
				builder.Append ("/");
				builder.Append (width.ToString ());
			}
			builder.Append ("/");
			builder.Append (myUrlPathEncode (KeywordFileNameEncoder.Encode(filename)));
			return builder.ToString ();
		}

		/// <summary>
		/// Writes one bracketed size link such as [640x480]. width and height are only the label.
		/// widthInParameter is what the link asks the viewer for, and 0 there means the original
		/// size. Draft items open in a new window.
		/// </summary>
		private static void writePictureItemLink (NhInline parent, ItemID itemID, Item.AttachedFile attachedFile, int width, int height, int widthInParameter, string returnURI)
		{
			parent.WriteText ("[");
			using (NhA item = parent.CreateA()) {
				item.WriteAttribute ("href", CreateAttachedFileURIForPic (itemID, attachedFile.Number, widthInParameter, returnURI));
				if (itemID.IsDraftItemID()) {
					item.WriteAttribute ("target", "_blank");
				}
				item.WriteText (width.ToString ());
				item.WriteText ("x");
				item.WriteText (height.ToString ());
			}
			parent.WriteText ("]");
		}

		/// <summary>
		/// Lists the picture sizes that are smaller than the original, then always adds the
		/// original size with width parameter 0. The loop starts at index 1, so the first resize
		/// width, which the thumbnail uses, is never offered. It stops at the first width that is
		/// not smaller than the picture. Heights keep the aspect ratio with integer division: a
		/// 1600x1200 picture at width 640 gets 1200*640/1600 = 480.
		/// </summary>
		public static void CreatePictureSizeMenuItem (NhInline parent, ItemID itemID, Item.AttachedFile attachedFile, string returnURI)
		{
			int[] resizeWidhts;
			resizeWidhts = ResizeManager.GetResizeWidths ();
			for (int i = 1; i < resizeWidhts.Length; ++i) {
				if (resizeWidhts[i] >= attachedFile.PixelSize.Width)
					break;
				writePictureItemLink (parent, itemID, attachedFile, resizeWidhts[i], attachedFile.PixelSize.Height * resizeWidhts[i] / attachedFile.PixelSize.Width, resizeWidhts[i], returnURI);
			}
			writePictureItemLink (parent, itemID, attachedFile, attachedFile.PixelSize.Width, attachedFile.PixelSize.Height, 0, returnURI);
		}

		/// <summary>
		/// Returns the index of the first resize width at least as large as width, but never more
		/// than 2. If the array has two or fewer entries and none fits, it returns the array
		/// length. For example, with widths {120, 320, 640, 1024} and width 900, the loop reaches i
		/// == 2 and stops there, so the result is 2.
		/// </summary>
		public static int SuggestedPictureIndex (int width, int[] resizeWidths)
		{
			int i;
			for (i = 0; i < resizeWidths.Length; ++i) {
				if (resizeWidths[i] >= width)
					break;
				if (i == 2)
					break;
			}
			return i;
		}

		/// <summary>
		/// Writes the menu block for one picture attachment: a thumbnail link to the medium view,
		/// followed by the list of size links.
		/// </summary>
		public static void CreatePictureMenuItem (NhInline parent, ItemID itemID, Item.AttachedFile attachedFile)
		{
			// The block's id is the fragment in the return URI, so coming back from the viewer
			// scrolls to this same picture.
			string fragId;
			fragId = "F" + attachedFile.Number.ToString ();

			string returnURI;
			returnURI = string.Empty;
			// Only these item kinds get a return link to the content page. For other kinds
			// returnURI stays empty, so no ret parameter is added.
			if (itemID.IsNormalItemID() || itemID.IsAboutKeywordItemID() || itemID.IsCommonNoticeItemID())
				returnURI = createReturnURI ("Content.modf", fragId, itemID);

			int[] resizeWidths;
			resizeWidths = ResizeManager.GetResizeWidths ();
			// selct medium size
			int parameterWidth;
			parameterWidth = resizeWidths[2];
			if (resizeWidths[2] >= attachedFile.PixelSize.Width)
				parameterWidth = 0;

			using (NhSpan pictureBlock = parent.CreateSpan()) {
				pictureBlock.WriteClassAttr ("attachMenu");
				pictureBlock.WriteIDAttr (fragId);

				using (NhA item = pictureBlock.CreateA()) {
					item.WriteAttribute ("href", CreateAttachedFileURIForPic (itemID, attachedFile.Number, parameterWidth, returnURI));
					if (itemID.IsDraftItemID()) {
						item.WriteAttribute ("target", "_blank");
					}
					item.WriteText (attachedFile.Name);
					item.WriteText (" ");
					int linkWidth;
					// The image is looked up again here and uses the first resize width as the
					// thumbnail. Small pictures use width 0, which serves the original from the
					// attach path.
					linkWidth = (attachedFile.PixelSize.Width > thumbNailPixelWidth) ? ResizeManager.GetResizeWidths ()[0]:0;
					item.WriteImg (CreateAttachedFileURI (itemID, attachedFile.FileName, linkWidth), attachedFile.Name);
				}
				using (NhSpan sizeList = pictureBlock.CreateSpan()) {
					sizeList.WriteClassAttr ("attachMenuItem");
					CreatePictureSizeMenuItem (sizeList, itemID, attachedFile, returnURI);
				}
			}
		}

		/// <summary>
		/// Non-picture attachments get a plain link to the original file, with no viewer page and
		/// no return link.
		/// </summary>
		public static void CreateNormalMenuItem (NhInline parent, ItemID itemID, Item.AttachedFile attachedFile)
		{
			using (NhA item = parent.CreateA()) {
				item.WriteAttribute ("href", CreateAttachedFileURI (itemID, attachedFile.FileName, 0));
				item.WriteText (attachedFile.Name);
			}
		}

		/// <summary>
		/// Writes an empty div whose look comes only from its class.
		/// </summary>
		public static void WriteHorizontalLine (NhBlock block)
		{
			using (NhDiv div = block.CreateDiv()) {
				div.WriteClassAttr ("horizontalLine");
			}
		}

		/// <summary>
		/// Each line of text, including blank ones, becomes one raw fragment from MakeAutoAPara.
		/// The result is written unescaped, because MakeAutoAPara has already quoted the line text.
		/// </summary>
		public static void WritePlainText (NhBlock block, string text)
		{
			TextReader reader;
			reader = new StringReader (text);
			while (true) {
				string line;
				line = reader.ReadLine ();
				if (line == null)
					break;
				block.WriteRawString (MakeAutoAPara(line));
			}
		}

		/// <summary>
		/// Same line-by-line conversion as the NhBlock overload, written raw to an XmlWriter.
		/// </summary>
		public static void WritePlainText (XmlWriter writer, string text)
		{
			TextReader reader;
			reader = new StringReader (text);
			while (true) {
				string line;
				line = reader.ReadLine ();
				if (line == null)
					break;
				writer.WriteRaw (MakeAutoAPara(line));
			}
		}

		/// <summary>
		/// Builds the href from pageName plus the optional parameters id, the keyword, fn and one
		/// extra pair. headChar puts ? before the first parameter actually added and &amp; before
		/// the rest. No item, no keyword, or the root keyword leaves out its parameter. The extra
		/// pair is added only when both its name and value are non-empty. For example, no item,
		/// keyword K and function x gives page?kw=...&amp;fn=x, or s=... when K's section has a
		/// short keyword.
		/// </summary>
		public static void WriteHrefAttr (NhA link, FullKeyword keyword, ItemID itemID, string pageName, string functionName, string optionalParameterName, string optionalParameterValue)
		{
			StringBuilder builder;
			builder = new StringBuilder ();
			builder.Append (pageName);
			char headChar;
			headChar = '?';
			if (!itemID.IsNoItem()) {
				builder.Append (headChar);
				builder.Append ("id=");
				builder.Append (HttpUtility.UrlEncode (itemID.ID));
				headChar = '&';
			}
			if (!keyword.IsNoKeyword() && keyword.CompareTo (FullKeyword.RootKeyword) != 0) {
				builder.Append (headChar);
				builder.Append (BuildKeywordParameter (keyword));
				headChar = '&';
			}
			if (functionName.Length > 0) {
				builder.Append (headChar);
				builder.Append ("fn=");
				builder.Append (HttpUtility.UrlEncode (functionName));
				headChar = '&';
			}
			if (optionalParameterName.Length > 0 && optionalParameterValue.Length > 0) {
				builder.Append (headChar);
				builder.Append (HttpUtility.UrlEncode (optionalParameterName));
				builder.Append ("=");
				builder.Append (HttpUtility.UrlEncode (optionalParameterValue));
			}
			link.WriteAttribute ("href", builder.ToString());
		}
		/// <summary>
		/// Same as the full overload without the extra name and value pair.
		/// </summary>
		public static void WriteHrefAttr (NhA link, FullKeyword keyword, ItemID itemID, string pageName, string functionName)
		{
			WriteHrefAttr (link, keyword, itemID, pageName, functionName, string.Empty, string.Empty);
		}
		/// <summary>
		/// Keyword-only link: it carries no item id and no function.
		/// </summary>
		public static void WriteHrefAttr (NhA link, FullKeyword keyword, string pageName)
		{
			WriteHrefAttr (link, keyword, ItemID.NoItem, pageName, string.Empty, string.Empty, string.Empty);
		}

		/// <summary>
		/// Writes a keyword as a breadcrumb, one element per level, with arrows between them. Each
		/// element links to the prefix that ends at that level. For example, the keyword [a, b, c]
		/// links a to [a], b to [a, b] and c to [a, b, c]. The last level gets a "Last" class. An
		/// empty authorizationID turns off the permission check. Otherwise prefixes the user may
		/// not open are shown as unlinked spans.
		/// </summary>
		public static void WriteKeyword (NhInline parent, FullKeyword keyword, string pageName, string authorizationID)
		{
			using (NhSpan keywordList = parent.CreateSpan ()) {
				keywordList.WriteClassAttr("itemListKW");
				if (keyword.IsNoKeyword()) {
					using (NhSpan item = keywordList.CreateSpan()) {
						item.WriteClassAttr ("dummyItemListKWLink");
						item.WriteText ("(no keyword)");
					}
				} else {
					for (int i = 0; i < keyword.Keywords.Length; ++i) {
						if (i != 0)
							keywordList.WriteText ("→");
						string[] tempKeywords;
						tempKeywords = new string[i + 1];
						int j;
						for (j = 0; j < i + 1; ++j) {
							tempKeywords[j] = keyword.Keywords[j];
						}
						FullKeyword tempKeyword;
						tempKeyword = new FullKeyword (tempKeywords);

						// The check runs separately for each prefix, so a user can link to an
						// upper level and still see deeper levels as plain text.
						if (authorizationID == string.Empty || Authorization.HasAccessPermission(authorizationID, tempKeyword)) {
							using (NhA item = keywordList.CreateA()) {
								item.WriteClassAttr ((i == keyword.Keywords.Length - 1) ? "itemListKWLinkLast":"itemListKWLink");
								WriteHrefAttr (item, tempKeyword, pageName);
								item.WriteText (keyword.Keywords[i]);
							}
						} else {
							using (NhSpan item = keywordList.CreateSpan()) {
								item.WriteClassAttr ((i == keyword.Keywords.Length - 1) ? "dummyItemListKWLinkLast":"dummyItemListKWLink");
								item.WriteText (keyword.Keywords[i]);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds one cell to tr that holds a small table: the keyword breadcrumb and, when count is
		/// zero or more, a count cell. Passing a negative count leaves out the count cell
		/// completely.
		/// </summary>
		private static void writeKeywordCountTable (NhTr tr, FullKeyword keyword, string pageNameForKeyword, int count, string countCaption, string authrizationID)
		{
			using (NhTdBlock keywordTd = tr.CreateTdBlock()) {
				keywordTd.WriteClassAttr ("intable");
				using (NhTable keywordTable = keywordTd.CreateTable()) {
					keywordTable.WriteClassAttr ("intable");
					using (NhTr keywordLine = keywordTable.CreateTr()) {
						using (NhTdInline keywordInline = keywordLine.CreateTdInline()) {
							keywordInline.WriteClassAttr("intableKeyword");
							WriteKeyword (keywordInline, keyword, pageNameForKeyword, authrizationID);
						}
						if (count >= 0) {
							using (NhTdInline countTd = keywordLine.CreateTdInline()) {
								countTd.WriteClassAttr ("intableCount");
								countTd.WriteText (countCaption);
								countTd.WriteText (" ");
								using (NhSpan countInline = countTd.CreateSpan()) {
									countInline.WriteClassAttr ("countNumber");
									countInline.WriteText (count.ToString ());
								}
								countTd.WriteText (" count");
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Looks up the item's subject when there is an item. With no item the subject stays null,
		/// and the full overload then writes only the keyword and count cell. Neither the
		/// page-header nor the empty last-updated placeholder option is used.
		/// </summary>
		public static void WriteContentListTr (NhTable table, int number, DateTime date, DateTime lastUpdatedDate, FullKeyword keyword, string pageNameForKeyword, ItemID itemID, int count, string countCaption, string authorizationID)
		{
			if (itemID.IsNoItem()) {
				WriteContentListTr (table, number, date, lastUpdatedDate, keyword, pageNameForKeyword, itemID, count, countCaption, false, false, null, authorizationID);
			} else {
				Item item;
				item = GeneralContentsHandler.GetItem (itemID);
				WriteContentListTr (table, number, date, lastUpdatedDate, keyword, pageNameForKeyword, itemID, count, countCaption, false, false, item.Subject, authorizationID);
			}
		}

		/// <summary>
		/// Writes one list row. A negative number or DateTime.MinValue for a date leaves out that
		/// cell. When there is no last-updated date, emptyTdForLastUpdated still writes a
		/// placeholder cell so the columns line up. A row with no item and no subject shows only
		/// keyword and count. Any other row nests a table with the keyword row above the title row.
		/// </summary>
		public static void WriteContentListTr (NhTable table, int number, DateTime date, DateTime lastUpdatedDate, FullKeyword keyword, string pageNameForKeyword, ItemID itemID, int count, string countCaption, bool isPageHeader, bool emptyTdForLastUpdated, string subject, string authorizationID)
		{
			using (NhTr tr = table.CreateTr()) {
				if (number >= 0) {
					using (NhTdInline numberTd = tr.CreateTdInline())  {
						numberTd.WriteClassAttr ("number");
						numberTd.WriteText ("No.");
						numberTd.WriteText (number.ToString ());
					}
				}
				if (date != DateTime.MinValue) {
					using (NhTdInline dateTd = tr.CreateTdInline())  {
						dateTd.WriteClassAttr ("date");
						dateTd.WriteText (date.ToString ("yyyy年MM月dd日"));
					}
				}
				if (lastUpdatedDate != DateTime.MinValue) {
					using (NhTdInline dateTd = tr.CreateTdInline())  {
						dateTd.WriteClassAttr ("lastUpdatedDate");
						dateTd.WriteText ("最終更新 ");
						using (NhSpan datetimeLiteral = dateTd.CreateSpan ()) {
							datetimeLiteral.WriteClassAttr ("contListDate");
							datetimeLiteral.WriteText (lastUpdatedDate.ToString ("yyyy年MM月dd日"));
						}
					}
				} else {
					if (emptyTdForLastUpdated) {
						using (NhTdInline dateTd = tr.CreateTdInline ()) {
							dateTd.WriteClassAttr ("lastUpdatedDate");
							dateTd.WriteText ("最終更新");
							using (NhSpan datetimeLiteral = dateTd.CreateSpan ()) {
								datetimeLiteral.WriteClassAttr ("contListDate");
								datetimeLiteral.WriteText ("(なし)");
							}
						}
					}
				}
				// Only the combination of no item and null subject takes the short form. A subject
				// with no item, as in a preview of an unsaved item, still gets a title row.
				if (itemID.IsNoItem () && subject == null)  {
					writeKeywordCountTable (tr, keyword, pageNameForKeyword, count, countCaption, authorizationID);
				} else {
					using (NhTdBlock td = tr.CreateTdBlock()) {
						td.WriteClassAttr ("intable");
						using (NhTable innerTable = td.CreateTable()) {
							innerTable.WriteClassAttr ("intable");
							using (NhTr keywordTr = innerTable.CreateTr()) {
								writeKeywordCountTable (keywordTr, keyword, pageNameForKeyword, count, countCaption, authorizationID);
							}
							using (NhTr titleTr = innerTable.CreateTr()) {
								// As a page header, the title is an h1. It links back to the
								// content page only when there is an item to link to.
								if (isPageHeader) {
									using (NhTdBlock titleTd = titleTr.CreateTdBlock()) {
										titleTd.WriteClassAttr ("intableContents");

										using (NhHx itemTitle = titleTd.CreateHx(1)) {
											itemTitle.WriteClassAttr ("contentFullTitle");
											if (itemID.IsNoItem ()) {
												itemTitle.WriteText (subject);
											} else {
												using (NhA item = itemTitle.CreateA()) {
													item.WriteClassAttr ("itemListLink");
													WriteHrefAttr (item, FullKeyword.NoKeyword, itemID, "Content.modf", string.Empty);
													item.WriteText (subject);
												}
											}
										}
									}
								} else {
									using (NhTdInline titleTd = titleTr.CreateTdInline()) {
										titleTd.WriteClassAttr ("intableContents");

										// Only these item kinds are fetched to set a hover title
										// from their digest and linked to the content page. Other
										// kinds, such as drafts, show the subject as plain text.
										if (itemID.IsNormalItemID() || itemID.IsAboutKeywordItemID() || itemID.IsCommonNoticeItemID()) {
											Item targetItem = GeneralContentsHandler.GetItem (itemID);
											titleTd.WriteAttribute("title", targetItem.GetDigestText ());

											using (NhA item = titleTd.CreateA()) {
												item.WriteClassAttr ("itemListLink");
												WriteHrefAttr (item, FullKeyword.NoKeyword, itemID, "Content.modf", string.Empty);
												item.WriteText (subject);
											}
										} else {
											titleTd.WriteText (subject);
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Drops the first keyword level and joins the rest with arrows, so [top, x, y] becomes
		/// x→y. When the keyword has a single level, nothing is appended and that one level is
		/// returned as it is.
		/// </summary>
		public static string KeywordToShortHumanReadableString (FullKeyword keyword)
		{
			if (keyword.IsNoKeyword ())
				return "(no keyword)";

			StringBuilder builder;
			builder = new StringBuilder ();
			for (int i = 1; i < keyword.Keywords.Length; ++i) {
				if (i != 1)
					builder.Append ("→");
				builder.Append (keyword.Keywords[i]);
			}
			if (builder.Length == 0)
				return keyword.Keywords[0];

			return builder.ToString ();
		}

		/// <summary>
		/// Joins every level with arrows inside 【】 brackets, so [top, x] becomes 【top→x】. No
		/// keyword gets a fixed bracketed placeholder.
		/// </summary>
		public static string KeywordToHumanReadableString (FullKeyword keyword)
		{
			if (keyword.IsNoKeyword ())
				return "【(no keyword)】";

			StringBuilder builder;
			builder = new StringBuilder ();
			builder.Append ("【");
			for (int i = 0; i < keyword.Keywords.Length; ++i) {
				if (i != 0)
					builder.Append ("→");
				builder.Append (keyword.Keywords[i]);
			}
			builder.Append ("】");

			return builder.ToString ();
		}

		/// <summary>
		/// Renders a content body into a string through a detached div. Preview is true, so the
		/// title is not an h1 page header, and the count is 0. The string is read only after the
		/// using block has disposed the div, so anything the div writes when disposed is included.
		/// </summary>
		public static string BuildPreviewXhtmlFragment (ItemID itemID, string subject, DateTime date, FullKeyword keyword, string text, Item.AttachedFile[] attachedFiles, Item.PeruAsinCollection peruAsinCollection, bool xhtmlFragment)
		{
			StringWriter writer;
			writer = new StringWriter ();
			using (NhDiv tempDiv = new NhDiv (writer, null)) {
				WriteContentBody (tempDiv, itemID, 0, date, keyword, subject, text, xhtmlFragment?EBodyType.XhtmlFragment:EBodyType.PlaneText, attachedFiles, peruAsinCollection, true);
			}
			return writer.ToString();
		}

		/// <summary>
		/// Returns the index of the first character at or after from that is a space, a control
		/// character or anything outside ASCII. If there is none, it returns src.Length. That stop
		/// ends an auto-link, so any non-ASCII text written right after a URI is not swallowed into
		/// it.
		/// </summary>
		private static int seekURIEnd (string src, int from)
		{
			int i;
			for (i = from; i < src.Length; ++i) {
				if (src[i] <= ' ') // might not true for a few Kana character
					break;
				if (src[i] >= 127) // Excluding Kana characters
					break;
			}
			return i;
		}

		/// <summary>
		/// Escapes only the tilde as %7E and leaves every other character alone. It is applied to
		/// the href value only, and the visible link text keeps the tilde.
		/// </summary>
		private static string fixTilde (string src)
		{
			StringBuilder builder;
			builder = new StringBuilder ();
			foreach (char c in src) {
				if (c == '~') {
					builder.Append ("%7E");
				} else {
					builder.Append (c);
				}
			}
			return builder.ToString ();
		}

		private static string makeAutoAParaSub (string src)
		{
			StringBuilder builder;
			builder = new StringBuilder ();
			builder.Append ("<p>");
			int from;
			from = 0;
			int uriStart;
			while (true)  {
				uriStart = src.IndexOf ("http://", from);
				if (uriStart < 0) {
					builder.Append (NhUtil.QuoteText (src.Substring (from)));
					break;
				}
				builder.Append (NhUtil.QuoteText (src.Substring (from, uriStart - from)));
				int until;
				until = seekURIEnd (src, uriStart);
				string uri;
				uri = src.Substring (uriStart, until - uriStart);
				builder.Append ("<a href='");
				builder.Append (NhUtil.QuoteText (fixTilde (uri)));
				builder.Append ("'>");
				builder.Append (NhUtil.QuoteText (uri));
				builder.Append ("</a>");
				from = until;
			}
			builder.Append ("</p>\r\n");
			return builder.ToString ();
		}

		/// <summary>
		/// A blank or whitespace-only line becomes a separator element. Any other line becomes a
		/// paragraph with auto-links.
		/// </summary>
		public static string MakeAutoAParaForMopdulaF (string src)
		{
			if (src.Trim().Length == 0) {
				return "<it:whiteSeparatorBetweenParagraphs />\r\n";
			}
			return makeAutoAParaSub (src);
		}

		/// <summary>
		/// Same as MakeAutoAParaForMopdulaF, except blank lines become an empty spacer div.
		/// </summary>
		public static string MakeAutoAPara (string src)
		{
			if (src.Trim().Length == 0) {
				return "<div class=\"spaceBetweenPara\"></div>\r\n";
			}
			return makeAutoAParaSub (src);
		}

		/// <summary>
		/// Builds a relative return target such as Content.modf?id=42#F3. The id is not encoded
		/// here. The whole string is encoded later, as the ret parameter in createAttachedFileURI.
		/// </summary>
		private static string createReturnURI (string returnPage, string fragmentID, ItemID itemID)
		{
			StringBuilder builder;
			builder = new StringBuilder ();
			builder.Append (returnPage);
			builder.Append ("?id=");
			builder.Append (itemID.ID);
			builder.Append ("#");
			builder.Append (fragmentID);
			return builder.ToString ();
		}


		/// <summary>
		/// One row and one cell holding a picture menu paragraph for each bitmap attachment that is
		/// not disabled in the menu.
		/// </summary>
		private static  void writeRefersToAttachedBitmapFiles (NhTable table, ItemID itemID, Item.AttachedFile[] attachedFiles)
		{
			using (NhTr refersTr = table.CreateTr()) {
				using (NhTdBlock refersTd = refersTr.CreateTdBlock()) {
					foreach (Item.AttachedFile attachedFile in attachedFiles) {
						if (!attachedFile.DisabledInMenu && FileExtentionManager.IsBitmap (attachedFile.FileName)) {
							using (NhP attachedFileItem = refersTd.CreateP()) {
								attachedFileItem.WriteClassAttr ("attachMenu");
								CreatePictureMenuItem (attachedFileItem, itemID, attachedFile);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// One row and one cell holding a link paragraph for each non-bitmap attachment that is not
		/// disabled in the menu.
		/// </summary>
		private static  void writeRefersToAttachedNormalFiles (NhTable table, ItemID itemID, Item.AttachedFile[] attachedFiles)
		{
			using (NhTr refersTr = table.CreateTr()) {
				using (NhTdBlock refersTd = refersTr.CreateTdBlock()) {
					foreach (Item.AttachedFile attachedFile in attachedFiles) {
						if (!attachedFile.DisabledInMenu && !FileExtentionManager.IsBitmap (attachedFile.FileName)) {
							using (NhP attachedFileItem = refersTd.CreateP()) {
								attachedFileItem.WriteClassAttr ("attachMenuForNormal");
								CreateNormalMenuItem (attachedFileItem, itemID, attachedFile);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Counts the enabled attachments of each kind first, so a row is written only for a kind
		/// that has at least one. Picture rows always come before the other files.
		/// </summary>
		private static  void writeRefersToAttachedFiles (NhTable table, ItemID itemID, Item.AttachedFile[] attachedFiles)
		{
			int normalFileCount;
			normalFileCount = 0;
			int bitmapFIleCount;
			bitmapFIleCount = 0;
			foreach (Item.AttachedFile attachedFile in attachedFiles) {
				if (!attachedFile.DisabledInMenu) {
					if (FileExtentionManager.IsBitmap (attachedFile.FileName)) {
						++bitmapFIleCount;
					} else {
						++normalFileCount;
					}
				}
			}
			if (bitmapFIleCount > 0)
				writeRefersToAttachedBitmapFiles (table, itemID, attachedFiles);
			if (normalFileCount > 0)
				writeRefersToAttachedNormalFiles (table, itemID, attachedFiles);
		}

		/// <summary>
		/// Fetches the product document, retrying only on a WebException with a one-second pause.
		/// retryIndex goes up after each failed attempt, and the exception is rethrown once a
		/// failure happens at index 10. That allows up to 11 attempts and 10 pauses. Any other
		/// exception passes straight out.
		/// </summary>
		private static XmlDocument getPeruAsinDocument (string peruAsinCode)
		{
			int retryIndex = 0;
			while (true) {
				try {
					return QueryPeruAsin.GetByHttp (QueryPeruAsin.CreateUriOfQueryingPeruAsin (peruAsinCode));
				} catch (System.Net.WebException) {
					if (retryIndex >= 10) {
						throw;
					}
					Thread.Sleep (new TimeSpan(0,0,1));
				}
				++retryIndex;
			}
		}

		/// <summary>
		/// A shared cache for every caller of this class. It fetches product documents through
		/// getPeruAsinDocument when it needs to, and writePeruAsinInformation asks it for items
		/// with the current time.
		/// </summary>
		public static PeruAsinItemCache peruAsinItemCache = new PeruAsinItemCache (new GetPeruAsinDocument(WriteLib.getPeruAsinDocument));

		/// <summary>
		/// Writes a one-row table with the logo and an order link to uri. byAssociate adds a line
		/// naming the associate program.
		/// </summary>
		private static void writePeruOrderTable (NhBlock parent, string uri, bool byAssociate)
		{
			using (NhTable amazonOrder = parent.CreateTable()) {
				amazonOrder.WriteClassAttr ("peruOrder");
				using (NhTr amazonOrderTr = amazonOrder.CreateTr()) {
					using (NhTdInline logoTd = amazonOrderTr.CreateTdInline()) {
						logoTd.WriteClassAttr ("peruLogo");
						logoTd.WriteImg ("perulogo.gif", "Amazon.co.jp(TM) Logo");
					}
					using (NhTdInline buttunTd = amazonOrderTr.CreateTdInline()) {
						buttunTd.WriteClassAttr ("peruText");
						using (NhSpan buttunC = buttunTd.CreateSpan()) {
							buttunC.WriteClassAttr ("peruOrder");
							buttunC.WriteAText (uri, "この商品を、Amazon.co.jp(TM)より購入する ");
						}
						if (byAssociate) {
							using (NhSpan buttunS = buttunTd.CreateSpan()) {
								buttunS.WriteClassAttr ("supplyText");
								buttunS.WriteText ("(by ");
								buttunS.WriteAText ("http://www.amazon.co.jp/exec/obidos/subst/associates/join/associates.html/", "Amazon Associate Program");
								buttunS.WriteText (")");
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Writes a heading naming the code, then one paragraph for each line of the reason.
		/// Exception text from a failed lookup therefore keeps its line breaks.
		/// </summary>
		private static void writePeruAsinErrorTr (NhTable table, string peruAsinCode, string reasonString)
		{
			using (NhTr asinTr = table.CreateTr()) {
				using (NhTdBlock asinTd = asinTr.CreateTdBlock()) {
					asinTd.WriteHxText (2, "Amazon.co.jpよりの情報の取得に失敗しました (" + peruAsinCode + ")");
					TextReader reader;
					reader = new StringReader (reasonString);
					while (true) {
						string line;
						line = reader.ReadLine ();
						if (line == null)
							break;
						asinTd.WritePText (line);
					}
				}
			}
		}

		/// <summary>
		/// The product fields shown in the details table, in this display order. Each name is
		/// matched anywhere in the document, and every match gets its own row.
		/// </summary>
		private static string[] acceptPeruElementNames = {
				"Catalog", "KeyPhrase", "Artist", "Author", "Actor",
				"Director", "TheatricalReleaseDate", "ReleaseDate", "Manufacturer", "Distributor",
				"MerchantId", "MinPrice", "MaxPrice", "MinSalePrice", "MaxSalePrice",
				"MultiMerchant", "MerchantSku", "ListPrice", "OurPrice", "UsedPrice",
				"RefurbishedPrice", "CollectiblePrice", "ThirdPartyNewPrice", "NumberOfOfferings", "ThirdPartyNewCount",
				"UsedCount", "CollectibleCount", "RefurbishedCount", "ReadingLevel", "Publisher",
				"Media", "NumMedia", "Feature", "Platform", "MpaaRating",
				"EsrbRating", "Isbn", "AgeGroup", "Availability", "Upc",
				"Mpn", "Encoding", "Status" };

		/// <summary>
		/// Writes one product block. A cached error or any exception from the cache becomes an
		/// error row, and nothing else is written for that code. The title defaults to a fixed
		/// placeholder. A heading is written for every ProductName node, and the last one becomes
		/// the image alt text.
		/// </summary>
		private static void writePeruAsinInformation (NhTable table, string peruAsinCode, string peruAssociateID)
		{
			PeruAsinItem asin;
			try  {
				asin = peruAsinItemCache.GetAsinItem (peruAsinCode, DateTime.Now);
				if (asin.IsError) {
					writePeruAsinErrorTr (table, peruAsinCode, asin.ErrorMessage);
					return;
				}
			} catch (Exception ex) {
				writePeruAsinErrorTr (table, peruAsinCode, ex.ToString());
				return;
			}

			using (NhTr asinTr = table.CreateTr()) {
				using (NhTdBlock asinTd = asinTr.CreateTdBlock()) {
					string productTitle;
					productTitle = "商品名不詳";
					XmlNodeList productNameNodes;
					productNameNodes = asin.PeruDocument.SelectNodes ("//ProductName");
					foreach (XmlNode node in productNameNodes) {
						using (NhHx nameHn1 = asinTd.CreateHx (2)) {
							nameHn1.WriteClassAttr ("peruTitle");
							nameHn1.WriteText (node.InnerText);
						}
						productTitle = node.InnerText;
					}

					using (NhTable nameTable = asinTd.CreateTable()) {
						nameTable.WriteClassAttr ("intable");
						using (NhTr imageListTr = nameTable.CreateTr()) {
							XmlNodeList imageNodes;
							imageNodes = asin.PeruDocument.SelectNodes ("//ImageUrlMedium");
							foreach (XmlNode node in imageNodes) {
								// Empty image URLs are skipped, so a product without pictures gets
								// no image cells.
								if (node.InnerText.Length != 0) {
									using (NhTdInline td = imageListTr.CreateTdInline()) {
										td.WriteClassAttr ("peruImage");
										using (NhImg asinImage = td.CreateImg()) {
											asinImage.WriteClassAttr ("attachedPicture");
											asinImage.WriteAttribute ("src", node.InnerText);
											asinImage.WriteAttribute ("alt", productTitle);
										}
									}
								}
							}
							using (NhTdBlock productListTd = imageListTr.CreateTdBlock()) {
								using (NhTable productTable = productListTd.CreateTable()) {
									productTable.WriteClassAttr ("peruList");
									foreach (string elementName in acceptPeruElementNames) {
										XmlNodeList productNodes;
										productNodes = asin.PeruDocument.SelectNodes ("//" + elementName);
										foreach (XmlNode node in productNodes) {
											using (NhTr productTr = productTable.CreateTr()) {
												using (NhTdInline productName = productTr.CreateTdInline()) {
													productName.WriteText (elementName);
												}
												using (NhTdInline productInfo = productTr.CreateTdInline()) {
													productInfo.WriteText (node.InnerText);
												}
											}
										}
									}
								}
// write ordering button
								if (peruAssociateID.Length > 0 && peruAssociateID != "*") {
// By Associates URL
									writePeruOrderTable (productListTd, "http://www.amazon.co.jp/exec/obidos/ASIN/" + peruAsinCode + "/" + peruAssociateID, true);
								} else {
// From the URL given in the product details (No associate)
									XmlNodeList detailsNodes;
									// Without an associate ID, or when it is "*", the link comes
									// from the url attribute of the first Details node. It is
									// written only when that value is a non-blank http or https
									// URI, and otherwise no order link appears.
									detailsNodes = asin.PeruDocument.SelectNodes ("//Details");
									if (detailsNodes.Count > 0) {
										string uri;
										uri = detailsNodes[0].Attributes["url"].Value;
										if (uri.Trim().Length > 0 && isHttpUri (uri)) {
											writePeruOrderTable (productListTd, uri, false);
										}
									}
								}
							}
						}
					}
					// The note shows when the cache received the data, not when the page was
					// rendered.
					using (NhP info = asinTd.CreateP()) {
						info.WriteText ("この商品情報は、");
						info.WriteAText ("http://www.amazon.co.jp/", "Amazon.co.jp");
						info.WriteText ("(TM)より提供された");
						info.WriteText (asin.RecievedDateTime.ToString());
						info.WriteText ("現在の情報です。");
					}
				}
			}
		}

		/// <summary>
		/// The keyword's section definition supplies the associate ID for every product. One block
		/// is written for each code, in collection order.
		/// </summary>
		private static void writePeruAsinInformations (NhTable table, FullKeyword keyword, Item.PeruAsinCollection peruAsinCollection)
		{
			SectionDef sectionDef;
			sectionDef = SectionDefManager.GetSectionDef (keyword);
			for (int i = 0; i < peruAsinCollection.Count; ++i) {
				writePeruAsinInformation (table, peruAsinCollection[i], sectionDef.PeruAssociateID);
			}
		}



		/// <summary>
		/// Writes the full content table: a title row, then the body row, then attachment rows,
		/// then product rows. The title row uses -1 for the number and MinValue for last-updated,
		/// so those cells are left out. It becomes an h1 page header only when not previewing, and
		/// it checks no keyword permissions.
		/// </summary>
		public static void WriteContentBody (NhBlock block, ItemID itemID, int count, DateTime datetime, FullKeyword keyword, string subject, string body, EBodyType bodyType, Item.AttachedFile[] attachedFiles, Item.PeruAsinCollection peruAsinCollection, bool preview)
		{
			using (NhTable originalTable = block.CreateTable()) {
				using (NhTr titleTr = originalTable.CreateTr ()) {
					using (NhTdBlock titleTd = titleTr.CreateTdBlock()) {
						titleTd.WriteClassAttr ("intable");
						using (NhTable titleTable = titleTd.CreateTable()) {
							titleTable.WriteClassAttr ("intableWithBorder");
							WriteContentListTr (titleTable, -1, datetime, DateTime.MinValue, keyword, "default.modf", itemID, count, "total", !preview, false, subject, string.Empty);
						}
					}
				}
				using (NhTr contentsTr = originalTable.CreateTr()) {
					using (NhTdBlock contentsTd = contentsTr.CreateTdBlock()) {
						using (NhDiv contentsBlock = contentsTd.CreateDiv()) {
							switch (bodyType) {
							// Plain text is converted line by line into quoted paragraphs with
							// auto-links.
							case EBodyType.PlaneText:
								{
									TextReader lines;
									lines = new StringReader (body);
									while (true) {
										string line;
										line = lines.ReadLine ();
										if (line == null)
											break;
										contentsBlock.WriteRawString (MakeAutoAPara(line));
									}
								}
								break;
							// Any other body type is written as markup exactly as stored, with no
							// quoting.
							default: // EBodyType.XhtmlFragment
								contentsBlock.WriteRawString (body);
								break;
							}
						}
					}
				}
				writeRefersToAttachedFiles (originalTable, itemID, attachedFiles);
				writePeruAsinInformations (originalTable, keyword, peruAsinCollection);
			}
		}

		/// <summary>
		/// Writes a heading and one row for each direct child keyword. It writes nothing at all,
		/// not even the heading, when there are none. Children that have items are listed by their
		/// latest item ID, sorted. Children without items are added after them unsorted. The loop
		/// then runs backwards, so those childless keywords come out first, in reverse, followed by
		/// the item rows from the highest sort order down.
		/// </summary>
		public static void WriteChildKeywordsList (FullKeyword keyword, NhQuickDocument doc, string head, string pageName, string authorizationID)
		{
			FullKeyword[] subKeywordList;
			subKeywordList = ItemListManager.ContentList.GetOneLevelSubKeywordList (keyword);
			if (subKeywordList.LongLength == 0)
				return;

			doc.B.WriteHxText (2, head);
			ArrayList list;
			list = new ArrayList ();
			foreach (FullKeyword subKeyword in subKeywordList) {
				ItemID latestItemID;
				latestItemID = ItemListManager.ContentList.GetLatestItemID (subKeyword);
				if (!latestItemID.IsNoItem ())
					list.Add (latestItemID);
			}
			list.Sort ();
			foreach (FullKeyword subKeyword in subKeywordList) {
				ItemID latestItemID;
				latestItemID = ItemListManager.ContentList.GetLatestItemID (subKeyword);
				if (latestItemID.IsNoItem ())
					list.Add (subKeyword);
			}

			using (NhTable originalTable = doc.B.CreateTable()) {
				for (int i = list.Count - 1; i >= 0; --i) {
					if (list[i] is ItemID) {
						ItemID itemID;
						itemID = (ItemID)list[i];

						FullKeyword itemKeyword;
						// Shortens the item's full keyword to one level deeper than the parent,
						// which gives the child keyword itself. For example, the parent [a] and an
						// item under [a, b, c] give [a, b]. Counts are read from the parent's
						// total access ranking.
						itemKeyword = ItemListManager.ContentList.GetFullKeyword (itemID);
						string[] tempKeywords;
						tempKeywords = new string[keyword.Keywords.Length + 1];
						for (int j = 0; j < keyword.Keywords.Length + 1; ++j) {
							tempKeywords[j] = itemKeyword.Keywords[j];
						}
						FullKeyword tempKeyword;
						tempKeyword = new FullKeyword (tempKeywords);
						int count;
						count = KeywordAccessRanking.GetTotalAccessRanking (keyword).GetCount (tempKeyword);
						WriteContentListTr (originalTable, -1, System.DateTime.MinValue, itemID.GetDateOnly(), tempKeyword, pageName, ItemID.NoItem, count, "total", authorizationID);
					} else {
						FullKeyword tempKeyword;
						tempKeyword = (FullKeyword)list[i];
						int count;
						count = KeywordAccessRanking.GetTotalAccessRanking (keyword).GetCount (tempKeyword);
						// Childless keywords have no date. The placeholder last-updated cell keeps
						// their rows the same width as the item rows.
						WriteContentListTr (originalTable, -1, System.DateTime.MinValue, DateTime.MinValue, tempKeyword, pageName, ItemID.NoItem, count, "total", false, true, null, authorizationID);
					}
				}
			}
		}

		private static void writePoweredBy (NhBlock block)
		{
			using (NhP block1 = block.CreateP())
			{
				block1.WriteText ("Powered by ");
				block1.WriteAText ("http://www.sellavio.example/magsite1/", "MagSite1");
				block1.WriteText (" Version 0.73 (Beta-Test)");
			}
		}

		/// <summary>
		/// Shows the text, here a mail address, as a PNG image from BitmapText rather than as page
		/// text. The alt text is written in its place.
		/// </summary>
		public static void WriteTextByBitmap (NhInline inline, string mailAddress, string alternativeText)
		{
			using (NhImg image = inline.CreateImg()) {
				image.WriteClassAttr ("contact");
				image.WriteAttribute ("src", BitmapText.GetPictureUrlPng (mailAddress));
				image.WriteAttribute ("alt", alternativeText);
			}
		}

		/// <summary>
		/// Shows the administrator name and the contact image taken from the section definition of
		/// the keyword.
		/// </summary>
		private static void writeContact (NhInline inline, FullKeyword keyword)
		{
			SectionDef sectionDef;
			sectionDef = SectionDefManager.GetSectionDef (keyword);
			inline.WriteText ("管理者: ");
			inline.WriteText (sectionDef.AdminstratorName);
			inline.WriteText (" ");
			WriteTextByBitmap (inline, sectionDef.AdminstratorMailAddress, "連絡先");
		}

		/// <summary>
		/// Writes the reader footer: links to this keyword's cover page and full list, the site
		/// cover page, the contact line, the RSS link and the credit line.
		/// </summary>
		public static void WriteNormalFooter (NhBlock block, FullKeyword keyword)
		{
			using (NhP block1 = block.CreateP()) {
				using (NhA link1 = block1.CreateA ()) {
					WriteHrefAttr (link1, keyword, "default.modf");
					link1.WriteText ("このキーワードの表紙");
				}
				block1.WriteText (" ");

				using (NhA link2 = block1.CreateA ()) {
					WriteHrefAttr (link2, keyword, "List.modf");
					link2.WriteText ("このキーワードのコンテンツ全リスト");
				}
				block1.WriteText (" ");

				block1.WriteAText ("default.modf", "サイトの表紙");
				}
			using (NhP block2 = block.CreateP()) {
				writeContact (block2, keyword);
				block2.WriteText (" ");
				using (NhA link = block2.CreateA ()) {
					WriteHrefAttr (link, keyword, "rss.aspx");
					link.WriteText ("このキーワードのRSS1.0形式の情報");
				}
			}
			writePoweredBy (block);
		}

		/// <summary>
		/// Writes the admin footer. The keyword-specific admin and reader links appear only for a
		/// real, non-root keyword. Links to the top-level admin page, sign-out, the site cover page
		/// and the contact line always appear.
		/// </summary>
		public static void WriteAdminFooter (NhBlock block, FullKeyword keyword)
		{
			using (NhP block1 = block.CreateP()) {
				if (!keyword.IsNoKeyword() && !keyword.IsRootKeyword()) {
					using (NhA link1 = block1.CreateA ()) {
						WriteHrefAttr (link1, keyword, "Admin.aspx");
						link1.WriteText ("このキーワードの管理ページ");
					}
					block1.WriteText (" ");
				}
				block1.WriteAText ("Admin.aspx", "最上位キーワードの管理ページ");
				block1.WriteText (" ");

				block1.WriteAText ("AdminFn.aspx?fn=signout", "ログアウト");

			}
			using (NhP block2 = block.CreateP()) {
				if (!keyword.IsNoKeyword() && !keyword.IsRootKeyword()) {
					using (NhA link2 = block2.CreateA ()) {
						WriteHrefAttr (link2, keyword, "default.modf");
						link2.WriteText ("このキーワードの読者向け表紙");
					}
					block2.WriteText (" ");

					using (NhA link3 = block2.CreateA ()) {
						WriteHrefAttr (link3, keyword, "List.modf");
						link3.WriteText ("このキーワードの読者向けコンテンツ全リスト");
					}
					block2.WriteText (" ");
				}

				block2.WriteAText ("default.modf", "サイトの読者向け表紙");

			}
			using (NhP block3 = block.CreateP()) {
				writeContact (block3, keyword);
			}
			writePoweredBy (block);
		}

		/// <summary>
		/// Prefers the section's short name as s=, and falls back to the full encoded keyword as
		/// kw= when the short name is blank. Two keywords that share a section with a short name
		/// therefore produce the same parameter.
		/// </summary>
		public static string BuildKeywordParameter (FullKeyword keyword)
		{
			SectionDef sectionDef;
			sectionDef = SectionDefManager.GetSectionDef (keyword);
			if (sectionDef.ShortKeyword.Trim().Length == 0)
				return "kw=" + HttpUtility.UrlEncode (keyword.EncodedKeyword);
			else
				return "s=" + HttpUtility.UrlEncode (sectionDef.ShortKeyword);
		}

		/// <summary>
		/// Accepts only absolute http or https URIs, after trimming. A null value or one that
		/// cannot be parsed gives false instead of throwing.
		/// </summary>
		private static bool isHttpUri (string uri)
		{
			Uri parsed;
			if (uri == null || !Uri.TryCreate (uri.Trim (), UriKind.Absolute, out parsed))
				return false;
			return parsed.Scheme == Uri.UriSchemeHttp || parsed.Scheme == Uri.UriSchemeHttps;
		}

		public static string BuildUrlToAdminMainPage (FullKeyword keyword)
		{
			return "Admin.aspx?" + BuildKeywordParameter (keyword);
		}

		/// <summary>
		/// Builds a web procedure URL with fn=proc and the item id. forceToResendUrl is added only
		/// when it is not the empty string.
		/// </summary>
		public static string BuildUrlToSendingTrackBackProcedure (WebProcedureItem webProcitem, ItemID targetItemID, string forceToResendUrl)
		{
			System.Collections.Specialized.NameValueCollection parameter;
			parameter = new System.Collections.Specialized.NameValueCollection ();
			parameter.Add ("fn", "proc");
			parameter.Add ("id", targetItemID.ID);
			if (forceToResendUrl != string.Empty) {
				parameter.Add ("forceToResendUrl", forceToResendUrl);
			}
			return WebProcedure.BuildWebProcedureURL (webProcitem, parameter);
		}

		public static string BuildUrlToSendingTrackBackProcedure (WebProcedureItem webProcitem, ItemID targetItemID)
		{
			return BuildUrlToSendingTrackBackProcedure (webProcitem, targetItemID, "");
		}

		/// <summary>
		/// Writes one trackback entry: a header row with the date, subject and sending site, then
		/// the body as one paragraph per line. The read-more text is attached only to the last
		/// paragraph, and it is a link only when url is http or https. An empty body produces no
		/// paragraphs, so the read-more text does not appear.
		/// </summary>
		public static void WriteTrackBackInfoForUser (NhBlock block, DateTime date, string subject, string body, string siteName, string url)
		{
			using (NhTable table = block.CreateTable()) {
				table.WriteClassAttr ("tbentry");
				using (NhTr upperTr = table.CreateTr()) {
					using (NhTdBlock upperTd = upperTr.CreateTdBlock()) {
						upperTd.WriteClassAttr ("intable");
						using (NhTable upperTable = upperTd.CreateTable()) {
							upperTable.WriteClassAttr ("tbIntableWithBorder");
							using (NhTr upperTableTr = upperTable.CreateTr()) {
								using (NhTdInline dateTd = upperTableTr.CreateTdInline()) {
									dateTd.WriteClassAttr ("tbdate");
									dateTd.WriteText (date.ToString ("yyyy年MM月dd日"));
								}
								using (NhTdInline subjectTd = upperTableTr.CreateTdInline()) {
									subjectTd.WriteClassAttr ("tb");
									subjectTd.WriteText (subject);
								}
								using (NhTdInline siteNameTd = upperTableTr.CreateTdInline()) {
									siteNameTd.WriteClassAttr ("tbfrom");
									using (NhSpan fromSpan = siteNameTd.CreateSpan()) {
										fromSpan.WriteClassAttr ("tbfrom");
										fromSpan.WriteText ("From: ");
									}
									siteNameTd.WriteText (siteName);
								}
							}
						}
					}
				}
				using (NhTr bodyTr = table.CreateTr()) {
					using (NhTdBlock bodyTd = bodyTr.CreateTdBlock()) {
						bodyTd.WriteClassAttr ("tbbody");
						using (NhDiv bodyDiv = bodyTd.CreateDiv()) {
							string bodyTrimmed;
							bodyTrimmed = body;
							// Bodies of 255 characters or more are cut to 252 characters plus
							// "...", so a 300-character body ends up as exactly 255 characters.
							if (bodyTrimmed.Length >= 255)
								bodyTrimmed = bodyTrimmed.Substring (0, 252) + "...";

							TextReader lines;
							lines = new StringReader (bodyTrimmed);
							ArrayList array;
							array = new ArrayList ();
							while (true) {
								string line;
								line = lines.ReadLine ();
								if (line == null)
									break;
								array.Add (line);
							}
							for (int i = 0; i < array.Count; ++i) {
								using (NhP line = bodyDiv.CreateP()) {
									line.WriteText ((string)array[i]);
									if (i == array.Count -1) {
										line.WriteText (" ");
										if (isHttpUri (url)) {
											line.WriteAText (url, "続きを読む");
										} else {
											line.WriteText ("続きを読む");
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
