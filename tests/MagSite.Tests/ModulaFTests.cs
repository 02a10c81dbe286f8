/*
 * Tests ModulaFLibrary's string helpers, the selector that picks a transformation by matching the
 * user agent against an XML list of regular expressions, the processor that builds a combined
 * document by calling module handlers found by ModuleFinder, and the divider that pages a long
 * interim document. Folder, finder and selector settings are static, so each test that needs them
 * resets them to its own folder before use.
 */
using System;
using System.IO;
using System.Web;
using System.Xml;
using Xunit;
using ModulaFLibrary;

namespace MagSite.Tests
{
	public class ModulaFTests
	{
		/// <summary>
		/// Namespace of the interim document; modules and the elements handlers write are matched
		/// under it.
		/// </summary>
		private const string interim = "http://www.sellavio.co.jp/xmlns/modulaf/interim";

		[Fact]
		public void PathExtractorSplitsOnSemicolonsOutsideQuotesAndDropsQuotes()
		{
			// A quoted part keeps its semicolon and loses its quotes, and the spaces around each
			// part are trimmed.
			Assert.Equal(new[] { "a;b", "c" }, Util.PathExtractor(" \"a;b\" ; c "));
		}

		[Fact]
		public void UriHelpersRemoveAndAppendParameters()
		{
			// The parameter is removed together with its joining ampersand, whether it comes first
			// or later.
			Assert.Equal("x.modf?a=1", Util.RemoveUriParam("x.modf?a=1&mf_d=2", "mf_d="));
			Assert.Equal("x.modf?b=3", Util.RemoveUriParam("x.modf?mf_d=2&b=3", "mf_d="));
			// The result ends ready for a parameter to be appended: x.modf?a=1& once mf_d is
			// removed, or x.modf? when there was no query.
			Assert.Equal("x.modf?a=1&", Util.BuildUriBaseForTranslation("x.modf?a=1&mf_d=2", "mf_d="));
			Assert.Equal("x.modf?", Util.BuildUriBaseForTranslation("x.modf", "mf_d="));
		}

		[Fact]
		public void SelectorPicksTransformationByUserAgentAndRefusesAnUnmatchedOne()
		{
			string dir = TestFolder.Create();
			string selector = Path.Combine(dir, "selector.xml");
			File.WriteAllText(selector,
				"<userAgents xmlns='" + Util.XmlnsUserAgents + "'>" +
				"<item><rexp>^Mobile</rexp><filename>mobile.xsl</filename><divideLength>500</divideLength><shouldModule>ignore</shouldModule></item>" +
				"<item><rexp>^Mozilla</rexp><filename>pc.xsl</filename></item></userAgents>");
			ModulaFLibrary.FileLayout.Reset(dir);
			TransfomationSelector.Reset(dir, selector);

			// Mobile/1.0 matches ^Mobile and Mozilla/5.0 matches ^Mozilla; curl/8 matches no item,
			// and that throws.
			TransformationInfo mobile = TransfomationSelector.GetTransformationInfo("Mobile/1.0");
			Assert.Equal("mobile.xsl", mobile.FileName);
			Assert.Equal(500, mobile.DivideLength);
			// The optional divideLength and shouldModule values are read from the matched item,
			// and a shouldModule of ignore sets ignoreShouldModule.
			Assert.True(mobile.ignoreShouldModule);
			Assert.Equal("pc.xsl", TransfomationSelector.GetTransformationInfo("Mozilla/5.0").FileName);
			Assert.Throws<ApplicationException>(() => TransfomationSelector.GetTransformationInfo("curl/8"));
		}

		/// <summary>
		/// Handler named by the modref and called by the processor: it casts the parameter list to
		/// NameValueCollection and writes the module id and the name parameter.
		/// </summary>
		public static bool Hello(XmlWriter writer, object paramList, string id)
		{
			writer.WriteElementString("greeting", interim, id + ":" + ((System.Collections.Specialized.NameValueCollection)paramList)["name"]);
			return true;
		}

		[Fact]
		public void CombinedDocumentCallsTheModuleHandlerAndSkipsIgnoredModules()
		{
			string dir = TestFolder.Create();
			string modf = Path.Combine(dir, "page.modf");
			string modref = "<it:modref type='assembly' targetAssembly='MagSite.Tests.dll' targetClass='MagSite.Tests.ModulaFTests' targetMethod='Hello'/>";
			File.WriteAllText(modf,
				"<it:modulafContent xmlns:it='" + interim + "'>" +
				"<it:module id='m1' layout='main'>" + modref + "</it:module>" +
				"<it:module id='m2' option='should' alter='skipped'>" + modref + "</it:module></it:modulafContent>");
			ModulaFLibrary.FileLayout.Reset(dir);
			// The finder is pointed at the quoted folder of the test assembly, so the modref's
			// MagSite.Tests.dll can be found there.
			ModuleFinder.Reset("\"" + Path.GetDirectoryName(typeof(ModulaFTests).Assembly.Location) + "\"");
			string selector = Path.Combine(dir, "selector.xml");
			File.WriteAllText(selector, "<userAgents xmlns='" + Util.XmlnsUserAgents + "'><item><rexp>.</rexp><filename>a.xsl</filename><shouldModule>ignore</shouldModule></item></userAgents>");
			TransfomationSelector.Reset(dir, selector);

			// The query name=Taro reaches Hello as the name parameter, giving m1:Taro.
			HttpRequest request = new HttpRequest("page.modf", "http://localhost/page.modf", "name=Taro");
			string result = ModuleProcessor.CreateCombinedDocument(TransfomationSelector.GetTransformationInfo("x"), modf, request);

			XmlDocument doc = new XmlDocument();
			doc.LoadXml(result);
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
			nsmgr.AddNamespace("it", interim);
			Assert.Equal("m1:Taro", doc.SelectSingleNode("//it:module[@id='m1']/it:greeting", nsmgr).InnerText);
			Assert.Null(doc.SelectSingleNode("//it:module[@id='m2']/it:greeting", nsmgr));
			Assert.Equal("skipped", doc.SelectSingleNode("//it:module[@id='m2']/it:body", nsmgr).InnerText);
		}

		/// <summary>
		/// A primary head module, a text module of ten 100-character paragraphs (a through j) and a
		/// side module, so a length of 350 needs several pages.
		/// </summary>
		private static XmlDocument longInterimDocument()
		{
			XmlDocument doc = new XmlDocument();
			System.Text.StringBuilder body = new System.Text.StringBuilder();
			for (int i = 0; i < 10; i++)
			{
				body.Append("<p xmlns='http://www.w3.org/1999/xhtml'>" + new string((char)('a' + i), 100) + "</p>");
			}
			doc.LoadXml("<it:modulafContent xmlns:it='" + interim + "'>" +
				"<it:module id='head' layout='main' primary='true'><it:title>T</it:title><it:body><p xmlns='http://www.w3.org/1999/xhtml'>head</p></it:body></it:module>" +
				"<it:module id='text' layout='main'><it:body>" + body + "</it:body></it:module>" +
				"<it:module id='side' layout='side'><it:title>S</it:title></it:module></it:modulafContent>");
			return doc;
		}

		[Fact]
		public void DividerSplitsALongDocumentIntoPagesAndKeepsThePrimaryModule()
		{
			XmlDocument first = longInterimDocument();
			// Page index 0 is the first page; the added it:div numbers it 1 and gives the page
			// count in all.
			Divider.Divide(first, 350, 0);
			XmlNamespaceManager nsmgr = new XmlNamespaceManager(first.NameTable);
			nsmgr.AddNamespace("it", interim);
			XmlElement div = (XmlElement)first.SelectSingleNode("/it:modulafContent/it:div", nsmgr);
			Assert.Equal("1", div.GetAttribute("number"));
			int pages = int.Parse(div.GetAttribute("all"));
			Assert.True(pages > 1);
			Assert.NotNull(first.SelectSingleNode("//it:module[@id='side']", nsmgr));
			Assert.Contains("head", first.SelectSingleNode("//it:module[@id='head']", nsmgr).InnerText);

			XmlDocument last = longInterimDocument();
			// The last index is pages - 1; on that page only the late paragraphs remain, and the
			// primary module is kept but hidden, without its body.
			Divider.Divide(last, 350, pages - 1);
			Assert.Contains(new string('j', 100), last.DocumentElement.InnerText);
			Assert.DoesNotContain(new string('a', 100), last.DocumentElement.InnerText);
			XmlElement primary = (XmlElement)last.SelectSingleNode("//it:module[@primary='true']", nsmgr);
			Assert.Equal("hidden", primary.GetAttribute("layout"));
			Assert.Null(primary.SelectSingleNode("it:body", nsmgr));

			XmlDocument withoutPrimary = longInterimDocument();
			withoutPrimary.DocumentElement.FirstChild.Attributes.RemoveNamedItem("primary");
			// Without the primary flag, the head module's text does not appear on the second page.
			Divider.Divide(withoutPrimary, 350, 1);
			Assert.DoesNotContain("head", withoutPrimary.DocumentElement.InnerText);
		}
	}
}
