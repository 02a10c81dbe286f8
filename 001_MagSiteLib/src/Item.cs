/*
 * One content item, kept in its own XML file whose name comes from the item's ID and keyword
 * (getItemFileName). Opening an item reads that file, and a missing file gives an empty item.
 * Update writes every field to a temporary file, turns the old file into a .bak copy and moves the
 * temporary file into place, as the other data files of the site do.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml;

namespace MagSiteLib
{
	/// <summary>コンテンツ</summary>
	public class Item
	{
		/// <summary>添付ファイルの情報</summary>
		public class AttachedFile : ICloneable
		{
			/// <summary>
			/// Number is the key that findAttachedFile, ParseNumber and the "$$file number$$!"
			/// markup use to find a file.
			/// </summary>
			public readonly int Number;
			public readonly string FileName;
			public string Name;
			public readonly Size PixelSize;
			/// <summary>
			/// This is the only setting that can change after construction besides Name;
			/// MagXHTMLGenerator clears it on every file and then sets it for each file the body
			/// places.
			/// </summary>
			public bool DisabledInMenu;

			public AttachedFile( int number, string fileName, string name, Size pixelSize, bool disabledInMenu )
			{
				Number = number;
				FileName = fileName;
				Name = name;
				PixelSize = pixelSize;
				DisabledInMenu = disabledInMenu;
			}

			public object Clone()
			{
				// Every field is a string, an int, a Size or a bool, so this shallow copy shares
				// nothing mutable with its source, and CopyFrom depends on that.
				return MemberwiseClone();
			}

			/// <summary>一覧に表示する文字列。先頭が番号</summary>
			public override string ToString()
			{
				// The result looks like "3: photo (a.jpg)"; ParseNumber reads the leading number
				// back, so the two formats must change together.
				return Number.ToString() + ": " + Name + " (" + FileName + ")";
			}

			/// <summary>ToStringの文字列から番号を読み取る</summary>
			public static int ParseNumber( string s )
			{
				// For "3: photo (a.jpg)" this gives 3; any text that does not start with digits
				// followed by ": " throws.
				Match match = Regex.Match( s, "^([0-9]+): " );
				if( !match.Success )
					throw new InvalidOperationException( s + "は添付ファイルの表示ではありません。" );
				return int.Parse( match.Groups[ 1 ].Value );
			}
		}

		/// <summary>商品コードの一覧</summary>
		public class PeruAsinCollection
		{
			/// <summary>
			/// Keeps codes in the order they were added, and duplicates are kept.
			/// </summary>
			private readonly ArrayList list = new ArrayList();

			public int Count
			{
				get { return list.Count; }
			}

			public string this[ int index ]
			{
				get { return ( string )list[ index ]; }
			}

			public void Add( string peruAsinCode )
			{
				list.Add( peruAsinCode );
			}

			public void Clear()
			{
				list.Clear();
			}
		}

		/// <summary>
		/// Every element is written in this namespace, and load only reads elements in it.
		/// </summary>
		private const string ns = "http://www.sellavio.co.jp/ns/magsite1/item";
		/// <summary>
		/// This is the same format ItemID uses, and it is used here for renderedDate.
		/// </summary>
		private const string dateTimeFormat = "yyyyMMddHHmmss";
		/// <summary>
		/// The digest is counted in characters before "..." is added.
		/// </summary>
		private const int digestLength = 100;

		/// <summary>存在しないアイテムの代わりに返されるもの。書き込まれない</summary>
		public static readonly Item DummyItem = new Item( null, ItemID.NoItem, FullKeyword.NoKeyword, null );

		/// <summary>
		/// This is null for DummyItem, so that item never reads a file.
		/// </summary>
		private readonly GetItemFileName getItemFileName;

		public readonly ItemID ItemID;
		/// <summary>キーワード。アイテムのキーワードは変わらないので、NotifyUpdateを呼ぶことはない</summary>
		public readonly FullKeyword Keyword;
		public string Subject = "";
		public EBodyType BodyType = EBodyType.PlaneText;
		public string Body = "";
		public string RenderedBody = "";
		/// <summary>
		/// MinValue means not rendered; save writes it as an empty element and parseDateTime turns
		/// that back into MinValue.
		/// </summary>
		public DateTime RenderedDate = DateTime.MinValue;
		public string RendererName = "";
		public readonly PeruAsinCollection PeruAsin = new PeruAsinCollection();
		/// <summary>
		/// Each trackback URL lives in one of the four lists below and moves between them through
		/// moveUrl.
		/// </summary>
		private ArrayList attachedFiles = new ArrayList();
		private ArrayList categoryNames = new ArrayList();
		private ArrayList pendingTrackBackUrls = new ArrayList();
		private ArrayList waitingTrackBackUrls = new ArrayList();
		private ArrayList processingTrackBackUrls = new ArrayList();
		private ArrayList alreadySentTrackBackUrls = new ArrayList();

		/// <summary>ファイルから読み込む</summary>
		public Item( GetItemFileName getItemFileName, ItemID itemID, FullKeyword keyword, NotifyUpdate notifyUpdate )
		{
			this.getItemFileName = getItemFileName;
			this.ItemID = itemID;
			this.Keyword = keyword;
			// Without a name source, every field keeps its default above; DummyItem is built this
			// way.
			if( getItemFileName != null )
				load( getItemFileName( itemID, keyword ) );
		}

		/// <summary>テンプレートの内容を持つ、新しいIDのアイテムを作る</summary>
		public Item( ItemID itemID, Item templateItem, GetItemFileName getItemFileName, NotifyUpdate notifyUpdate )
		{
			this.getItemFileName = getItemFileName;
			this.ItemID = itemID;
			// CopyFrom leaves the keyword alone, so the keyword is taken from the template here.
			this.Keyword = templateItem.Keyword;
			// Nothing is read from disk; the copy reaches its own file, named from the new ID,
			// only when Update is called.
			CopyFrom( templateItem );
		}

		/// <summary>作成日時</summary>
		public DateTime Date
		{
			// IDs that are not dates, such as under-construction drafts and the special items,
			// give DateTime.MinValue.
			get { return ItemID.GetDateTime(); }
		}

		public Item.AttachedFile[] AttachedFiles
		{
			// The array is new, but its elements are this item's own AttachedFile objects, so
			// changing Name or DisabledInMenu on them changes the item.
			get { return ( Item.AttachedFile[] )attachedFiles.ToArray( typeof( Item.AttachedFile ) ); }
		}

		public bool IsDummyItem()
		{
			// Any item with an empty ID counts as dummy, and Update skips it.
			return ItemID.IsNoItem();
		}

		/// <summary>キーワード以外の内容をコピーする</summary>
		public void CopyFrom( Item src )
		{
			Subject = src.Subject;
			BodyType = src.BodyType;
			Body = src.Body;
			RenderedBody = src.RenderedBody;
			RenderedDate = src.RenderedDate;
			RendererName = src.RendererName;
			PeruAsin.Clear();
			for( int i = 0 ; i < src.PeruAsin.Count ; i++ )
				PeruAsin.Add( src.PeruAsin[ i ] );
			// Each file is cloned, so renaming a file on the copy leaves the source untouched.
			attachedFiles = new ArrayList();
			foreach( AttachedFile file in src.attachedFiles )
				attachedFiles.Add( file.Clone() );
			// These are new lists holding the same strings, so later adds and removes on either
			// item stay separate.
			categoryNames = new ArrayList( src.categoryNames );
			pendingTrackBackUrls = new ArrayList( src.pendingTrackBackUrls );
			waitingTrackBackUrls = new ArrayList( src.waitingTrackBackUrls );
			processingTrackBackUrls = new ArrayList( src.processingTrackBackUrls );
			alreadySentTrackBackUrls = new ArrayList( src.alreadySentTrackBackUrls );
		}

		//////////////////////////////////////////////////////////////////////
		// 添付ファイル

		public void ClearAttachedFiles()
		{
			attachedFiles.Clear();
		}

		public void AddAttahedFile( int number, string fileName, string name, Size pixelSize, bool disabledInMenu )
		{
			// There is no check for duplicate numbers; findAttachedFile then returns the first
			// match.
			attachedFiles.Add( new AttachedFile( number, fileName, name, pixelSize, disabledInMenu ) );
		}

		private AttachedFile findAttachedFile( int number )
		{
			foreach( AttachedFile file in attachedFiles )
				if( file.Number == number )
					return file;
			// An unknown number throws, so Remove and Rename fail loudly instead of doing nothing.
			throw new InvalidOperationException( "添付ファイル" + number.ToString() + "はありません。" );
		}

		public void RemoveAttahedFile( int number )
		{
			attachedFiles.Remove( findAttachedFile( number ) );
		}

		public void RenameNameOfAttahedFile( int number, string name )
		{
			findAttachedFile( number ).Name = name;
		}

		//////////////////////////////////////////////////////////////////////
		// カテゴリ

		public IList GetCategoryNames()
		{
			// This wraps the live list. SetCategoryNames swaps in a new list, so a wrapper taken
			// earlier keeps showing the old names.
			return ArrayList.ReadOnly( categoryNames );
		}

		public void SetCategoryNames( ICollection names )
		{
			categoryNames = new ArrayList( names );
		}

		//////////////////////////////////////////////////////////////////////
		// トラックバック送信先URL： 送信待ち → 送信中 → 送信済み／ペンディング

		public IList GetPendingTrackBackUrls()
		{
			return ArrayList.ReadOnly( pendingTrackBackUrls );
		}

		public IList GetWaitingTrackBackUrls()
		{
			return ArrayList.ReadOnly( waitingTrackBackUrls );
		}

		public IList GetAlreadySentTrackBackUrls()
		{
			return ArrayList.ReadOnly( alreadySentTrackBackUrls );
		}

		public void ClearWaitingTrackBackUrls()
		{
			waitingTrackBackUrls.Clear();
		}

		public void AddWaitingTrackBackUrl( string url )
		{
			// The waiting list holds no duplicates.
			if( !waitingTrackBackUrls.Contains( url ) )
				waitingTrackBackUrls.Add( url );
		}

		public void RemovePendingTrackBackUrl( string url )
		{
			pendingTrackBackUrls.Remove( url );
		}

		private static void moveUrl( ArrayList from, ArrayList to, string url )
		{
			// Remove does nothing when the URL is absent, so the URL is added to the target list
			// either way.
			from.Remove( url );
			// Example: a URL already in alreadySent that is moved there again is only removed from
			// processing.
			if( !to.Contains( url ) )
				to.Add( url );
		}

		public void MovePendingTrackBackUrlToWaiting( string url )
		{
			moveUrl( pendingTrackBackUrls, waitingTrackBackUrls, url );
		}

		public void MoveWaitingTrackBackUrlToProcessing( string url )
		{
			moveUrl( waitingTrackBackUrls, processingTrackBackUrls, url );
		}

		public void MoveProcessingTrackBackUrlToAlreadySent( string url )
		{
			moveUrl( processingTrackBackUrls, alreadySentTrackBackUrls, url );
		}

		public void MoveProcessingTrackBackUrlToPending( string url )
		{
			moveUrl( processingTrackBackUrls, pendingTrackBackUrls, url );
		}

		//////////////////////////////////////////////////////////////////////
		// 要約

		/// <summary>本文の先頭をタグなしのテキストで返す</summary>
		public string GetDigestText()
		{
			// Prefers the rendered HTML over the source body whenever a rendering exists.
			string text = RenderedBody.Length > 0 ? RenderedBody : Body;
			// Plain-text source is not stripped, so a literal "<b>" typed in it stays. For "<p>a
			// &amp;  b</p>", tags become spaces and decoding gives " a &  b ".
			if( RenderedBody.Length > 0 || BodyType != EBodyType.PlaneText )
				text = HttpUtility.HtmlDecode( Regex.Replace( text, "<[^>]*>", " " ) );
			// The next step collapses runs of whitespace and trims, so " a &  b " becomes "a & b".
			text = Regex.Replace( text, @"\s+", " " ).Trim();
			if( text.Length > digestLength )
				text = text.Substring( 0, digestLength ) + "...";
			return text;
		}

		//////////////////////////////////////////////////////////////////////
		// ファイル

		private static ArrayList readList( XmlDocument doc, string name )
		{
			ArrayList list = new ArrayList();
			// GetElementsByTagName searches every descendant, while readString looks only at
			// direct children.
			foreach( XmlNode node in doc.GetElementsByTagName( name, ns ) )
				list.Add( node.InnerText );
			return list;
		}

		private static string readString( XmlNode parent, string name )
		{
			foreach( XmlNode node in parent.ChildNodes )
				if( node.LocalName == name && node.NamespaceURI == ns )
					return node.InnerText;
			// A missing element reads as "". For renderedDate that means MinValue, while
			// Enum.Parse on "" throws.
			return "";
		}

		private static DateTime parseDateTime( string s )
		{
			if( s.Length == 0 )
				return DateTime.MinValue;
			return DateTime.ParseExact( s, dateTimeFormat, System.Globalization.CultureInfo.InvariantCulture );
		}

		private void load( string fileName )
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				using( Stream stream = SafeFileStream.CreateFileStream( fileName, FileMode.Open, FileAccess.Read, FileShare.Read ) )
					doc.Load( stream );
			}
			catch( FileNotFoundException )
			{
				// A missing file leaves every field at its default, so a new item opens empty.
				return;
			}
			catch( DirectoryNotFoundException )
			{
				// A missing folder is treated the same way as a missing file.
				return;
			}

			XmlElement root = doc.DocumentElement;
			Subject = readString( root, "subject" );
			BodyType = ( EBodyType )Enum.Parse( typeof( EBodyType ), readString( root, "bodyType" ) );
			Body = readString( root, "body" );
			RenderedBody = readString( root, "renderedBody" );
			RenderedDate = parseDateTime( readString( root, "renderedDate" ) );
			RendererName = readString( root, "rendererName" );
			// number, width, height and disabledInMenu must parse here, or the load throws partway
			// through.
			foreach( XmlNode node in doc.GetElementsByTagName( "attachedFile", ns ) )
				attachedFiles.Add( new AttachedFile(
					int.Parse( readString( node, "number" ) ),
					readString( node, "fileName" ),
					readString( node, "name" ),
					new Size( int.Parse( readString( node, "width" ) ), int.Parse( readString( node, "height" ) ) ),
					bool.Parse( readString( node, "disabledInMenu" ) ) ) );
			foreach( string code in readList( doc, "peruAsin" ) )
				PeruAsin.Add( code );
			// The lists are replaced as a whole, not merged with the defaults.
			categoryNames = readList( doc, "category" );
			pendingTrackBackUrls = readList( doc, "pendingTrackBackUrl" );
			waitingTrackBackUrls = readList( doc, "waitingTrackBackUrl" );
			processingTrackBackUrls = readList( doc, "processingTrackBackUrl" );
			alreadySentTrackBackUrls = readList( doc, "alreadySentTrackBackUrl" );
		}

		private static void writeList( XmlWriter writer, string name, IList list )
		{
			foreach( string s in list )
				UtilXmlWriter.WriteElementString( writer, name, ns, s );
		}

		private void save( string fileName )
		{
			// "x.xmlcol" gives "x.$$$" as the temporary file and "x.bak" as the backup, both in
			// the same folder.
			string tempFileName = Path.ChangeExtension( fileName, ".$$$" );
			string backupFileName = Path.ChangeExtension( fileName, ".bak" );
			// Everything is written to the temporary file first, so a failure while writing leaves
			// the current file as it was.
			using( XmlTextWriter writer = new XmlTextWriter( tempFileName, Encoding.UTF8 ) )
			{
				writer.WriteStartDocument();
				UtilXmlWriter.WriteNewline( writer );
				writer.WriteStartElement( "item", ns );
				UtilXmlWriter.WriteNewline( writer );
				UtilXmlWriter.WriteElementString( writer, "subject", ns, Subject );
				UtilXmlWriter.WriteElementString( writer, "bodyType", ns, BodyType.ToString() );
				UtilXmlWriter.WriteElementString( writer, "body", ns, Body );
				UtilXmlWriter.WriteElementString( writer, "renderedBody", ns, RenderedBody );
				UtilXmlWriter.WriteElementString( writer, "renderedDate", ns,
					RenderedDate == DateTime.MinValue ? "" : RenderedDate.ToString( dateTimeFormat, System.Globalization.CultureInfo.InvariantCulture ) );
				UtilXmlWriter.WriteElementString( writer, "rendererName", ns, RendererName );
				foreach( AttachedFile file in attachedFiles )
				{
					writer.WriteStartElement( "attachedFile", ns );
					writer.WriteElementString( "number", ns, file.Number.ToString() );
					writer.WriteElementString( "fileName", ns, file.FileName );
					writer.WriteElementString( "name", ns, file.Name );
					writer.WriteElementString( "width", ns, file.PixelSize.Width.ToString() );
					writer.WriteElementString( "height", ns, file.PixelSize.Height.ToString() );
					// bool.ToString writes "True" or "False", which bool.Parse in load reads back.
					writer.WriteElementString( "disabledInMenu", ns, file.DisabledInMenu.ToString() );
					UtilXmlWriter.WriteEndElement( writer );
				}
				for( int i = 0 ; i < PeruAsin.Count ; i++ )
					UtilXmlWriter.WriteElementString( writer, "peruAsin", ns, PeruAsin[ i ] );
				writeList( writer, "category", categoryNames );
				writeList( writer, "pendingTrackBackUrl", pendingTrackBackUrls );
				writeList( writer, "waitingTrackBackUrl", waitingTrackBackUrls );
				writeList( writer, "processingTrackBackUrl", processingTrackBackUrls );
				writeList( writer, "alreadySentTrackBackUrl", alreadySentTrackBackUrls );
				UtilXmlWriter.WriteEndElement( writer );
				writer.WriteEndDocument();
			}
			if( File.Exists( fileName ) )
			{
				// File.Move fails when the target exists, so the old backup is deleted first;
				// File.Delete does nothing if it is absent.
				File.Delete( backupFileName );
				// The current file becomes the backup, which frees its name for the new one.
				File.Move( fileName, backupFileName );
			}
			// On the first save there is no current file, so no backup is made.
			File.Move( tempFileName, fileName );
		}

		/// <summary>ファイルに書き込む</summary>
		public void Update()
		{
			// The dummy item is never written.
			if( IsDummyItem() )
				return;
			// The lock only makes Update calls on this one instance wait for each other.
			lock( this )
				save( getItemFileName( ItemID, Keyword ) );
		}
	}
}
