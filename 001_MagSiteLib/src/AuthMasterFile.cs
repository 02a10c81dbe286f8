/*
 * Holds the administrator ID read from an XML master file. The file is loaded lazily on the first
 * read of ID and written back by Update. A missing file is created holding the default ID
 * "Administrator". Every access to the cached id takes the type lock, and Reset makes the next
 * read reload the file.
 */
using System.Xml;
using System.IO;

namespace MagSiteLib
{
	// 認証用マスターファイルのハンドリング
	public class AuthMasterFile
	{
		private const string authNamespace = "http://www.maker.example/ns/magsite1/auth";

		//
		// 現在のバッファをリセットする。
		//
		public static void Reset()
		{
			lock (typeof(AuthMasterFile))
			{
				id = null;
			}
		}

		//
		// ファイルをロードして、バッファにコピーする
		//

		private static void load( XmlReader reader )
		{
			reader.Read();

			// Scans the whole document and takes every id element in the namespace, so the last
			// one wins; with none, the default set by the ID getter stays.
			for ( ;; )
			{
				if ( reader.EOF ) return;
				if ( reader.IsStartElement( "id", authNamespace ) )
				{
					// Setting ID here re-enters the type lock already held by the getter on the
					// same thread, which a Monitor allows.
					ID = reader.ReadElementString();
				}
				else
				{
					reader.Read();
				}
			}
		}

		private static void load()
		{
			string filename = FileLayout.GetAuthMasterFileName();
			try
			{
                using (Stream xmlStream = SafeFileStream.CreateFileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    XmlParserContext xpc = new XmlParserContext(null, null, null, XmlSpace.None);
                    XmlValidatingReader reader = new XmlValidatingReader(xmlStream, XmlNodeType.Document, xpc);
                    // 存在確認で十分なので DTD もつくらないし、検証もしない。
                    reader.ValidationType = ValidationType.None;
                    // With no resolver and no validation, the reader fetches no external DTD or
                    // entity.
                    reader.XmlResolver = null;
                    load(reader);
                }
			}
			catch ( FileNotFoundException )
			{ // 無ければ勝手につくる
				// A missing file is created from the default ID that the getter set just before
				// calling load.
				save();
			}
		}

		//
		// バッファをファイルにセーブする
		//

		private static void save()
		{
			string filename = FileLayout.GetAuthMasterFileName();
			string dotDollarPath = Path.ChangeExtension( filename, ".$$$" );
			string dotBakPath = Path.ChangeExtension( filename, ".bak" );
			// Written to .$$$ first; the old file then becomes .bak and the temporary file takes
			// its name.
			XmlTextWriter writer = new XmlTextWriter( dotDollarPath, System.Text.Encoding.UTF8 );
			try
			{
				writer.WriteStartDocument();
				writer.WriteWhitespace( "\r\n" );
				writer.WriteStartElement( "authInfo", authNamespace );
				writer.WriteWhitespace( "\r\n" );
				// Reads through the getter; when called from load, id is already set, so no reload
				// happens.
				writer.WriteElementString( "id", authNamespace, ID );
				writer.WriteWhitespace( "\r\n" );
				writer.WriteEndElement();
				writer.WriteWhitespace( "\r\n" );
				writer.WriteEndDocument();
			}
			finally
			{
				writer.Close();
			}

			// バックアップの作成
			if ( File.Exists( filename ) )
			{
				File.Delete( dotBakPath );
				File.Move( filename, dotBakPath );
			}
			// テンポラリからの書き込みが成功したらでないと、テンポラリファイルが消えないため
			File.Move( dotDollarPath, filename );
		}

		/// <summary>
		/// The setter alone does not save, so set ID first and then call this to write it.
		/// </summary>
		public static void Update()
		{
			lock ( typeof( AuthMasterFile ) )
			{
				save();
			}
		}

		//
		// 認証ＩＤ
		//

		private static string id = null;

		public static string ID
		{
			get 
			{
                lock ( typeof( AuthMasterFile ) )
				{
					if ( id == null )
					{
						id = AuthorizationIDs.DefaultMasterID; // 初期値
						load();
					}
					return id;
				}
			}
			set
			{
                lock ( typeof( AuthMasterFile ) )
				{
					id = value;
				}
			}
		}
	}
}
