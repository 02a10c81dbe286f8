/*
 * Batches disk writes of AccessRanking objects. Callers queue a ranking through AddRequest, and a
 * background thread started by the static constructor wakes about once a second. On each wake it
 * moves queued entries into the wish table, saves each ranking whose due time has passed and
 * prunes dated ranking files once a day. Failures of that work are mailed to the administrator.
 * AddRequest also watches when the thread last ticked; if that was over a minute ago, it mails a
 * report and resumes the thread. Shared tables and times are guarded by the type lock, and the
 * queue is also locked on itself.
 */
using System;
using System.IO;
using System.Threading;
using System.Timers;
using System.Collections;

namespace MagSiteLib
{

	/// <summary>
	/// 遅延アップデート
	/// </summary>
	public class DelayedUpdater
	{

		/// <summary>
		/// Timestamp prefix of auto-written ranking files. MayStartsWithDateTime only checks that
		/// the first 14 characters are digits, and clearnSub then parses them with this pattern.
		/// </summary>
		private const string myDateTimeFormatString = "yyyyMMddHHmmss";
		/// <summary>
		/// Number of counted repeats of the same exception after which it is mailed again; the
		/// count grows by one per failing tick, so at one tick a second this is roughly an hour or
		/// more.
		/// </summary>
		private const int lastReportedExceptionLimit = 3600;

		// ざっそうとりしまりやくDelayedUpdater
		private static DateTime lastCleaningAt = DateTime.MinValue; // 最終ざっそうだったとき

		// ウィッシュテーブル
		static Hashtable wishTable = new Hashtable(); // Key = AccessRanking, Value = DateTime 書き込み時期の上限

		// リクエストキュー
		static Hashtable wishQueueTable = new Hashtable(); // Key = AccessRanking, Value = DateTime 書き込み時期の上限

		// ハウスキーパスレッド
		readonly static Thread houseKeeperThread;
		
		// スレッドタイマー 割り込み中は制御してはいけないはず
		static bool isTimerActive = true;

		// チェック状態確認用の時刻メンバー
		static DateTime lastCheckedTime = DateTime.MinValue; // ラストチェック時刻 = 一度発火して完了を見た時の時刻
		/// <summary>
		/// afterStartTimeTime and beforeStartTimeTime are both set at the end of every tick that
		/// passed the active check. processDoneTime is set only when a tick's work finished without
		/// an exception. All three are read only by the stall report in AddRequest.
		/// </summary>
		static DateTime afterStartTimeTime = DateTime.MinValue; // NextTimerStartRequest開始最終時刻
		static DateTime beforeStartTimeTime = DateTime.MinValue; // NextTimerStartRequest完了最終時刻
		static DateTime processDoneTime = DateTime.MinValue; //　処理完了最終時刻

		// 例外報告重複チェック用
		static string lastReportedExceptionString = "";
		/// <summary>
		/// Repeats of lastReportedExceptionString counted since it was last mailed; reset to zero
		/// after each mail.
		/// </summary>
		static int lastReportedExceptionCount = 0;

        // Wishテーブルの初期化
        // すでに登録されているwishリストをクリアする
		private static void initializeWishTable()
		{
            // Replaces the table instead of writing it, so wishes already moved from the queue are
            // dropped unsaved; the request queue is left alone and its entries are written on
            // later ticks.
            lock (typeof(DelayedUpdater))
            {
                wishTable = new Hashtable();
            }
		}

		//
		// タイマ制御に関して
		// ここから
		//

		private static void rawStartTimer()
		{
			// Resumes a suspended thread, or one asked to suspend while it sleeps, so calling this
			// while the thread runs does nothing; the thread object is the lock, so start and stop
			// don't interleave.
			lock (houseKeeperThread)
			{
				if ((houseKeeperThread.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested)) != 0) houseKeeperThread.Resume();
			}
		}

		private static void rawStopTimer()
		{
			lock (houseKeeperThread)
			{
				houseKeeperThread.Suspend();
			}
		}

		private static void startTimer()
		{
			lock (typeof(DelayedUpdater))
			{
				// The flag is set before resuming, so the first tick after the resume does its
				// work instead of returning early.
				isTimerActive = true;
				rawStartTimer();
			}
		}

		private static void stopTimer()
		{
			lock (typeof(DelayedUpdater))
			{
				// Setting the flag under the type lock means a tick waiting on that lock sees it
				// cleared and returns without writing.
				isTimerActive = false;
				rawStopTimer();
			}
		}

		//
		// タイマ制御に関して
		// ここまで
		//

		/// <summary>
		/// ざっそう作業のための基準時刻をリセットする。
		/// </summary>
		public static void Reset( DateTime date )
		{
			// A time in the future postpones cleaning until one day after it; DateTime.MinValue
			// lets the next tick clean.
			lastCleaningAt = date;
		}

		/// <summary>
		/// スレッドサスペンドを要求する。
		/// </summary>
		public static void SuspendThread()
		{
			stopTimer();
		}

		/// <summary>
		/// スレッドリスタートを要求する。
		/// </summary>
		public static void ResumeThread()
		{
			// Pending wishes are discarded before the restart; requests still in the queue survive
			// and are written on the next ticks.
			initializeWishTable();
			startTimer();
		}

		///
		/// テスト用ユニットがスレッドを動かすとトラブルになるためのメソッド
		/// 
		public static void SetTestingMode()
		{
			// Stops the thread before dropping wishes, so the background thread writes nothing
			// during tests; Flash still writes when called directly.
			stopTimer();
			initializeWishTable();
		}

		//
		// ざっそう機能
		//

		// 先頭にフォーマットと同じ形の数字文字列が並んでいるかいないかを判定する
		public static bool MayStartsWithDateTime( string filename )
		{
			// Names shorter than the 14-character pattern are rejected. A digit run that is not a
			// valid date still passes here and is rejected later by ParseExact in clearnSub.
			if ( filename.Length < myDateTimeFormatString.Length ) return false;
			for ( int i=0; i<myDateTimeFormatString.Length; i++ )
			{
				if (filename[i] < '0' || filename[i] > '9' ) return false;
			}
			return true;
		}

		// ざっそう下請け　自動書き出しファイルをキーワードアクセスランキング用に対象絞込のワイルドカードパスて与える必要がある
		private static void clearnSub( string wildcardPath, DateTime now, bool makeBak )
		{
			// 対象があるか調べる
            DateTime threshold = now.AddDays(-3); // 3日以上前は消す
			string [] list;
			try
			
			{
				// A missing directory throws DirectoryNotFoundException, which is an IOException,
				// so cleaning that pattern quietly does nothing.
				list = Directory.GetFiles( Path.GetDirectoryName(wildcardPath), Path.GetFileName(wildcardPath) );
			} 
			catch ( IOException )
			{
				return;
			}

			foreach ( string file in list )
			{
                string stem = Path.GetFileNameWithoutExtension(file); 
				// Only files whose stem begins with 14 digits are considered; every other file
				// matching the wildcard is never touched.
				if ( MayStartsWithDateTime( stem ) == false ) continue;
                string timeString = stem.Substring(0, myDateTimeFormatString.Length);
				try
				{
                    DateTime stampedTime = DateTime.ParseExact(timeString, myDateTimeFormatString, null);
					// A file is old when its stamped time is at or before three days ago. Cleaning
					// at noon removes files stamped noon three days earlier or before.
					if ( DateTime.Compare( stampedTime, threshold ) <= 0 )
					{
                        // ちょっと古いファイルである
                        try
                        {
                            // For the main files, makeBak renames them to .bak instead of deleting
                            // them. The .bak passes in Cleaning delete such backups once their own
                            // name stamp is old enough.
                            if ( makeBak )
							{ // ヒストリー情報を残すが、主ファイルを上書きしなくなる
                                string newname = Path.ChangeExtension(file, ".bak");
								// File.Move fails when the target exists, so any earlier .bak with
								// the same stem is deleted first.
								File.Delete( newname );
								File.Move( file, newname );						
							}
							else
							{ // 消す
								File.Delete( file );						
							}
						} 
                        catch (IOException)
                        {
                        }
					}
				}
				catch ( FormatException )
				{
				}
			}
		}

		/// <summary>
		/// アクセスランキング自動書き出しファイルを整理する
		/// </summary>
		/// <param name="now">判定標準時刻</param>
		public static void Cleaning( DateTime now )
		{
            // Runs at most once a day: it returns unless lastCleaningAt is at least a day before
            // now. After cleaning at 09:00, the next cleaning is the first tick at or after 09:00
            // the following day.
            if (DateTime.Compare(now.AddDays(-1), lastCleaningAt) < 0 ) return; // 1日に一回
            lock (typeof(DelayedUpdater))
            {
                // The .bak passes run before the renaming passes, so backups made in this call
                // survive until a later cleaning.
                clearnSub( Path.ChangeExtension( FileLayout.GetKeywordAccessRankingWildCard(), ".bak" ), now, false );
			    clearnSub( Path.ChangeExtension( FileLayout.GetContentAccessRankingWildCard(), ".bak" ), now, false );
                clearnSub( FileLayout.GetKeywordAccessRankingWildCard(), now, true );
                clearnSub( FileLayout.GetContentAccessRankingWildCard(), now, true );
            }
            // Recorded only after all four passes return; an exception escaping a pass leaves the
            // time unchanged, so the next tick tries again.
            lastCleaningAt = now;
		}

		// デザイアしたエントリを書く
		// forceAll == true の時は予定日時に関係なく全部吐き出す
		private static void flash( bool forceAll )
		{
			DateTime now;
			AccessRanking [] array;
            lock (typeof(DelayedUpdater))
            {
                now = DateTime.Now;
                // Keys are copied to an array first because due entries are removed from wishTable
                // inside the loop. If DelayedUpdate throws, that ranking stays in the table and is
                // retried on the next tick. Later rankings in the array also wait for that tick.
                array = new AccessRanking[wishTable.Keys.Count];
                wishTable.Keys.CopyTo(array, 0);
                foreach (AccessRanking ar in array)
                {
                    // Due means strictly after the stored time. AddRequest stores the request time
                    // plus one second, so a ranking is written on the first tick more than a
                    // second after its last request.
                    if (forceAll || DateTime.Compare(now, (DateTime)wishTable[ar]) > 0)
                    {
                        ar.DelayedUpdate();
                        wishTable.Remove(ar);
                    }
                }
            }
		}

		// キューを動かして、ウィッシュテーブルに吸収する
		private static void queueTransfer()
		{
			// リクエストキューをロックして、
            lock (typeof(DelayedUpdater))
			{
				lock ( wishQueueTable )
				{
                    foreach (AccessRanking ar in wishQueueTable.Keys)
                    {
                        // A newer request overwrites the stored due time, so a ranking requested
                        // again before it was written is postponed to one second after the latest
                        // request.
                        wishTable[ar] = wishQueueTable[ar]; // 追加する
                    }
                    wishQueueTable.Clear(); // 空にする
				}
			}
		}

		/// <summary>
		/// デザイアに従ってディスクにデータを書く
		/// </summary>
		/// <param name="dummy">なんでも可</param>
		private static void timerHandler( object dummy )
		{
			// ちゃんと定期的に呼ばれているならこの時刻を更新していくので、チェックできる。
			lastCheckedTime = DateTime.Now;

            // 停止状態であれば処理しない。
            // サスペンド、停止後に、割り込みスレッドか吐き出した場合を保護する
            lock (typeof(DelayedUpdater))
            {
                // The return is before the try, so a refused tick leaves the timing fields
                // unchanged; lastCheckedTime was still refreshed, so a thread stopped by the flag
                // does not look stalled.
                if (!isTimerActive) return;

                try
                {
                    try
                    {
                        // Queue transfer must come before flash so that requests made since the
                        // last tick are considered in this one; cleaning follows the writes.
                        queueTransfer(); // キューをウィッシュテーブルに吸収する。
                        flash(false); // ウィッシュテーブルを吐き出す。
                        Cleaning( DateTime.Now ); // 自動吐き出しファイルをクリーンする。
                        processDoneTime = DateTime.Now;
                    }
                    catch (Exception ex)
                    {
                        // Mails when the exception text differs from the last mailed one, or when
                        // the count is over the limit; otherwise a repeat is only counted. The
                        // same failure every tick gives one mail, then 3601 silent ticks, then
                        // another mail.
                        if (lastReportedExceptionString != ex.ToString() || lastReportedExceptionCount > lastReportedExceptionLimit)
                        {
                            SectionDef def = SectionDefManager.GetSectionDef(FullKeyword.RootKeyword);

                            System.Text.StringBuilder mailContents = new System.Text.StringBuilder();
                            mailContents.Append(def.Title);
                            mailContents.Append( "の遅延書き込みスレッドで例外が発生しました。\r\n" );
                            if (lastReportedExceptionString == ex.ToString() || lastReportedExceptionCount > lastReportedExceptionLimit)
                            {
                                mailContents.Append( "同じ例外が" + lastReportedExceptionLimit.ToString() + "回繰り返されました。\r\n" );
                            }

                            mailContents.Append( "繰り返し、同じ例外が発生する場合は問題を除去する必要があります。\r\n\r\n" );
                            mailContents.Append("例外情報:\r\n");
                            mailContents.Append(ex.ToString());

                            MailSender.Send(
                                def.AdminstratorMailAddress,
                                def.AdminstratorMailAddress,
                                def.Title + " 例外情報",
                                mailContents.ToString(),
                                def.SmtpServerHostName, new string[0]);

                            lastReportedExceptionString = ex.ToString();
                            lastReportedExceptionCount = 0;
                        }
                        else if (lastReportedExceptionString == ex.ToString())
                        {
                            lastReportedExceptionCount++;
                        }
                    }
                }
                finally
                {
                    // Runs for every tick that passed the active check, whether or not its work
                    // threw.
                    beforeStartTimeTime = DateTime.Now;
                    afterStartTimeTime = DateTime.Now;
                }
            }
        }

		private static void internalCallBack()
		{
			while ( true ) 
			{
				// Sleeps one second between ticks, so the period is one second plus the tick's own
				// work; the loop has no exit.
				Thread.Sleep(new TimeSpan( 0,0,1 ));
				try
				{
					timerHandler(null);
				}
				catch (Exception)
				{
					// timerHandler catches its work's exceptions, so only a failed report (section
					// lookup or mail) gets here; the thread goes on and reports again next tick.
				}
			}
		}

        /// <summary>
        /// 遅延書き込みをする
        /// </summary>
        public static void AddRequest(AccessRanking target)
        {
            // Only the queue lock is taken, so a request never waits while flash holds the type
            // lock writing files.
            lock ( wishQueueTable )
            {
                wishQueueTable[target] = DateTime.Now.AddSeconds(1); // 1秒後に発火
            }
            // 遅延書き込みが1分程度も動いていないときはメールで異常顧すする。
            DateTime now = DateTime.Now;
            // The watchdog fires when the last tick began more than a minute ago; MinValue means
            // no tick has run yet and is skipped. For example, a last tick at 10:00:00 and a
            // request at 10:01:05 trigger the report.
            if (lastCheckedTime != DateTime.MinValue &&
				DateTime.Compare(lastCheckedTime.AddMinutes(1), now) < 0) // 1分以上動いていないか？
            {
                SectionDef def = SectionDefManager.GetSectionDef(FullKeyword.RootKeyword);
                System.Text.StringBuilder text = new System.Text.StringBuilder();
                text.Append(def.Title);
				text.Append("にて1分以上の遅延書き込みの停止を確認しました。\r\n");
				text.Append("遅延書き込みを再スタートさせます。\r\n");
				text.Append("\r\n");
                text.Append("確認時刻:");
                text.Append(now.ToString("yyyy/MM/dd HH:mm:ss.fff"));
                text.Append("\r\n");
                text.Append("本体動作開始最終時刻:");
                text.Append(lastCheckedTime.ToString("yyyy/MM/dd HH:mm:ss.fff"));
                text.Append("\r\n");
                text.Append("本体動作終了最終時刻:");
                text.Append(processDoneTime.ToString("yyyy/MM/dd HH:mm:ss.fff"));
                text.Append("\r\n");
                text.Append("次タイマー起動要求開始最終時刻:");
                text.Append(afterStartTimeTime.ToString("yyyy/MM/dd HH:mm:ss.fff"));
                text.Append("\r\n");
                text.Append("次タイマー起動要求完了最終時刻:");
                text.Append(beforeStartTimeTime.ToString("yyyy/MM/dd HH:mm:ss.fff"));
                text.Append("\r\n");
                text.Append("遅延書き込みリクエストキュー(wishQueueTable)の項目数:");
                text.Append(wishQueueTable.Count.ToString());
                text.Append("\r\n");
                text.Append("遅延書き込み本体キュー(wishTable)の項目数:");
                text.Append(wishTable.Count.ToString());
                text.Append("\r\n");
                int workerThreads, completionPortThreads;
                ThreadPool.GetAvailableThreads(out workerThreads, out completionPortThreads);
                text.Append("使用できるワーカー スレッドの数:");
                text.Append(workerThreads.ToString());
                text.Append("\r\n");
                text.Append("使用できる非同期 I/O スレッドの数:");
                text.Append(completionPortThreads.ToString());
                text.Append("\r\n");
                // Moving lastCheckedTime to now before mailing stops further requests from sending
                // the same report until another minute passes without a tick.
                lastCheckedTime = now;
                try
                {
                    MailSender.Send(
                        def.AdminstratorMailAddress,
                        def.AdminstratorMailAddress,
                        def.Title + " 遅延書き込み再起動報告",
                        text.ToString(),
                        def.SmtpServerHostName, new string[0]);
                }
                finally
                {
                    // The finally resumes the thread even when the mail throws, and does nothing
                    // if the thread is not suspended. It does not set isTimerActive, so after
                    // SuspendThread the resumed thread ticks but skips its work.
                    rawStartTimer(); // 心配なのでスレッドを強制起動する。ダメならここで例外が出るが、それでしょうがない。
                }
            }
        }

		/// <summary>
		/// すべてのアクセスランキングを書き出させる
		/// </summary>
		public static void Flash()
		{
			// The queue is moved first so recent requests are included, then every wish is written
			// regardless of due time. It does not check isTimerActive. Reset then puts the next
			// cleaning off by a day.
			queueTransfer();
			flash(true);
			Reset(DateTime.Now);
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
        static DelayedUpdater()
        {
			// The thread is started on the first use of DelayedUpdater, so background writing
			// begins only once some code touches the class.
			houseKeeperThread = new Thread(new ThreadStart(internalCallBack));
			houseKeeperThread.IsBackground = true; // プロセスの終了を妨げない
			houseKeeperThread.Start();
        }
    }
}
