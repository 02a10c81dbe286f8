using MagSiteLib;

namespace MagSite.Tests
{
	/// <summary>Points MagSiteLib at a new empty data folder and drops every cache built from the last one.</summary>
	public static class SiteData
	{
		public static string Use()
		{
			return Use(TestFolder.Create());
		}

		/// <summary>Points MagSiteLib at the given data folder, such as a started site's.</summary>
		public static string Use(string dir)
		{
			FileLayout.SetDataDirectory(dir);
			DelayedUpdater.SetTestingMode();
			ShortKeywordFinder.Reset();
			SectionDefManager.Reset();
			ItemListManager.Reset();
			AuthMasterFile.Reset();
			ContentAccessRanking.Reset();
			KeywordAccessRanking.Reset();
			TrackBackRecordManager.Reset();
			return dir;
		}

		public static FullKeyword Keyword(params string[] components)
		{
			string[] path = new string[components.Length + 1];
			path[0] = FullKeyword.RootKeyword.Keywords[0];
			components.CopyTo(path, 1);
			return new FullKeyword(path);
		}
	}
}
