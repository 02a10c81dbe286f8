/*
 * Registers procedure items under their ID names and handles a two-step page flow. The first
 * request writes a notify page and sends a REFRESH header that brings the browser back to the same
 * URL with state=result, where the result page is written. All callers share one static item
 * table: BuildWebProcedureURL adds items to it, and ProcessProcedurePage looks up the request's
 * target there.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Web;
using System.IO;

namespace AWebProcedureFramework
{
	public delegate void AppendHttpResponseHeader(string name, string val);
	public delegate void WriteNotifyPage(System.IO.TextWriter writer, object optionalParameter);
	public delegate void WriteResultPage(System.IO.TextWriter writer, object optionalParameter);

	public class WebProcedureItem
	{
		public readonly string ItemIDName;
		public readonly string PageURL;
		public readonly WriteNotifyPage WriteNotifyPageEvent;
		public readonly WriteResultPage WriteResultPageEvent;

		public WebProcedureItem(string itemIDName, string pageURL, WriteNotifyPage writeNotifyPageEvent, WriteResultPage writeResultPageEvent)
		{
			ItemIDName = itemIDName;
			PageURL = pageURL;
			WriteNotifyPageEvent = writeNotifyPageEvent;
			WriteResultPageEvent = writeResultPageEvent;
		}
	}

	public class WebProcedure
	{
		static int RefreshGurdTimeSecond = 3;
		/// <summary>
		/// Keyed by ItemIDName. The first item added under a name stays, and later items with the
		/// same name are ignored.
		/// </summary>
		static System.Collections.Hashtable itemTable = new System.Collections.Hashtable();

		static public void Reset()
		{
			itemTable.Clear();
		}

		public static string BuildWebProcedureURL(WebProcedureItem item, NameValueCollection parameters)
		{
			lock (itemTable.SyncRoot)
			{
				if (!itemTable.ContainsKey(item.ItemIDName))
				{
					itemTable.Add(item.ItemIDName, item);
				}
			}
			StringBuilder strb = new StringBuilder();

			// For example, parameters {a=1, b="x y"} give PageURL +
			// "?a=1&b=x+y&target=ID&state=notify".
			for(int i=0; i<parameters.Count; i++)
			{
				strb.Append ((strb.Length>0?"&":"?")); //先頭にのみ?を、以後&を付加する
				strb.Append(HttpUtility.UrlEncode(parameters.Keys[i]));
				strb.Append("=");
				strb.Append(HttpUtility.UrlEncode(parameters[i]));
			}
			strb.Append (strb.Length>0?"&":"?"); //先頭にのみ?を、以後&を付加する
			strb.Append("target=");
			strb.Append(HttpUtility.UrlEncode(item.ItemIDName));
			strb.Append("&state=notify");
			return item.PageURL + strb.ToString();
		}

		static WebProcedureItem defaultItem = null;

		public static void ProcessProcedurePage(HttpRequest request, AppendHttpResponseHeader appendHeader, TextWriter writer, object optionalParameter)
		{
			WebProcedureItem item = defaultItem; //default item に初期化
			// This lookup reads the table without taking the lock used when adding.
			if (request["target"] != null && itemTable.ContainsKey(request["target"]))
			{
				item = (WebProcedureItem)itemTable[request["target"]];
			}
			if (item == null)
			{
				throw new ApplicationException("未知のtargetが指定されました。targetは登録されたWebプロシージャでなければなりません。");
			}
		
			// A missing or empty state is handled the same as notify.
			switch(request["state"])
			{
				case null:
				case "":
				case "notify":
					item.WriteNotifyPageEvent(writer, optionalParameter);

					StringBuilder strb = new StringBuilder();
					// Every query key except state is carried over, so target and the caller's
					// parameters survive. For example, "?a=1&target=ID&state=notify" becomes
					// "?a=1&target=ID&state=result".
					foreach(string key in request.QueryString.Keys)
					{
						if (key == "state")
							continue;
						strb.Append (strb.Length>0?"&":"?"); //先頭にのみ?を、以後&を付加する
						strb.Append(HttpUtility.UrlEncode(key));
						strb.Append("=");
						strb.Append(HttpUtility.UrlEncode(request.QueryString[key]));
					}			
					strb.Append (strb.Length>0?"&":"?"); //先頭にのみ?を、以後&を付加する
					strb.Append("state=result");

					// The header value has the form "3; URL=PageURL?...".
					appendHeader("REFRESH", RefreshGurdTimeSecond.ToString() + "; URL=" + item.PageURL + strb.ToString());

					break;
				case "result":
					// The result step writes no header, so the cycle ends here.
					item.WriteResultPageEvent(writer, optionalParameter);
					break;
				default:
					throw new ApplicationException("未知のstateが指定されました。stateはnotifyまたはresultでなければなりません。");
			}

		}
	}
}
