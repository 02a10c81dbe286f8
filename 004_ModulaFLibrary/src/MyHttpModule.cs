/*
 * An HTTP module that takes over requests for existing .modf files during ResolveRequestCache. It
 * picks a transformation from the ua parameter or the User-Agent header, builds the combined
 * interim XML, and removes modules with no element children. When the serialized document is
 * longer than DivideInvoke it splits it into pages with Divider. It then returns either the raw
 * XML, when output=xml, or the selected XSLT output with URL parameters for building page links.
 */
using System;
using System.Web;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace ModulaFLibrary {
	public class MyHttpModule : IHttpModule {
		public void Init(HttpApplication application) {
			Logger.Write("MyHttpModule.Init called");
			application.ResolveRequestCache += new EventHandler(Application_ResolveRequestCache);
		}

		public static string CreateMyUri(Uri requestUri) {
			UriBuilder ub = new UriBuilder(requestUri);
			int lastSlash = ub.Path.LastIndexOf('/');
			if (lastSlash < 0) {
				lastSlash = -1;
			}
			ub.Path = ub.Path.Substring(0, lastSlash + 1);
			ub.Query = "";

			return ub.Uri.AbsoluteUri;
		}

		public static string CreateRelativeUriWithoutFragmentIdentifier(Uri requestUri) {
			string url = requestUri.ToString();
			int question = url.IndexOf('?');
			if (question < 0) {
				question = url.Length;
			}

			int slash = url.LastIndexOf('/', question - 1);
			if (slash < 0) {
				return url;
			}

			int sharp = url.LastIndexOf('#');
			if (sharp < 0) {
				sharp = url.Length;
			}

			return url.Substring(slash + 1, sharp - slash - 1);
		}

		//****************************
		//	modul@root ： 登録されたルート以下にあるModulaFファイルを表示する
		//			.modfをアクセスすると、Interim XMLを作成して、
		//			登録されたトランスフォーメションでインターネット商品を作る機能
		//				どうやってスタイルセットを特定するか＝　デバイス情報より特定する
		//				iML、HTML、DoCoMo、　 AU-KDDI、J-PHONE、PDA

		private bool isXmlOutputMode(HttpRequest request) {
			return request["output"] == "xml";
		}

		private void outputByXml(HttpContext context, string xmlDocument) {
			Logger.Write("detected xml output mode");
			context.Response.StatusCode = 200;
			context.Response.StatusDescription = "OK";
			context.Response.ContentType = "text/xml; charset=utf-8";

			context.Response.Output.Write(xmlDocument);
		}

		/// <summary>
		/// In modules whose option is external, every child element except the interim title is
		/// removed. Text nodes stay, since "*" selects elements only. Nodes are collected first so
		/// that removing them does not disturb the enumeration.
		/// </summary>
		private void fixExternalModule(XmlDocument doc) {
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
			nsmgr.AddNamespace("it", "http://www.sellavio.co.jp/xmlns/modulaf/interim");
			nsmgr.AddNamespace(string.Empty, "http://www.w3.org/1999/xhtml");

			XmlNodeList nodeList = doc.SelectNodes("/it:modulafContent/it:module[@option='external']/*", nsmgr);
			System.Collections.ArrayList list = new System.Collections.ArrayList();
			foreach(XmlNode node in nodeList) {
				if (node.NamespaceURI != "http://www.sellavio.co.jp/xmlns/modulaf/interim" || node.LocalName != "title"){
					list.Add(node);
				}
			}
			foreach(XmlNode node in list) {
				node.ParentNode.RemoveChild(node);
			}
		}

		/// <summary>
		/// Only direct children of the root are checked. A module holding only text or nothing is
		/// removed, and the next sibling is read first because removal clears it.
		/// </summary>
		private void stripEmptyModule(XmlDocument doc) {
			XmlNode node = doc.DocumentElement.FirstChild;
			while (node != null) {
				XmlNode nextNode = node.NextSibling;
				if (node.NodeType == XmlNodeType.Element && node.NamespaceURI == "http://www.sellavio.co.jp/xmlns/modulaf/interim" && node.LocalName == "module") {
					bool hasChileNode = false;
					foreach(XmlNode child in node.ChildNodes) {
						if (child.NodeType == XmlNodeType.Element) {
							hasChileNode = true;
							break;
						}
					}
					if (!hasChileNode) {
						doc.DocumentElement.RemoveChild(node);
					}
				}
				node = nextNode;
			}
		}

		private void Application_ResolveRequestCache(object source, EventArgs e) {
			Logger.Write("MyHttpModule.Application_ResolveRequestCache called");
			HttpApplication application = (HttpApplication)source;
			HttpContext context = application.Context;
			// Other requests, and .modf paths with no file behind them, pass through to the rest
			// of the pipeline untouched.
			if (!context.Request.Path.EndsWith(".modf")) {
				Logger.Write(context.Request.Path + " is not .modf file, exit to process");
				return;
			}
			if (!System.IO.File.Exists(application.Request.PhysicalPath)) {
				Logger.Write(application.Request.PhysicalPath + " is not exist, exit to process");
				return;
			}
			// CompleteRequest skips the remaining pipeline events, so this handler must write the
			// entire response itself.
			application.CompleteRequest();

			// ua,User-Agent, という順番で調べる
			string ua = application.Request["ua"];
			if (ua == null) {
				ua = application.Request.Headers["User-Agent"];
				if (ua == null) {
					ua = "(unknown)";
				}
			}
			// Throws when no selector entry matches the user agent.
			TransformationInfo tinfo = TransfomationSelector.GetTransformationInfo(ua);

			//------
			string doc = ModuleProcessor.CreateCombinedDocument(tinfo, application.Request.PhysicalPath, application.Request);
			XmlDocument oldDoc = new XmlDocument();
			oldDoc.LoadXml(doc);
			stripEmptyModule(oldDoc);
			//------

			int order = 0;
			IXPathNavigable current;
			// The threshold compares the serialized length, markup included, while Divider
			// measures text only. With the default DivideInvoke of 3000 and DivideLength of 2000,
			// a 3500-character document is split into pages of about 2000 text characters.
			if (doc.Length > tinfo.DivideInvoke) {
				if (context.Request["mf_d"] != null) {
					// mf_d is 1-based, so it becomes a 0-based order; int.Parse throws on a
					// non-numeric value. Divide handles an order that is out of range.
					order = int.Parse(context.Request["mf_d"]) - 1;
				}
				if (tinfo.isModuleExternal) {
					// Stripping external modules before Divide keeps their removed children from
					// counting toward page size.
					fixExternalModule(oldDoc);
				}
				Divider.Divide(oldDoc, tinfo.DivideLength, order);

				if (isXmlOutputMode(application.Request)) {
					outputByXml(context, oldDoc.OuterXml);
					return;
				}

				current = oldDoc;
			}
			else {
				if (tinfo.isModuleExternal) {
					fixExternalModule(oldDoc);
				}

				if (isXmlOutputMode(application.Request)) {
					outputByXml(context, oldDoc.OuterXml);
					return;
				}
				current = oldDoc;
			}

			XslTransform transform = TransfomationSelector.GetXslTransform(tinfo);

			// ここからInterim をトランスフォーム
			Logger.Write("got a transformation");
			context.Response.StatusCode = 200;
			context.Response.StatusDescription = "OK";
			context.Response.ContentType = tinfo.ContentType;

			XsltArgumentList args = new XsltArgumentList();
			args.AddParam("hostUriPath", "", CreateMyUri(context.Request.Url));
			args.AddParam("thisUri", "", context.Request.Url.ToString());
			args.AddParam("encodedRelativeURIWithoutFragmentIdentifier", "", HttpUtility.UrlEncode(CreateRelativeUriWithoutFragmentIdentifier(context.Request.Url), System.Text.Encoding.UTF8));
			// In mf_addbase the current mf_d travels as mf_dd, which CreateCombinedDocument turns
			// back into mf_d in the return URI.
			string adbase = Util.RemoveUriParam(context.Request.Url.ToString(), "mf_d=");
			if (context.Request["mf_d"] != null) {
				adbase = Util.BuildUriBaseForTranslation(adbase, "mf_dd=") + "mf_dd=" + context.Request["mf_d"];
			}
			args.AddParam("mf_addbase", "", Util.BuildUriBaseForTranslation(adbase, "mf_ext="));
			args.AddParam("mf_dbase", "", Util.BuildUriBaseForTranslation(context.Request.Url.ToString(), "mf_d="));
			Logger.Write("hostUriPath is " + CreateMyUri(context.Request.Url));

			// Output is streamed straight to the response; the XmlUrlResolver lets the stylesheet
			// resolve external resources.
			transform.Transform(current, args, context.Response.OutputStream, new XmlUrlResolver());
		}

		public void Dispose() {
			;
		}
	}
}
