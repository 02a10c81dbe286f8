/*
 * A small HTTP client for the started site, built on HttpWebRequest. All requests share one cookie
 * container, so a sign-in carries over to later requests. Every response, error statuses included,
 * becomes a Page. Forms are posted back by scraping the page's HTML with regular expressions for
 * the fields a browser would send, then sending them URL-encoded or as multipart with one file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace MagSite.Tests
{
	/// <summary>A browser for the started site: keeps cookies, follows redirects, posts forms back with their hidden fields.</summary>
	public class SiteClient
	{
		/// <summary>
		/// Url is the address after any followed redirects; Location and Refresh are null when the
		/// response has no such header.
		/// </summary>
		public class Page
		{
			public HttpStatusCode Status;
			public string Url;
			public string Location;
			public string Refresh;
			public string Body;
		}

		private readonly SiteFixture site;
		private readonly CookieContainer cookies = new CookieContainer();
		/// <summary>
		/// Set to false to read a redirect's Location instead of landing on its target.
		/// </summary>
		public bool FollowRedirects = true;

		public SiteClient(SiteFixture site)
		{
			this.site = site;
		}

		private Page send(string path, string contentType, byte[] body)
		{
			// A relative path is resolved against the fixture's port; an absolute address, such as
			// a page's own Url, is used as given.
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(path.StartsWith("http") ? path : site.Url(path));
			request.CookieContainer = cookies;
			request.AllowAutoRedirect = FollowRedirects;
			request.Proxy = null;
			request.Timeout = 120000;
			// A body makes the request a POST; without one it stays a GET.
			if (body != null)
			{
				request.Method = "POST";
				request.ContentType = contentType;
				using (Stream stream = request.GetRequestStream())
					stream.Write(body, 0, body.Length);
			}
			HttpWebResponse response;
			try
			{
				response = (HttpWebResponse)request.GetResponse();
			}
			catch (WebException e)
			{
				// A WebException that carries a response is an HTTP error status, and its page is
				// read like any other; one without a response, such as a refused connection, is
				// rethrown.
				if (e.Response == null)
					throw;
				response = (HttpWebResponse)e.Response;
			}
			using (response)
			using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
			{
				Page page = new Page();
				page.Status = response.StatusCode;
				page.Url = response.ResponseUri.ToString();
				page.Location = response.Headers["Location"];
				page.Refresh = response.Headers["Refresh"];
				page.Body = reader.ReadToEnd();
				return page;
			}
		}

		public Page Get(string path)
		{
			return send(path, null, null);
		}

		public Page Post(string path, string contentType, byte[] body)
		{
			return send(path, contentType, body);
		}

		private static string attribute(string tag, string name)
		{
			// The leading space keeps name from matching the tail of another attribute such as
			// data-name; a missing attribute gives null.
			Match match = Regex.Match(tag, " " + name + "=\"([^\"]*)\"");
			return match.Success ? HttpUtility.HtmlDecode(match.Groups[1].Value) : null;
		}

		/// <summary>What a browser posts for the page's form: its hidden and text fields, text areas and
		/// selected options (disabled ones left out), with the given fields added.</summary>
		public static Dictionary<string, string> FormFields(Page page, params string[] namesAndValues)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			// Only inputs whose type attribute comes first are found; disabled or unnamed ones are
			// skipped, and a missing value posts as empty.
			foreach (Match input in Regex.Matches(page.Body, "<input type=\"(?:hidden|text|password)\"[^>]*>"))
				if (attribute(input.Value, "disabled") == null && attribute(input.Value, "name") != null)
					fields[attribute(input.Value, "name")] = attribute(input.Value, "value") ?? "";
			// The optional newline after the opening tag is dropped before the text is decoded.
			foreach (Match area in Regex.Matches(page.Body, "<textarea[^>]* name=\"([^\"]+)\"[^>]*>\r?\n?(.*?)</textarea>", RegexOptions.Singleline))
				fields[area.Groups[1].Value] = HttpUtility.HtmlDecode(area.Groups[2].Value);
			foreach (Match select in Regex.Matches(page.Body, "<select name=\"([^\"]+)\".*?</select>", RegexOptions.Singleline))
			{
				// Only an option written with selected before value counts; a select without one
				// is left out.
				Match selected = Regex.Match(select.Value, "<option selected=\"selected\" value=\"([^\"]*)\"");
				if (selected.Success)
					fields[select.Groups[1].Value] = HttpUtility.HtmlDecode(selected.Groups[1].Value);
			}
			// Extra names and values come in pairs and overwrite scraped fields of the same name.
			for (int i = 0; i < namesAndValues.Length; i += 2)
				fields[namesAndValues[i]] = namesAndValues[i + 1];
			return fields;
		}

		/// <summary>Posts the page's form back to the page's address.</summary>
		public Page Submit(Page page, params string[] namesAndValues)
		{
			StringBuilder body = new StringBuilder();
			foreach (KeyValuePair<string, string> field in FormFields(page, namesAndValues))
				body.Append(HttpUtility.UrlEncode(field.Key) + "=" + HttpUtility.UrlEncode(field.Value) + "&");
			// The form goes to page.Url, the address it was served from after redirects.
			return Post(page.Url, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(body.ToString()));
		}

		/// <summary>Posts the page's form back as multipart/form-data, with a file in the given file field.</summary>
		public Page SubmitFile(Page page, string fileField, string fileName, byte[] content, params string[] namesAndValues)
		{
			string boundary = "----" + Guid.NewGuid().ToString("N");
			MemoryStream body = new MemoryStream();
			Action<string> write = delegate(string text) { byte[] bytes = Encoding.UTF8.GetBytes(text); body.Write(bytes, 0, bytes.Length); };
			foreach (KeyValuePair<string, string> field in FormFields(page, namesAndValues))
				write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + field.Key + "\"\r\n\r\n" + field.Value + "\r\n");
			// The file part follows all other fields; its bytes are written raw, then the closing
			// boundary with its trailing dashes.
			write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + fileField + "\"; filename=\"" + fileName + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
			body.Write(content, 0, content.Length);
			write("\r\n--" + boundary + "--\r\n");
			return Post(page.Url, "multipart/form-data; boundary=" + boundary, body.ToArray());
		}

		public Page SignIn(string id, string password)
		{
			// The logon form is fetched with ReturnUrl set to Admin.aspx, then submitted with the
			// ID, the password and the OK button's value.
			return Submit(Get("Logon.aspx?ReturnUrl=%2fAdmin.aspx"), "TextBoxID", id, "TextBoxPassword", password, "ButtonOK", "ログオン");
		}
	}
}
