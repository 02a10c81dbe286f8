/*
 * Caches one Links per keyword for the whole process and loads it on first request. The lock keeps
 * two concurrent first requests from loading the same keyword twice.
 */
using System.Collections;

namespace MagSiteLib
{
	/// <summary>
	/// LinkManager の概要の説明です。
	/// LinkManagerはキーワードとLinkコレクションを関係付けるハッシュを管理する。
	/// ぶっちゃけキャッシュマネージャ。
	/// </summary>
	public class LinkManager
	{
		private static Hashtable table = new Hashtable();

		public static Links GetLinks(FullKeyword keyword)
		{
			lock(typeof(LinkManager))
			{
				Links val;
				if (table[keyword] != null)
				{
					val = (Links)table[keyword];
				}
				else
				{
					val = new Links(keyword);
					table.Add(keyword, val);
				}
				return val;
			}
		}

		public LinkManager()
		{
		}
	}
}
