/*
 * Tests the WebProcedure step machine on its own, without a running site, feeding it HttpRequest
 * objects built from URLs. A procedure item is registered, and its URL is built with target and
 * state=notify. The notify step then writes its output and sets a REFRESH header leading to the
 * result step, which writes without setting a header. An unknown state or target raises
 * ApplicationException.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Web;
using Xunit;
using AWebProcedureFramework;

namespace MagSite.Tests
{
	public class WebProcedureTests
	{
		private static HttpRequest requestFor(string url)
		{
			// When the URL has no '?', IndexOf gives -1 and the whole URL becomes the query
			// string.
			int question = url.IndexOf('?');
			return new HttpRequest("AdminFn.aspx", "http://localhost/" + url, url.Substring(question + 1));
		}

		[Fact]
		public void ProcedureGoesFromNotifyPageToResultPage()
		{
			WebProcedure.Reset();
			WebProcedureItem item = new WebProcedureItem("sendTb", "AdminFn.aspx",
				delegate(TextWriter w, object p) { w.Write("notify " + p); },
				delegate(TextWriter w, object p) { w.Write("result " + p); });
			NameValueCollection parameters = new NameValueCollection();
			parameters.Add("fn", "proc");
			parameters.Add("id", "20040101000000");
			string url = WebProcedure.BuildWebProcedureURL(item, parameters);
			Assert.Equal("AdminFn.aspx?fn=proc&id=20040101000000&target=sendTb&state=notify", url);

			string refresh = null;
			StringWriter notify = new StringWriter();
			// The header callback must receive only REFRESH, which points at the same URL with
			// state=result after 3 seconds.
			WebProcedure.ProcessProcedurePage(requestFor(url), delegate(string name, string value) { Assert.Equal("REFRESH", name); refresh = value; }, notify, "A");
			Assert.Equal("notify A", notify.ToString());
			Assert.Equal("3; URL=AdminFn.aspx?fn=proc&id=20040101000000&target=sendTb&state=result", refresh);

			StringWriter result = new StringWriter();
			// The result step must not call the header callback, so refresh keeps its earlier
			// value.
			WebProcedure.ProcessProcedurePage(requestFor(refresh.Substring(refresh.IndexOf("URL=") + 4)), delegate(string name, string value) { refresh = "again"; }, result, "B");
			Assert.Equal("result B", result.ToString());
			Assert.NotEqual("again", refresh);

			// state=done is not a known step, and "other" is not a registered target; both throw.
			Assert.Throws<ApplicationException>(() => WebProcedure.ProcessProcedurePage(
				requestFor("AdminFn.aspx?target=sendTb&state=done"), delegate(string n, string v) { }, new StringWriter(), null));
			Assert.Throws<ApplicationException>(() => WebProcedure.ProcessProcedurePage(
				requestFor("AdminFn.aspx?target=other&state=notify"), delegate(string n, string v) { }, new StringWriter(), null));
		}
	}
}
