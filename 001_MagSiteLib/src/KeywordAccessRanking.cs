/*
 * Keeps a process-wide cache of access rankings, with one KeywordAccessRankingByKeyword per
 * keyword, built lazily from the ranking files that FileLayout points to. Recording an access
 * counts every prefix of the keyword in the ranking of each shorter prefix. This is done for the
 * given day and the two days after it, and the total is counted only for the given day. Removing a
 * keyword takes it out of every ancestor's rankings and then clears the rankings it owns. Public
 * methods lock on the class type, and the private helpers rely on that lock being held.
 */
using System;
using System.IO;
using System.Collections;

namespace MagSiteLib
{
	/// <summary>
	/// KeywordAccessRanking の概要の説明です。
	/// </summary>
	public class KeywordAccessRanking
	{
		/// <summary>
		/// Null means not loaded yet. Reset sets it back to null, so the next access rebuilds it
		/// from the files.
		/// </summary>
		private static Hashtable keywords = null;

		public KeywordAccessRanking()
		{
		}

		/// <summary>
		/// キャッシュをリセットする
		/// </summary>
		public static void Reset()
		{
			lock (typeof(KeywordAccessRanking))
			{
				// DelayedUpdater.Flash is called before the cache is dropped, under the same lock.
				DelayedUpdater.Flash();
				keywords = null;
			}
		}

		private static void initialize()
		{
			// The table is assigned before getByKeyword is called below, so getByKeyword sees it as
			// non-null and does not re-enter initialize.
			keywords = new Hashtable();
			// キーワードアクセスランキングの一覧を取る
			string[] files = Directory.GetFiles(Path.GetDirectoryName(FileLayout.GetKeywordAccessRankingWildCard()), Path.GetFileName(FileLayout.GetKeywordAccessRankingWildCard()));
			foreach (string file in files)
			{
				string filename = Path.GetFileNameWithoutExtension(file);	// 拡張子除く
				// A name of "total_" plus the keyword marks a total ranking, and Substring(6)
				// skips those six characters. Creating the entry is all that is needed here.
				if (filename.StartsWith("total_"))	// これは、total用
				{
					FullKeyword keyword = new FullKeyword(filename.Substring(6));
					getByKeyword(keyword);
				}
				else
				{
					// Any other name is expected to be a 14-character timestamp, an underscore,
					// then the keyword, which is why Substring(15) skips both. Names whose first
					// 14 characters don't parse are skipped.
					string stringDate = filename.Substring(0, 14);	// yyyyMMddHHmmss
					try
					{
						DateTime dateTime = DateTime.ParseExact(stringDate, "yyyyMMddHHmmss", null);
						FullKeyword keyword = new FullKeyword(filename.Substring(15));	// yyyyMMddHHmmss_
						getByKeyword(keyword).GetAccessRanking(dateTime);
					}
					catch (FormatException)
					{
						// 形式が合わない場合は特に何もしない
					}
				}
			}
		}

		/// <summary>
		/// Callers must hold the class lock. Because lookup goes through Hashtable, FullKeyword's
		/// Equals and GetHashCode decide which keywords share an entry. A missing entry is created
		/// empty and kept.
		/// </summary>
		private static KeywordAccessRankingByKeyword getByKeyword(FullKeyword keyword)
		{
			if (keywords == null)
			{
				initialize();
			}
			if (keywords[keyword] == null)
			{
				keywords[keyword] = new KeywordAccessRankingByKeyword(keyword);
			}
			return (KeywordAccessRankingByKeyword)keywords[keyword];
		}

		/// <summary>
		/// 指定されたキーワードのトータルのアクセスランキングを取る
		/// </summary>
		/// <param name="keyword">取りたいキーワード</param>
		/// <returns>トータルのアクセスランキング</returns>
		public static AccessRanking GetTotalAccessRanking(FullKeyword keyword)
		{
			lock (typeof(KeywordAccessRanking))
			{
				return getByKeyword(keyword).GetTotalAccessRanking();
			}
		}

		/// <summary>
		/// 指定されたキーワードの指定された日時のアクセスランキングを取る
		/// </summary>
		public static AccessRanking GetAccessRanking(FullKeyword keyword, DateTime day)
		{
			lock (typeof(KeywordAccessRanking))
			{
				return getByKeyword(keyword).GetAccessRanking(day);
			}
		}


		/// <summary>
		/// 指定されたキーワードの指定された日のアクセスランキングにキーワードを追加する
		/// </summary>
		/// <param name="targetKeyword">アクセスランキングに登録するキーワード</param>
		/// <param name="day">このdayの日のみを変更する。次の日や前の日のキーワードランキングは変更しない。</param>
		private static void appendAccessedDateOneDay(FullKeyword targetKeyword, DateTime day, DateTime optimizeLimit, bool countTotal)
		{
			// True only when day is strictly later than optimizeLimit. On or before the limit, the
			// per-day ranking is left alone and only the total may be counted.
			bool countDay = DateTime.Compare(day, optimizeLimit) > 0;
			lock (typeof(KeywordAccessRanking))
			{
				// まず、その日付部分以外を削る
				DateTime theDay = new DateTime(day.Year, day.Month, day.Day);

				if (keywords == null)
				{
					initialize();
				}

				// i runs from 0 to Length inclusive, so prefixes range from empty to the whole
				// keyword. The empty prefix adds nothing, because its inner loop has no steps.
				for (int i = 0; i < targetKeyword.Keywords.Length + 1; i++)
				{
					string[] subKeywords = new string[i];
					for (int j = 0; j < i; j++)
					{
						subKeywords[j] = targetKeyword.Keywords[j];
					}
					FullKeyword prefixedKeyword = new FullKeyword(subKeywords);

					// Each prefix is counted in the ranking of every strictly shorter prefix. For
					// keyword [a, b], prefix [a] is counted under [], and prefix [a, b] is counted
					// under [] and [a], giving three counts in all.
					for (int j = 0; j < prefixedKeyword.Keywords.Length; j++)
					{
						string[] subSubKeywords = new string[j];
						for (int k = 0; k < j; k++)
						{
							subSubKeywords[k] = prefixedKeyword.Keywords[k];
						}
						FullKeyword endedKeyword = new FullKeyword(subSubKeywords);

						// 最適化期限より後の日の場合のみ日毎のランキングへ
						if (countDay)
						{
							getByKeyword(endedKeyword).GetAccessRanking(theDay).CountUp(prefixedKeyword);
						}
						// トータル行きをカウントする指定の場合はトータルの方へ
						if (countTotal)
						{
							getByKeyword(endedKeyword).GetTotalAccessRanking().CountUp(prefixedKeyword);
						}
					}
				}
			}
		}

		/// <summary>
		/// 指定されたキーワードの当日、及び以後2日間のアクセスランキングにキーワードを追加する
		/// </summary>
		/// <param name="targetKeyword">アクセスランキングに登録するキーワード</param>
		/// <param name="day">指定した日当日と翌日と翌々日のアクセスランキングを更新する</param>
		public static void AppendAccessedDate(FullKeyword targetKeyword, DateTime day, DateTime optimizeLimit)
		{
			// The lock is re-entrant, so the nested locks succeed. Holding it across the three
			// calls keeps the three days' updates together.
			lock (typeof(KeywordAccessRanking))
			{
				// 当日の呼び出しのみトータルの方にカウントされる
				appendAccessedDateOneDay(targetKeyword, day, optimizeLimit, true);
				// The next two days use the same optimizeLimit, so they can pass it even when day
				// itself does not.
				appendAccessedDateOneDay(targetKeyword, day.AddDays(1), optimizeLimit, false);
				appendAccessedDateOneDay(targetKeyword, day.AddDays(2), optimizeLimit, false);
			}
		}

		public static void AppendAccessedDate(FullKeyword targetKeyword, DateTime day)
		{
			// With DateTime.MinValue as the limit, every later day passes the check, so per-day
			// rankings are always updated.
			AppendAccessedDate(targetKeyword, day, DateTime.MinValue);
		}

		/// <summary>
		/// 指定された親キーワードのランキングから、キーワードを削除する。
		/// </summary>
		/// <param name="rankingTargetKeyword">削除するキーワード</param>
		private static void removeKeywordFromOneKeyword(FullKeyword rankingTargetKeyword, FullKeyword superKeyword)
		{
			// ファイル名で削る
			string matchString = "_" + superKeyword.ToString();
			// Per-day files for superKeyword end in "_" plus its name. Total files end the same
			// way, but their first 14 characters fail to parse and land in the catch, so the total
			// is handled after the loop.
			string[] files = Directory.GetFiles(Path.GetDirectoryName(FileLayout.GetKeywordAccessRankingWildCard()), Path.GetFileName(FileLayout.GetKeywordAccessRankingWildCard()));
			foreach (string file in files)
			{
				string filename = Path.GetFileNameWithoutExtension(file);
				// The length check keeps Substring(0, 14) within the file name.
				if (filename.EndsWith(matchString) && filename.Length >= "yyyyMMddHHmmss".Length)	// matchstringと "yyyyMMddHHmmss"が重なっている場合があるので
				{
					// 日付を取り出し
					try
					{
						DateTime dateTime = DateTime.ParseExact(filename.Substring(0, "yyyyMMddHHmmss".Length), "yyyyMMddHHmmss", null);
						// 日付を取り出し、ランキング取得
						AccessRanking ranking = getByKeyword(superKeyword).GetAccessRanking(dateTime);
						// オブジェクトから無いことにして削除
						ranking.RemoveTarget(rankingTargetKeyword);
					}
					catch (FormatException)
					{
						// 形式が合わない場合は特に何もしない
					}
				}
			}
			// トータルもついでに削る
			getByKeyword(superKeyword).GetTotalAccessRanking().RemoveTarget(rankingTargetKeyword);
		}

		/// <summary>
		/// 指定されたキーワードから子供に対して行われたランキングをクリアする
		/// </summary>
		/// <param name="rankingTargetKeyword">削除されるキーワード</param>
		private static void removeKeywordrankingFileForOneKeyword(FullKeyword rankingTargetKeyword)
		{
			// Files are matched as in removeKeywordFromOneKeyword, but here the rankings owned by
			// the removed keyword are cleared completely instead of losing one target.
			string matchString = "_" + rankingTargetKeyword.ToString();
			string[] files = Directory.GetFiles(Path.GetDirectoryName(FileLayout.GetKeywordAccessRankingWildCard()), Path.GetFileName(FileLayout.GetKeywordAccessRankingWildCard()));
			foreach (string file in files)
			{
				string filename = Path.GetFileNameWithoutExtension(file);
				if (filename.EndsWith(matchString) && filename.Length >= "yyyyMMddHHmmss".Length)	// matchstringと "yyyyMMddHHmmss"が重なっている場合があるので
				{
					// 日付を取り出し
					try
					{
						DateTime dateTime = DateTime.ParseExact(filename.Substring(0, "yyyyMMddHHmmss".Length), "yyyyMMddHHmmss", null);
						KeywordAccessRanking.getByKeyword(rankingTargetKeyword).GetAccessRanking(dateTime).Clear();
					}
					catch (FormatException)
					{
						// 形式が合わない場合は特に何もしない
					}
				}
			}
			// トータルを削る
			KeywordAccessRanking.getByKeyword(rankingTargetKeyword).GetTotalAccessRanking().Clear();
		}

		/// <summary>
		/// キーワードを、アクセスランキングから削除する
		/// </summary>
		/// <param name="rankingTargetKeyword">削りたいキーワード</param>
		public static void RemoveKeyword(FullKeyword rankingTargetKeyword)
		{
			lock (typeof(KeywordAccessRanking))
			{
				if (keywords == null)
				{
					initialize();
				}

				// すべての親キーワードに対して削除操作を行う
				for (int i = 0; i < rankingTargetKeyword.Keywords.Length + 1; i++)
				{
					// i goes up to Length inclusive, so every ancestor from the empty keyword up
					// to the keyword itself has it removed as a target.
					string[] subKeywords = new string[i];
					for (int j = 0; j < i; j++)
					{
						subKeywords[j] = rankingTargetKeyword.Keywords[j];
					}
					FullKeyword superKeyword = new FullKeyword(subKeywords);
					removeKeywordFromOneKeyword(rankingTargetKeyword, superKeyword);
				}
				// 次に、削ったキーワードが親の場合のキーワードランキングをクリアする
				removeKeywordrankingFileForOneKeyword(rankingTargetKeyword);
			}
		}
	}
}
