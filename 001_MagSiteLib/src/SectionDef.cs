/*
 * Holds the settings of each keyword section and resolves them through the keyword hierarchy.
 * SectionDef wraps a RawSectionDef, and most of its properties return the raw value when it is
 * non-empty. Otherwise they ask SectionDefManager for the parent keyword's SectionDef and stop
 * with an empty value at a keyword whose IsNoKeyword is true. SectionDefManager keeps a static
 * table from FullKeyword to SectionDef, which its static constructor fills on first use from the
 * built-in default and the section definition files. ShortKeywordFinder keeps a separate static
 * table from short keyword strings to full keywords, filled while those files load. Each manager
 * locks on its own type.
 */
using System;
using System.IO;

using MagSiteLib;

namespace MagSiteLib
{
	/// <summary>
	/// セクション設置情報を保持するクラスです。
	/// </summary>
	public class SectionDef
	{
		/// <summary>
		/// Keyword of this section; its parent supplies values for settings left empty here.
		/// </summary>
		private FullKeyword keyword;
		private RawSectionDef def;

		public string Title
		{
			get{ 
				// An empty title falls back to the parent's title, recursively. A child with no
				// title under a parent titled "News" returns "News". GetSectionDef throws if a
				// parent on the way is not registered.
				if (def.Title.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).Title;
				}
				return def.Title;
			} 
		}
 
		public EBodyType HeadTextType
		{
			get{ 
				// The choice depends on whether HeadText is empty, not on the type itself, so the
				// text and its type always come from the same level.
				if (def.HeadText.Length==0)
				{
					if (keyword.IsNoKeyword()) return EBodyType.PlaneText;
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).HeadTextType;
				}
				return def.HeadTextType;
			} 
		}

		public string HeadText
		{
			get{ 
				if (def.HeadText.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).HeadText;
				}
				return def.HeadText;
			} 
		}

		public EBodyType FootTextType
		{
			get{ 
				// Keyed on FootText for the same reason as HeadTextType, keeping type and text
				// paired.
				if (def.FootText.Length==0)
				{
					if (keyword.IsNoKeyword()) return EBodyType.PlaneText;
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).FootTextType;
				}
				return def.FootTextType;
			} 
		}

		public string FootText
		{
			get{ 
				if (def.FootText.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).FootText;
				}
				return def.FootText;
			} 
		}

		public string SystemMessageTitle
		{
			get{ 
				if (def.SystemMessageTitle.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).SystemMessageTitle;
				}
				return def.SystemMessageTitle;
			} 
		}

		public string NewContentsTitle
		{
			get{ 
				if (def.NewContentsTitle.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).NewContentsTitle;
				}
				return def.NewContentsTitle;
			} 
		}

		public string TopContentsTitle
		{
			get{ 
				if (def.TopContentsTitle.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).TopContentsTitle;
				}
				return def.TopContentsTitle;
			} 
		}

		public string TopKeywordsTitle
		{
			get{ 
				if (def.TopKeywordsTitle.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).TopKeywordsTitle;
				}
				return def.TopKeywordsTitle;
			} 
		}

		public string ChildKeywordsTitle
		{
			get{ 
				if (def.ChildKeywordsTitle.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).ChildKeywordsTitle;
				}
				return def.ChildKeywordsTitle;
			} 
		}

		public string ContentsListTitle
		{
			get{ 
				if (def.ContentsListTitle.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).ContentsListTitle;
				}
				return def.ContentsListTitle;
			} 
		}

		public string LinkTitle
		{
			get{ 
				if (def.LinkTitle.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).LinkTitle;
				}
				return def.LinkTitle;
			} 
		}

		public string AdminstratorName
		{
			get{ 
				if (def.AdminstratorName.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).AdminstratorName;
				}
				return def.AdminstratorName;
			} 
		}

		public string AdminstratorMailAddress
		{
			get{ 
				if (def.AdminstratorMailAddress.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).AdminstratorMailAddress;
				}
				return def.AdminstratorMailAddress;
			} 
		}

		public string AutoReportMailAddress
		{
			get{ 
				if (def.AutoReportMailAddress.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).AutoReportMailAddress;
				}
				return def.AutoReportMailAddress;
			} 
		}

		public string TitlePictureURI
		{
			get{ 
				if (def.TitlePictureURI.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).TitlePictureURI;
				}
				return def.TitlePictureURI;
			} 
		}

		public string StyleSheetURI
		{
			get{ 
				if (def.StyleSheetURI.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).StyleSheetURI;
				}
				return def.StyleSheetURI;
			} 
		}

		public string SmtpServerHostName
		{
			get{ 
				if (def.SmtpServerHostName.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).SmtpServerHostName;
				}
				return def.SmtpServerHostName;
			} 
		}

		public string ShortKeyword
		{
			get
			{ 
				// Not inherited: an empty value means this section has no short keyword of its
				// own.
				return def.ShortKeyword;
			}
		}
		public string PeruAssociateID
		{
			get
			{ 
				if (def.PeruAssociateID.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).PeruAssociateID;
				}
				return def.PeruAssociateID;
			}
		}
		public string GoogleAdSenseID
		{
			get
			{ 
				if (def.GoogleAdSenseID.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).GoogleAdSenseID;
				}
				return def.GoogleAdSenseID;
			}
		}
		public string GamerTag
		{
			get
			{ 
				if (def.GamerTag.Length==0)
				{
					if (keyword.IsNoKeyword()) return "";
					return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).GamerTag;
				}
				return def.GamerTag;
			}
		}
		/// <summary>
		/// Returns true if any ID on this level or on any ancestor level passes
		/// Authorization.TestAccessPermission for requestedID. IDs granted on a parent therefore
		/// also apply to all its descendants.
		/// </summary>
		public bool IsGeneralAuthrizationID(string requestedID)
		{
			foreach (string id in def.GeneralAuthrizationIDs)
			{
				if (Authorization.TestAccessPermission(requestedID,id)) return true;
			}
			if (keyword.IsNoKeyword()) return false;
			return SectionDefManager.GetSectionDef(keyword.GetParentKeyword()).IsGeneralAuthrizationID(requestedID);
		}

		public void Update()
		{
			def.Update();
		}

		public RawSectionDef GetRawSectionDef()
		{
			return def;
		}


		/// <summary>
		/// Used by SectionDefManager.Reset to build the no-keyword entry from the built-in XML; the
		/// constructor below builds the raw definition from the keyword alone.
		/// </summary>
		public SectionDef(string xmlDocument,FullKeyword keyword)
		{
			this.keyword = keyword;
			def = new RawSectionDef(xmlDocument,keyword);
		}

		public SectionDef(FullKeyword keyword)
		{
			this.keyword = keyword;
			def = new RawSectionDef(keyword);
		}


	}

	/// <summary>
	/// ショートキーワードを管理するためのクラスです。
	/// </summary>
	public class ShortKeywordFinder
	{
		/// <summary>
		/// Short keyword string to FullKeyword. Reset replaces the table object rather than
		/// clearing it.
		/// </summary>
		private static System.Collections.Hashtable table = new System.Collections.Hashtable();

		public static void Reset()
		{
			lock(typeof(ShortKeywordFinder))
			{
				table = new System.Collections.Hashtable();
			}
		}

		public static bool IsShortKeyword(string shortKeyword)
		{
			lock(typeof(ShortKeywordFinder))
			{
				return table.ContainsKey(shortKeyword);
			}
		}

		public static FullKeyword GetFullKeyword(string shortKeyword)
		{
			lock(typeof(ShortKeywordFinder))
			{
				FullKeyword keyword = (FullKeyword)table[shortKeyword];
				// Unknown short keywords resolve to RootKeyword instead of null.
				if (keyword==null) return FullKeyword.RootKeyword;
				return keyword;
			}
		}

		public static bool Append(string shortKeyword,FullKeyword fullkeyword)
		{
			lock(typeof(ShortKeywordFinder))
			{
				// An empty short keyword counts as success but is not stored. A short keyword
				// already taken returns false and keeps its first mapping.
				if (shortKeyword=="") return true;
				if (table.ContainsKey(shortKeyword)) return false;
				table.Add(shortKeyword,fullkeyword);
				return true;
			}
		}

		public static void RemoveByKeyword(FullKeyword fullkeyword)
		{
			lock(typeof(ShortKeywordFinder))
			{
				// Matches by reference identity, not Equals, so only the very FullKeyword instance
				// that was appended is found. Returning right after Remove ends the enumeration of
				// the changed table. ApplicationException is thrown when nothing matches.
				foreach(string sk in table.Keys)
				{
					if ((System.Object)(table[sk])==(System.Object)fullkeyword)
					{
						table.Remove(sk);
						return;
					}
				}
				throw new System.ApplicationException("ShortKeywordFinderに存在しないキーワードの削除がリクエストされ巻いた。");
			}
		}

		public static bool Replace(string shortKeyword,FullKeyword fullkeyword)
		{
			lock(typeof(ShortKeywordFinder))
			{
				// A short keyword already in the table is refused before anything changes. Then
				// the old entry for fullkeyword, found by Equals, is dropped and the new one
				// added. An empty shortKeyword only removes the old mapping, and the break after
				// Remove stops enumerating the changed table.
				if ((shortKeyword!="")&&(table.ContainsKey(shortKeyword))) return false; //２重に登録されてる他のキーワードがいれば処理拒否
				foreach(string sk in table.Keys)
				{
					if (table[sk].Equals(fullkeyword))
					{
						table.Remove(sk);
						break;
					}
				}
				if (shortKeyword=="") return true;
				table.Add(shortKeyword,fullkeyword);
				return true;
			}
		}

		public static string GetNewShortKeyword()
		{
			// Tries "s1", "s2" and onward and returns the first not in the table, so with s1 and
			// s2 taken it returns "s3". Each test locks separately, and the name is not reserved.
			int i=1;
			while (true)
			{
				string shortkeyword = "s"+i.ToString();
				if (!IsShortKeyword(shortkeyword)) return shortkeyword;
				i = i + 1;
			}
		}

	}


	/// <summary>
	/// キーワードとセクション設置情報クラスを管理するクラスです。
	/// </summary>
	public class SectionDefManager
	{

		/// <summary>
		/// Built-in definition that Reset registers under NoKeyword. A section whose chain of
		/// parents reaches this entry gets these values for the settings it leaves empty.
		/// </summary>
		private const string hardCodedDefault = @"<?xml version='1.0'?><def xmlns='http://www.sellavio.co.jp/ns/magsite1/secdef'><title>題未定</title><headTextType>PlaneText</headTextType><headText>以下のコンテンツをお楽しみ下さい。</headText><footTextType>PlaneText</footTextType><footText>コンテンツはお楽しみ頂けましたか?</footText><systemMessageTitle>システムからのお知らせ</systemMessageTitle><newContentsTitle>最近のコンテンツ一覧</newContentsTitle><topContentsTitle>過去3日間に最も読まれたコンテンツ</topContentsTitle><topKeywordsTitle>過去3日間に最も読まれたキーワード</topKeywordsTitle><childKeywordsTitle>下位のキーワード一覧</childKeywordsTitle><contentsListTitle>キーワードのコンテンツ一覧</contentsListTitle><linkTitle>リンク</linkTitle><adminstratorName>サイト管理者</adminstratorName><adminstratorMailAddress>nobody@nowhere</adminstratorMailAddress><autoReportMailAddress>nobody@nowhere</autoReportMailAddress><titlePictureURI>title001.gif</titlePictureURI><styleSheetURI>default.css</styleSheetURI><smtpServerHostName>*</smtpServerHostName><amazonAssociateID>*</amazonAssociateID></def>" ;

		/// <summary>
		/// FullKeyword to SectionDef, including the no-keyword entry; guarded by a lock on the
		/// SectionDefManager type.
		/// </summary>
		private static readonly System.Collections.Hashtable table = new System.Collections.Hashtable();

		/// <summary>
		/// 指定したキーワードクラスのセクション設置情報を取り出します。
		/// </summary>
		/// <param name="keyword">キーワードクラス</param>
		/// <returns>セクション設置情報</returns>
		public static SectionDef GetSectionDef(FullKeyword keyword)
		{
			lock(typeof(SectionDefManager))
			{ 
			
				SectionDef sectionDef=(SectionDef)(table[keyword]);

				// Throws for an unregistered keyword rather than returning null, so SectionDef
				// properties climbing to a missing parent throw too.
				if (sectionDef==null) throw new System.ApplicationException("存在しないキーワードが指定されました。");
				
				return sectionDef;

			}
		}

		/// <summary>
		/// 新しいキーワードを追加します。
		/// </summary>
		/// <param name="keyword">追加するキーワードクラス</param>
		/// <returns>新しく作成されたセクションセクション設置情報</returns>
		public static SectionDef AddKeyword(FullKeyword keyword)
		{
			lock(typeof(SectionDefManager))
			{ 
			
				SectionDef sectionDef=(SectionDef)(table[keyword]);

				// A keyword already registered raises ApplicationException. A new one gets a
				// SectionDef built from the keyword alone, is added, and is announced to
				// ItemListManager.ContentList.
				if (sectionDef!=null) throw new System.ApplicationException("既に登録されているキーワードを追加しようとしました。");
				
				sectionDef = new SectionDef(keyword);
				table.Add(keyword,sectionDef);
				ItemListManager.ContentList.AddNewKeyword(keyword);
				return sectionDef;
			}
		}

		/// <summary>
		/// ステージ上の全てのキーワードを取得します。
		/// </summary>
		public static FullKeyword[] GetKeywordsInSectionDefs()
		{
			lock(typeof(SectionDefManager))
			{
				System.Collections.ArrayList al = new System.Collections.ArrayList();
				foreach (FullKeyword kw in table.Keys)
				{
					// Leaves out the no-keyword entry that holds the built-in defaults.
					if (!kw.IsNoKeyword()) al.Add(kw);
				}
				return (FullKeyword[])(al.ToArray(typeof(FullKeyword)));
			}
		}

		public static FullKeyword ShortKeywordToKeyword(string shortKeyword)
		{
			return ShortKeywordFinder.GetFullKeyword(shortKeyword);
		}

		public static void RemoveByKeyword(FullKeyword keyword)
		{
			lock(typeof(SectionDefManager))
			{ 
				// Deletes the definition file before dropping the table entry; ShortKeywordFinder
				// mappings are left as they are.
				System.IO.File.Delete(FileLayout.GetSectionDefFileName(keyword));
				table.Remove(keyword);
			}
		}

		private static void addSectionDefsFromFiles()
		{
			string[] filePathes = System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(FileLayout.GetSectionDefSearchMask()),System.IO.Path.GetFileName(FileLayout.GetSectionDefSearchMask()));
			foreach (string fullFilePath in filePathes)
			{
				// Each file name without extension is taken as a keyword string. Two files giving
				// the same keyword make AddKeyword throw. Append's false result is ignored, so
				// when files share a short keyword, the first one listed keeps it.
				string keywordString = System.IO.Path.GetFileNameWithoutExtension(fullFilePath);
				FullKeyword keyword = new FullKeyword(keywordString);
				SectionDef sectionDef = AddKeyword(keyword);
				ShortKeywordFinder.Append(sectionDef.ShortKeyword,keyword);
			}
		}

		public static void Reset()
		{
			lock(typeof(SectionDefManager))
			{ 
				table.Clear();
				// The no-keyword entry goes in first, so defaults exist while files load. If no
				// file supplied the root keyword, it is created and written through Update.
				table.Add(FullKeyword.NoKeyword,new SectionDef(hardCodedDefault,FullKeyword.NoKeyword));
				addSectionDefsFromFiles();
				if (table[FullKeyword.RootKeyword]==null) 
				{
					SectionDef sectionDef = AddKeyword(FullKeyword.RootKeyword);
					sectionDef.Update();
				}
			}
		}

		/// <summary>
		/// Runs Reset on first use of SectionDefManager. Section files are read and every keyword
		/// is announced to ItemListManager.ContentList at that point.
		/// </summary>
		static SectionDefManager()
		{
			Reset();
		}
	
	}
}
