/*
 * Holds compile-time string constants: version text, the site address, a token, the default master
 * ID, permission-denied messages and page file names.
 */
using System;

namespace MagSiteLib {

	/// <summary>
	/// Information with the version
	/// </summary>
	public class Version {
		public const string Number   = "0.73";
		public const string MyName   = "MagSite1";
		public const string State    = "Beta-Test";

		/// <summary>
		/// Written out literally rather than built from Number, MyName and State, so changing one
		/// of those leaves this text unchanged.
		/// </summary>
		public const string FullName = "MagSite1 Version 0.73 (Beta-Test)";
		public const string PoweredBy = "Powered by ";
		/// <summary>
		/// Joined at compile time, so it is also a const.
		/// </summary>
		public const string PoweredByFullName = PoweredBy + Version.FullName;
	}

	/// <summary>
	/// サイトのアドレス
	/// </summary>
	public class SiteURL {
		public const string MagSite1 = "http://www.sellavio.co.jp/magsite1/";
	}

	/// <summary>
	/// ペルー関係の資格情報
	/// </summary>
	public class PeruWebService {
		public const string DevelopperToken = "YOUR_DEVELOPER_TOKEN";
	}

	public class AuthorizationIDs {
		public const string DefaultMasterID = "Administrator"; //デフォルトマスタID
	}

	public class Messages {
		public const string NotPermittedExceptionMessage = "認証されたIDでアクセスが許可されないページ、情報、機能がリクエストされました。";
		public const string NotPermittedMasterExceptionMessage = "認証されたIDでアクセスが許可されないページ、情報、機能がリクエストされました。マスター権限が必用です。";
	}

	//ファイル名

	public class FileNames {
		public const string Admin         = "Admin.aspx";
		public const string AdminEditDef  = "AdminEditDef.aspx";
		public const string AdminFn       = "AdminFn.aspx";
		public const string AdminWrite    = "AdminWrite.aspx";
		/// <summary>
		/// Content, Default and List use the modf extension, while the admin, picture and RSS pages
		/// use aspx.
		/// </summary>
		public const string Content       = "Content.modf";
		public const string Default       = "default.modf";
		public const string List          = "List.modf";
		public const string Pic           = "Pic.aspx";
		public const string Rss           = "rss.aspx";
	}
}
