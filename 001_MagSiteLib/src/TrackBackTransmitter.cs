/*
 * Sends one trackback ping and keeps the reply. The constructor does all the work: it posts a
 * form-encoded body of title, url, excerpt and blog name, each URL-encoded as UTF-8, to the ping
 * address, then parses the XML reply. Succeeded, ResultDocument and Message only read what the
 * constructor stored. Network and XML errors escape from the constructor.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Xml;

namespace MagSiteLib {
	public class TrackBackTransmitter {
		public bool Succeeded { get { return trackBackSucceeded; } }
		public XmlDocument ResultDocument { get { return resultDocument; } }
		public string Message {
			get {
				XmlNode messageNode = resultDocument.SelectSingleNode("/response/message");
				if (messageNode != null) {
					return messageNode.InnerText;
				} else {
					return "(メッセージ無し)";
				}
			}
		}
		bool trackBackSucceeded = false;
		XmlDocument resultDocument = null;
		public TrackBackTransmitter(string entryUrl, string trackBackUrl, string entryTitle, string excerpt, string siteName) {
			WebClient wc = new WebClient();
			wc.Headers.Add("user-agent", Version.FullName);
			wc.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
			StringBuilder queryBuffer = new StringBuilder();
			queryBuffer.Append("title=");
			queryBuffer.Append(urlEncodeByUtf8(entryTitle));
			queryBuffer.Append("&url=");
			queryBuffer.Append(urlEncodeByUtf8(entryUrl));
			queryBuffer.Append("&excerpt=");
			queryBuffer.Append(urlEncodeByUtf8(excerpt));
			queryBuffer.Append("&blog_name=");
			queryBuffer.Append(urlEncodeByUtf8(siteName));
			queryBuffer.Append("&charset=UTF-8&ie=UTF-8");
			byte[] queryData = Encoding.UTF8.GetBytes(queryBuffer.ToString());
			byte[] receive = wc.UploadData(trackBackUrl, "POST", queryData);
			resultDocument = new XmlDocument();
			// Clearing the resolver stops any DTD or external reference in the reply from being
			// fetched.
			resultDocument.XmlResolver = null;
			resultDocument.Load(new MemoryStream(receive));
			XmlNode errorNode = resultDocument.SelectSingleNode("/response/error");
			if (errorNode != null) {
				// Success requires an error element whose text is exactly "0"; a missing element
				// counts as failure.
				if (errorNode.InnerText == "0") {
					trackBackSucceeded = true;
				}
			}
		}
		private string urlEncodeByUtf8(string src) { return HttpUtility.UrlEncode(src, Encoding.UTF8); }
	}
}
