using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace MagSite.Tests
{
	/// <summary>
	/// The site started with the README's start command over a copy of 002_MagSite whose
	/// customize.xml points at a new data folder, on a free port of 127.0.0.1.
	/// </summary>
	public class SiteFixture : IDisposable
	{
		public readonly string Root;
		public readonly string Run;
		public readonly int Port;
		/// <summary>The loopback address of the site's local SMTP receiver (port 25); name it as a keyword's SMTP host.</summary>
		public readonly string SmtpHost;
		private readonly Process process;

		public SiteFixture()
		{
			Root = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(Root, "MagSite.slnx")))
			{
				Root = Path.GetDirectoryName(Root);
			}
			Run = TestFolder.Create();
			string site = Path.Combine(Run, "site");
			copy(Path.Combine(Root, "002_MagSite"), site);
			File.WriteAllText(Path.Combine(site, "customize.xml"),
				"<customize xmlns='http://www.magsite-vendor.example/ns/magsite1/customize'>" +
				"<dataDirectory>" + Path.Combine(Run, "data") + "</dataDirectory>" +
				"<externalDocumentRootDirectory>" + Path.Combine(Run, "ext") + "</externalDocumentRootDirectory>" +
				"<externalDocumentRootURLHeader>/ext/</externalDocumentRootURLHeader></customize>");
			Port = freePorts();
			SmtpHost = "127.0." + (Port / 256 % 256) + "." + (Port % 256);

			ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(Root, "start-site"));
			start.UseShellExecute = false;
			start.EnvironmentVariables["MAGSITE_PORT"] = Port.ToString();
			start.EnvironmentVariables["MAGSITE_RUN"] = Run;
			start.EnvironmentVariables["MAGSITE_SITE"] = site;
			start.EnvironmentVariables["MAGSITE_SMTP_HOST"] = SmtpHost;
			start.EnvironmentVariables["MAGSITE_NO_SETUP"] = "1";
			process = Process.Start(start);

			SiteClient client = new SiteClient(this);
			for (int i = 0; ; i++)
			{
				try
				{
					if (client.Get("Logon.aspx").Status == HttpStatusCode.OK)
						break;
				}
				catch (WebException)
				{
				}
				if (i > 120)
					throw new InvalidOperationException("The site did not start: " + File.ReadAllText(Path.Combine(Run, "log", "fastcgi.log")));
				Thread.Sleep(1000);
			}
		}

		public string Data
		{
			get { return Path.Combine(Run, "data"); }
		}

		private int restarts()
		{
			return Regex.Matches(File.ReadAllText(Path.Combine(Run, "log", "fastcgi.log")), "Change: web.config").Count;
		}

		/// <summary>Makes the site start its application again, so that it reads the data folder anew,
		/// and waits until the old application has gone (sign in again after this: the new one has new keys).</summary>
		public void Restart()
		{
			int before = restarts();
			File.SetLastWriteTime(Path.Combine(Run, "site", "web.config"), DateTime.Now);
			for (int i = 0; i < 100 && restarts() == before; i++)
				Thread.Sleep(100);
			Thread.Sleep(2000);
		}

		/// <summary>Requests the page until it contains the text, for pages that change after a restart.</summary>
		public SiteClient.Page WaitFor(SiteClient client, string path, string text)
		{
			for (int i = 0; ; i++)
			{
				SiteClient.Page page = client.Get(path);
				if (page.Body.Contains(text) || i > 60)
					return page;
				Thread.Sleep(1000);
			}
		}

		/// <summary>The mails the local SMTP receiver has taken, oldest first.</summary>
		public string[] Mails()
		{
			string folder = Path.Combine(Run, "mail");
			string[] files = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
			Array.Sort(files);
			return Array.ConvertAll(files, File.ReadAllText);
		}

		public string Url(string path)
		{
			return "http://127.0.0.1:" + Port + "/" + path;
		}

		private static void copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (string file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (string dir in Directory.GetDirectories(from))
				if (Path.GetFileName(dir) != "obj" && Path.GetFileName(dir) != "src")
					copy(dir, Path.Combine(to, Path.GetFileName(dir)));
		}

		/// <summary>A port whose next two ports are free as well.</summary>
		private static int freePorts()
		{
			Random random = new Random();
			while (true)
			{
				int port = random.Next(20000, 40000);
				try
				{
					for (int i = 0; i < 3; i++)
					{
						TcpListener listener = new TcpListener(IPAddress.Loopback, port + i);
						listener.Start();
						listener.Stop();
					}
					return port;
				}
				catch (SocketException)
				{
				}
			}
		}

		public void Dispose()
		{
			Process.Start("kill", process.Id.ToString()).WaitForExit();
			process.WaitForExit(20000);
		}
	}

	[CollectionDefinition("site")]
	public class SiteCollection : ICollectionFixture<SiteFixture>
	{
	}
}
