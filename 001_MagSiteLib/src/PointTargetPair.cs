/*
 * Pairs a count with the object it counts; rankings order these pairs by count, ascending, through
 * CompareTo, and a negative count marks a non-target.
 */
using System;

namespace MagSiteLib
{
	/// <summary>
	/// ポインタ、カウント対照組
	/// </summary>
	public class PointTargetPair : IComparable
	{
		/// <summary>
		/// マイナスのときnon-target
		/// </summary>
		public int Count;
		public readonly object Target;
		public bool IsNonTaregt() { return Count < 0; }

		// 構築
		public PointTargetPair( int count, object target )
		{
			Count = count;
			Target = target;
		}

		// 比較
		public int CompareTo(object obj)
		{
			PointTargetPair other = (PointTargetPair)obj;
			return Count - other.Count;
		}

	}
}
