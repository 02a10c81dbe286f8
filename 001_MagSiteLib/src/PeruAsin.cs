/*
 * Fetches an item's XML document by code and caches successful answers per code for one hour. On a
 * miss, or when the cached copy is an hour old, PeruAsinItemCache calls the supplied
 * GetPeruAsinDocument delegate and wraps the result with the fetch time. It stores the result only
 * when it has no ErrorMsg element, so failures are fetched again on every call. QueryPeruAsin
 * offers the pieces a delegate can use: building the query URI and loading XML over HTTP.
 */
using System;
using System.Xml;
using System.IO;
using System.Net;
using System.Collections;

namespace MagSiteLib
{
	/// <summary>
	/// Peruポータルからアクセスしたドキュメントを保持するクラス。こわれているかどうかと、それをいつアクセスしたのかを含める。
	/// </summary>
	public class PeruAsinItem
	{
		public readonly XmlDocument PeruDocument; // アイテムの情報
		public readonly DateTime RecievedDateTime; // アイテムを取得した時刻

		// このドキュメントが正当かどうか
		public bool IsError
		{
			get
			{
                // An ErrorMsg element anywhere in the document counts as an error.
                return PeruDocument.GetElementsByTagName( "ErrorMsg" ).Count > 0;
			}
		}

		// エラー項目を取り出す
		public string ErrorMessage
		{
			get
			{
				XmlNodeList list = PeruDocument.GetElementsByTagName( "ErrorMsg" );
				// Returns the text of the first ErrorMsg element, or an empty string when there is
				// none.
				if ( list.Count <= 0 ) return "";
				return list[0].InnerText;
			}
		}

        // 構築（直接使ってはいけない、安全ではないかも）
        public PeruAsinItem(XmlDocument peruDocument, DateTime recievedDateTime)
        {
            PeruDocument = peruDocument;
            RecievedDateTime = recievedDateTime;
        }
	}

	/// <summary>
	/// Peruポータルへ、アイテム情報を要求し、キャッシュもやるクラス
	/// </summary>
	public class PeruAsinItemCache
	{
        // 現在キャシュが持っている項目
        Hashtable cache = new Hashtable(); // key = peruAsinCode, value = PeruAsinItem

		private readonly GetPeruAsinDocument getPeruAsinDocument;

        // peru code に対応するアイテムを探し、あったものを返す
        // ただし、もしその時刻が1時間以上前に取得されていたものならあらためて取ってくる
        public PeruAsinItem GetAsinItem(string peruAsinCode, DateTime now)
        {
            // いったんキャッシュを探す
            PeruAsinItem cached = (PeruAsinItem)cache[peruAsinCode];
            if (cached != null)
            {
                // With now supplied by the caller, an entry fetched at 10:00 is served until just
                // before 11:00 and fetched again from 11:00 on.
                if (cached.RecievedDateTime.AddHours(1) > now) // 1時間以上経っていない
                {
                    return cached; // お客様に提供
                }
            }
            // 見つからなかったので Peru から取ってくる。
			PeruAsinItem fetched = new PeruAsinItem( getPeruAsinDocument(peruAsinCode), now );
			// エラーでないことが確定していればキャッシュする
            if (!fetched.IsError)
            {
                cache[peruAsinCode] = fetched;
            }
            return fetched; // お客様に提供
        }

		// 構築
		public PeruAsinItemCache( GetPeruAsinDocument getPeruAsinDocument )
		{
			this.getPeruAsinDocument = getPeruAsinDocument;
		}
    }

	/// <summary>
	/// Perut Asin 本体
	/// </summary>

	public class QueryPeruAsin
	{
		/// <summary>
		/// パッシブにアクセスが確定している URI からアクセスして xml を取る
		/// </summary>
        public static XmlDocument GetByHttp(string uri)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(uri);
            // Each request closes its connection; an HTTP error status or unreadable XML throws to
            // the caller.
            req.KeepAlive = false;
            using (HttpWebResponse res = (HttpWebResponse)req.GetResponse())
            {
                XmlDocument resDoc = new XmlDocument();
                resDoc.Load(res.GetResponseStream());
                return resDoc;
            }
        }

		/// <summary>
		/// アマゾン ASIN から URI を作る
		/// </summary>
        public static string CreateUriOfQueryingPeruAsin(string peruAsinCode)
        {
            // The code is concatenated into the query string as given.
            return "http://xml.amazon.co.jp/onca/xml3?t=webservices-20&dev-t=YOUR_DEV_TOKEN&AsinSearch=" + peruAsinCode + "&type=heavy&f=xml&locale=jp";
        }
	}
}
