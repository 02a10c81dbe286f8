/*
 * A token type with its text. The one-argument constructor sets Value to string.Empty rather than
 * null.
 */
using System;

namespace MagSiteLib
{
	/// <summary>
	/// MagToken の概要の説明です。
	/// </summary>
	public class MagToken
	{
		public readonly EMagTokenType Type;
		public readonly string Value;

		public MagToken(EMagTokenType type, string val)
		{
			this.Type = type;
			this.Value = val;
		}

		public MagToken(EMagTokenType type)
		{
			this.Type = type;
			this.Value = string.Empty;
		}
	}
}
