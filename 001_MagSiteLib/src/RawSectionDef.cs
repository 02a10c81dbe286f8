/*
 * Holds one section's display and contact settings as public fields and moves them to and from an
 * XML file per keyword, located through FileLayout. Settings are read either from an XML string or
 * from the keyword's file, and both go through one reader loop that matches elements by name
 * anywhere in the document. Fields whose elements are absent keep their initial values. Update
 * writes every field to a temporary file, turns the old file into a backup, then registers
 * ShortKeyword for this keyword with ShortKeywordFinder.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;

namespace MagSiteLib {

	/// <summary>
	/// サイトの書式指定のファイルを扱う。
	/// </summary>
	public class RawSectionDef {
		public string Title                   = "";

		/// <summary>
		/// Both type fields start as PlaneText and are stored as the enum member's name, which load
		/// parses back case-sensitively.
		/// </summary>
		public EBodyType HeadTextType         = EBodyType.PlaneText;
		public string HeadText                = "";

		public EBodyType FootTextType         = EBodyType.PlaneText;
		public string FootText                = "";

		public string SystemMessageTitle      = "";
		public string NewContentsTitle        = "";
		public string TopContentsTitle        = "";
		public string TopKeywordsTitle        = "";
		public string ChildKeywordsTitle      = "";
		public string ContentsListTitle       = "";
		public string LinkTitle               = "";
		public string AdminstratorName        = "";
		public string AdminstratorMailAddress = "";
		public string AutoReportMailAddress   = "";

		public string TitlePictureURI         = "";
		public string StyleSheetURI           = "";
		public string SmtpServerHostName      = "";
		
		public string ShortKeyword            = "";
		/// <summary>
		/// This field is read from and written to an element whose name differs from the field
		/// name, so load and save must keep using the same element name.
		/// </summary>
		public string PeruAssociateID         = "";
		public string GoogleAdSenseID         = "";
		public string GamerTag                = "";

		/// <summary>
		/// Cleared at the start of each load and filled with one entry per generalAuthorizationID
		/// element, in document order; duplicates are kept.
		/// </summary>
		public readonly ArrayList GeneralAuthrizationIDs = new ArrayList();

		/// <summary>
		/// Chooses the file that the parameterless load and save use, and the keyword that
		/// ShortKeyword is registered for.
		/// </summary>
		readonly FullKeyword keyword;

		/// <summary>
		/// Parses settings from XML text and never reads the file, yet a later Update still writes
		/// this keyword's file and replaces what was there.
		/// </summary>
		public RawSectionDef(string xmlDocument, FullKeyword keyword) {
			this.keyword = keyword;
			// Validation is off and the resolver is null, so no schema or DTD is checked and
			// external resources the text refers to are not fetched.
			XmlParserContext context = new XmlParserContext(null,null,null,XmlSpace.None);
			XmlValidatingReader reader = new XmlValidatingReader(xmlDocument, XmlNodeType.Document, context);
			reader.ValidationType = ValidationType.None;
			reader.XmlResolver = null;
			this.load(reader);
		}

		/// <summary>
		/// Reads the keyword's file; if it does not exist, the fields keep their initial values.
		/// </summary>
		public RawSectionDef(FullKeyword keyword) {
			this.keyword = keyword;
			this.load();
		}

		void load(XmlReader reader){
			GeneralAuthrizationIDs.Clear();

			reader.Read();
			// Each pass either consumes one known element whole or steps one node forward. The
			// root start tag and unknown elements are therefore walked through node by node, and
			// known elements nested inside them are still picked up.
			while(reader.EOF == false){
				// IsStartElement first skips whitespace, comments and processing instructions,
				// then compares local name and namespace, so the prefix does not matter.
				if(reader.IsStartElement("title","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					// ReadElementString returns the element's text and leaves the reader after its
					// end tag; an element that holds child elements makes it throw.
					Title = reader.ReadElementString();
				}
				else if(reader.IsStartElement("headTextType","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					// Enum.Parse throws on an empty or unknown name, which ends the load with an
					// exception.
					HeadTextType = (EBodyType)Enum.Parse(typeof(EBodyType),reader.ReadElementString());
				}
				else if(reader.IsStartElement("headText","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					HeadText = reader.ReadElementString();
				}
				else if(reader.IsStartElement("footTextType","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					FootTextType = (EBodyType)Enum.Parse(typeof(EBodyType),reader.ReadElementString());
				}
				else if(reader.IsStartElement("footText","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					FootText = reader.ReadElementString();
				}
				else if(reader.IsStartElement("systemMessageTitle","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					SystemMessageTitle = reader.ReadElementString();
				}
				else if(reader.IsStartElement("newContentsTitle","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					NewContentsTitle = reader.ReadElementString();
				}
				else if(reader.IsStartElement("topContentsTitle","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					TopContentsTitle = reader.ReadElementString();
				}
				else if(reader.IsStartElement("topKeywordsTitle","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					TopKeywordsTitle = reader.ReadElementString();
				}
				else if(reader.IsStartElement("childKeywordsTitle","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					ChildKeywordsTitle = reader.ReadElementString();
				}
				else if(reader.IsStartElement("contentsListTitle","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					ContentsListTitle = reader.ReadElementString();
				}
				else if(reader.IsStartElement("linkTitle","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					LinkTitle = reader.ReadElementString();
				}
				else if(reader.IsStartElement("adminstratorName","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					AdminstratorName = reader.ReadElementString();
				}
				else if(reader.IsStartElement("adminstratorMailAddress","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					AdminstratorMailAddress = reader.ReadElementString();
				}
				else if(reader.IsStartElement("autoReportMailAddress","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					AutoReportMailAddress = reader.ReadElementString();
				}
				else if(reader.IsStartElement("titlePictureURI","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					TitlePictureURI = reader.ReadElementString();
				}
				else if(reader.IsStartElement("styleSheetURI","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					StyleSheetURI = reader.ReadElementString();
				}
				else if(reader.IsStartElement("smtpServerHostName","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					SmtpServerHostName = reader.ReadElementString();
				}
				else if(reader.IsStartElement("shortKeyword","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					ShortKeyword = reader.ReadElementString();
				}
				else if(reader.IsStartElement("amazonAssociateID","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					PeruAssociateID = reader.ReadElementString();
				}
				else if(reader.IsStartElement("googleAdSenseID","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					GoogleAdSenseID = reader.ReadElementString();
				}
				else if(reader.IsStartElement("gamerTag", "http://www.sellavio.co.jp/ns/magsite1/secdef")){
					GamerTag = reader.ReadElementString();
				}
				else if(reader.IsStartElement("generalAuthorizationID","http://www.sellavio.co.jp/ns/magsite1/secdef")){
					// Unlike the other elements, this one may repeat, and each occurrence adds an
					// entry.
					GeneralAuthrizationIDs.Add(reader.ReadElementString());
				}
				else {
					// Anything else, including the def start tag and end tags, is stepped over one
					// node at a time.
					reader.Read();
				}
			}
		}

		void load() {
			string defFileName = FileLayout.GetSectionDefFileName(keyword);

			try {
				// The file is opened for reading and shared with other readers. Only
				// FileNotFoundException is caught, so other I/O or parse errors reach the caller.
				using(Stream fileStream = SafeFileStream.CreateFileStream(
																defFileName,
																FileMode.Open,
																FileAccess.Read,
																FileShare.Read)){
					XmlParserContext context = new XmlParserContext(null,null,null,XmlSpace.None);
					XmlValidatingReader reader = new XmlValidatingReader(fileStream, XmlNodeType.Document, context);
					reader.ValidationType = ValidationType.None;
					reader.XmlResolver = null;
					this.load(reader);
				}
			}
			catch(FileNotFoundException) {
			}
		}

		/// <summary>
		/// Every field is written, including empty ones, so the file always holds the full set of
		/// elements; load does not depend on their order.
		/// </summary>
		void save() {
			string defFileName = FileLayout.GetSectionDefFileName(keyword);
			string tempFileName = Path.ChangeExtension(defFileName, ".$$$");
			string backup = Path.ChangeExtension(defFileName, ".bak");

			// If writing the temporary file throws, the real file and its backup are left as they
			// were, because the files are renamed only afterwards.
			using(XmlTextWriter writer = new XmlTextWriter(tempFileName, System.Text.Encoding.UTF8)){
				writer.WriteStartDocument();
				writer.WriteWhitespace("\r\n");
				// The root def element carries the default namespace, so each child written with
				// the same namespace URI needs no prefix.
				writer.WriteStartElement("def", "http://www.sellavio.co.jp/ns/magsite1/secdef");
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("title","http://www.sellavio.co.jp/ns/magsite1/secdef",Title);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("headTextType","http://www.sellavio.co.jp/ns/magsite1/secdef",HeadTextType.ToString());
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("headText","http://www.sellavio.co.jp/ns/magsite1/secdef",HeadText);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("footTextType","http://www.sellavio.co.jp/ns/magsite1/secdef",FootTextType.ToString());
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("footText","http://www.sellavio.co.jp/ns/magsite1/secdef",FootText);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("systemMessageTitle","http://www.sellavio.co.jp/ns/magsite1/secdef",SystemMessageTitle);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("newContentsTitle","http://www.sellavio.co.jp/ns/magsite1/secdef",NewContentsTitle);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("topContentsTitle","http://www.sellavio.co.jp/ns/magsite1/secdef",TopContentsTitle);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("topKeywordsTitle","http://www.sellavio.co.jp/ns/magsite1/secdef",TopKeywordsTitle);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("childKeywordsTitle","http://www.sellavio.co.jp/ns/magsite1/secdef",ChildKeywordsTitle);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("contentsListTitle","http://www.sellavio.co.jp/ns/magsite1/secdef",ContentsListTitle);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("linkTitle","http://www.sellavio.co.jp/ns/magsite1/secdef",LinkTitle);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("adminstratorName","http://www.sellavio.co.jp/ns/magsite1/secdef",AdminstratorName);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("adminstratorMailAddress","http://www.sellavio.co.jp/ns/magsite1/secdef",AdminstratorMailAddress);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("autoReportMailAddress","http://www.sellavio.co.jp/ns/magsite1/secdef",AutoReportMailAddress);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("titlePictureURI","http://www.sellavio.co.jp/ns/magsite1/secdef",TitlePictureURI);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("styleSheetURI","http://www.sellavio.co.jp/ns/magsite1/secdef",StyleSheetURI);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("smtpServerHostName","http://www.sellavio.co.jp/ns/magsite1/secdef",SmtpServerHostName);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("shortKeyword","http://www.sellavio.co.jp/ns/magsite1/secdef",ShortKeyword);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("amazonAssociateID","http://www.sellavio.co.jp/ns/magsite1/secdef",PeruAssociateID);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("googleAdSenseID","http://www.sellavio.co.jp/ns/magsite1/secdef",GoogleAdSenseID);
				writer.WriteWhitespace("\r\n");
				writer.WriteElementString("gamerTag", "http://www.sellavio.co.jp/ns/magsite1/secdef", GamerTag);
				writer.WriteWhitespace("\r\n");
				// One element per list entry, in list order, so a reload restores the same list.
				foreach(string s in GeneralAuthrizationIDs){
					writer.WriteElementString("generalAuthorizationID","http://www.sellavio.co.jp/ns/magsite1/secdef",s);
					writer.WriteWhitespace("\r\n");
				}
				writer.WriteEndElement();
				writer.WriteWhitespace("\r\n");
				writer.WriteEndDocument();
			}

			// Any older backup is deleted before the current file becomes the new backup, since
			// File.Move fails when the destination exists.
			if(File.Exists(defFileName)){
				File.Delete(backup);
				File.Move(defFileName, backup);
			}
			// The target name is free here, either because it never existed or because it was just
			// moved to the backup.
			File.Move(tempFileName, defFileName);
		}

		public void Update() {
			// The file is written before the short keyword is registered, so if saving throws, the
			// registration is left unchanged.
			lock(this){
				save();
				//すでに別のものが新ショート・キーワードについている場合を含む
				ShortKeywordFinder.Replace(ShortKeyword, keyword);
			}
		}
	}
}
