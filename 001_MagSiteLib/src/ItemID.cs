/*
 * Names one content item. Every ID is 14 characters without '_', so that it can lead a file name
 * "<ID>_<encoded keyword>.xmlcol": a normal item is its creation time as yyyyMMddHHmmss, a
 * duplicated draft (a published item being edited) is the normal ID with 5000 added to the year,
 * an under-construction draft is "~draft" and eight digits, and the special items are
 * "~about_keyword" and "~common_notice". NoItem is the empty ID. Normal IDs sort by time and every
 * other ID sorts below them.
 */
using System;
using System.Globalization;

namespace MagSiteLib
{
	/// <summary>アイテムID</summary>
	public class ItemID : IComparable
	{
		/// <summary>IDの文字列表現</summary>
		public readonly string ID;

		private const string dateTimeFormat = "yyyyMMddHHmmss";
		private const string draftHeader = "~draft";
		private const string aboutKeywordID = "~about_keyword";
		private const string commonNoticeID = "~common_notice";
		private const int duplicatedDraftYearOffset = 5000;

		/// <summary>アイテムなし</summary>
		public static readonly ItemID NoItem = new ItemID( "" );

		public ItemID( string id )
		{
			this.ID = ( id == null ) ? "" : id.Trim();
		}

		public ItemID( DateTime dateTime )
			: this( dateTime.ToString( dateTimeFormat, CultureInfo.InvariantCulture ) )
		{
		}

		/// <summary>未完成のドラフトのIDを作る</summary>
		public static ItemID CreateDraftItemID( int number )
		{
			return new ItemID( draftHeader + number.ToString( "D8" ) );
		}

		private static bool tryParseDateTime( string id, out DateTime dateTime )
		{
			return DateTime.TryParseExact( id, dateTimeFormat, CultureInfo.InvariantCulture,
			                               DateTimeStyles.None, out dateTime );
		}

		public bool IsNoItem()
		{
			return ID.Length == 0;
		}

		/// <summary>年の部分にyearOffsetを足したID。年が数字でなければnull</summary>
		private string shiftYear( int yearOffset )
		{
			int year;
			if( ID.Length != 14 || !int.TryParse( ID.Substring( 0, 4 ), NumberStyles.None,
			                                      CultureInfo.InvariantCulture, out year ) )
				return null;
			return ( year + yearOffset ).ToString( "D4" ) + ID.Substring( 4 );
		}

		public bool IsNormalItemID()
		{
			DateTime dateTime;
			return tryParseDateTime( ID, out dateTime ) && dateTime.Year < duplicatedDraftYearOffset;
		}

		public bool IsDuplicatedDraftItemID()
		{
			string normalID = shiftYear( -duplicatedDraftYearOffset );
			return normalID != null && !normalID.StartsWith( "-" ) && new ItemID( normalID ).IsNormalItemID();
		}

		public bool IsUnderConstructionDraftItemID()
		{
			if( ID.Length != 14 || !ID.StartsWith( draftHeader ) )
				return false;
			foreach( char c in ID.Substring( draftHeader.Length ) )
				if( c < '0' || c > '9' )
					return false;
			return true;
		}

		public bool IsDraftItemID()
		{
			return IsUnderConstructionDraftItemID() || IsDuplicatedDraftItemID();
		}

		public bool IsAboutKeywordItemID()
		{
			return ID == aboutKeywordID;
		}

		public bool IsCommonNoticeItemID()
		{
			return ID == commonNoticeID;
		}

		/// <summary>正しい形式のIDかどうか</summary>
		public static bool IsValidIDFormat( string id )
		{
			ItemID itemID = new ItemID( id );
			return itemID.ID == id && ( itemID.IsNormalItemID() || itemID.IsDraftItemID()
			                            || itemID.IsAboutKeywordItemID() || itemID.IsCommonNoticeItemID() );
		}

		/// <summary>IDの日時。日時でないIDではDateTime.MinValue</summary>
		public DateTime GetDateTime()
		{
			DateTime dateTime;
			if( tryParseDateTime( ID, out dateTime ) )
				return dateTime;
			return DateTime.MinValue;
		}

		public DateTime GetDateOnly()
		{
			return GetDateTime().Date;
		}

		/// <summary>正規のIDから、編集用の複製ドラフトのIDを得る</summary>
		public ItemID ToDuplicatedDraftItemID()
		{
			if( !IsNormalItemID() )
				throw new InvalidOperationException( ID + "は正規のアイテムIDではありません。" );
			return new ItemID( shiftYear( duplicatedDraftYearOffset ) );
		}

		/// <summary>複製ドラフトのIDから、元の正規のIDを得る</summary>
		public ItemID ToNormalItemID()
		{
			if( !IsDuplicatedDraftItemID() )
				throw new InvalidOperationException( ID + "は複製ドラフトのアイテムIDではありません。" );
			return new ItemID( shiftYear( -duplicatedDraftYearOffset ) );
		}

		public int CompareTo( object obj )
		{
			ItemID other = ( ItemID )obj;
			bool thisIsNormal = IsNormalItemID();
			if( thisIsNormal != other.IsNormalItemID() )
				return thisIsNormal ? 1 : -1;
			return string.CompareOrdinal( ID, other.ID );
		}

		public override bool Equals( object obj )
		{
			ItemID other = obj as ItemID;
			return other != null && other.ID == ID;
		}

		public override int GetHashCode()
		{
			return ID.GetHashCode();
		}

		public override string ToString()
		{
			return ID;
		}
	}
}
