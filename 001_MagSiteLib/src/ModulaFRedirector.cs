/*
 * Redirects requests for .aspx addresses to the same address with .modf.
 */
using System;
using System.Web;
using NestedHtmlWriter;

namespace MagSiteLib {
	/// <summary>
	/// 1.1b リリース以後、拡張子が変更されたので、それのリダイレクタ
	/// </summary>
	public class ModulaFRedirector {
		public static void Redirect(HttpResponse response, HttpRequest request) {
			// 自分自身が参照される可能性も考えてちゃんとチェックすること
			string result = request.RawUrl.Replace(".aspx", ".modf");
			// The replace is case-sensitive and covers every occurrence in the raw URL, query
			// string included.
			if (result == request.RawUrl) {
				// リダイレクト失敗
				using (NhQuickDocument doc = new NhQuickDocument(response.Output, "Redirect Error", null, null, "ja-JP", NhDocumentType.XHtml10Transitional)) {
					doc.B.WriteHxText(1, "Redirect Error");
					doc.B.WritePText("拡張子.aspxのリソースのみ拡張子.modfにリダイレクトされます。");
					doc.B.WritePText(".aspxは小文字で表記されている必要があります。大文字で指定している場合は小文字に直してご使用下さい。");
					doc.B.WritePText("指定されたURL: " + request.RawUrl);
				}
				return;
			}
			// Passing true ends the response after the redirect, so no further page output runs.
			response.Redirect(result, true);
		}
	}
}
