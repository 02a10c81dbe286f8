/*
 * Decides whether a signed-in user may use a page or function. The administrator ID from
 * AuthMasterFile grants everything; otherwise the section definition for a keyword decides. When
 * access is refused, the Confirm methods sign the user out of forms authentication and throw
 * NotPermittedException.
 */
using System;
using System.Web.Security;

namespace MagSiteLib
{
	/// <summary>
	/// アクセスが許可されない情報を要求されたときの（アクセスが許可されているがそもそもアクセスすべきでないケースが起きたときは
	/// 普通の例外で処理する）例外
	/// </summary>
	public class NotPermittedException : ApplicationException
	{
		public NotPermittedException()
		{
		}
		public NotPermittedException( string msg ) : base( msg )
		{
		}
		public NotPermittedException( string msg, Exception ex ) : base( msg, ex )
		{
		}
	}

	/// <summary>
	/// 認証管理システムのクラス
	/// </summary>
	public class Authorization
	{
		private static void signOut()
		{
			try
			{
				// A NullReferenceException from SignOut is swallowed, so a refusal still ends in
				// NotPermittedException.
				FormsAuthentication.SignOut();
			}
			catch ( NullReferenceException )
			{
				// System.NullReferenceException: 'context' ではオブジェクト参照が設定されていません。
				// 	System.Web.Security.FormsAuthentication.SignOut()
				// これはサインインしてないのにサインアウトしようとしたから出るエラー
			}
		}

		//
		//
		// マスター権限つきのアクセスをリクエストされたユーザーを認証する
		//
		//
		// 法則： requestedID "Administrator" registedID "Administrator"=true
		// 法則： requestedID "FormAuthentication\Administrator" registedID "Administrator"=true
		//

		public static bool TestAccessPermission( string requestedID, string registedID )
		{
            // Case is ignored, and without a direct match only the part after the first backslash
            // is compared. For "X\ADMIN" against "admin", the separator is 1 and "admin" matches.
            // "a\b\admin" compares "b\admin" and fails.
            if ( requestedID.ToLower() == registedID.ToLower() ) return true;

			int separator = requestedID.IndexOf('\\');
			if ( separator < 0 ) return false;

            return requestedID.Substring( separator+1 ).ToLower() == registedID.ToLower();
		}

		public static bool HasMasterAccessPermission( string requestedID )
		{
			return TestAccessPermission( requestedID, AuthMasterFile.ID );
		}

		//
		// 特定のセクション権限つきのアクセスをリクエストされたユーザーを認証する
		//
		// 法則：masterRequestedID masterRegistedID="master"=true
		// 法則：generalRequestedID generalRegistedID = generalRequestedID
		// 法則：generalRequestedID anotherReistedID = false
		//

		public static bool HasAccessPermission( string requestedID, FullKeyword keyword )
		{
			// The master ID passes for every section before the section definition is consulted.
			if ( TestAccessPermission( requestedID, AuthMasterFile.ID ) ) return true; // Administrator なら通る

			// 一般の権限なら向こうに判定させる
			return SectionDefManager.GetSectionDef(keyword).IsGeneralAuthrizationID(requestedID);
		}

		public static void ConfirmAccessPermission( string requestedID, FullKeyword keyword )
		{
			if ( HasAccessPermission( requestedID, keyword ) ) return;
			// Sign-out comes before the throw, so the refused user loses the forms sign-in as well
			// as the request.
			Authorization.signOut();
			throw new NotPermittedException( Messages.NotPermittedExceptionMessage );
		}

		public static void ConfirmMasterAccessPermission( string requestedID )
		{
			if ( HasMasterAccessPermission( requestedID ) ) return;
			Authorization.signOut();
			throw new NotPermittedException( Messages.NotPermittedMasterExceptionMessage );
		}
	}
}
