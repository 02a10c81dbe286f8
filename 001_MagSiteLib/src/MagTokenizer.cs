/*
 * Splits markup source into tokens one call at a time, keeping its read position. Each call
 * tries, in order: the three-character escapes, the comma escape, the $$! end marker, a $$ markup
 * start, a line break, and plain text. It then advances position past whatever it matched. Once
 * the source is used up, every call returns EOF.
 */
using System;

namespace MagSiteLib
{
	/// <summary>
	/// MagTokenizer の概要の説明です。
	/// </summary>
	public class MagTokenizer
	{
		private string src;
		private struct pair 
		{
			public string Markup;
			public char Target;
			public pair(string markup, char target)
			{
				this.Markup = markup;
				this.Target = target;
			}
		};

		const string dollerDoller = "$$";
		// $$でエスケープする記号
		pair[] specialCharcters = 
			{
				new pair("$$$", '$'),
				new pair("$$z", '　'),	// 全角space
				new pair("$$h", '\xa0'),	// 半角スペース
				new pair("$$y", '¥')
			};
		// javascript用にタグ抜きで実装するもの
		pair[] exceptCharcters = 
			{
				new pair("$$,", ',')
			};

		/// <summary>
		/// Counts space, full-width space and tab only. The character produced by $$h is not
		/// treated as a space.
		/// </summary>
		public static bool IsSpaceCharacter(char ch)
		{
			return (ch == ' ' || ch == '　' || ch == '\t');
		}



		/// <summary>
		/// Returns '\0' when nothing matches, so no table entry may map to '\0'.
		/// </summary>
		private char checkCharacter(string src, pair[] tableCharacters)
		{
			// 非テキスト系のタグをチェック
			foreach (pair pair in tableCharacters)
			{
				if (src.StartsWith(pair.Markup))
				{
					return pair.Target;
				}
			}
			return '\0';
		}

		private int position;
		public MagToken GetNextToken()
		{
			MagToken retVal;

			if (position >= src.Length)
			{
				return new MagToken(EMagTokenType.EOF);
			}

			string rest = src.Substring(position);
			int shiftPos = rest.Length;

			// The escapes are checked before the bare $$ test. Otherwise "$$$x" would be read as a
			// markup named "$x".
			char specialCharacter = checkCharacter(rest, specialCharcters);
			char exceptCharacter = checkCharacter(rest, exceptCharcters);
			if(specialCharacter != '\0')
			{
				shiftPos = 3;
				retVal = new MagToken(EMagTokenType.Text, specialCharacter.ToString());
			}
			else if(exceptCharacter != '\0')
			{
				shiftPos = 3;
				retVal = new MagToken(EMagTokenType.NoCookText, exceptCharacter.ToString());
			}
			else if(rest.StartsWith("$$!"))
			{
				// 解析するときは、$$を取り外す
				shiftPos = 3;
				retVal = new MagToken(EMagTokenType.MarkupEnd);
			}
			else if (rest.StartsWith(dollerDoller))
			{
				// マーク文である
				// 到達するまでループ
				int i = 2;
				while (true)
				{	
					if (i >= rest.Length ||			// 行末
						rest[i] == '\r' || rest[i] == '\n' || 
						rest.Substring(i).StartsWith(dollerDoller) ||	// 別のmarkupがある。
						IsSpaceCharacter(rest[i]))	// スペースがある
					{
						// 到達
						break;
					}
					else
					{
						i++;
					}
				}
				// The name runs until the end, a line break, the next $$ or a space. For example,
				// "$$b  text" gives MarkupStart "b", then skips two spaces for a shift of 5, and
				// the next call returns Text "text".
				retVal = new MagToken(EMagTokenType.MarkupStart, rest.Substring(2, i - 2));
						
				// パラメータの間にあるスペースを外す
				while (true)
				{	
					if (i >= rest.Length || ! IsSpaceCharacter(rest[i]))
					{	// 行末か、そうでないのに到達
						break;
					}
					else
					{
						i++;
					}
				}
				shiftPos = i;
			}
			else if (rest.StartsWith("\r") || rest.StartsWith("\n"))
			{
				// 改行
				shiftPos = 1;
				retVal = new MagToken(EMagTokenType.Newline);
				// CR LF is consumed as one Newline, and a lone CR or LF also counts as one.
				if (rest.Length >= 2 && rest[0] == '\r' && rest[1] == '\n')
				{
					shiftPos++;
				}
			}
			else
			{
				// テキスト
				// 到達するまでループ
				int i = 0;
				while (true)
				{	
					// Text stops at a line break or $$, so a single $ stays in the text. Earlier
					// branches already took any rest starting with $$, CR or LF, so text is at
					// least one character long and position always advances.
					if (i >= rest.Length || 
						rest[i] == '\r' || rest[i] == '\n' || 
						rest.Substring(i).StartsWith(dollerDoller))	// markupがある
					{	// 行末か、そうでないのに到達
						break;
					}
					else
					{
						i++;
					}
				}
				shiftPos = i;
				retVal = new MagToken(EMagTokenType.Text, rest.Substring(0, shiftPos));
			}
			position += shiftPos;
			return retVal;
		}

		public MagTokenizer(string src)
		{
			position = 0;
			this.src = src;
		}
	}
}
