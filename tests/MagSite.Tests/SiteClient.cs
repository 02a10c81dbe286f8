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
		public class Page
		{
			public HttpStatusCode Status;
			public string Url;
			public string Location;
			public string Body;
		}

		private readonly SiteFixture site;
		private readonly CookieContainer cookies = new CookieContainer();
		public bool FollowRedirects = true;

		public SiteClient(SiteFixture site)
		{
			this.site = site;
		}

		private Page send(string path, string contentType, byte[] body)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(path.StartsWith("http") ? path : site.Url(path));
			request.CookieContainer = cookies;
			request.AllowAutoRedirect = FollowRedirects;
			request.Proxy = null;
			request.Timeout = 120000;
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

		/// <summary>The hidden fields of the page's form with the given fields added.</summary>
		public static Dictionary<string, string> FormFields(Page page, params string[] namesAndValues)
		{
			Dictionary<string, string> fields = new Dictionary<string, string>();
			foreach (Match match in Regex.Matches(page.Body, "<input type=\"hidden\" name=\"([^\"]+)\" id=\"[^\"]*\" value=\"([^\"]*)\""))
				fields[match.Groups[1].Value] = HttpUtility.HtmlDecode(match.Groups[2].Value);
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
			return Post(page.Url, "application/x-www-form-urlencoded", Encoding.UTF8.GetBytes(body.ToString()));
		}

		public Page SignIn(string id, string password)
		{
			return Submit(Get("Logon.aspx?ReturnUrl=%2fAdmin.aspx"), "TextBoxID", id, "TextBoxPassword", password, "ButtonOK", "ログオン");
		}
	}
}
