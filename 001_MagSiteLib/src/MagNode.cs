/*
 * A tree node with a type, children and a value. The children are copied from the ArrayList into
 * an array, which throws if any element is not a MagNode. The two-argument constructor sets Value
 * to string.Empty.
 */
using System;
using System.Collections;

namespace MagSiteLib
{
	/// <summary>
	/// MagNode の概要の説明です。
	/// </summary>
	public class MagNode
	{
		public readonly EMagNodeType Type;
		public readonly MagNode[] Children;
		public readonly string Value;
		
		public MagNode(EMagNodeType type, ArrayList children, string nodeValue)
		{
			this.Type = type;
			Children = (MagNode[])children.ToArray(typeof(MagNode));
			this.Value = nodeValue;
		}

		public MagNode(EMagNodeType type, ArrayList children) : this(type, children, string.Empty)
		{
		}
	}
}
