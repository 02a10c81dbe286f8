/*
 * Writes the RDF block used for trackback auto-discovery into an XML writer. The block holds a
 * Description element carrying the Dublin Core title, description and date, with the date in the
 * UTC form from RssUtility. Three placeholder elements follow. Each one, made by writeAttribute,
 * names a target attribute (rdf:about, dc:identifier or trackback:ping) and holds an empty
 * element, thisUri or trackBackURI, that names its value.
 */
using System;
using System.Xml;

namespace MagSiteLib {
	public class TrackBackAutoDiscovery {
		private static void writeAttribute(XmlWriter writer, string name, string elementNS, string elementName) {
			writer.WriteStartElement("attribute", "http://www.sellavio.co.jp/xmlns/modulaf/interim");
			writer.WriteElementString("name", "http://www.sellavio.co.jp/xmlns/modulaf/interim", name);
			writer.WriteStartElement("value", "http://www.sellavio.co.jp/xmlns/modulaf/interim");
			writer.WriteElementString(elementName, elementNS, "");
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteWhitespace("\r\n");
		}
		public static void CreateAutoDiscoveryInfo(XmlWriter writer, string title, string description, DateTime date) {
			writer.WriteStartElement("rdf", "RDF", "http://www.w3.org/1999/02/22-rdf-syntax-ns#");
			// Declaring the prefixes here lets the writer reuse them for the later elements and
			// attributes in those namespaces.
			writer.WriteAttributeString("xmlns", "trackback", null, "http://madskills.com/public/xml/rss/module/trackback/");
			writer.WriteAttributeString("xmlns", "dc", null, "http://purl.org/dc/elements/1.1/");
			writer.WriteAttributeString("xmlns", "sd", null, "http://www.sellavio.co.jp/xmlns/modulaf/sitedef");
			writer.WriteWhitespace("\r\n");
			writer.WriteStartElement("Description", "http://www.w3.org/1999/02/22-rdf-syntax-ns#");
			writer.WriteAttributeString("title", "http://purl.org/dc/elements/1.1/", title);
			writer.WriteAttributeString("description", "http://purl.org/dc/elements/1.1/", description);
			writer.WriteAttributeString("date", "http://purl.org/dc/elements/1.1/", RssUtility.FormatRssDate(date));
			writer.WriteWhitespace("\r\n");
			writeAttribute(writer, "rdf:about", "http://www.sellavio.co.jp/xmlns/modulaf/sitedef", "thisUri");
			writeAttribute(writer, "dc:identifier", "http://www.sellavio.co.jp/xmlns/modulaf/sitedef", "thisUri");
			writeAttribute(writer, "trackback:ping", "http://www.sellavio.co.jp/xmlns/modulaf/wordref", "trackBackURI");
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}
