/*
 * Keeps one category's list of item IDs in memory and stores it in an XML file whose path comes
 * from FileLayout. The constructor loads the file once. Add and Remove change only the in-memory
 * list, and nothing reaches disk until Update rewrites the whole list. Update reuses the document
 * read at load time and replaces only the list element's children, so any other content in that
 * document is written back as it was.
 */
using System.IO;
using System.Collections;
using System.Xml;

namespace MagSiteLib {
	/// <summary>
	/// カテゴリファイルを操作する
	/// </summary>
	public class Category {

		public readonly string CategoryName;
		readonly ArrayList categoryItems = new ArrayList();
		XmlDocument document;
	
		/// <summary>
		/// Returns a shallow copy taken under the lock, so callers can walk it while the list
		/// changes.
		/// </summary>
		public IList GetCategoryItems() {
			lock(this){
				return(IList)(categoryItems.Clone());
			}
		}

		/// <summary>
		/// Duplicates are kept, and the change stays in memory until Update.
		/// </summary>
		public void Add(string itemID) {
			lock(this){
				categoryItems.Add(itemID);
			}
		}

		/// <summary>
		/// Removes only the first equal ID and does nothing if it is absent.
		/// </summary>
		public void Remove(string itemID) {
			lock(this){
				categoryItems.Remove(itemID);
			}
		}

		public Category(string categoryName) {
			this.CategoryName = categoryName;
			this.load();
		}

		void load() {
			string categoryFileName = FileLayout.GetCategoryFileName(CategoryName);
			document = new XmlDocument();
			document.XmlResolver = null;

			try {
				using(Stream stream = SafeFileStream.CreateFileStream(
															 categoryFileName, 
															 FileMode.Open, 
															 FileAccess.Read, 
															 FileShare.Read)){
					document.Load(stream);
				}
			}
			catch(FileNotFoundException) {
				// The list keeps its prior contents and the fresh document has no root, so a later
				// save builds the category and list elements from scratch.
				return;
			}

			categoryItems.Clear();
			{
				// Every itemID element in the namespace is read wherever it sits, not only those
				// under the list element.
				XmlNodeList nodesItemID = document.GetElementsByTagName("itemID", "http://www.sellavio.co.jp/xmlns/magsite1/category");
				foreach(XmlNode nodeItemID in nodesItemID) {
					categoryItems.Add(nodeItemID.InnerText);
				}
			}
		}

		void save() {

			string categoryFile = FileLayout.GetCategoryFileName(CategoryName);
			string backup       = Path.ChangeExtension(categoryFile, ".bak");
			string temporary    = Path.ChangeExtension(categoryFile, ".$$$");

			XmlNamespaceManager mgr = new XmlNamespaceManager(document.NameTable);
			mgr.AddNamespace("cat", "http://www.sellavio.co.jp/xmlns/magsite1/category");

			//カテゴリ要素取得・生成
			XmlNode category = document.SelectSingleNode("/cat:category", mgr);
			if(category == null){
				category = document.AppendChild(document.CreateElement("cat","category", "http://www.sellavio.co.jp/xmlns/magsite1/category"));
			}

			//項目リスト取得
			XmlNode list = document.SelectSingleNode("/cat:category/cat:list", mgr);
			if(list == null){
				list = category.AppendChild(document.CreateElement("cat","list", "http://www.sellavio.co.jp/xmlns/magsite1/category"));
			}

			//項目リストの中身を空にする。
			while(list.ChildNodes.Count != 0){
				list.RemoveChild(list.FirstChild);
			}

			//項目リスト書きこみ
			foreach(string categoryItem in categoryItems){
				XmlNode item = list.AppendChild(document.CreateElement("cat","itemID", "http://www.sellavio.co.jp/xmlns/magsite1/category"));
				item.InnerText = categoryItem;
			}

			//カテゴリファイルに書きこむ
			using(XmlTextWriter writer = new XmlTextWriter(temporary, System.Text.Encoding.UTF8)){
				document.Save(writer);
			}

			//古いファイルはバックアップファイルにして、新しいファイルに置き換える
			if(File.Exists(categoryFile)){
				File.Delete(backup);
				File.Move(categoryFile, backup);
			}
			// File.Move fails when the destination exists, so the target name is cleared before
			// the temporary file takes it.
			File.Delete(categoryFile);
			File.Move(temporary, categoryFile);
		}

		public void Update() {
			lock(this){
				save();
			}
		}
	}
}
