/*
 * Keeps item access counts for one keyword, both for all time and per day, each in an
 * AccessRanking tied to a file path from FileLayout. The total ranking is created in the
 * constructor. Daily rankings are created on first use and cached in rankingTable by DateTime.
 * AppendAccessedDate counts an ID in both the day's ranking and the total, and fromString is
 * handed to every AccessRanking to turn stored strings back into FullKeyword values.
 */
using System;
using System.Collections;

namespace MagSiteLib
{
	/// <summary>
	/// キーワード別のアクセスランキングを管理するクラスです。
	/// </summary>
	public class KeywordAccessRankingByKeyword
	{
		// キーワードとの対応
		private FullKeyword keyword;

		// 全期間の集計データ
		private AccessRanking totalAccessRanking;

		/// <summary>
		/// 日付別に、アクセスランキング集計情報を保持しているハッシュ
		/// </summary>
		private Hashtable rankingTable = new Hashtable();

		private object fromString( string s )
		{
			return new FullKeyword( s );
		}

		/// <summary>
		/// 全期間の集計情報を得ます。
		/// </summary>
		public AccessRanking GetTotalAccessRanking()
		{
			return totalAccessRanking;
		}


		/// <summary>
		/// 指定日付のアクセスランキング情報を得ます。
		/// </summary>
		public AccessRanking GetAccessRanking( DateTime day )
		{
			lock( this )
			{
				// Keys are whole DateTime values, so two values on the same date with different
				// times of day get separate entries and separate rankings.
				if( rankingTable[ day ] == null )
					rankingTable[ day ] =
						new AccessRanking(
							FileLayout.GetKeywordAccessRankingFileName( keyword, day ),
							new FromString( fromString ) );
				return ( AccessRanking )rankingTable[ day ];
			}
		}


		/// <summary>
		/// キーワード別のアクセスランキングを作成します。
		/// </summary>
		public KeywordAccessRankingByKeyword( FullKeyword keyword )
		{
			this.keyword = keyword;
			totalAccessRanking =
				new AccessRanking(
					FileLayout.GetKeywordAccessTotalRankingFileName( keyword ),
					new FromString( fromString ) );
		}

		/// <summary>
		/// 指定日付に対してアクセスしたIDを登録します。
		/// </summary>
		public void AppendAccessedDate( ItemID id, DateTime day )
		{
			lock( this )
			{
				// 指定アイテムが指定日付にアクセスされたことを記録します。
				if( rankingTable[ day ] == null )
					rankingTable[ day ] =
						new AccessRanking(
							FileLayout.GetKeywordAccessRankingFileName( keyword, day ),
							new FromString( fromString ) );
				( ( AccessRanking )rankingTable[ day ] ).CountUp( id );
				// The total is counted on every call, alongside the daily count.
				totalAccessRanking.CountUp( id );
			}
		}
	}
}
