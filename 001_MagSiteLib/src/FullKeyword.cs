/*
 * A keyword path such as ▲→A→B, held as its components. NoKeyword has no component and
 * RootKeyword is the one component ▲; a new keyword is its parent plus one component. In file
 * names and query strings a keyword is its components joined by '/' and encoded with
 * KeywordFileNameEncoder; the string constructor reads that form back. Keywords compare by value.
 */
using System;

namespace MagSiteLib
{
	/// <summary>階層化されたキーワード</summary>
	public class FullKeyword : IComparable
	{
		/// <summary>キーワードの各階層</summary>
		public readonly string[] Keywords;

		/// <summary>キーワードなし</summary>
		public static readonly FullKeyword NoKeyword = new FullKeyword( new string[0] );

		/// <summary>最上位キーワード</summary>
		public static readonly FullKeyword RootKeyword = new FullKeyword( new string[] { "▲" } );

		public FullKeyword( string[] keywords )
		{
			Keywords = ( string[] )keywords.Clone();
		}

		/// <summary>EncodedKeywordの形式から作る</summary>
		public FullKeyword( string encodedKeyword )
		{
			if( encodedKeyword == null || encodedKeyword.Length == 0 )
				Keywords = new string[0];
			else
				Keywords = KeywordFileNameEncoder.Decode( encodedKeyword ).Split( '/' );
		}

		/// <summary>ファイル名やURLに使える形式</summary>
		public string EncodedKeyword
		{
			get { return KeywordFileNameEncoder.Encode( string.Join( "/", Keywords ) ); }
		}

		public bool IsNoKeyword()
		{
			return Keywords.Length == 0;
		}

		public bool IsRootKeyword()
		{
			return Equals( RootKeyword );
		}

		/// <summary>一つ上のキーワード。最上位の上はキーワードなし</summary>
		public FullKeyword GetParentKeyword()
		{
			if( Keywords.Length <= 1 )
				return NoKeyword;
			string[] parent = new string[ Keywords.Length - 1 ];
			Array.Copy( Keywords, parent, parent.Length );
			return new FullKeyword( parent );
		}

		public int CompareTo( object obj )
		{
			FullKeyword other = ( FullKeyword )obj;
			for( int i = 0 ; i < Keywords.Length && i < other.Keywords.Length ; i++ )
			{
				int result = string.CompareOrdinal( Keywords[ i ], other.Keywords[ i ] );
				if( result != 0 )
					return result;
			}
			return Keywords.Length - other.Keywords.Length;
		}

		public override bool Equals( object obj )
		{
			FullKeyword other = obj as FullKeyword;
			return other != null && CompareTo( other ) == 0;
		}

		public override int GetHashCode()
		{
			return string.Join( "/", Keywords ).GetHashCode();
		}

		public static bool operator ==( FullKeyword a, FullKeyword b )
		{
			if( ( object )a == null || ( object )b == null )
				return ( object )a == ( object )b;
			return a.Equals( b );
		}

		public static bool operator !=( FullKeyword a, FullKeyword b )
		{
			return !( a == b );
		}

		public override string ToString()
		{
			return EncodedKeyword;
		}
	}
}
