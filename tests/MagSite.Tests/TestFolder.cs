using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MagSite.Tests
{
	/// <summary>A new empty folder under the system's temporary folder.</summary>
	public static class TestFolder
	{
		public static string Create()
		{
			string dir = Path.Combine(Path.GetTempPath(), "magsite-test-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}
	}
}
