/*
 * Builds the XML fragments for a content site's page regions. Each public handler takes an
 * XmlWriter, a parameter collection that it casts to NameValueCollection, and an id it never
 * reads; it writes elements in the Interim, WordRef and Xhtml namespaces and returns true.
 * Handlers find the current item or keyword from the query through URIQueryParser, look up display
 * settings with SectionDefManager, and read counts from ContentAccessRanking and
 * KeywordAccessRanking. Shared private writers (writeItem, writeKeywordItem, writeInterimKeyword,
 * contentMainCommon) give item and keyword entries the same shape in every list. List handlers
 * close their referList in a finally block, and ContentMainHandler is the one handler here that
 * records accesses.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Web;
using System.Collections.Specialized;

namespace MagSiteLib
{
	public class ModualFModule
	{
		/// <summary>
		/// Caps on list length. NewContentsListHandler counts this one down as a soft limit, and
		/// the other two are passed to the rankings as the top-N count.
		/// </summary>
		const int newContentsItems=9;
		const int topContentsItems=9;
		const int topKeywordItems=9;

		/// <summary>
		/// Age window for the new-contents list. Entries dated no earlier than today minus two days
		/// are still listed after the count cap is used up.
		/// </summary>
		static readonly TimeSpan TwoDaySpan=TimeSpan.FromDays(2);
		/// <summary>
		/// Sorts in descending order by asking y to compare itself with x. For x=1, y=2 it returns
		/// 2.CompareTo(1)=1, so 1 sorts after 2. Every element must implement IComparable, or the
		/// cast throws.
		/// </summary>
		static IComparer reverseComparer=new reverseComparerClass();
		private class reverseComparerClass : IComparer
		{
			int IComparer.Compare(Object x, Object y)        
			{
				return ((IComparable)y).CompareTo(x);
			}
		}

		public static bool PageInfoHandler(XmlWriter writer,object paramList,string id)
		{
			// Keyword priority is the explicit query keyword, then the item's own keyword, then
			// the root keyword, so the section lookup never receives NoKeyword.
			FullKeyword	keyword=URIQueryParser.ParseKeyword((NameValueCollection)paramList,FullKeyword.NoKeyword);
			Item item=ItemListManager.ContentList.GetItem(URIQueryParser.ParseIDIncludingAboutKeywordID((NameValueCollection)paramList));
			if(keyword==FullKeyword.NoKeyword)
			{
				keyword=item.Keyword;
				if(keyword==FullKeyword.NoKeyword)
				{
					keyword=FullKeyword.RootKeyword;
				}
			}
			SectionDef section=SectionDefManager.GetSectionDef(keyword);

			writer.WriteStartElement("it","administrator",ModualFNamespaceList.Interim);
			writer.WriteElementString("name",ModualFNamespaceList.Interim,section.AdminstratorName);
			writer.WriteStartElement("email",ModualFNamespaceList.Interim);
				// The administrator address is written both as plain text and as PNG and GIF
				// picture URIs produced by BitmapText.
				writer.WriteAttributeString("pngImageUri",BitmapText.GetPictureUrlPng(section.AdminstratorMailAddress));
				writer.WriteAttributeString("gifImageUri",BitmapText.GetPictureUrlGif(section.AdminstratorMailAddress));
				writer.WriteString(section.AdminstratorMailAddress);
			writer.WriteEndElement();
			writer.WriteEndElement();
			
			writer.WriteElementString("siteName",ModualFNamespaceList.Interim,section.Title);

			// The RSS link is only an empty WordRef rssURI element; no URI value is produced here.
			writer.WriteStartElement("rss",ModualFNamespaceList.Interim);
				writer.WriteStartElement("rssURI",ModualFNamespaceList.WordRef);
				writer.WriteEndElement();
			writer.WriteEndElement();

			return true;
		}

		/// <summary>
		/// Writes a neighbour entry under the given element name (prev or next) only when the ID is
		/// a normal item ID; any other ID writes nothing. Rank -1 leaves out the rank element.
		/// Passing the item's own keyword as omitKeyword leaves out its nested keyword path.
		/// </summary>
		private static void writeNextPrevItem(XmlWriter writer,ItemID itemID,string elementLocalName)
		{
			if(itemID.IsNormalItemID())
			{
				DateTime today=System.DateTime.Today;
				Item item=ItemListManager.ContentList.GetItem(itemID);
				int totalAccessCount=ContentAccessRanking.GetTotalAccessRanking(item.Keyword).GetCount(item.ItemID);
				int recentlyAccessCount=ContentAccessRanking.GetAccessRanking(item.Keyword,today).GetCount(item.ItemID);
				writeItem(writer,elementLocalName,item,-1,totalAccessCount,recentlyAccessCount,item.Keyword);
			}
		}

		/// <summary>
		/// The suggestedSize attribute is written only when true, so its absence means the size is
		/// not suggested.
		/// </summary>
		private static void writeSizeElement(XmlWriter writer,int width,int height,bool suggested)
		{
			writer.WriteStartElement("size",ModualFNamespaceList.Interim);
			writer.WriteAttributeString("width",width.ToString());
			writer.WriteAttributeString("height",height.ToString());
			if(suggested)
			{
				writer.WriteAttributeString("suggestedSize","true");
			}
			writer.WriteEndElement();
		}
		/// <summary>
		/// Called twice per body, first with forBitmap true and then false, so picture menus come
		/// before other attachment menus. Each call skips files disabled in the menu and files of
		/// the other kind.
		/// </summary>
		private static void writeRefersToAttachedFiles(XmlWriter writer,ItemID itemID,Item.AttachedFile[] attachedFiles,bool forBitmap)
		{
		foreach(Item.AttachedFile file in attachedFiles)
		{
			if(!file.DisabledInMenu)
			{
				bool isBimap=FileExtentionManager.IsBitmap(file.FileName);
				if(forBitmap==isBimap)
				{
					string elementName=isBimap?"pictureFileMenu":"attachedFileMenu";
					writer.WriteStartElement("it",elementName,ModualFNamespaceList.Interim);
					writer.WriteAttributeString("fileNumber",file.Number.ToString());
					if(!isBimap)
					{
						// Only non-bitmap attachments get a direct uri element, built with width
						// 0.
						writer.WriteElementString("uri",ModualFNamespaceList.Interim,WriteLib.CreateAttachedFileURI(itemID,file.FileName,0));
					}
					writer.WriteElementString("description",ModualFNamespaceList.Interim,file.Name);
					if(isBimap)
					{
						// Example: an 800x600 picture with resize widths {160,320,640,1024} gets a
						// thumbnail at width 160. It then gets size entries 160x120, 320x240 and
						// 640x480, where height = 600*width/800 with integer division. The loop
						// breaks at 1024 with i=3, and the closing 800x600 entry is marked
						// suggested only if SuggestedPictureIndex returned 3.
						int[] sizes=ResizeManager.GetResizeWidths();
						writer.WriteStartElement("thumbNailUri",ModualFNamespaceList.Interim);
						// A picture no wider than the first resize width gets thumbnail width 0
						// instead of sizes[0].
						int	thumbWidth=(file.PixelSize.Width>sizes[0])?sizes[0]:0;
						string uriString=WriteLib.CreateAttachedFileURI(itemID,file.FileName,thumbWidth);

						writer.WriteString(uriString);
						writer.WriteEndElement();
						writer.WriteStartElement("sizes",ModualFNamespaceList.Interim);
						int	suggestedPictureIndex=WriteLib.SuggestedPictureIndex(file.PixelSize.Width,sizes);
						int i=0;
						// Stops at the first preset that is not narrower than the picture. i is
						// left at that index, or at sizes.Length if none stopped it, so the
						// full-size entry below can be compared with the suggested index.
						for(;i<sizes.Length;++i)
						{
							if(sizes[i]>=file.PixelSize.Width)
								break;

							writeSizeElement(writer,sizes[i],file.PixelSize.Height*sizes[i]/file.PixelSize.Width,
								suggestedPictureIndex==i);
						}
						// The picture's own size is always the last entry in the sizes element.
						writeSizeElement(writer,file.PixelSize.Width,file.PixelSize.Height,
							suggestedPictureIndex==i);
						writer.WriteEndElement();
					}
					writer.WriteEndElement();
				}
			}
		}
		}

		/// <summary>
		/// Writes an error item with a fixed title that includes the code. A non-empty reason is
		/// split at line breaks into one Xhtml p element per line; an empty reason writes no body.
		/// </summary>
		private static void writePeruAsinError(XmlWriter writer,string peruAsinCode,string reasonString)
		{
			writer.WriteStartElement("item",ModualFNamespaceList.Interim);
				writer.WriteStartElement("error",ModualFNamespaceList.Interim);
					writer.WriteElementString("title",ModualFNamespaceList.Interim,"Amazon.co.jpよりの情報の取得に失敗しました ("+peruAsinCode+")");
					if(reasonString.Length>0)
					{
						writer.WriteStartElement("body",ModualFNamespaceList.Interim);
						StringReader	reader=new StringReader(reasonString);
						for(;;)
						{
							string	line=reader.ReadLine();
							if(line==null)
								break;
							writer.WriteElementString("p",ModualFNamespaceList.Xhtml,line);
						}

						writer.WriteEndElement();
					}
				writer.WriteEndElement();
			writer.WriteEndElement();
		}
		/// <summary>
		/// An error record from the cache and an exception thrown by the lookup both end in
		/// writePeruAsinError and nothing else. The return in each branch also keeps asinInfo from
		/// being read unassigned below.
		/// </summary>
		private static void writePeruAsinInformation(XmlWriter writer,string peruAsinCode,string peruAssociateID)
		{
			PeruAsinItem	asinInfo;

			try{
				asinInfo=WriteLib.peruAsinItemCache.GetAsinItem(peruAsinCode,DateTime.Now);
				if(asinInfo.IsError)
				{
					writePeruAsinError(writer,peruAsinCode,asinInfo.ErrorMessage);
					return;
				}
			}
			catch(Exception	ex)
			{
				writePeruAsinError(writer,peruAsinCode,ex.ToString());
				return;
			}

			writer.WriteStartElement("item",ModualFNamespaceList.Interim);
			// Declares a default namespace on this item element. The raw product XML written below
			// is inserted without namespace processing, so its unprefixed names fall under this
			// declaration.
			writer.WriteAttributeString("xmlns",null,"http://www.sellavio.co.jp/xmlns/peru/");

			string	purchaseLink="";
			// The associate link is used only when the ID is non-empty and not "*". Otherwise the
			// link is the url attribute of the first Details node in the cached document, or stays
			// empty if there is no such node.
			bool	enableAssociate=(peruAssociateID.Length>0)&&(peruAssociateID!="*");
			if(enableAssociate)
			{
				purchaseLink="http://www.amazon.co.jp/exec/obidos/ASIN/"+peruAsinCode+"/"+peruAssociateID;
			}
			else
			{
				XmlNodeList	detailsElements=asinInfo.PeruDocument.SelectNodes("//Details");
				if(detailsElements.Count>0)
				{
					purchaseLink=detailsElements[0].Attributes["url"].Value;
				}
			}
			writer.WriteElementString("peruPurchaseLink",ModualFNamespaceList.Interim,purchaseLink);
			writer.WriteElementString("peruEnableAssociate",ModualFNamespaceList.Interim,enableAssociate.ToString().ToLower());
			// The received time is formatted with the default DateTime.ToString, so the text
			// follows the current culture.
			writer.WriteElementString("recievedDateTime",ModualFNamespaceList.Interim,asinInfo.RecievedDateTime.ToString());
			// WriteRaw inserts the cached document element as it is, without escaping or
			// well-formedness checks by the writer.
			writer.WriteRaw(asinInfo.PeruDocument.DocumentElement.OuterXml);

			writer.WriteEndElement();
		}

		/// <summary>
		/// Returns before the section lookup when there are no codes. Every code in the collection
		/// uses the same section associate ID.
		/// </summary>
		private static void writePeruAsinInformations(XmlWriter writer,FullKeyword keyword,Item.PeruAsinCollection peruAsinCollection)
		{
			if(peruAsinCollection.Count==0)
			{
				return;
			}

			SectionDef section=SectionDefManager.GetSectionDef(keyword);
			for(int i=0;i<peruAsinCollection.Count;++i)
			{
				writePeruAsinInformation(writer,peruAsinCollection[i],section.PeruAssociateID);
			}
		}

		public static bool SystemInfoHandler(XmlWriter writer,object paramList,string id)
		{
			writer.WriteStartElement("body",ModualFNamespaceList.Interim);
			writer.WriteStartElement("p",ModualFNamespaceList.Xhtml);
			writer.WriteString("Powered by ");
			writer.WriteStartElement("a",ModualFNamespaceList.Xhtml);
			writer.WriteAttributeString("href","http://www.sellavio.co.jp/magsite1/");
			writer.WriteString("MagSite1");
			writer.WriteEndElement();
			writer.WriteString(" Version 0.73 (Beta-Test) ");
			writer.WriteStartElement("copyright",ModualFNamespaceList.WordRef);
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndElement();
			
			
			return true;
		}
		
		/// <summary>
		/// Writes one item per level of the keyword path, each for the prefix up to that level. For
		/// [a,b,c] the items cover [a], [a,b] and [a,b,c], titled a, b and c, and each code comes
		/// from that prefix's section ShortKeyword. Prev/next neighbours within each prefix are
		/// added only for a real itemID; every caller except ContentNavigationHandler passes
		/// NoItem.
		/// </summary>
		private static void writeInterimKeyword(XmlWriter writer,FullKeyword keyword,ItemID itemID)
		{
			writer.WriteStartElement("keyword",ModualFNamespaceList.Interim);

			// An empty keyword path writes an empty keyword element.
			for(int i=0;i<keyword.Keywords.Length;++i)
			{
				writer.WriteStartElement("item",ModualFNamespaceList.Interim);
				string[]	subKeywords=new string[i+1];
				for(int si=0;si<i+1;++si)
				{
					subKeywords[si]=keyword.Keywords[si];
				}
				FullKeyword	subKeyword=new FullKeyword(subKeywords);
				SectionDef	sectionDef=SectionDefManager.GetSectionDef(subKeyword);
				// ShortKeyword is trimmed before use as the code attribute.
				writer.WriteAttributeString("code",sectionDef.ShortKeyword.Trim());
				writer.WriteAttributeString("class","normal");
				writer.WriteElementString("title",ModualFNamespaceList.Interim,keyword.Keywords[i]);
				if(!itemID.IsNoItem())
				{
					ItemID	prevItemID=ItemListManager.ContentList.GetPrevItemIDByKeyword(itemID,subKeyword);
					writeNextPrevItem(writer,prevItemID,"prev");
					ItemID	nextItemID=ItemListManager.ContentList.GetNextItemIDByKeyword(itemID,subKeyword);
					writeNextPrevItem(writer,nextItemID,"next");
				}
				writer.WriteEndElement();
			}
			
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes the full view of one item. About-keyword and common-notice items skip date,
		/// author, keyword path and access counts and get only ID, title and body. today comes from
		/// the caller, so the recent count is read for the caller's day.
		/// </summary>
		private static bool contentMainCommon(XmlWriter writer,Item item,DateTime today)
		{
			bool	specialItem=item.ItemID.IsAboutKeywordItemID()||item.ItemID.IsCommonNoticeItemID();

			writer.WriteElementString("contentID",ModualFNamespaceList.Interim,item.ItemID.ID);
			writer.WriteElementString("title",ModualFNamespaceList.Interim,item.Subject);
			if(!specialItem)
			{
				writer.WriteElementString("date",ModualFNamespaceList.Interim,item.Date.ToString("yyyy年MM月dd日"));
				writer.WriteStartElement("author",ModualFNamespaceList.Interim);
				SectionDef sectionDef=SectionDefManager.GetSectionDef(item.Keyword);
				writer.WriteElementString("name",ModualFNamespaceList.Interim,sectionDef.AdminstratorName);
				writer.WriteStartElement("email",ModualFNamespaceList.Interim);
					writer.WriteAttributeString("pngImageUri",BitmapText.GetPictureUrlPng(sectionDef.AdminstratorMailAddress));
					writer.WriteAttributeString("gifImageUri",BitmapText.GetPictureUrlGif(sectionDef.AdminstratorMailAddress));
					writer.WriteString(sectionDef.AdminstratorMailAddress);
				writer.WriteEndElement();
				writer.WriteEndElement();
				writeInterimKeyword(writer,item.Keyword,ItemID.NoItem);
				int totalAccessCount=ContentAccessRanking.GetTotalAccessRanking(item.Keyword).GetCount(item.ItemID);
				writer.WriteElementString("totalAccessCount",ModualFNamespaceList.Interim,totalAccessCount.ToString());
				int recentlyAccessCount=ContentAccessRanking.GetAccessRanking(item.Keyword,today).GetCount(item.ItemID);
				writer.WriteElementString("recentlyAccessCount",ModualFNamespaceList.Interim,recentlyAccessCount.ToString());
			}

			writer.WriteStartElement("body",ModualFNamespaceList.Interim);
			// attachedFiles starts as the item's own array. For MagML it is replaced by clones,
			// which are handed to the compile, and the attachment menus after the body are built
			// from that same array.
			Item.AttachedFile[]     attachedFiles=item.AttachedFiles;

			// Body source order: MagML is always compiled fresh; otherwise a non-empty
			// RenderedBody is used; otherwise plain text is converted one line at a time; any
			// other body is written raw.
			if(item.BodyType==EBodyType.MagML)
			{
				attachedFiles=new Item.AttachedFile[item.AttachedFiles.Length];
				for(int i=0;i<attachedFiles.Length;++i)
				{
					attachedFiles[i]=(Item.AttachedFile)(item.AttachedFiles[i].Clone());
				}

				MagAttachedFileInformations attachedFileInformations=new MagAttachedFileInformations(item.ItemID,attachedFiles);
				MagML	magMLProcessor=new MagML();
				magMLProcessor.Compile(item.Body,attachedFileInformations,true);
				writer.WriteRaw(magMLProcessor.RenderedBody);
			}
			else if(item.RenderedBody.Length>0)
			{
				writer.WriteRaw(item.RenderedBody);
			}
			else if(item.BodyType==EBodyType.PlaneText)
			{
				StringReader	reader=new StringReader(item.Body);
				for(;;)
				{
					string	line=reader.ReadLine();
					if(line==null)
						break;
					// Each line is converted on its own, so a construct spanning several lines is
					// not joined back together.
					writer.WriteRaw(WriteLib.MakeAutoAParaForMopdulaF(line));
				}
			}
			else
			{
				writer.WriteRaw(item.Body);
			}

			// Pictures first, then other attachments, both inside the body element.
			writeRefersToAttachedFiles(writer,item.ItemID,attachedFiles,true);
			writeRefersToAttachedFiles(writer,item.ItemID,attachedFiles,false);

			writer.WriteEndElement();	//body

			return true;
		}

		/// <summary>
		/// Writes nothing when the parsed ID resolves to no item. Unlike ContentMainHandler, it
		/// never records an access.
		/// </summary>
		public static bool AboutKeywordContentHandler(XmlWriter writer,object paramList,string id)
		{
			ItemID	itemID=URIQueryParser.ParseIDIncludingAboutKeywordID((NameValueCollection)paramList);
			Item	item=ItemListManager.ContentList.GetItem(itemID);
			if(item.ItemID.IsNoItem())
			{
				return true;
			}

			return contentMainCommon(writer,item,DateTime.Today);
		}

		public static bool ContentMainHandler(XmlWriter writer,object paramList,string id)
		{
			// today is taken before the access is recorded and is passed on, so the recent count
			// below uses this day.
			DateTime	today=System.DateTime.Today;
			ItemID	itemID=URIQueryParser.ParseIDIncludingAboutKeywordID((NameValueCollection)paramList);
			Item	item=ItemListManager.ContentList.GetItem(itemID);
			// An access is recorded only when mf_d is absent or parses to 1, the referrer is
			// absent or does not contain Pic.aspx, and the item is not an about-keyword or
			// common-notice item. Example: mf_d=2 shows the page without counting it. int.Parse
			// throws on a non-numeric mf_d.
			if(((NameValueCollection)paramList)["mf_d"]==null
				||
				(int.Parse(((NameValueCollection)paramList)["mf_d"])==1)
				)
			{
				if(((NameValueCollection)paramList)["HTTP_REFERER"]==null
					||
					((NameValueCollection)paramList)["HTTP_REFERER"].IndexOf("Pic.aspx")<0
					)
				{
					if(!item.ItemID.IsAboutKeywordItemID()
						&&
						!item.ItemID.IsCommonNoticeItemID()
						)
					{
						// The same timestamp goes to the item ranking and to its keyword's
						// ranking. Both are recorded before contentMainCommon reads the counts.
						DateTime	now=System.DateTime.Now;
						ContentAccessRanking.AppendAccessedDate(item.ItemID,now);
						KeywordAccessRanking.AppendAccessedDate(item.Keyword,now);
					}
				}
			}

			return contentMainCommon(writer,item,today);

		}

		/// <summary>
		/// Writes the section icon, title and keyword path for the keyword named in the query.
		/// </summary>
		public static bool CoverPageHeadHandler(XmlWriter writer,object paramList,string id)
		{
			FullKeyword	keyword=URIQueryParser.ParseKeyword((NameValueCollection)paramList);
			SectionDef section=SectionDefManager.GetSectionDef(keyword);

			writer.WriteElementString("iconPicture",ModualFNamespaceList.Interim,section.TitlePictureURI);
			writer.WriteElementString("title",ModualFNamespaceList.Interim,section.Title);
			writeInterimKeyword(writer,keyword,ItemID.NoItem);

			return true;
		}

		/// <summary>
		/// Only PlaneText and XhtmlByText texts are supported; any other type writes a fixed
		/// paragraph naming the type instead of the text. XhtmlByText goes through WriteRaw, so the
		/// text must already be well-formed for the output to stay well-formed.
		/// </summary>
		private static void userDefinedHeaderFooterHandler(XmlWriter writer,EBodyType bodyType,string text)
		{
			writer.WriteStartElement("body",ModualFNamespaceList.Interim);
			switch(bodyType)
			{
			case EBodyType.PlaneText:
				WriteLib.WritePlainText(writer,text);
				break;
			case EBodyType.XhtmlByText:
				writer.WriteRaw(text);
				break;
			default:
				writer.WriteElementString("p",ModualFNamespaceList.Xhtml,bodyType.ToString()+"はユーザー定義ヘッダー/フッターには使用できないタイプです。");
				break;
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// The header and footer handlers differ only in which text and type they take from the
		/// section.
		/// </summary>
		public static bool UserDefinedHeaderHandler(XmlWriter writer,object paramList,string id)
		{
			FullKeyword	keyword=URIQueryParser.ParseKeyword((NameValueCollection)paramList);
			SectionDef section=SectionDefManager.GetSectionDef(keyword);
			userDefinedHeaderFooterHandler(writer,section.HeadTextType,section.HeadText);
			return true;
		}
		
		public static bool UserDefinedFooterHandler(XmlWriter writer,object paramList,string id)
		{
			FullKeyword	keyword=URIQueryParser.ParseKeyword((NameValueCollection)paramList);
			SectionDef section=SectionDefManager.GetSectionDef(keyword);
			userDefinedHeaderFooterHandler(writer,section.FootTextType,section.FootText);
			return true;
		}

		/// <summary>
		/// Shorthand that uses "item" as the element name.
		/// </summary>
		private static void writeItem(XmlWriter writer,Item item,int rank,int totalAccessCount,int recentlyAccessCount,FullKeyword omitKeyword)
		{
			writeItem(writer,"item",item,rank,totalAccessCount,recentlyAccessCount,omitKeyword);
		}

		/// <summary>
		/// A rank of 1 or more adds a rank element, and counts below zero are left out, so -1 means
		/// not shown. The keyword path is left out when the item's encoded keyword equals
		/// omitKeyword's, so a list for one keyword does not repeat it on every entry. The finally
		/// closes the element even if a lookup throws, which keeps later output nested correctly.
		/// </summary>
		private static void writeItem(XmlWriter writer,string elementLocalName,Item item,int rank,int totalAccessCount,int recentlyAccessCount,FullKeyword omitKeyword)
		{
			writer.WriteStartElement(elementLocalName,ModualFNamespaceList.Interim);
			try{
				if(rank>0)
				{
					writer.WriteElementString("rank",ModualFNamespaceList.Interim,rank.ToString());
				}
				writer.WriteElementString("contentID",ModualFNamespaceList.Interim,item.ItemID.ID);
				writer.WriteElementString("title",ModualFNamespaceList.Interim,item.Subject);
				writer.WriteElementString("date",ModualFNamespaceList.Interim,item.Date.ToString("yyyy年MM月dd日"));
				if(omitKeyword.EncodedKeyword!=item.Keyword.EncodedKeyword)
				{
					writeInterimKeyword(writer,item.Keyword,ItemID.NoItem);
				}
				writer.WriteElementString("summary",ModualFNamespaceList.Interim,item.GetDigestText());

				if(totalAccessCount>=0)
				{
					writer.WriteElementString("totalAccessCount",ModualFNamespaceList.Interim,totalAccessCount.ToString());
				}
				if(recentlyAccessCount>=0)
				{
					writer.WriteElementString("recentlyAccessCount",ModualFNamespaceList.Interim,recentlyAccessCount.ToString());
				}
			}
			finally
			{
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// Follows the writeItem conventions. DateTime.MinValue means no last-updated date, and the
		/// keyword path is always written.
		/// </summary>
		private static void writeKeywordItem(XmlWriter writer
			,FullKeyword keyword
			,int rank
			,int totalAccessCount
			,int recentlyAccessCount
			,DateTime lastUpdatedDate
			)
		{
			writer.WriteStartElement("item",ModualFNamespaceList.Interim);
			try{
				if(rank>0)
				{
					writer.WriteElementString("rank",ModualFNamespaceList.Interim,rank.ToString());
				}
				if(lastUpdatedDate!=DateTime.MinValue)
				{
					writer.WriteElementString("lastUpdatedDate",ModualFNamespaceList.Interim,lastUpdatedDate.ToString("yyyy年MM月dd日"));
				}
				writeInterimKeyword(writer,keyword,ItemID.NoItem);
				if(totalAccessCount>=0)
				{
					writer.WriteElementString("totalAccessCount",ModualFNamespaceList.Interim,totalAccessCount.ToString());
				}
				if(recentlyAccessCount>=0)
				{
					writer.WriteElementString("recentlyAccessCount",ModualFNamespaceList.Interim,recentlyAccessCount.ToString());
				}
			}
			finally
			{
				writer.WriteEndElement();
			}
		}

		/// <summary>
		/// NoKeyword lists every item; any other keyword lists items of that keyword and of its
		/// sub-keywords. IDs are sorted ascending and walked from the highest ID down. Nothing at
		/// all, not even the title, is written when there are no IDs.
		/// </summary>
		public static bool NewContentsListHandler(XmlWriter writer,object paramList,string id)
		{	
			DateTime	today=System.DateTime.Today;

			FullKeyword	keyword=URIQueryParser.ParseKeyword((NameValueCollection)paramList);
			ItemID[] itemIDs;
			if(keyword.IsNoKeyword())
			{
				itemIDs=ItemListManager.ContentList.GetItemIDs();
			}
			else
			{
				itemIDs=ItemListManager.ContentList.GetItemIDsIncludingSubKeywords(keyword);
			}
			if(itemIDs.Length==0)
			{
				return true;
			}
			Array.Sort(itemIDs);

			SectionDef	section=SectionDefManager.GetSectionDef(keyword);
			writer.WriteElementString("title",ModualFNamespaceList.Interim,section.NewContentsTitle);

			writer.WriteStartElement("referList",ModualFNamespaceList.Interim);
			try{
				int	numOfReferUpperLimit=newContentsItems;
				int	n=itemIDs.Length-1;
				DateTime	twoDayBefore=System.DateTime.Today.Subtract(TwoDaySpan);
				while(n>=0)
				{
					DateTime	date=itemIDs[n].GetDateTime();
					Item	item=ItemListManager.ContentList.GetItem(itemIDs[n]);

					// The walk stops only when the countdown has gone below zero and the entry is
					// dated before today minus two days. Example: with the cap of 9, the first ten
					// entries are always taken, and an eleventh only if it is inside the two-day
					// window. Non-normal IDs use up the countdown but write nothing.
					if(date<twoDayBefore&&numOfReferUpperLimit<0)
					{
						break;
					}

					if(item.ItemID.IsNormalItemID())
					{
						int	totalAccessCount=ContentAccessRanking.GetTotalAccessRanking(item.Keyword).GetCount(item.ItemID);
						int recentlyAccessCount=ContentAccessRanking.GetAccessRanking(item.Keyword,today).GetCount(item.ItemID);
						writeItem(writer,item,-1,totalAccessCount,recentlyAccessCount,keyword);
					}
					--numOfReferUpperLimit;
					--n;
				}
			}
			finally
			{
				writer.WriteEndElement();
			}
			return true;
		}

		/// <summary>
		/// Ranks are positions in the top list, starting at 1. The recent count is the ranking
		/// pair's own count, and the total is looked up separately in the item keyword's total
		/// ranking. An empty top list writes nothing.
		/// </summary>
		public static bool MostReadContentsListHandler(XmlWriter writer,object paramList,string id)
		{
			FullKeyword	keyword=URIQueryParser.ParseKeyword((NameValueCollection)paramList);
			DateTime	today=System.DateTime.Today;
			PointTargetPair[] pointTargets=ContentAccessRanking.GetAccessRanking(keyword,today).GetTopList(topContentsItems);

			if(pointTargets.LongLength==0)
			{
				return true;
			}

			SectionDef	section=SectionDefManager.GetSectionDef(keyword);
			writer.WriteElementString("title",ModualFNamespaceList.Interim,section.TopContentsTitle);

			writer.WriteStartElement("referList",ModualFNamespaceList.Interim);
			try{
				for(int i=0;i<pointTargets.Length;++i)
				{
					ItemID itemID=(ItemID)pointTargets[i].Target;
					Item item=ItemListManager.ContentList.GetItem(itemID);
					int	rate=pointTargets[i].Count;
					writeItem(writer,item,i+1
						,ContentAccessRanking.GetTotalAccessRanking(item.Keyword).GetCount(item.ItemID)
						,rate,keyword);
				}
			}
			finally
			{
				writer.WriteEndElement();
			}
			return true;
		}

		/// <summary>
		/// Totals come from the requested keyword's total ranking, keyed by each listed keyword.
		/// Each entry's date is MinValue, so no last-updated date is shown.
		/// </summary>
		public static bool MostReadKeywordsListHandler(XmlWriter writer,object paramList,string id)
		{
			FullKeyword	keyword=URIQueryParser.ParseKeyword((NameValueCollection)paramList);
			DateTime	today=System.DateTime.Today;
			PointTargetPair[] pointTargets=
				KeywordAccessRanking.GetAccessRanking(keyword,today).GetTopListForKeywordRanking(topKeywordItems);

			if(pointTargets.LongLength==0)
			{
				return true;
			}

			SectionDef	section=SectionDefManager.GetSectionDef(keyword);
			writer.WriteElementString("title",ModualFNamespaceList.Interim,section.TopKeywordsTitle);

			writer.WriteStartElement("referList",ModualFNamespaceList.Interim);
			try{
				for(int i=0;i<pointTargets.Length;++i)
				{
					int	rate=pointTargets[i].Count;
					writeKeywordItem(writer
						,(FullKeyword)pointTargets[i].Target,i+1
						,KeywordAccessRanking.GetTotalAccessRanking(keyword).GetCount(pointTargets[i].Target),rate
						,DateTime.MinValue
						);
				}
			}
			finally
			{
				writer.WriteEndElement();
			}
			return true;
		}

		/// <summary>
		/// Collects the IDs of every other item that shares any category with the current item. The
		/// current item's own ID is skipped, and Contains keeps an ID found in several categories
		/// from being added twice. The IDs are sorted as strings before output.
		/// </summary>
		public static bool SameCategoryContentsListHandler(XmlWriter writer,object paramList,string id)
		{
			ArrayList itemIDs=new ArrayList();
			Item currentItem=ItemListManager.ContentList.GetItem(URIQueryParser.ParseIDIncludingAboutKeywordID((NameValueCollection)paramList));
			IList	categoryNames=currentItem.GetCategoryNames();

			foreach(string catName in categoryNames)
			{
				Category category=CategoryManager.OnlyOneCache.GetCategory(catName);
				IList categoryItemIDs=category.GetCategoryItems();

				foreach(string catItemID in categoryItemIDs)
				{
					if(catItemID!=currentItem.ItemID.ID)
					{
						if(!itemIDs.Contains(catItemID))
						{
							itemIDs.Add(catItemID);
						}
					}
				}
			}

			if(itemIDs.Count==0)
			{
				return true;
			}

			DateTime	today=System.DateTime.Today;

			itemIDs.Sort();

			// The title is an empty WordRef element, filled in elsewhere.
			writer.WriteStartElement("title",ModualFNamespaceList.Interim);
			writer.WriteElementString("sameCategoryList",ModualFNamespaceList.WordRef,"");
			writer.WriteEndElement();

			writer.WriteStartElement("referList",ModualFNamespaceList.Interim);
			try{
				for(int i=0;i<itemIDs.Count;++i)
				{
					ItemID	itemID=new ItemID((string)itemIDs[i]);
					Item item=ItemListManager.ContentList.GetItem(itemID);

					// About-keyword and common-notice items get -1 for both counts, so their
					// entries show no counts.
					if(item.ItemID.IsAboutKeywordItemID()	|| item.ItemID.IsCommonNoticeItemID())
					{
						writeItem(writer,item,-1,-1,-1,currentItem.Keyword);
					}
					else
					{
						int totalAccessCount=ContentAccessRanking.GetTotalAccessRanking(item.Keyword).GetCount(item.ItemID);
						int recentlyAccessCount=ContentAccessRanking.GetAccessRanking(item.Keyword,today).GetCount(item.ItemID);
						writeItem(writer,item,-1,totalAccessCount,recentlyAccessCount,currentItem.Keyword);
					}
				}
			}
			finally
			{
				writer.WriteEndElement();
			}
			return true;
		}

		/// <summary>
		/// Children with items are sorted ascending by their latest item ID, children without items
		/// are appended after them, and the list is then walked from the end. Output therefore
		/// starts with the item-less children in reverse of GetOneLevelSubKeywordList order,
		/// followed by the children with items from the highest latest ID down.
		/// </summary>
		public static bool ChildKeywordsListHandler(XmlWriter writer,object paramList,string id)
		{
			DateTime	today=System.DateTime.Today;

			FullKeyword	keyword=URIQueryParser.ParseKeyword((NameValueCollection)paramList);
			FullKeyword[] children=ItemListManager.ContentList.GetOneLevelSubKeywordList(keyword);

			if(children.LongLength==0)
			{
				return true;
			}

			SectionDef	section=SectionDefManager.GetSectionDef(keyword);
			writer.WriteElementString("title",ModualFNamespaceList.Interim,section.ChildKeywordsTitle);

			//
			//making sorting head list
			//

			ArrayList	sortingHeadList=new ArrayList();

			foreach(FullKeyword child in children)
			{
				ItemID	latestItemID=ItemListManager.ContentList.GetLatestItemID(child);
				if(!latestItemID.IsNoItem())
				{
					sortingHeadList.Add(latestItemID);
				}
			}
			sortingHeadList.Sort();

			foreach(FullKeyword child in children)
			{
				ItemID	latestItemID=ItemListManager.ContentList.GetLatestItemID(child);
				if(latestItemID.IsNoItem())
				{
					sortingHeadList.Add(child);
				}
			}

			writer.WriteStartElement("referList",ModualFNamespaceList.Interim);

			try{
				for(int sortingHeadIndex=sortingHeadList.Count-1;sortingHeadIndex>=0;--sortingHeadIndex)
				{
					if(sortingHeadList[sortingHeadIndex] is ItemID)
					{
						ItemID	itemID=(ItemID)sortingHeadList[sortingHeadIndex];
						// The latest item may sit deeper than the child, so its full keyword is
						// cut to one level below the requested keyword. Example: for keyword [a]
						// and an item under [a,b,c], subKeywords becomes [a,b].
						FullKeyword	childKeyword=ItemListManager.ContentList.GetFullKeyword(itemID);

						string[]	subKeywords=new string[keyword.Keywords.Length+1];
						for(int si=0;si<keyword.Keywords.Length+1;++si)
						{
							subKeywords[si]=childKeyword.Keywords[si];
						}
						FullKeyword	fullKeyword=new FullKeyword(subKeywords);

						// Counts come from the parent keyword's rankings, keyed by the child
						// keyword.
						int totalAccessCount=KeywordAccessRanking.GetTotalAccessRanking(keyword).GetCount(fullKeyword);
						int recentlyAccessCount=KeywordAccessRanking.GetAccessRanking(keyword,today).GetCount(fullKeyword);
						writeKeywordItem(writer,fullKeyword,-1,totalAccessCount,recentlyAccessCount,itemID.GetDateOnly());
					}
					else
					{
						FullKeyword fullKeyword=(FullKeyword)sortingHeadList[sortingHeadIndex];
						int totalAccessCount=KeywordAccessRanking.GetTotalAccessRanking(keyword).GetCount(fullKeyword);
						int recentlyAccessCount=KeywordAccessRanking.GetAccessRanking(keyword,today).GetCount(fullKeyword);
						writeKeywordItem(writer,fullKeyword,-1,totalAccessCount,recentlyAccessCount,DateTime.MinValue);
					}
				}
			}
			finally
			{
				writer.WriteEndElement();
			}
			return true;
		}

		/// <summary>
		/// Lists only normal items filed directly under the keyword, not under its sub-keywords,
		/// from the highest ID down. The title uses the keyword's last segment, so the keyword
		/// needs at least one segment. An empty result writes two fixed explanatory paragraphs
		/// instead of a referList.
		/// </summary>
		public static bool ListMainHandler(XmlWriter writer,object paramList,string id)
		{
			DateTime	today=System.DateTime.Today;
			FullKeyword	keyword=URIQueryParser.ParseKeyword((NameValueCollection)paramList);
			SectionDef section=SectionDefManager.GetSectionDef(keyword);
			string currentKeyword=keyword.Keywords[keyword.Keywords.Length-1];
			string contentsListTitle=section.ContentsListTitle+" 【"+currentKeyword+"】";
			writer.WriteElementString("title",ModualFNamespaceList.Interim,contentsListTitle);
			writeInterimKeyword(writer,keyword,ItemID.NoItem);

			ItemID[] itemIDs;
			if(keyword.IsNoKeyword())
			{
				itemIDs=ItemListManager.ContentList.GetItemIDs();
			}
			else
			{
				itemIDs=ItemListManager.ContentList.GetItemIDs(keyword);
			}

			ArrayList	normalItemIDs=new ArrayList();

			foreach(ItemID itemID in itemIDs)
			{
				if(itemID.IsNormalItemID())
				{
					normalItemIDs.Add(itemID);
				}
			}

			itemIDs=(ItemID[])normalItemIDs.ToArray(typeof(ItemID));

			if(itemIDs.Length==0)
			{
				writer.WriteStartElement("body",ModualFNamespaceList.Interim);
				writer.WriteElementString("p",ModualFNamespaceList.Xhtml,"該当するコンテンツはありません。");
				writer.WriteElementString("p",ModualFNamespaceList.Xhtml,"(このリストには、このキーワードの下位キーワードに含まれるコンテンツは含みません。それに該当するコンテンツは存在する可能性があります)");
				writer.WriteEndElement();
				return true;
			}

			Array.Sort(itemIDs);

			writer.WriteStartElement("referList",ModualFNamespaceList.Interim);

			try{
				for(int i=itemIDs.Length-1;i>=0;--i)
				{
					itemIDs[i].GetDateOnly();
					Item item=ItemListManager.ContentList.GetItem(itemIDs[i]);
					// Counts are read from the requested keyword's rankings, not from item.Keyword
					// as the other item lists do.
					int totalAccessCount=ContentAccessRanking.GetTotalAccessRanking(keyword).GetCount(itemIDs[i]);
					int recentlyAccessCount=ContentAccessRanking.GetAccessRanking(keyword,today).GetCount(itemIDs[i]);
					writeItem(writer,item,-1,totalAccessCount,recentlyAccessCount,keyword);
				}
			}
			finally
			{
				writer.WriteEndElement();
			}
			return true;
		}

		/// <summary>
		/// Appends a depth-first walk of the keyword tree under keyword to latestItemIDList. At
		/// each level, children with items come first in descending latest-ID order, and children
		/// without items follow in GetOneLevelSubKeywordList order. Each entry is followed at once
		/// by its own subtree; for an ItemID entry, the walk continues from that item's full
		/// keyword.
		/// </summary>
		private static void createLatestItemIDList(ArrayList latestItemIDList,FullKeyword keyword)
		{
			FullKeyword[]	childKeywords=ItemListManager.ContentList.GetOneLevelSubKeywordList(keyword);

			ArrayList	sortingHeadList=new ArrayList();

			foreach(FullKeyword childKeyword in childKeywords)
			{
				ItemID	itemID=ItemListManager.ContentList.GetLatestItemID(childKeyword);
				if(!itemID.IsNoItem())
				{
					sortingHeadList.Add(itemID);
				}
			}
			//ソートヘッドを時間の降順で並べかえ (時間だけ)
			sortingHeadList.Sort(reverseComparer);

			foreach(FullKeyword childKeyword in childKeywords)
			{
				ItemID	itemID=ItemListManager.ContentList.GetLatestItemID(childKeyword);
				if(itemID.IsNoItem())
				{
					sortingHeadList.Add(childKeyword);
				}
			}

			foreach(object sortHead in sortingHeadList)
			{
				latestItemIDList.Add(sortHead);
				if(sortHead is ItemID)
				{
					FullKeyword	nextKeyword=ItemListManager.ContentList.GetFullKeyword((ItemID)sortHead);
					createLatestItemIDList(latestItemIDList,nextKeyword);
				}
				else
				{
					createLatestItemIDList(latestItemIDList,(FullKeyword)sortHead);
				}
			}
		}

		/// <summary>
		/// Writes the title as an empty WordRef element named by titleElementLocalName, then the
		/// keyword path (root when NoKeyword is given), then one keyword entry per element of the
		/// depth-first list. Nothing is written when rootKeyword has no children. Counts for every
		/// entry, at any depth, are read from rootKeyword's rankings.
		/// </summary>
		private static bool keywordListHandlerCommon(XmlWriter writer,object paramList,string id,FullKeyword rootKeyword,string titleElementLocalName)
		{
			DateTime	today=System.DateTime.Today;
			FullKeyword[] children=ItemListManager.ContentList.GetOneLevelSubKeywordList(rootKeyword);

			if(children.LongLength==0)
			{
				return true;
			}

			writer.WriteStartElement("title",ModualFNamespaceList.Interim);
			writer.WriteElementString(titleElementLocalName,ModualFNamespaceList.WordRef,"");
			writer.WriteEndElement();

			writeInterimKeyword(writer,(rootKeyword==FullKeyword.NoKeyword)?FullKeyword.RootKeyword:rootKeyword,ItemID.NoItem);

			ArrayList	latestItemIDList=new ArrayList();
			createLatestItemIDList(latestItemIDList,rootKeyword);

			writer.WriteStartElement("referList",ModualFNamespaceList.Interim);

			try{
				foreach(object sortHead in latestItemIDList)
				{
					if(sortHead is ItemID)
					{
						ItemID	itemID=(ItemID)sortHead;
						// For an ItemID entry, the listed keyword is the item's full keyword and
						// the date is the ID's date part.
						FullKeyword	childKeyword=ItemListManager.ContentList.GetFullKeyword(itemID);
						int totalAccessCount=KeywordAccessRanking.GetTotalAccessRanking(rootKeyword).GetCount(childKeyword);
						int recentlyAccessCount=KeywordAccessRanking.GetAccessRanking(rootKeyword,today).GetCount(childKeyword);
						writeKeywordItem(writer,childKeyword,-1,totalAccessCount,recentlyAccessCount,itemID.GetDateOnly());
					}
					else
					{
						FullKeyword	childKeyword=(FullKeyword)sortHead;
						int totalAccessCount=KeywordAccessRanking.GetTotalAccessRanking(rootKeyword).GetCount(childKeyword);
						int recentlyAccessCount=KeywordAccessRanking.GetAccessRanking(rootKeyword,today).GetCount(childKeyword);
						writeKeywordItem(writer,childKeyword,-1,totalAccessCount,recentlyAccessCount,DateTime.MinValue);
					}
				}
			}
			finally
			{
				writer.WriteEndElement();
			}
			return true;
		}

		/// <summary>
		/// Lists the tree below the keyword named in the query.
		/// </summary>
		public static bool SubKeywordListHandler(XmlWriter writer,object paramList,string id)
		{
			FullKeyword	keyword=URIQueryParser.ParseKeyword((NameValueCollection)paramList);
			return keywordListHandlerCommon(writer,paramList,id,keyword,"subKeywordList");
		}

		/// <summary>
		/// Lists the whole tree by starting from NoKeyword.
		/// </summary>
		public static bool AllKeywordListHandler(XmlWriter writer,object paramList,string id)
		{
			return keywordListHandlerCommon(writer,paramList,id,FullKeyword.NoKeyword,"allKeywordList");
		}

		/// <summary>
		/// Writes one Xhtml paragraph per keyword, indented by one "......" per level. It holds a
		/// link whose href is an Interim attribute element containing a WordRef keywordTopURI
		/// placeholder keyed by ShortKeyword, followed by the last keyword segment. It then
		/// recurses into the sorted children, so recursion depth equals the depth of the keyword
		/// tree.
		/// </summary>
		private static void keywordListHandlerRecursionSub(XmlWriter writer,FullKeyword keyword,
			int level)
		{
			SectionDef section=SectionDefManager.GetSectionDef(keyword);

			writer.WriteStartElement("p",ModualFNamespaceList.Xhtml);
			for(int i=0;i<level;++i)
			{
				writer.WriteString("......");
			}
			writer.WriteString(" ");
			writer.WriteStartElement("a",ModualFNamespaceList.Xhtml);
			writer.WriteStartElement("attribute",ModualFNamespaceList.Interim);
			writer.WriteElementString("name",ModualFNamespaceList.Interim,"href");
			writer.WriteStartElement("value",ModualFNamespaceList.Interim);
			writer.WriteStartElement("keywordTopURI",ModualFNamespaceList.WordRef);
			writer.WriteAttributeString("keywordIdentifier",section.ShortKeyword);
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteString(keyword.Keywords[keyword.Keywords.Length-1]);
			writer.WriteEndElement();
			writer.WriteEndElement();

			FullKeyword[]	sortedFullKeywordArray=ItemListManager.ContentList.GetOneLevelSubKeywordList(keyword);
			Array.Sort(sortedFullKeywordArray);

			foreach(FullKeyword childKeyword in sortedFullKeywordArray)
			{
				keywordListHandlerRecursionSub(writer,childKeyword,level+1);
			}
		}

		/// <summary>
		/// Starts the indented list from the root keyword at level 0 inside a body element.
		/// </summary>
		public static bool SimpleAllKeywordListHandler(XmlWriter writer,object paramList,string id)
		{
			writer.WriteStartElement("title",ModualFNamespaceList.Interim);
			writer.WriteElementString("allKeywordList",ModualFNamespaceList.WordRef,"");
			writer.WriteEndElement();

			writeInterimKeyword(writer,FullKeyword.RootKeyword,ItemID.NoItem);

			writer.WriteStartElement("body",ModualFNamespaceList.Interim);
			keywordListHandlerRecursionSub(writer,FullKeyword.RootKeyword,0);
			writer.WriteEndElement();

			return true;
		}

		/// <summary>
		/// Dummy items write nothing. Any other item gets a peruList element, which is empty when
		/// the item has no codes.
		/// </summary>
		public static bool PeruListHandler(XmlWriter writer,object paramList,string id)
		{
			ItemID	itemID=URIQueryParser.ParseIDIncludingAboutKeywordID((NameValueCollection)paramList);
			Item item=ItemListManager.ContentList.GetItem(itemID);
			if(!item.IsDummyItem())
			{
				writer.WriteStartElement("peruList",ModualFNamespaceList.Interim);
				writePeruAsinInformations(writer,item.Keyword,item.PeruAsin);
				writer.WriteEndElement();
			}
			return true;
		}

		/// <summary>
		/// Combines the codes of the current item and of the common notice item for its keyword,
		/// each with its own section's associate ID. The wrapper is written when at least one of
		/// the two is a real item.
		/// </summary>
		public static bool SidePeruListHandler(XmlWriter writer,object paramList,string id)
		{
			ItemID	currentItemID=URIQueryParser.ParseIDIncludingAboutKeywordID((NameValueCollection)paramList);
			Item	currentItem=ItemListManager.ContentList.GetItem(currentItemID);
			ItemID	commonNotifyItemID=ItemListManager.ContentList.GetCommonNotifyID(currentItem.Keyword);
			Item	commonNotifyItem=ItemListManager.ContentList.GetItem(commonNotifyItemID);
			if(!currentItem.IsDummyItem()||(!commonNotifyItem.IsDummyItem()))
			{
				writer.WriteStartElement("shortPeruList",ModualFNamespaceList.Interim);
				if(!currentItem.IsDummyItem())
				{
					writePeruAsinInformations(writer,currentItem.Keyword,currentItem.PeruAsin);
				}
				if(!commonNotifyItem.IsDummyItem())
				{
					writePeruAsinInformations(writer,commonNotifyItem.Keyword,commonNotifyItem.PeruAsin);
				}
				writer.WriteEndElement();
			}

			return true;
		}

		/// <summary>
		/// Uses ParseID rather than the about-keyword-aware parser. It passes the item's own ID, so
		/// writeInterimKeyword adds prev and next neighbours at every keyword level.
		/// </summary>
		public static bool ContentNavigationHandler(XmlWriter writer,object paramList,string id)
		{
			ItemID	itemID=URIQueryParser.ParseID((NameValueCollection)paramList);
			Item	item=ItemListManager.ContentList.GetItem(itemID);
			writer.WriteStartElement("contentNavigation",ModualFNamespaceList.Interim);
			writeInterimKeyword(writer,item.Keyword,item.ItemID);
			writer.WriteEndElement();
			return true;
		}

		/// <summary>
		/// Dummy items and items without records write nothing. Each record becomes an item with
		/// date, title, site name, excerpt and URL.
		/// </summary>
		public static bool TrackbackListHandler(XmlWriter writer,object paramList,string id)
		{
			Item	item=ItemListManager.ContentList.GetItem(URIQueryParser.ParseIDIncludingAboutKeywordID((NameValueCollection)paramList));
			if(item.IsDummyItem())
			{
				return true;
			}
			
			TrackBackRecord[]	records=TrackBackRecordManager.GetRecords(item.ItemID);

			if(records.Length>0)
			{
				writer.WriteStartElement("trackBackList",ModualFNamespaceList.Interim);
				for(int i=0;i<records.Length;++i)
				{
					writer.WriteStartElement("item",ModualFNamespaceList.Interim);
					TrackBackRecord	record=records[i];
					writer.WriteElementString("date",ModualFNamespaceList.Interim,record.RecievedDateTime.ToString("yyyy年MM月dd日"));
					writer.WriteElementString("title",ModualFNamespaceList.Interim,record.Title);
					writer.WriteElementString("from",ModualFNamespaceList.Interim,record.SiteName);
					writer.WriteElementString("digest",ModualFNamespaceList.Interim,record.Excerpt);
					writer.WriteElementString("uri",ModualFNamespaceList.Interim,record.Url);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}

			return true;
		}

		/// <summary>
		/// Writes WordRef placeholders for the title and the trackback URI, plus the content ID.
		/// Dummy items write nothing.
		/// </summary>
		public static bool TrackbackUriHandler(XmlWriter writer,object paramList,string id)
		{
			Item	item=ItemListManager.ContentList.GetItem(URIQueryParser.ParseIDIncludingAboutKeywordID((NameValueCollection)paramList));

			if(!item.IsDummyItem())
			{
				writer.WriteStartElement("title",ModualFNamespaceList.Interim);
				writer.WriteElementString("trackBackUriForThisContent",ModualFNamespaceList.WordRef,"");
				writer.WriteEndElement();
				writer.WriteElementString("contentID",ModualFNamespaceList.Interim,item.ItemID.ID);
				writer.WriteStartElement("trackBackURI",ModualFNamespaceList.Interim);
				writer.WriteStartElement("item",ModualFNamespaceList.Interim);
				writer.WriteElementString("trackBackURI",ModualFNamespaceList.WordRef,"");
				writer.WriteEndElement();
				writer.WriteEndElement();
			}

			return true;
		}

		/// <summary>
		/// The keyword comes from the item, or from the query when the item is a dummy. The element
		/// is written only when the section has a non-empty ad ID.
		/// </summary>
		public static bool AdsByGoogleHandler(XmlWriter writer,object paramList,string id)
		{
			ItemID		itemID=URIQueryParser.ParseIDIncludingAboutKeywordID((NameValueCollection)paramList);
			Item		item=ItemListManager.ContentList.GetItem(itemID);
			FullKeyword	keyword=item.Keyword;

			if(item.IsDummyItem())
			{
				keyword=URIQueryParser.ParseKeyword((NameValueCollection)paramList);
			}

			SectionDef	section=SectionDefManager.GetSectionDef(keyword);
			if(section.GoogleAdSenseID.Length>0)
			{
				writer.WriteStartElement("adsByGoogle",ModualFNamespaceList.Interim);

				writer.WriteElementString("adsByGoogleId",ModualFNamespaceList.Interim,section.GoogleAdSenseID);
				writer.WriteEndElement();
			}

			return true;
		}

		public static bool GoogleSearchHeaderHandler(XmlWriter writer,object paramList,string id)
		{
			ItemID	itemID=URIQueryParser.ParseIDIncludingAboutKeywordID((NameValueCollection)paramList);
			Item item=ItemListManager.ContentList.GetItem(itemID);
			FullKeyword	keyword=item.Keyword;

			if(item.IsDummyItem())
			{
				keyword=URIQueryParser.ParseKeyword((NameValueCollection)paramList);
			}

			SectionDef		section=SectionDefManager.GetSectionDef(keyword);

			if(section.GoogleAdSenseID.Length>0)
			{
				writer.WriteStartElement("adsByGoogleSearch",ModualFNamespaceList.Interim);

				writer.WriteElementString("adsByGoogleId",ModualFNamespaceList.Interim,section.GoogleAdSenseID);
				// The host is copied from the HTTP_HOST parameter as it is.
				writer.WriteElementString("host",ModualFNamespaceList.Interim,
					((NameValueCollection)paramList)["HTTP_HOST"]
					);
				writer.WriteEndElement();
			}

			return true;
		}

		/// <summary>
		/// Renders the common notice item of the current item's keyword with the full content
		/// layout, and writes nothing when that keyword has no notice item.
		/// </summary>
		public static bool CommonNotifyHandler(XmlWriter writer,object paramList,string id)
		{
			ItemID	itemID=URIQueryParser.ParseIDIncludingAboutKeywordID((NameValueCollection)paramList);
			Item item=ItemListManager.ContentList.GetItem(itemID);
			FullKeyword keyword=item.Keyword;
			ItemID	commonNotifyItemID=ItemListManager.ContentList.GetCommonNotifyID(keyword);
			Item commonNotifyItem=ItemListManager.ContentList.GetItem(commonNotifyItemID);

			if(commonNotifyItem.ItemID.IsNoItem())
			{
				return true;
			}

			return contentMainCommon(writer,commonNotifyItem,System.DateTime.Today);
		}

		/// <summary>
		/// Uses the same keyword fallback as PageInfoHandler and writes nothing when the section
		/// has no tag.
		/// </summary>
		public static bool GamerTagHandler(XmlWriter writer,object paramList,string id)
		{
			FullKeyword keyword=URIQueryParser.ParseKeyword((NameValueCollection)paramList,FullKeyword.NoKeyword);
			Item item=ItemListManager.ContentList.GetItem(URIQueryParser.ParseIDIncludingAboutKeywordID((NameValueCollection)paramList));
			if(keyword==FullKeyword.NoKeyword)
			{
				keyword=item.Keyword;
				if(keyword==FullKeyword.NoKeyword)
				{
					keyword=FullKeyword.RootKeyword;
				}
			}
			SectionDef section=SectionDefManager.GetSectionDef(keyword);
			if(section.GamerTag.Length==0)
			{
				return true;
			}
			writer.WriteStartElement("gamerTag",ModualFNamespaceList.Interim);
			// Only spaces are replaced, each with %20. Other characters pass through, apart from
			// the XML escaping done by the writer.
			writer.WriteAttributeString("name",section.GamerTag.Replace(" ","%20"));
			writer.WriteEndElement();
			return true;
		}

		/// <summary>
		/// Writes a fixed title and three paragraphs: a link to the message form with the item ID
		/// as the id parameter, a sentence naming the section administrator, and a fixed notice.
		/// </summary>
		public static bool SendMessageToAuthorHandler(XmlWriter writer,object paramList,string id)
		{
			ItemID	itemID=URIQueryParser.ParseIDIncludingAboutKeywordID((NameValueCollection)paramList);

			Item item=ItemListManager.ContentList.GetItem(itemID);
			SectionDef section=SectionDefManager.GetSectionDef(item.Keyword);

			writer.WriteElementString("title",ModualFNamespaceList.Interim,"このコンテンツの著者にメッセージを送る");

			writer.WriteStartElement("body",ModualFNamespaceList.Interim);

			writer.WriteStartElement("p",ModualFNamespaceList.Xhtml);
			writer.WriteString("[");
			writer.WriteStartElement("a",ModualFNamespaceList.Xhtml);
			writer.WriteAttributeString("href","toauthor.aspx?id="+itemID.ID);
			writer.WriteString("メッセージ送信フォームを利用する");
			writer.WriteEndElement();
			writer.WriteString("]");
			writer.WriteEndElement();

			writer.WriteStartElement("p",ModualFNamespaceList.Xhtml);
			writer.WriteString("メッセージ送信フォームを利用することで、");
			writer.WriteString(section.AdminstratorName);
			writer.WriteString("に対してメッセージを送ることができます。");
			writer.WriteEndElement();

			writer.WriteStartElement("p",ModualFNamespaceList.Xhtml);
			writer.WriteString("この機能は、100%確実に著者にメッセージを伝達するものではなく、また、確実に著者よりの返事を得られるものではないことにご注意ください。");
			writer.WriteEndElement();

			writer.WriteEndElement();	//body

			return true;
		}
	}
}
