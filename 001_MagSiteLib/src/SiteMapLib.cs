/*
 * Makes sure robots.txt names the given sitemap address. It reads the file, or starts from empty
 * text if there is none, and rebuilds the text without any Sitemap line that lacks the address. It
 * writes the rebuilt text plus a new Sitemap line only when no line matched.
 */
using System;
using System.Text;
using System.IO;

namespace MagSiteLib {
	public class SiteMapLib {
		public static void ConfirmRobotsTxtFile(string siteMapUri) {
			string text = "";
			if (File.Exists(FileLayout.GetRobotsTxtFileName())) {
				using (StreamReader sr = File.OpenText(FileLayout.GetRobotsTxtFileName())) {
					text = sr.ReadToEnd();
				}
			}
			StringReader stringReader = new StringReader(text);
			StringBuilder outputBuffer = new StringBuilder();
			bool found = false;
			for (; ; ) {
				string line = stringReader.ReadLine();
				if (line == null) break;
				// Both the prefix and the address match ignore case, and the address only needs to
				// appear somewhere in the line.
				if (line.ToLower().StartsWith("sitemap:")) {
					if (line.ToLower().IndexOf(siteMapUri.ToLower()) >= 0) {
						outputBuffer.Append(line);
						outputBuffer.Append("\r\n");
						found = true;
					}
				} else {
					outputBuffer.Append(line);
					outputBuffer.Append("\r\n");
				}
			}
			// When a matching line exists the file is not rewritten, so any other Sitemap lines in
			// it stay.
			if (!found) {
				using (StreamWriter sw = File.CreateText(FileLayout.GetRobotsTxtFileName())) {
					sw.Write(outputBuffer.ToString());
					sw.WriteLine("Sitemap: {0}", siteMapUri);
				}
			}
		}
	}
}
