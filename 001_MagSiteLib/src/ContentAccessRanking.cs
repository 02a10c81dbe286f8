/*
 * Counts content accesses per keyword path, with one AccessRanking per day plus one running total
 * for each path. A static cache maps each FullKeyword to a ContentAccessRankingByKeyword. The
 * cache is filled on first use by scanning the ranking files that FileLayout points to, and Reset
 * drops it so the next call rescans. Each access is counted under the item's full keyword path and
 * under every shorter prefix down to the empty path.
 */
using System;
using System.IO;
using System.Collections;

namespace MagSiteLib {
	/// <summary>
	/// コンテンツへのアクセス記録によるランキング情報を管理するクラスを用意。
	/// </summary>
	public class ContentAccessRankingByKeyword {

		FullKeyword keyword;

		public ContentAccessRankingByKeyword(FullKeyword keyword) {
			this.keyword = keyword;
			this.totalAccessRanking 
				= new AccessRanking(FileLayout.GetContentAccessTotalRankingFileName(keyword),
														new FromString(fromString));
		}

		Hashtable rankingTable = new Hashtable();

		/// <summary>
		/// Given to each AccessRanking to turn a string into an ItemID.
		/// </summary>
		object fromString(string s) {
			return new ItemID(s);
		}

		AccessRanking totalAccessRanking;

		public AccessRanking GetTotalAccessRanking() {
			return totalAccessRanking;
		}

		/// <summary>
		/// Keys are compared as whole DateTime values, so a time of day other than midnight makes a
		/// ranking separate from that date's midnight entry.
		/// </summary>
		public AccessRanking GetAccessRanking(DateTime day) {
			lock(this){
				if(rankingTable[day] == null){
					rankingTable[day]
						= new AccessRanking(FileLayout.GetContentAccessRankingFileName(keyword,day),
																new FromString(fromString));
				}
				return (AccessRanking)rankingTable[day];
			}
		}
		
		public void AppendAccessedDate(ItemID id, DateTime day) {
			lock(this){
				if(rankingTable[day] == null){
					rankingTable[day]
						= new AccessRanking(FileLayout.GetContentAccessRankingFileName(keyword,day),
																new FromString(fromString));
				}

				((AccessRanking)(rankingTable[day])).CountUp(id);
				totalAccessRanking.CountUp(id);
			}
		}

		public void RemoveItem(ItemID id) {
			lock(this){
				foreach(AccessRanking ar in rankingTable.Values){
					ar.RemoveTarget(id);
				}
				totalAccessRanking.RemoveTarget(id);
			}
		}
	}

	public class ContentAccessRanking {

		static Hashtable keywords = null;

		static void initialize() {
			keywords = new Hashtable();

			string[] files = Directory.GetFiles(
													Path.GetDirectoryName(FileLayout.GetContentAccessRankingWildCard()),
													Path.GetFileName(FileLayout.GetContentAccessRankingWildCard())
													);
			foreach(string file in files){
				string basename = Path.GetFileNameWithoutExtension(file);

				if(basename.StartsWith("total_")){
					FullKeyword keyword = new FullKeyword(basename.Substring(6));
					getByKeyword(keyword).GetTotalAccessRanking();
				}
				else {
					// A daily file name holds a 14-digit yyyyMMddHHmmss stamp, one separator
					// character, then the keyword text. Names whose stamp does not parse are
					// skipped.
					string timestampStr = basename.Substring(0,14);
					try {
						DateTime timeStamp 
							= DateTime.ParseExact(
										timestampStr,
										"yyyyMMddHHmmss",
										null
										);
						FullKeyword keyword 
							= new FullKeyword(basename.Substring(15));
						getByKeyword(keyword).GetAccessRanking(timeStamp);
					}
					catch(FormatException) {
					}
				}
			}
		}

		public static void Reset() {
			lock(typeof(ContentAccessRanking)){
				DelayedUpdater.Flash();
				keywords = null;
			}
		}

		/// <summary>
		/// Takes no lock itself; every caller already holds the lock on the ContentAccessRanking
		/// type.
		/// </summary>
		static ContentAccessRankingByKeyword getByKeyword(FullKeyword keyword) {
			if(keywords == null){
				initialize();
			}
			if(keywords[keyword] == null){
				keywords[keyword] = new ContentAccessRankingByKeyword(keyword);
			}
			return (ContentAccessRankingByKeyword)keywords[keyword];
		}

		public static AccessRanking GetTotalAccessRanking(FullKeyword keyword) {
			lock(typeof(ContentAccessRanking)){
				return getByKeyword(keyword).GetTotalAccessRanking();
			}
		}

		public static AccessRanking GetAccessRanking(FullKeyword keyword, DateTime day) {
			lock(typeof(ContentAccessRanking)){
				return getByKeyword(keyword).GetAccessRanking(day);
			}
		}
		
		static void appendAccessedDateOneDay(ItemID id, DateTime day, DateTime optimizeLimit, bool countTotal) {
			// Daily counts are made only for days strictly after optimizeLimit. The day is then
			// cut to midnight to match the daily ranking keys.
			bool countDay = ( DateTime.Compare(day, optimizeLimit) > 0 );
			DateTime theDay = new DateTime(day.Year, day.Month, day.Day);
			lock(typeof(ContentAccessRanking)){
				if(keywords == null){
					initialize();
				}

				//まずはキーワードを取得する。
				FullKeyword keyword = ItemListManager.ContentList.GetFullKeyword(id);
				int i = keyword.Keywords.Length;
        //最初に最長のキーワードを見付ける。フルパスから上位のほうに移動していく。
        //最初のフルパス以外は、全部「…以下」扱いにする。
				do {
					string[] subKeywords = new string[i];
					for(int j=0; j < i; j++){
						subKeywords[j] = keyword.Keywords[j];
					}
					FullKeyword prefixedKeyword = new FullKeyword(subKeywords);
					if(countDay){
						getByKeyword(prefixedKeyword).GetAccessRanking(theDay).CountUp(id);
					}
					if(countTotal){
						getByKeyword(prefixedKeyword).GetTotalAccessRanking().CountUp(id);
					}
					i--;
				} while(i >= 0);
			}
		}
		public static void AppendAccessedDate(ItemID id, DateTime day, DateTime optimizeLimit) {
			if(id.IsNoItem())
				return;
			
			// The lock is reentrant, so holding it across the three calls keeps them together. The
			// access goes into the daily ranking of its day and of the next two days, but into the
			// total only once.
			lock(typeof(ContentAccessRanking)){
				appendAccessedDateOneDay(id, day, optimizeLimit, true);
				appendAccessedDateOneDay(id, day.AddDays(1), optimizeLimit, false);
				appendAccessedDateOneDay(id, day.AddDays(2), optimizeLimit, false);
			}
		}

		public static void AppendAccessedDate(ItemID id, DateTime day) {
			// With MinValue as the limit, every day later than MinValue gets a daily count.
			AppendAccessedDate(id, day, DateTime.MinValue);
		}

		public static void RemoveItem(ItemID id) {
			lock(typeof(ContentAccessRanking)){
				if(keywords == null){
					initialize();
				}
				foreach(ContentAccessRankingByKeyword data in keywords.Values){
					data.RemoveItem(id);
				}
			}
		}
	}
}
