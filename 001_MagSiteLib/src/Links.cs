/*
 * Holds the ordered link list for one keyword, read from that keyword's XML file when constructed
 * and written back by Update. A missing file gives an empty list, while other load errors escape
 * the constructor. Add changes only memory until Update is called. A foreach over Links goes
 * through GetEnumerator, which iterates a copy.
 */
using System.IO;
using System.Xml;
using System.Collections;

namespace MagSiteLib
{
	/// <summary>
	/// キーワードに対応したリンクコレクションを作成する
	/// </summary>
	public class Links
	{
		private ArrayList linkItemList = new ArrayList();
		private FullKeyword keyword;

		private void load()
		{
			string fileName = FileLayout.GetKeywordLinkFileName(keyword);
			XmlDocument document = new XmlDocument();
			// With a null XmlResolver, the document does not fetch external resources such as DTDs
			// while loading.
			document.XmlResolver = null;
			try
			{
				using (FileStream stream = SafeFileStream.CreateFileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					document.Load(stream);
				}
			}
			catch (FileNotFoundException)
			{
				return;
			}

			// Only link elements in the namespace that save writes are read, and elements in other
			// namespaces are ignored.
			XmlNodeList linkList = document.GetElementsByTagName("link", @"http://www.sellavio.example/ns/magsite1/links");

			foreach (System.Xml.XmlElement linkElement in linkList)
			{
				string url = linkElement.GetAttribute("href");
				string description = linkElement.InnerText;
   
				linkItemList.Add(new LinkItem(url, description));
			}
		}

		private void save()
		{
			string fileName = FileLayout.GetKeywordLinkFileName(keyword);

			// The new content goes to the .$$$ file and is renamed only after the writer closes,
			// so a failed write leaves the current file as it was.
			string fileNameNew = Path.ChangeExtension(fileName, ".$$$");
			string fileNameBak = Path.ChangeExtension(fileName, ".bak");

			XmlTextWriter writer = new XmlTextWriter(fileNameNew, System.Text.Encoding.UTF8);
			try
			{
				writer.WriteStartDocument();
				writer.WriteWhitespace("\r\n");
				writer.WriteStartElement("links", @"http://www.sellavio.example/ns/magsite1/links");
				writer.WriteWhitespace("\r\n");
				foreach (LinkItem item in this)
				{
					writer.WriteStartElement("link", @"http://www.sellavio.example/ns/magsite1/links");
					writer.WriteAttributeString("href", item.Url);
					writer.WriteString(item.Description);
					writer.WriteEndElement();
					writer.WriteWhitespace("\r\n");
				}
				writer.WriteEndElement();
				writer.WriteWhitespace("\r\n");
				writer.WriteEndDocument();
			}
			finally
			{
				writer.Close();
			}
			// もとのファイルをバックアップファイルにする
			if (File.Exists(fileName))
			{
				// The old backup is deleted first because File.Move fails when the target already
				// exists.
				File.Delete(fileNameBak);
				File.Move(fileName, fileNameBak);
			}
			// 新しいファイルを元に戻す
			File.Move(fileNameNew, fileName);
		}

		public LinkEnumerator GetEnumerator()
		{
			return new LinkEnumerator(this.linkItemList);
		}

		public void Add(string url, string description)
		{
			// Keyを重複させないように注意
			// 同じキーは同じ内容のはず
			linkItemList.Add(new LinkItem(url, description));
		}

		/// <summary>
		/// A linear scan that returns the first matching URL's description, or null when nothing
		/// matches.
		/// </summary>
		public string this[string url]
		{
			get
			{
				foreach (LinkItem item in this)
				{
					if (item.Url == url)
					{
						return item.Description;
					}
				}
				return null;
			}
		}

		public int Length
		{
			get
			{
				return linkItemList.Count;
			}
		}

		public void Update()
		{
			lock (this)
			{
				save();
			}
		}

		public Links(FullKeyword keyword)
		{
			this.keyword = keyword;
			load();
		}
	}
}
