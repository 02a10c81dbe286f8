/*
 * Represents one received trackback ping and stores it as a small XML file whose path comes from
 * the item and the receive time. One constructor builds a record in memory; the other reloads a
 * saved record from its file, reading each field from the same namespaced elements that save
 * writes. Update writes the record under a lock on the instance. CompareTo orders records by
 * receive time, so lists of them sort chronologically.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace MagSiteLib {
	public class TrackBackRecord : IComparable {
		public readonly ItemID ItemID;
		public readonly string Title;
		public readonly string Excerpt;
		public readonly string Url;
		public readonly string SiteName;
		public readonly IPAddress IpAddress;
		public readonly DateTime RecievedDateTime;
		/// <summary>
		/// Receive times are kept to the second in this format, both inside the file and in the
		/// file name the manager parses, so two pings received in the same second map to one file.
		/// </summary>
		public const string TrackBackDateTimeFormat = "yyyyMMddHHmmss";
		public TrackBackRecord(ItemID itemID, string title, string excerpt, string url, string siteName, IPAddress ipAddress, DateTime recievedDateTime) {
			ItemID = itemID;
			Title = title;
			Excerpt = excerpt;
			Url = url;
			SiteName = siteName;
			IpAddress = ipAddress;
			RecievedDateTime = recievedDateTime.AddTicks(-(recievedDateTime.Ticks % TimeSpan.TicksPerSecond));
		}
		public TrackBackRecord(ItemID itemID, DateTime recievedDateTime) {
			ItemID = itemID;
			RecievedDateTime = recievedDateTime;
			string filename = FileLayout.GetRecievedTrackBackFileName(itemID, recievedDateTime);
			XmlDocument doc = new XmlDocument();
			// Load throws XmlException on a malformed file, and a bad address or date string makes
			// the parse calls below throw FormatException.
			doc.Load(filename);
			Title = doc.GetElementsByTagName("title", "http://www.sellavio.co.jp/ns/magsite1/trackBack")[0].InnerText;
			Excerpt = doc.GetElementsByTagName("excerpt", "http://www.sellavio.co.jp/ns/magsite1/trackBack")[0].InnerText;
			Url = doc.GetElementsByTagName("url", "http://www.sellavio.co.jp/ns/magsite1/trackBack")[0].InnerText;
			SiteName = doc.GetElementsByTagName("siteName", "http://www.sellavio.co.jp/ns/magsite1/trackBack")[0].InnerText;
			string ipString = doc.GetElementsByTagName("ipAddress", "http://www.sellavio.co.jp/ns/magsite1/trackBack")[0].InnerText;
			IpAddress = IPAddress.Parse(ipString);
			string recievedDateString = doc.GetElementsByTagName("recievedDate", "http://www.sellavio.co.jp/ns/magsite1/trackBack")[0].InnerText;
			RecievedDateTime = DateTime.ParseExact(recievedDateString, TrackBackDateTimeFormat, null);
		}
		private void save() {
			string fileName = FileLayout.GetRecievedTrackBackFileName(ItemID, this.RecievedDateTime);
			// The new content goes to a temporary file first, so an interrupted write leaves the
			// existing file intact.
			string tempFileName = Path.ChangeExtension(fileName, ".$$$");
			string backupFileName = Path.ChangeExtension(fileName, ".bak");
			XmlTextWriter writer = new XmlTextWriter(tempFileName, Encoding.UTF8);
			try {
				writer.WriteStartDocument();
				UtilXmlWriter.WriteNewline(writer);
				writer.WriteStartElement("trackBack", "http://www.sellavio.co.jp/ns/magsite1/trackBack");
				UtilXmlWriter.WriteNewline(writer);
				UtilXmlWriter.WriteElementString(writer, "title", "http://www.sellavio.co.jp/ns/magsite1/trackBack", Title);
				UtilXmlWriter.WriteElementString(writer, "excerpt", "http://www.sellavio.co.jp/ns/magsite1/trackBack", Excerpt);
				UtilXmlWriter.WriteElementString(writer, "url", "http://www.sellavio.co.jp/ns/magsite1/trackBack", Url);
				UtilXmlWriter.WriteElementString(writer, "siteName", "http://www.sellavio.co.jp/ns/magsite1/trackBack", SiteName);
				UtilXmlWriter.WriteElementString(writer, "ipAddress", "http://www.sellavio.co.jp/ns/magsite1/trackBack", IpAddress.ToString());
				UtilXmlWriter.WriteElementString(writer, "recievedDate", "http://www.sellavio.co.jp/ns/magsite1/trackBack", RecievedDateTime.ToString(TrackBackDateTimeFormat));
				UtilXmlWriter.WriteEndElement(writer);
				writer.WriteEndDocument();
			} finally {
				writer.Close();
			}
			// An existing file becomes the .bak copy, replacing any earlier backup, before the
			// temporary file is moved into place, because File.Move fails when the target exists.
			if (File.Exists(fileName)) {
				File.Delete(backupFileName);
				File.Move(fileName, backupFileName);
			}
			File.Delete(fileName);
			File.Move(tempFileName, fileName);
		}
		public void Update() {
			lock (this) {
				save();
			}
		}
		/// <summary>
		/// Casting obj throws InvalidCastException if it is not a TrackBackRecord.
		/// </summary>
		public int CompareTo(object obj) {
			return this.RecievedDateTime.CompareTo(((TrackBackRecord)obj).RecievedDateTime);
		}
	}
}
