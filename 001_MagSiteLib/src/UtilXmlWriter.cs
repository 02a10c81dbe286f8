/*
 * Static helpers that write an end tag or a whole element through an XmlWriter and then append a
 * CRLF whitespace node, so successive elements land on separate lines.
 */
using System.Xml;

namespace MagSiteLib
{
	/// <summary>XMLライタのユーティリティ</summary>
	public class UtilXmlWriter
	{
		/// <summary>改行を書き出す</summary>
		public static void WriteNewline( XmlWriter writer )
		{
			// WriteWhitespace accepts only whitespace characters, so the CRLF is written as is
			// rather than escaped.
			writer.WriteWhitespace("\r\n");
		}

		/// <summary>改行付きでエンドエレメントを書き出す</summary>
		public static void WriteEndElement( XmlWriter writer )
		{
			writer.WriteEndElement();
			WriteNewline(writer);
		}

		/// <summary>改行付きでエレメント文字列を書き出す</summary>
		public static void WriteElementString(
			XmlWriter writer ,
			string elementName ,
			string namespaceURI ,
			string val )
		{
			writer.WriteElementString( elementName , namespaceURI , val );
			WriteNewline(writer);
		}
	}
}
