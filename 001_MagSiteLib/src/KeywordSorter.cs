/*
 * Orders keywords so that the one holding the newest item comes first, comparing the largest
 * ItemID each keyword has in the shared content list. Each comparison asks
 * ItemListManager.ContentList for the latest ID of both keywords, so every comparison scans both
 * keywords' own items.
 */
using System;
using System.Collections;

namespace MagSiteLib
{
	/// <summary>
	/// FullKeywordをソートするためのクラスです。
	/// </summary>
	public class KeywordSorter
	{
		/// <summary>
		/// 投稿日で降順にソートします。
		/// </summary>
		public static void SortByNewerFirst( FullKeyword[] keywords )
		{
			Array.Sort( keywords, byNewerFirstComparer );
		}

		/// <summary>
		/// 内部で使う、KeywordNewerFirstクラスのインスタンスです
		/// </summary>
		private static KeywordNewerFirst byNewerFirstComparer =
			new KeywordNewerFirst();

		/// <summary>
		/// キーワードを最新日付で比較し、その日付の上から順（降順）にソートします
		/// </summary>
		private class KeywordNewerFirst: IComparer
		{
			public int Compare(object x, object y)
			{
				FullKeyword leftKeyword = ( FullKeyword )x;
				FullKeyword rightKeyword = ( FullKeyword )y;
				ItemID xLatest = ItemListManager.ContentList.GetLatestItemID( leftKeyword );
				ItemID yLatest = ItemListManager.ContentList.GetLatestItemID( rightKeyword );

				// The arguments are reversed in the comparison, which turns ItemID's ascending
				// order into descending order.
				return yLatest.CompareTo( xLatest );
			}
		}
	}
}
