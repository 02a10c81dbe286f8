/*
 * Enumerates a shallow copy of the list taken at construction, so later additions don't change it.
 * Current is valid only after MoveNext returns true.
 */
using System;
using System.Collections;

namespace MagSiteLib
{
	/// <summary>
	/// LinkEnumerator の概要の説明です。
	/// リンクコレクションを列挙するクラス。
	/// </summary>
	public class LinkEnumerator
	{
		private int counter = -1;
		private ArrayList list;
		public LinkEnumerator(ArrayList list)
		{
			this.list = (ArrayList)list.Clone();
		}

		public bool MoveNext()
		{
			if (counter + 1 >= list.Count)
			{
				// 末端
				return false;
			}
			else
			{
				counter++;
				return true;
			}
		}

		public LinkItem Current
		{
			get
			{
				return (LinkItem)list[counter];
			}
		}
	}
}
