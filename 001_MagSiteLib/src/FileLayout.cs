/*
 * Computes absolute paths for the site's data files and creates the folders that hold them on
 * demand. A static constructor sets three roots once per process: a data root, the web
 * application's root and an external document root. A customize.xml found in or just above the
 * application root can override them, and SetDataDirectory can replace all of them afterwards.
 * Private per-kind helpers join a fixed folder name to one of these roots and create that folder.
 * The public file-name methods then append a name built from an item ID, an encoded keyword, a
 * timestamp or an encoded text. Attachments, resized images and text images sit under the external
 * document root, while every other kind of data sits under the data root.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Xml;

namespace MagSiteLib
{
    /// <summary>
    /// ディレクトリおよびファイルの配置を定めるクラス
    /// </summary>
    public class FileLayout
    {
        /// <summary>
        /// サイトのトータルアクセスカウンターファイルが置かれている相対パス
        /// </summary>
        private const string totalCounterFileName = "counter.txt";

        /// <summary>
        /// サイトのアクセスカウンターが置かれるディレクトリの相対パス
        /// </summary>
        private const string counterDirectoryName = "counter";

        /// <summary>
        /// 記事のアクセスカウントのランキング情報ファイルが置かれるディレクトリの相対パス
        /// </summary>
        private const string contentAccessRankingDirectoryName = "contacc";

        /// <summary>
        /// キーワードのアクセスカウントのランキング情報ファイルが置かれるディレクトリの相対パス
        /// </summary>
        private const string keywordAccessRankingDirectoryName = "kwacc";

        /// <summary>
        /// カテゴリのファイルが置かれるディレクトリの相対パス
        /// </summary>
        private const string categoryDirectoryName = "cat";

        /// <summary>
        /// コンテントのファイルが置かれるディレクトリの相対パス
        /// </summary>
        private const string contentDirectoryName = "cont";

        /// <summary>
        /// 下書きコンテントのファイルが置かれるディレクトリの相対パス
        /// </summary>
        private const string draftContentDirectoryName = "draftcont";

        /// <summary>
        /// 短文メッセージのファイルが置かれるディレクトリの相対パス
        /// </summary>
        private const string shortMessageDirectoryName = "shortmsg";

        /// <summary>
        /// システムメッセージのファイルが置かれるディレクトリの相対パス
        /// </summary>
        private const string systemMessageDirectoryName = "sysmsg";

        /// <summary>
        /// リンク情報のファイルが置かれるディレクトリの相対パス
        /// </summary>
        private const string keywordLinkDirectoryName = "kwlink";

        /// <summary>
        /// セクション定義を格納するディレクトリの相対パス
        /// </summary>
        private const string sectionDefDirectoryName = "def";

        /// <summary>
        /// 認証のファイルが置かれるディレクトリの相対パス
        /// </summary>
        private const string authDirectoryName = "auth";

        /// <summary>
        /// 添付ファイルのファイルが置かれるディレクトリの相対パス
        /// </summary>
        private const string attachDirectoryName = "attach";

        /// <summary>
        /// リサイズ済みのキャッシュデータが置かれるディレクトリの相対パス
        /// </summary>
        private const string resizeCacheDirectoryName = "resize";

        /// <summary>
        /// トラックバック情報のファイルが置かれるディレクトリの相対パス
        /// </summary>
        private const string trackBackDirectoryName = "tb";

        /// <summary>
        /// 文字テキスト用画像ファイルが置かれるディレクトリの相対パス
        /// </summary>
        private const string bitmapTextDirectoryName = "text";


        /// <summary>
        /// マスターファイルのファイル名
        /// </summary>
        private const string masterFileName = "master.xml";

        /// <summary>
        /// トラックバックファイル名の日時部分の文字表現
        /// </summary>
        public const string TrackBackFileNameDateTimeFormat = "yyyyMMddHHmmss";

        /// <summary>
        /// データを格納したルートディレクトリの絶対パス
        /// </summary>
        private static string dataRootDirectory;

        /// <summary>
        /// アプリケーションのルートディレクトリの絶対パス
        /// </summary>
        private static string documentRootDirectory;

        /// <summary>
        /// データを格納した、アプリケーションの外にある操作可能ルートディレクトリの絶対パス
        /// </summary>
        private static string externalDocumentRootDirectory;

        /// <summary>
        /// 外部ドキュメントルートの絶対パスを／で終わる解釈をしてURL変換したもの
        /// </summary>
        private static string externalDocumentRootURLHeader;

        /// <summary>
        /// 静的メンバを初期化する
        /// </summary>
        static FileLayout()
        {
            // The data root starts at a fixed built-in path and keeps it unless customize.xml or
            // SetDataDirectory replaces it.
            dataRootDirectory = Customize.DataRoot;
            documentRootDirectory = null;   // Webアプリである間はnullにしておく
            externalDocumentRootDirectory = null;   // Webアプリである間にNOTHROWで初期化されるべき
            // This field is only ever set from customize.xml or by SetDataDirectory, so without
            // either of them ExternalDocumentRootURLHeader returns null.
            externalDocumentRootURLHeader = null;       // 辻褄合わせの初期化

            try
            {
                // AppDomainAppPath gives the physical root folder of the running ASP.NET
                // application, and the external document root defaults to that same folder.
                documentRootDirectory = System.Web.HttpRuntime.AppDomainAppPath;
                externalDocumentRootDirectory = documentRootDirectory;
            }
            catch (Exception)
            {
                // When reading the application path throws, the constructor stops here with the
                // built-in data root and both document roots still null, and customize.xml is
                // never looked for.
                return;
            }
            // Outside a web application the path is null instead: the defaults stay in the same way.
            if (documentRootDirectory == null)
            {
                return;
            }

            // The first candidate is customize.xml directly in the application root.
            string customizeFileName = System.IO.Path.Combine(documentRootDirectory, "customize.xml");
            if (!System.IO.File.Exists(customizeFileName))
            {
                // カスタマイズファイルが存在する場所を相対指定で探す
                string parentDirOfDcoumentRootDir = System.IO.Path.GetDirectoryName(documentRootDirectory);
                // Example: for an application root of C:\site\app\, GetDirectoryName returns
                // C:\site\app itself, because the part after the last separator is empty.
                // Stripping the trailing separator first gives C:\site\app, whose directory name
                // is the real parent, C:\site.
                if (documentRootDirectory.EndsWith("" + System.IO.Path.DirectorySeparatorChar) ||
                    documentRootDirectory.EndsWith("" + System.IO.Path.AltDirectorySeparatorChar))
                {
                    parentDirOfDcoumentRootDir = System.IO.Path.GetDirectoryName(documentRootDirectory.Substring(0, documentRootDirectory.Length - 1));
                }


                // An empty parent ends the search and keeps the defaults.
                if (parentDirOfDcoumentRootDir == String.Empty)
                {
                    return;
                }

                // The second and last candidate is customize.xml in the parent folder. No higher
                // folder is tried, and if neither file exists the defaults stand.
                customizeFileName = System.IO.Path.Combine(parentDirOfDcoumentRootDir, "customize.xml");
                if (!System.IO.File.Exists(customizeFileName))
                {
                    return;
                }
            }


            // カスタマイズファイルがあったら読み込む
            XmlDocument doc = new XmlDocument();
            // A file that exists but is not well-formed XML makes Load throw, and because this
            // runs inside a static constructor the whole type then fails to initialize.
            doc.Load(customizeFileName);

            // Elements are matched by local name and the customize namespace together, so an
            // element without that namespace is ignored, and when several match only the first is
            // used.
            XmlNodeList dataRootDirectoryNodes = doc.GetElementsByTagName("dataDirectory", "http://www.magsite-vendor.example/ns/magsite1/customize");
            if (dataRootDirectoryNodes.Count > 0)
            {
                // InnerText is used exactly as written, with no trimming and no check that the
                // folder exists; the DataRootDirectory getter creates the folder later.
                dataRootDirectory = dataRootDirectoryNodes[0].InnerText;
            }

            // 指定されていたら、外部ドキュメントルートを初期化する
            XmlNodeList externalDocumentRootNodes = doc.GetElementsByTagName("externalDocumentRootDirectory", "http://www.magsite-vendor.example/ns/magsite1/customize");
            if (externalDocumentRootNodes.Count > 0)
            {
                // Setting this moves attachments, resize caches and text images out of the
                // application folder to the given path.
                externalDocumentRootDirectory = externalDocumentRootNodes[0].InnerText;
            }

            // 外部ドキュメントルートのURLヘッダー
            XmlNodeList externalDocumentRootURLHeaderNodes = doc.GetElementsByTagName("externalDocumentRootURLHeader", "http://www.magsite-vendor.example/ns/magsite1/customize");
            if (externalDocumentRootURLHeaderNodes.Count > 0)
            {
                // The URL header is stored as plain text and is never compared with the external
                // document root path.
                externalDocumentRootURLHeader = externalDocumentRootURLHeaderNodes[0].InnerText;
            }
        }

        /// <summary>
        /// CreateDirectoryが低速なので、ディレクトリ不存在時のみ作成を実行するメソッド。
        /// </summary>
        /// <param name="path">作りたいパス</param>
        private static void fastCreateDirectory(string path)
        {
            // Directory.CreateDirectory also creates any missing parent folders, so one call can
            // build a whole chain, such as an absent data root plus its subfolder.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        /// <summary>
        /// データを格納したルートディレクトリの絶対パスの取得（必要なら作成する）
        /// </summary>
        public static string DataRootDirectory
        {
            get
            {
                // Every read of this property checks for the data root and creates it if needed,
                // so each helper that builds paths from it can assume the root exists.
                fastCreateDirectory(dataRootDirectory);
                return dataRootDirectory;
            }
        }

        /// <summary>
        /// データを格納した、アプリケーションの外にある操作可能ルートディレクトリの絶対パスの取得（必要なら作成する）
        /// </summary>
        public static string ExternalDocumentRootDirectory
        {
            get
            {
                // Works the same lazy way as DataRootDirectory; in a web application without an
                // override this is the application root itself, which already exists.
                fastCreateDirectory(externalDocumentRootDirectory);
                return externalDocumentRootDirectory;
            }
        }

        /// <summary>
        /// 外部ドキュメントルートの絶対パスを／で終わる解釈をしてURL変換したもの
        /// </summary>
        public static string ExternalDocumentRootURLHeader
        {
            get
            {
                // Unlike the two directory properties, this returns the stored text only and never
                // touches the file system.
                return externalDocumentRootURLHeader;
            }
        }

        //////////////////////////////////////////////////////////////////////////////
        //
        //  初期状態、起動前に設定できるもの
        //
        //////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// データディレクトリを設定し、その下にドキュメントルートと外部ドキュメントルートを置く
        /// </summary>
        /// <param name="directory">データディレクトリ</param>
        public static void SetDataDirectory(string directory)
        {
            // Reading any static member first runs the static constructor, so values from
            // customize.xml are already loaded when this runs and are overwritten here.
            dataRootDirectory = directory;
            // Example: SetDataDirectory(@"D:\data") gives the document root D:\data\doc and the
            // external root D:\data\ext. Nothing is created here; each folder appears when a
            // getter first uses it.
            documentRootDirectory = System.IO.Path.Combine(directory, "doc");
            externalDocumentRootDirectory = System.IO.Path.Combine(directory, "ext");
            // The URL header gets a fixed value whatever directory is passed in.
            externalDocumentRootURLHeader = "/abc/";
        }


        //////////////////////////////////////////////////////////////////////////////
        //
        //  ルート以下ディレクトリ名の取得
        //
        //////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// サイトのアクセスカウンターが置かれるディレクトリの相対パスを返す
        /// </summary>
        /// <returns>サイトのアクセスカウンターが置かれるディレクトリの相対パス</returns>
        private static string getCounterDirectory()
        {
            // Each call re-checks both the data root and this subfolder, so a folder deleted while
            // the site runs is recreated on the next request.
            string counterDirectory = System.IO.Path.Combine(DataRootDirectory, counterDirectoryName);
            fastCreateDirectory(counterDirectory);
            return counterDirectory;
        }

        /// <summary>
        /// 記事のアクセスカウントのランキング情報ファイルが置かれるディレクトリの相対パス
        /// </summary>
        /// <returns>記事のアクセスカウントのランキング情報ファイルが置かれるディレクトリの相対パス</returns>
        private static string getContentAccessRankingDirectory()
        {
            // The dated and total ranking files for articles share this one folder.
            String contentAccessRankingDirectory = System.IO.Path.Combine(DataRootDirectory, contentAccessRankingDirectoryName);
            fastCreateDirectory(contentAccessRankingDirectory);
            return contentAccessRankingDirectory;
        }

        /// <summary>
        /// キーワードのアクセスカウントのランキング情報ファイルが置かれるディレクトリの相対パス
        /// </summary>
        /// <returns>キーワードのアクセスカウントのランキング情報ファイルが置かれるディレクトリの相対パス</returns>
        private static string getKeywordAccessRankingDirectory()
        {
            // Keyword rankings use a folder separate from article rankings, so the two *.acc
            // wildcards never see each other's files.
            String keywordAccessRankingDirectory = System.IO.Path.Combine(DataRootDirectory, keywordAccessRankingDirectoryName);
            fastCreateDirectory(keywordAccessRankingDirectory);
            return keywordAccessRankingDirectory;
        }


        /// <summary>
        /// コンテントのファイルが置かれるディレクトリの相対パスを返す
        /// </summary>
        /// <returns>コンテントのファイルが置かれるディレクトリの相対パス</returns>
        private static string getContentDirectory()
        {
            // Holds published articles only; drafts go to the sibling folder from
            // getDraftContentDirectory.
            String contentDirectory = System.IO.Path.Combine(DataRootDirectory, contentDirectoryName);
            fastCreateDirectory(contentDirectory);
            return contentDirectory;
        }

        /// <summary>
        /// 下書きコンテントのファイルが置かれるディレクトリの相対パスを返す
        /// </summary>
        /// <returns>下書きコンテントのファイルが置かれるディレクトリの相対パス</returns>
        private static string getDraftContentDirectory()
        {
            // Drafts use the same file-name format as published articles and differ only by this
            // folder.
            String draftContentDirectory = System.IO.Path.Combine(DataRootDirectory, draftContentDirectoryName);
            fastCreateDirectory(draftContentDirectory);
            return draftContentDirectory;
        }

        /// <summary>
        /// システムメッセージのファイルが置かれるディレクトリの相対パスを返す
        /// </summary>
        /// <returns>システムメッセージのファイルが置かれるディレクトリの相対パス</returns>
        private static string getSystemMessageDirectory()
        {
            // System message files are stored flat in this one folder, with no per-keyword
            // subfolders.
            String systemMessageDirectory = System.IO.Path.Combine(DataRootDirectory, systemMessageDirectoryName);
            fastCreateDirectory(systemMessageDirectory);
            return systemMessageDirectory;
        }

        /// <summary>
        /// リンク情報のファイルが置かれるディレクトリの相対パスを返す
        /// </summary>
        /// <returns>リンク情報のファイルが置かれるディレクトリの相対パス</returns>
        private static string getKeywordLinkDirectory()
        {
            // Holds one link file per keyword, named by GetKeywordLinkFileName.
            String keywordLinkDirectory = System.IO.Path.Combine(DataRootDirectory, keywordLinkDirectoryName);
            fastCreateDirectory(keywordLinkDirectory);
            return keywordLinkDirectory;
        }

        /// <summary>
        /// セクション定義のファイルが置かれるディレクトリの相対パスを返す
        /// </summary>
        /// <returns>セクション定義のファイルが置かれるディレクトリの相対パス</returns>
        private static string getSectionDefDirectory()
        {
            // Holds one section definition file per keyword, listed by GetSectionDefSearchMask.
            String sectionDefDirectory = System.IO.Path.Combine(DataRootDirectory, sectionDefDirectoryName);
            fastCreateDirectory(sectionDefDirectory);
            return sectionDefDirectory;
        }

        /// <summary>
        /// 認証のファイルが置かれるディレクトリの相対パスを返す
        /// </summary>
        /// <returns>認証のファイルが置かれるディレクトリの相対パス</returns>
        private static string getAuthDirectory()
        {
            // Holds the authentication master file whose name GetAuthMasterFileName returns.
            String authDirectory = System.IO.Path.Combine(DataRootDirectory, authDirectoryName);
            fastCreateDirectory(authDirectory);
            return authDirectory;
        }
        
        /// <summary>
        /// itemIDで指定された項目に対応する添付ファイル用の「フォルダ名」を返す
        /// ただし、このメソッドでは項目のディレクトリの作成は行わない
        /// </summary>
        /// <param name="itemID">項目を表すItemID</param>
        /// <returns>添付ファイル用の「フォルダ名」</returns>
        public static string GetAttachedDirectoryNameWithoutMkDir(ItemID itemID)
        {
            // 親ディレクトリは作成しておく
            String attachDirectoryRoot = System.IO.Path.Combine(ExternalDocumentRootDirectory, attachDirectoryName);
            // Only the shared attach folder is created here; the per-item folder is left absent,
            // so callers can test for it or move it.
            fastCreateDirectory(attachDirectoryRoot);

            // Example: an item ID maps to <external root>\attach\<ID>.
            String itemDirectory = System.IO.Path.Combine(attachDirectoryRoot, itemID.ID);
            return itemDirectory;
        }

        /// <summary>
        /// itemIDで指定された項目に対応するバックアップ添付ファイル用の「フォルダ名」を返す
        /// ただし、このメソッドでは項目のディレクトリの作成は行わない
        /// </summary>
        /// <param name="itemID">項目を表すItemID</param>
        /// <returns>バックアップ添付ファイル用の「フォルダ名」</returns>
        public static string GetAttachedDirectoryNameForBackupWithoutMkDir(ItemID itemID)
        {
            // The suffix is added to the folder name rather than as a new path segment, so the
            // backup is a sibling folder, attach\<ID>.bak, inside the same attach folder.
            return GetAttachedDirectoryNameWithoutMkDir(itemID) + ".bak";
        }


        /// <summary>
        /// itemIDで指定された項目に対応する添付ファイル用の「フォルダ名」を返す
        /// </summary>
        /// <param name="itemID">項目を表すItemID</param>
        /// <returns>添付ファイル用の「フォルダ名」</returns>
        private static string getAttachDirectory(ItemID itemID)
        {
            String attachDirectory = GetAttachedDirectoryNameWithoutMkDir(itemID);
            // This private variant creates the per-item folder, so a path from GetAttachedFileName
            // always has its folder in place.
            fastCreateDirectory(attachDirectory);
            return attachDirectory;
        }

        /// <summary>
        /// リサイズ済みのキャッシュデータのファイルが置かれるディレクトリの相対パスを返す
        /// </summary>
        /// <param name="itemID">キャッシュしたいファイルがアップロードされた項目のID</param>
        /// <returns>リサイズ済みのキャッシュデータのファイルが置かれるディレクトリの相対パス</returns>
        public static string GetResizeCacheDirectoryNameWithoutMkDir(ItemID itemID)
        {
            // 親ディレクトリは作成しておく
            String resizeCacheRoot = System.IO.Path.Combine(ExternalDocumentRootDirectory, resizeCacheDirectoryName);
            // Follows the attachment pattern: the shared resize folder is created and the per-item
            // folder is not.
            fastCreateDirectory(resizeCacheRoot);

            String itemDirectory = System.IO.Path.Combine(resizeCacheRoot, itemID.ID);

            return itemDirectory;
        }

        /// <summary>
        /// バックアップしたリサイズ済みのキャッシュデータのファイルが置かれるディレクトリの相対パスを返す
        /// </summary>
        /// <param name="itemID">キャッシュしたいファイルがアップロードされた項目のID</param>
        /// <returns>バックアップしたリサイズ済みのキャッシュデータのファイルが置かれるディレクトリの相対パス</returns>
        public static string GetResizeCacheDirectoryNameForBackupWithoutMkDir(ItemID itemID)
        {
            // Gives a sibling folder, resize\<ID>.bak, beside the live cache folder.
            return GetResizeCacheDirectoryNameWithoutMkDir(itemID) + ".bak";
        }

        /// <summary>
        /// リサイズ済みのキャッシュデータのファイルが置かれるディレクトリの相対パスを返す
        /// </summary>
        /// <param name="itemID">キャッシュしたいファイルがアップロードされた項目のID</param>
        /// <param name="pixelWidth">リサイズ後の横幅</param>
        /// <returns>リサイズ済みのキャッシュデータのファイルが置かれるディレクトリの相対パス</returns>
        private static string getResizeCacheDirectory(ItemID itemID, int pixelWidth)
        {
            String itemDirectory = GetResizeCacheDirectoryNameWithoutMkDir(itemID);
            // The item folder is created before the width folder beneath it.
            fastCreateDirectory(itemDirectory);

            // Each resized width gets its own subfolder, so the same file cached at two widths
            // never collides; for example, width 320 gives resize\<ID>\320.
            String itemWidthDirectory = System.IO.Path.Combine(itemDirectory, pixelWidth.ToString());
            fastCreateDirectory(itemWidthDirectory);

            return itemWidthDirectory;
        }

        /// <summary>
        /// itemIDで指定された項目に対応するトラックバック情報のファイルが置かれるディレクトリの相対パスを返す
        /// ただし、このメソッドでは項目のディレクトリの作成は行わない
        /// </summary>
        /// <param name="itemID">項目を表すItemID</param>
        /// <returns>トラックバック情報のファイルが置かれるディレクトリの相対パス</returns>
        public static string GetTrackBackDirectoryNameWithoutMkDir(ItemID itemID)
        {
            // Trackbacks are data files, so unlike attachments this root sits under the data root,
            // not under the external document root.
            String trackBackRoot = System.IO.Path.Combine(DataRootDirectory, trackBackDirectoryName);
            fastCreateDirectory(trackBackRoot);

            String trackBackDirectory = System.IO.Path.Combine(trackBackRoot, itemID.ID);

            return trackBackDirectory;
        }

        /// <summary>
        /// itemIDで指定された項目に対応するトラックバック情報のファイルが置かれるディレクトリの相対パスを返す
        /// </summary>
        /// <param name="itemID">項目を表すItemID</param>
        /// <returns>トラックバック情報のファイルが置かれるディレクトリの相対パス</returns>
        private static string getTrackBackDirectory(ItemID itemID)
        {
            String trackBackDirectory = GetTrackBackDirectoryNameWithoutMkDir(itemID);
            // Creates the per-item folder that GetTrackBackDirectoryNameWithoutMkDir leaves
            // absent.
            fastCreateDirectory(trackBackDirectory);

            return trackBackDirectory;
        }

        /// <summary>
        /// 文字テキスト用画像ファイルが置かれるディレクトリの相対パスを返す
        /// </summary>
        /// <returns>文字テキスト用画像ファイルが置かれるディレクトリの相対パス</returns>
        private static string getTextDirectory()
        {
            // Text images live under the external document root, next to attachments and resize
            // caches.
            String textDirectory = System.IO.Path.Combine(ExternalDocumentRootDirectory, bitmapTextDirectoryName);
            fastCreateDirectory(textDirectory);
            return textDirectory;
        }

        /// <summary>
        /// Category files sit in their own folder under the data root and, like the other folders,
        /// it is created on first use.
        /// </summary>
        private static string getCategoryDirectory()
        {
            String categoryDirectory = System.IO.Path.Combine(DataRootDirectory, categoryDirectoryName);
            fastCreateDirectory(categoryDirectory);
            return categoryDirectory;
        }


        //////////////////////////////////////////////////////////////////////////////
        //
        //  実際のファイル名の取得
        //
        //////////////////////////////////////////////////////////////////////////////

        /// <summary>
        /// counter1234.txt形式のファイル名の取得
        /// </summary>
        /// <param name="day">「１２３４」の部分の日付</param>
        /// <returns>counter1234.txt形式のファイル名</returns>
        public static string GetOneDayCounterFileName(DateTime day)
        {
            // The quoted parts of the format are literal text, so a day becomes counter followed
            // by its eight-digit yyyyMMdd value and .txt. That is one file per calendar day, and
            // any time of day on the argument is ignored.
            return System.IO.Path.Combine(getCounterDirectory(), day.ToString("'counter'yyyyMMdd'.txt'"));
        }

        /// <summary>
        /// 記事全体のトータルカウンタファイルのファイル名の取得
        /// </summary>
        /// <returns>記事全体のトータルカウンタファイルのファイル名</returns>
        public static string GetTotalCounterFileName()
        {
            // The all-time total sits in the same counter folder as the daily files, under a fixed
            // name.
            return System.IO.Path.Combine(getCounterDirectory(), totalCounterFileName);
        }

        /// <summary>
        /// 記事のアクセスカウントのランキングのワイルドカードを返す
        /// </summary>
        /// <returns>記事のアクセスカウントのランキングのファイル名のワイルドカード</returns>
        public static string GetContentAccessRankingWildCard()
        {
            // The *.acc pattern matches both the dated files and the total_ files in this folder,
            // so a listing made with it includes the totals.
            return System.IO.Path.Combine(getContentAccessRankingDirectory(), "*.acc");
        }

        /// <summary>
        /// 20040222111111_KW-197911.acc形式のファイル名の取得（記事のアクセスカウントのランキング情報ファイル用）
        /// </summary>
        /// <param name="keyword">アクセス対象のキーワード</param>
        /// <param name="targetDay">アクセス集計日</param>
        /// <returns>20040222111111_KW-197911.acc形式のファイル名</returns>
        public static string GetContentAccessRankingFileName(FullKeyword keyword, DateTime targetDay)
        {
            // The name is targetDay in the 14-digit yyyyMMddHHmmss pattern, then an underscore and
            // the encoded keyword. Any time part is kept, so two values on the same day with
            // different times give different files.
            return System.IO.Path.Combine(getContentAccessRankingDirectory(), targetDay.ToString(TrackBackFileNameDateTimeFormat)
                                                                            + '_' + keyword.EncodedKeyword + ".acc");
        }

        /// <summary>
        /// total_KW-197911.acc形式のファイル名の取得（記事のアクセスカウントのランキング情報ファイル用）
        /// </summary>
        /// <param name="keyword">アクセス集計対象のキーワード</param>
        /// <returns>total_KW-197911.acc形式のファイル名</returns>
        public static string GetContentAccessTotalRankingFileName(FullKeyword keyword)
        {
            // There is one total file per keyword, told apart from the dated files only by its
            // total_ prefix.
            return System.IO.Path.Combine(getContentAccessRankingDirectory(), "total_" + keyword.EncodedKeyword + ".acc");
        }

        /// <summary>
        /// キーワードのアクセスカウントのランキングのワイルドカードを返す
        /// </summary>
        /// <returns>キーワードのアクセスカウントのランキングのファイル名のワイルドカード</returns>
        public static string GetKeywordAccessRankingWildCard()
        {
            // Matches dated and total_ files alike, as the article wildcard does, but in the
            // keyword ranking folder.
            return System.IO.Path.Combine(getKeywordAccessRankingDirectory(), "*.acc");
        }

        /// <summary>
        /// 20040222111111_KW-197911.acc形式のファイル名の取得（キーワードのアクセスカウントのランキング情報ファイル用）
        /// </summary>
        /// <param name="keyword">アクセス対象のキーワード</param>
        /// <param name="targetDay">アクセス集計日</param>
        /// <returns>20040222111111_KW-197911.acc形式のファイル名</returns>
        public static string GetKeywordAccessRankingFileName(FullKeyword keyword, DateTime targetDay)
        {
            // Uses the same naming as GetContentAccessRankingFileName, but in the keyword ranking
            // folder.
            return System.IO.Path.Combine(getKeywordAccessRankingDirectory(), targetDay.ToString(TrackBackFileNameDateTimeFormat)
                                                                            + '_' + keyword.EncodedKeyword + ".acc");
        }

        /// <summary>
        /// total_KW-197911.acc形式のファイル名の取得（キーワードのアクセスカウントのランキング情報ファイル用）
        /// </summary>
        /// <param name="keyword">アクセス集計対象のキーワード</param>
        /// <returns>total_KW-197911.acc形式のファイル名</returns>
        public static string GetKeywordAccessTotalRankingFileName(FullKeyword keyword)
        {
            return System.IO.Path.Combine(getKeywordAccessRankingDirectory(), "total_" + keyword.EncodedKeyword + ".acc");
        }

        /// <summary>
        /// 20011029000000_keyword.xmlcol形式のファイル名の取得（コンテントファイルおよび下書きファイル用）
        /// </summary>
        /// <param name="contentItemID">コンテントのItem ID</param>
        /// <param name="keyword">コンテントに対するキーワード</param>
        /// <returns>20011029000000_keyword.xmlcol形式のファイル名</returns>
        public static string GetContentFileName(ItemID contentItemID, FullKeyword keyword)
        {
            StringBuilder name = new StringBuilder();
            // The name is the item ID, an underscore, the encoded keyword and the .xmlcol
            // extension.
            name.Append(contentItemID.ID);
            name.Append('_');

            name.Append(keyword.EncodedKeyword);
            name.Append(".xmlcol");
            // The folder depends on the item ID alone: the draft folder when IsDraftItemID is
            // true, otherwise the content folder. This lets one name format serve both kinds.
            return System.IO.Path.Combine(contentItemID.IsDraftItemID() ? getDraftContentDirectory() : getContentDirectory(), name.ToString());
        }


        /// <summary>
        /// コンテントファイルに対してDir.のFilesプロパティで使用するファイル検索パス
        /// </summary>
        /// <returns>コンテントの一覧を参照するのに使う検索パス</returns>
        public static string GetContentSearchMask()
        {
            // The fourteen ? wildcards stand for the part before the underscore, the width of the
            // yyyyMMddHHmmss pattern. Only the published-content folder is searched, never the
            // drafts.
            return System.IO.Path.Combine(getContentDirectory(), "??????????????_*.xmlcol");
        }

        /// <summary>
        /// 下書きファイルに対してDir.のFilesプロパティで使用するファイル検索パス
        /// </summary>
        /// <returns>下書きの一覧を参照するのに使う検索パス</returns>
        public static string GetDraftContentSearchMask()
        {
            // Uses the same pattern as GetContentSearchMask, but in the draft folder.
            return System.IO.Path.Combine(getDraftContentDirectory(), "??????????????_*.xmlcol");
        }

        /// <summary>
        /// 特定のキーワードが指定された下書きファイルに対してDir.のFilesプロパティで使用するファイル検索パス
        /// </summary>
        /// <param name="keyword">下書きに対して関連付いているキーワード</param>
        /// <returns>下書きの一覧を参照するのに使う検索パス</returns>
        public static string GetDraftContentSearchMask(FullKeyword keyword)
        {
            // Fixes the keyword part, so only drafts filed under that one keyword match.
            return System.IO.Path.Combine(getDraftContentDirectory(), "??????????????_" + keyword.EncodedKeyword + ".xmlcol");
        }

        /// <summary>
        /// システムメッセージのファイル名の取得
        /// </summary>
        /// <param name="systemMessageItemID">システムメッセージのItem ID</param>
        /// <param name="keyword">システムメッセージが投稿されるメインの入口URL上のキーワード</param>
        /// <returns>20011029000000.xmlnews形式のファイル名</returns>
        public static string GetSystemMessageFileName(ItemID systemMessageItemID, FullKeyword keyword)
        {
            return System.IO.Path.Combine(getSystemMessageDirectory(), systemMessageItemID.ID + ".xmlnews");
        }

        /// <summary>
        /// システムメッセージファイルに対してファイル検索パスの取得
        /// </summary>
        /// <returns>例としては、"c:\MagSiteData\sysmsg\??????????????.xmlnews"のようなファイル検索パス</returns>
        public static string GetSystemMessageSearchMask()
        {
            // Matches fourteen-character names with the .xmlnews extension in the system message
            // folder.
            return System.IO.Path.Combine(getSystemMessageDirectory(), "??????????????.xmlnews");
        }

        /// <summary>
        /// キーワードに対するリンク情報のファイル名の取得
        /// </summary>
        /// <param name="keyword">リンク情報を保持したキーワード</param>
        /// <returns>Default.xml形式のファイル名</returns>
        public static string GetKeywordLinkFileName(FullKeyword keyword)
        {
            // The no-keyword case has no link file, so callers must check IsNoKeyword first or
            // handle the ApplicationException thrown here.
            if (keyword.IsNoKeyword())
            {
                throw new ApplicationException("キーワード無しに対応するリンク情報ファイルのファイル名はありません。");
            }

            // There is one .xml file per encoded keyword.
            return System.IO.Path.Combine(getKeywordLinkDirectory(), keyword.EncodedKeyword + ".xml");
        }

        /// <summary>
        /// キーワードに対するセクション定義のファイル名の取得
        /// </summary>
        /// <param name="keyword">セクション定義を保持したキーワード</param>
        /// <returns>Default.xml形式のファイル名</returns>
        public static string GetSectionDefFileName(FullKeyword keyword)
        {
            // Follows the same rule as GetKeywordLinkFileName: the no-keyword case throws instead
            // of returning a path.
            if (keyword.IsNoKeyword())
            {
                throw new ApplicationException("キーワード無しに対応するセクション定義ファイルのファイル名はありません。");
            }

            return System.IO.Path.Combine(getSectionDefDirectory(), keyword.EncodedKeyword + ".xml");
        }

        /// <summary>
        /// セクション定義ファイルに対してファイル検索パスの取得
        /// </summary>
        /// <returns>例えば以下の様なファイル検索パス
        /// c:\MagSiteData\def\*.xml</returns>
        public static string GetSectionDefSearchMask()
        {
            // Lists every section definition file, one per keyword as named by
            // GetSectionDefFileName.
            return System.IO.Path.Combine(getSectionDefDirectory(), "*.xml");
        }

        /// <summary>
        /// itemIDで指定された項目に対応する添付ファイルのフルパス名を返す
        /// </summary>
        /// <param name="itemID">項目を表すItemID</param>
        /// <param name="filename">添付ファイルのファイル名</param>
        /// <returns>添付ファイルを指定するためのフルパス名</returns>
        public static string GetAttachedFileName(ItemID itemID, string filename)
        {
            // The attachment name goes through KeywordFileNameEncoder.Encode, so the file on disk
            // carries the encoded form, and later reads must use this method to find it again.
            // Calling it also creates the item's attach folder.
            return System.IO.Path.Combine(getAttachDirectory(itemID), KeywordFileNameEncoder.Encode(filename));
        }

        /// <summary>
        /// itemIDで指定された項目に対応するリサイズ済みのキャッシュデータのファイルのフルパス名を返す
        /// </summary>
        /// <param name="itemID">キャッシュしたいファイルがアップロードをされた項目を表すItemID</param>
        /// <param name="filename">キャッシュしたいファイルのファイル名</param>
        /// <param name="pixelWidth">幅のピクセル数</param>
        /// <returns>リサイズ済みのキャッシュデータのファイルを指定するためのフルパス名</returns>
        public static string GetResizeCacheFileName(ItemID itemID, int pixelWidth, string filename)
        {
            // Builds resize\<ID>\<width>\<encoded name> under the external root and creates both
            // folder levels on the way.
            return System.IO.Path.Combine(getResizeCacheDirectory(itemID, pixelWidth), KeywordFileNameEncoder.Encode(filename));
        }

        /// <summary>
        /// 認証マスターファイルの名前を取得する
        /// </summary>
        /// <returns>認証マスターのファイル名</returns>
        public static string GetAuthMasterFileName()
        {
            // The master file has a fixed name inside the auth folder.
            return Path.Combine(getAuthDirectory(), masterFileName);
        }

        /// <summary>
        /// テキストを使用したPNG形式の画像ファイルの名前を取得する
        /// </summary>
        /// <param name="text">画像ファイルにしたいテキスト</param>
        /// <returns>テキストを使用したPNG形式の画像ファイルの名前</returns>
        public static String GetBitmapTextFilenamePng(String text)
        {
            // The name comes from BitmapText.EncodeText, so a given text always maps to the same
            // image file; the PNG and GIF versions differ only in extension.
            return Path.Combine(getTextDirectory(), BitmapText.EncodeText(text) + ".png");
        }

        /// <summary>
        /// テキストを使用したGIF形式の画像ファイルの名前を取得する
        /// </summary>
        /// <param name="text">画像ファイルにしたいテキスト</param>
        /// <returns>テキストを使用したGIF形式の画像ファイルの名前</returns>
        public static String GetBitmapTextFilenameGif(String text)
        {
            // Uses the same encoded base name as GetBitmapTextFilenamePng, with a .gif extension.
            return Path.Combine(getTextDirectory(), BitmapText.EncodeText(text) + ".gif");
        }

        /// <summary>
        /// itemIDで指定された項目に対応するトラックバック情報のファイルのフルパス名を返す
        /// </summary>
        /// <param name="itemID">項目を表すItemID</param>
        /// <param name="targetDateTime">トラックバックを受けた日時</param>
        /// <returns>トラックバック情報のファイルを指定するためのフルパス名</returns>
        public static string GetRecievedTrackBackFileName(ItemID itemID, DateTime targetDateTime)
        {
            // The 14-digit timestamp is the whole file name, which gives one file per received
            // second. Two trackbacks for the same item within one second therefore map to the same
            // path.
            return System.IO.Path.Combine(getTrackBackDirectory(itemID), targetDateTime.ToString(TrackBackFileNameDateTimeFormat) + ".xml");
        }

        /// <summary>
        /// itemIDで指定された項目に対応するトラックバック情報のファイルを検索すためのフルパス名（つまり、ワイルドカードはファイル名部分で使うことになる）を返す
        /// </summary>
        /// <param name="itemID">項目を表すItemID</param>
        /// <returns>トラックバック情報のファイルを指定するためのフルパス名</returns>
        public static string GetRecievedTrackBackSearchMask(ItemID itemID)
        {
            // Uses the no-mkdir folder, so a search never creates an empty trackback folder for an
            // item that has none, and the folder being searched may not exist.
            return System.IO.Path.Combine(GetTrackBackDirectoryNameWithoutMkDir(itemID), "??????????????.xml");
        }

        /// <summary>
        /// カテゴリのファイルのファイル名の取得
        /// </summary>
        /// <param name="categoryName">カテゴリ</param>
        /// <returns>カテゴリのファイルのファイル名</returns>
        public static string GetCategoryFileName(String categoryName)
        {
            // Category names are encoded with KeywordFileNameEncoder.Encode before .xml is added,
            // in the same way as attachment names.
            return Path.Combine(getCategoryDirectory(), KeywordFileNameEncoder.Encode(categoryName) + ".xml");
        }

        /// <summary>
        /// robots.txtのファイル名を取得する
        /// </summary>
        /// <returns>robots.txtのファイル名</returns>
        /// <remarks>特殊な扱いはしないで、ドキュメントルート直下にrobots.txtをおきましょう</remarks>
        public static string GetRobotsTxtFileName()
        {
            // Reads the field directly, so unlike the other getters nothing is created. The root
            // is the application folder, or doc under the folder given to SetDataDirectory.
            return System.IO.Path.Combine(documentRootDirectory, "robots.txt");
        }
    }
}
