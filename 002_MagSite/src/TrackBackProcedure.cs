/*
 * Sends TrackBack pings for one item's waiting URLs, one URL per request, through two page writers
 * registered under "tbsend". The notify page picks the next target URL and shows a "sending"
 * message. The result page then moves that URL into the processing list, sends the ping, and shows
 * an error or duplicate page if needed. Its finally block moves the URL to the already-sent list
 * on success or to pending otherwise. On success it redirects to the same procedure with no URL,
 * so the next waiting URL is taken. For example, with waiting [A, B], A is sent, then B, then a
 * third request finds none and shows the completion page.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI;
using AWebProcedureFramework;
using NestedHtmlWriter;
using MagSiteLib;


namespace MagSite
{
	/// <summary>
	/// TrackBack ping送信の作業を行うメソッドの集まり。
	/// </summary>
	public class TrackBackProcedure
	{
		///////////////////
		// static フィールド

		/// <summary>
		/// TrackBack ping 送信の作業を行う、Webメソッドの定義情報。
		/// </summary>
		public static WebProcedureItem TrackBackSendWebProcItem =
			new WebProcedureItem(
				"tbsend",
				"AdminFn.aspx",
				new WriteNotifyPage(writeSendingNotifyPage),
				new WriteResultPage(writeSendingResultPage) );


		//////////////
		// static 関数

		#region TrackBack ping 送信開始のWeb通知メソッド
		/// <summary>
		/// TrackBack ping 送信開始の Web 通知メソッド。
		/// </summary>
		public static void writeSendingNotifyPage( TextWriter writer, object optionalParameter )
		{
			// The caller passes the current Page as optionalParameter, and the item id is read
			// from the request parameters.
			Page page = (Page)optionalParameter;
			ItemID itemID = URIQueryParser.ParseID( page.Request.Params );
			Item item = GeneralContentsHandler.GetItem( itemID );
			string targetUrl = null;
			// This only reads the lists under the item lock; the notify page moves no URL.
			lock( item )
			{
				// A forceToResendUrl parameter overrides the waiting list and names the URL to
				// send again.
				if ( page.Request[ "forceToResendUrl" ] != null )
				{ // 強制再送信命令が含まれていたら
					targetUrl = page.Request[ "forceToResendUrl" ];
				}
				else if ( item.GetWaitingTrackBackUrls().Count > 0 )
				{
					// 送信対象リストに、未送信 URL が残っていたら、
					// 送信対象リストの先頭の URL を宛先とする

					targetUrl = (string)item.GetWaitingTrackBackUrls()[ 0 ];
				}

			} // lock するブロックの終了点

			if ( targetUrl != null )
			{ // 何か残っていたら

				using ( NhQuickDocument doc = new MyOutputDocument( page.Response.Output, "TrackBack ping送信中", item.Keyword ) )
				{
					doc.B.WriteHxText( 1, "TrackBack ping送信中" );
					doc.B.WritePText( "TrackBack ping送信中……" );
					doc.B.WritePText( "送信先: " + targetUrl );
					using ( NhP p = doc.B.CreateP() )
					{
						p.WriteClassAttr( "error");
						p.WriteText( "送信終了までWebブラウザを操作しないでお待ち下さい。Webブラウザの進む、戻るなどのボタンや、お気に入りを操作しないようにお願いいたします。" );
					}
					WriteLib.WriteHorizontalLine( doc.B );
				}


			}
			else
			{
				// With no forced URL and an empty waiting list, every URL has been handled, so the
				// completion page with the admin footer is shown.
				using ( NhQuickDocument doc = new MyOutputDocument( page.Response.Output, "TrackBack ping送信の終了", item.Keyword ) )
				{
					doc.B.WriteHxText( 1, "TrackBack ping送信の終了" );
					doc.B.WritePText( "送信対象リストの全てのTrackBack URLへの送信を完了しました。" );
					WriteLib.WriteHorizontalLine( doc.B );
					WriteLib.WriteAdminFooter( doc.B, item.Keyword );
				}
			}
		}
		#endregion


		#region TrackBack ping 送信結果の Web 通知メソッド
		/// <summary>
		/// TrackBack ping送信結果の Web 通知メソッド。
		/// </summary>
		public static void writeSendingResultPage( TextWriter writer , object optionalParameter )
		{
			Page page = (Page)optionalParameter;
			ItemID itemID = URIQueryParser.ParseID( page.Request.Params );
			Item item = GeneralContentsHandler.GetItem( itemID );
			string targetUrl = null;
			// The finally block and the redirect at the end both read succeeded, and it becomes
			// true only after the transmitter reports success.
			bool succeeded = false;
			bool forceToReSend = false;

			try
			{
				lock( item )
				{
					// 強制再送信命令が含まれていたかどうか設定

					if ( page.Request[ "forceToResendUrl" ] != null )
					{ // 含まれていたら
						targetUrl = page.Request[ "forceToResendUrl" ];
						// A forced URL is moved from pending to waiting and then to processing, so
						// it goes through the same lists as a normal send.
						item.MovePendingTrackBackUrlToWaiting( targetUrl );
						item.MoveWaitingTrackBackUrlToProcessing( targetUrl );
						item.Update();
						forceToReSend = true;
					}
					else if ( item.GetWaitingTrackBackUrls().Count > 0 )
					{ // 含まれていなかったら

						// 送信対象リストに、未送信 URL が残っていたら、
						// 送信対象リストの先頭の URL を宛先とする

						targetUrl = (string)item.GetWaitingTrackBackUrls()[ 0 ];
						// The head URL leaves the waiting list before sending, so the next request
						// takes the following URL even if this one fails.
						item.MoveWaitingTrackBackUrlToProcessing( targetUrl );
						item.Update();
					}
				} // lock するブロックの終了点

				// Returning here still runs finally, but with targetUrl null it changes no list.
				if ( targetUrl == null )
				{ // もう送信する宛先がなかったら

					using ( NhQuickDocument doc = new MyOutputDocument( page.Response.Output, "TrackBack ping送信の終了", item.Keyword ) )
					{
						doc.B.WriteHxText( 1, "TrackBack ping送信の終了" );
						doc.B.WritePText( "送信対象リストの全てのTrackBack URLへの送信を完了しました。" );
						WriteLib.WriteHorizontalLine( doc.B );
						WriteLib.WriteAdminFooter( doc.B, item.Keyword );
					}

					// 制御はもう戻ってくる必要はないので、return してしまう
					return;

				}

				// 送信済みリストに入っていた場合は、送信しない

				if ( forceToReSend==false && item.GetAlreadySentTrackBackUrls().Contains( targetUrl ) )
				{
					using ( NhQuickDocument doc = new MyOutputDocument( page.Response.Output, "TrackBack ping重複送信の確認", item.Keyword ) )
					{
						doc.B.WriteHxText( 1, "TrackBack ping重複送信の確認" );
						doc.B.WritePText( "指定されたURLは、既にTrackBack ping送信を行っています。" );
						doc.B.WritePText( "送信先: " + targetUrl );
						using ( NhP p = doc.B.CreateP() )
						{
							p.WriteText( "[" );
							p.WriteAText( WriteLib.BuildUrlToSendingTrackBackProcedure( TrackBackSendWebProcItem, itemID, targetUrl ), "このTrackBack URLに対して再送信する" );
							p.WriteText( "][" );
							// The URL is URL-encoded so it fits safely as one query value in the
							// delete-confirm link.
							p.WriteAText( "AdminFn.aspx?fn=deltbreqconf&id=" + itemID.ID + "&url=" + HttpUtility.UrlEncode(targetUrl), "このTrackBack URLを削除して、TrackBack pingを続ける" );
							p.WriteText( "]" );
						}
						WriteLib.WriteHorizontalLine( doc.B );
						doc.B.WritePText( "御注意: 上の2つのリンク以外の操作を行うと、これ以後のTrackBack ping送信に作業が進まなくなり、送信されません。" );
						WriteLib.WriteHorizontalLine( doc.B );
					}

					// 制御はもう戻ってくる必要はないので、return してしまう
					return;
				}

				// TrackBack ping 送信

				TrackBackTransmitter trackBackTransmitter =
					new TrackBackTransmitter(
						WriteLib.BuildContentAbsoluteUrl( page.Request.Url, item.ItemID ),
						targetUrl,
						item.Subject,
						item.GetDigestText(),
						SectionDefManager.GetSectionDef( item.Keyword ).Title );

				// A failed send is turned into an exception, so it takes the same error path as
				// any exception thrown earlier in the try block.
				if ( trackBackTransmitter.Succeeded==false )
				{ // エラーが発生したら
					throw new ApplicationException( trackBackTransmitter.Message );
				}

				succeeded = true;
			}
			catch ( Exception ex )
			{

				using ( NhQuickDocument doc = new MyOutputDocument( page.Response.Output, "TrackBack ping送信のエラー", item.Keyword ) )
				{
					doc.B.WriteHxText( 1, "TrackBack ping送信のエラー" );
					doc.B.WritePText( "TrackBack pingの送信に失敗しました。" );
					doc.B.WritePText( "送信先: " + targetUrl );
					using ( NhP p = doc.B.CreateP() )
					{
						p.WriteText( "[" );
						p.WriteAText( WriteLib.BuildUrlToSendingTrackBackProcedure( TrackBackSendWebProcItem, itemID, targetUrl ), "このTrackBack URLに対して再送信する" );
						p.WriteText( "][" );
						// This link carries no URL, so the next waiting URL is taken. The failed
						// one has already been moved to pending by finally.
						p.WriteAText( WriteLib.BuildUrlToSendingTrackBackProcedure( TrackBackSendWebProcItem, itemID ), "このTrackBack URLをペンディングリストに入れTrackBack pingを続ける" );
						p.WriteText( "][" );
						p.WriteAText( "AdminFn.aspx?fn=deltbreqconf&id=" + itemID.ID + "&url=" + HttpUtility.UrlEncode(targetUrl), "このTrackBack URLを削除して、TrackBack pingを続ける" );
						p.WriteText( "]" );
					}
					doc.B.WritePText( "ペンディングリストに入れたTrackBack URLは、あとで再び送信を試みることができます。コンテンツの作成ページで、ペンディングリストのこのURLを選択した後、[選択したTrackBack URLを再度トラックバック送信対象に]ボタンをクリックして下さい。" );
					WriteLib.WriteHorizontalLine( doc.B );
					doc.B.WritePText( "御注意: 上の3つのリンク以外の操作を行うと、これ以後のTrackBack ping送信に作業が進まなくなり、送信されません。" );
					WriteLib.WriteHorizontalLine( doc.B );
					doc.B.WriteHxText( 2, "例外情報" );
					// The exception text is split into lines, and each line is written as its own
					// paragraph.
					StringReader sr = new StringReader( ex.ToString() );
					for ( string line; (line=sr.ReadLine())!=null; )
					{
						doc.B.WritePText( line );
					}
					WriteLib.WriteHorizontalLine( doc.B );
				}

				// 制御はもう戻ってくる必要はないので、return してしまう
				return;

			}
			finally
			{
				// This runs on every exit from the try block. It moves a URL out of processing
				// only if one was picked.
				if ( targetUrl!=null )
				{

					if ( succeeded )
					{
						item.MoveProcessingTrackBackUrlToAlreadySent( targetUrl );
						item.Update();
					}
					else
					{
						item.MoveProcessingTrackBackUrlToPending( targetUrl );
						item.Update();
					}
				}
			}
			
			// The redirect comes after finally, so the lists are already updated before the next
			// request reads them.
			if ( succeeded )
			{
				page.Response.Redirect( WriteLib.BuildUrlToSendingTrackBackProcedure( TrackBackSendWebProcItem, itemID ) );
			}
		}
		#endregion
	}
}
