/*
 * Keeps one ranking file in memory as a list of PointTargetPair that countUp keeps sorted by
 * ascending count, so the highest counts sit at the end. CountUp, Clear and RemoveTarget change
 * the list under the object's lock and then ask DelayedUpdater to save. DelayedUpdater later calls
 * DelayedUpdate, which writes the list through a temporary file and keeps the previous file as
 * .bak. Targets are matched by their ToString text. The file holds each target's text and count on
 * alternate lines, turned back into objects by the FromString delegate on load.
 */
using System;
using System.IO;
using System.Collections;

namespace MagSiteLib
{
	public class AccessRanking
	{
		private FromString fromString;
		private string fullpath; // スレッドセーフなようにわずかに準備


		private ArrayList list; /* PointTargetPairベクトル */

        /// <summary>
		/// フルパスを取り出す
		/// </summary>
		public string FullPath
		{
			get 
			{ 
				return fullpath;
			}
		}

		/// <summary>
		/// アイテム数を取り出す。
		/// </summary>
		public int ListCount
		{
			get
			{
				return list.Count;
			}
		}

		/// <summary>
		/// 上位OO項目を配列にして返す
		/// </summary>
		/// <param name="numberOfTops">取得する数</param>
		/// <returns>上位ナンタラ配列</returns>
		public PointTargetPair [] GetTopList( int numberOfTops )
		{
            // Walks from the end of the list, so the result is in descending count order. Asking
            // for more than exist returns them all, and zero or less returns an empty array.
            lock ( this ) {
				ArrayList ret = new ArrayList();
				for ( int i=0; i<numberOfTops; i++ )
				{
					int ind = list.Count - i - 1;
					if ( ind < 0 ) break;
					ret.Add( list[ind] );
				}
				return (PointTargetPair [])ret.ToArray( typeof( PointTargetPair ) );
            }
		}

		/// <summary>
		/// 終端キーワードランキング主に絞ったを取り出す。
		/// </summary>
		/// <param name="numberOfTops">取得する数</param>
		/// <returns>上位ナンタラ配列</returns>
		public PointTargetPair [] GetTopListForKeywordRanking( int numberOfTops )
		{
            // Every target must be a FullKeyword; any other type throws at the cast.
            lock ( this ) {
				ArrayList ret = new ArrayList();
				// リストの後からなめるべし
				for ( int i=list.Count-1; i>=0 && ret.Count<numberOfTops; i-- )
				{
					// 取り出す
					FullKeyword target = (FullKeyword)((PointTargetPair)list[i]).Target;

					// 終端キーワードだったら記載する
					if ( ItemListManager.ContentList.IsTerminalKeyword( target ) )
					{
						// Non-terminal keywords are skipped without counting toward numberOfTops,
						// so filling the result may scan the whole list.
						ret.Add( list[i] );
					}
				}
				return (PointTargetPair [])ret.ToArray( typeof( PointTargetPair ) );
            }
		}

		/// <summary>
		/// 指定した指し手のカウントを返す。存在しない場合は 0
		/// </summary>
		/// <param name="target">比較用オブジェクト</param>
		/// <returns>カウント</returns>
		public int GetCount( object target )
		{
			// Linear search by ToString text that returns the first match's count.
			lock ( this ) {
				foreach ( PointTargetPair ppair in list )
				{
					if ( ppair.Target.ToString() == target.ToString() ) 
						return ppair.Count;
				}
				return 0;
			}
		}

		/// <summary>
		/// アイテムを追加する
		/// </summary>
		/// <param name="pair">カウントと指し手の組</param>
		public void Add( PointTargetPair pair )
		{
            lock (this)
            {
                // Appends without sorting, so pairs must arrive in ascending count order to keep
                // the list sorted; load does this by reading a file that save wrote in list order.
                list.Add(pair);
            }
		}

		// スレッド保護されていないやつ
		private void countUp( object countUpTarget )
		{
			// The caller must hold the lock; the search compares ToString text and stops at the
			// first match.
			for ( int i=0; i<list.Count; i++ )
			{
				object lookUpTarget = ((PointTargetPair)list[i]).Target;
				if ( lookUpTarget.ToString() == countUpTarget.ToString()  ) 
				{ // 発見
					((PointTargetPair)list[i]).Count++;

					int j = i;
					while ( true )
					{
						// The raised pair is swapped toward its place. Counts [1,2,2,5] with the
						// second pair raised to 3 swap once forward to [1,2,3,5]. An equal
						// neighbour stops the move, so the pair stays before others with the same
						// count.
						if ( j-1 >= 0 && ((PointTargetPair)list[j]).Count < ((PointTargetPair)list[j-1]).Count )
						{ // 該当位置より前にあって、より小さいものと交換する
							object dummy = list[j];
							list[j] = list[j-1];
							list[j-1] = dummy;
							j--;
						}
						else if ( j+1 < list.Count && ((PointTargetPair)list[j]).Count > ((PointTargetPair)list[j+1]).Count )
						{ // 該当位置より後にあって、より大きいものと交換する
							object dummy = list[j];
							list[j] = list[j+1];
							list[j+1] = dummy;
							j++;
						}
						else
						{
							break;
						}
					}

					return;
				}
			}
			// ここまで来たら新規登録せざるを得ない
			list.Add( new PointTargetPair( 0, countUpTarget ) );
			// A new target is appended with count 0, and the recursive call finds it and raises it
			// to 1, moving it backward. Counts [1,3] plus a new target become [1,3,1], then one
			// swap gives [1,1,3].
			countUp( countUpTarget );
		}

		// 手を叩く
		private void updateRequest()
		{
			DelayedUpdater.AddRequest(this);
		}

		/// <summary>
		/// 登録されている指し手のカウントを上げる。ただし、もし指し手が登録されていなかったら、登録する。
		/// </summary>
		/// <param name="countUpTarget">比較用オブジェクト</param>
		public void CountUp( object countUpTarget )
		{
            lock (this)
            {
                this.countUp(countUpTarget);
            }

            // The save request is made after releasing the lock; AddRequest takes only
            // DelayedUpdater's queue lock.
            updateRequest();
        }

		/// <summary>
		/// 結果確定の呼びだし
		/// </summary>
		public void DelayedUpdate()
		{
            lock (this)
            {
                // Holding the ranking's lock during save keeps CountUp and Clear from changing the
                // list while it is written.
                save();
            }
        }


		/// <summary>
		/// ファイルのロード
		/// </summary>
		private void load()
		{
			// Reads line pairs until either line is missing, so a lone trailing line is ignored. A
			// count line that is not an integer makes int.Parse throw out of the constructor. A
			// missing file leaves the list empty.
			list = new ArrayList();
			try
			{
				using ( StreamReader sr = File.OpenText( fullpath ) )
				{
					while ( true )
					{
						string target = sr.ReadLine();
						string strCount = sr.ReadLine();
						if ( target==null || strCount==null ) break;
						Add( new PointTargetPair( int.Parse( strCount ), fromString( target ) ) );
					}
				}
			}
			catch ( FileNotFoundException )
			{ 
				// もともとないならそのまま初期化を続ける。しかし、まだ誰もアクセスできないため
			}
		}

		/// <summary>
		/// セーブする
		/// ただし、内容が空であってファイルがないときは何もしない。
		/// </summary>
		private void save()
		{
            // まだ何もないならエラーにならないようにしておく。
            // 最後のデータが削除されたときは、削除したようにする。
            string bakPath = Path.ChangeExtension( fullpath, ".bak" );
            // An emptied list moves the existing file to .bak instead of writing an empty file, so
            // a later load finds no file and starts empty.
            if ( list.Count == 0 )
            {
                if ( File.Exists( fullpath ) == false ) return;
                File.Delete(bakPath);
                File.Move(fullpath, bakPath);
                return;
            }

            // テンポラリファイル
            string tempPath = Path.ChangeExtension( fullpath, ".$$$" );
            // Writing goes to a .$$$ file first, so an exception while writing leaves the current
            // file as it was.
            using ( StreamWriter writer = File.CreateText( tempPath ) )
            {
                foreach ( PointTargetPair ppair in list )
                {
                    writer.WriteLine( ppair.Target.ToString() );
                    writer.WriteLine( ppair.Count );
                }
            }

			// バックアップファイルは消して（.bakの拡張子）で退避する
			if ( File.Exists( fullpath ) )
			{
				// File.Move fails when the target exists, so the old .bak is deleted and the
				// current file then becomes the new .bak.
				File.Delete(bakPath);
				File.Move(fullpath, bakPath);
			}
			// テンポラリからの書き込みが成功したらでないと、テンポラリファイルが消えないため
			File.Move( tempPath, fullpath );
		}

		/// <summary>
		/// 全部削除する
		/// </summary>
		public void Clear()
		{
            lock (this)
            {
                // The save that follows finds the list empty and moves the file to .bak.
                list.Clear();
            }
            updateRequest();
        }

		/// <summary>
		/// ターゲットを削除する
		/// </summary>
		/// <param name="target">比較用ターゲット</param>
		public void RemoveTarget( object target )
		{
            bool found = false;
            lock ( this )
            {
                for (int i=0;i<list.Count;i++)
                {
                    if ( ((PointTargetPair)list[i]).Target.ToString() == target.ToString() )
                    {
                        // Only the first pair with matching text is removed, and a save is
                        // requested only when one was found; removal keeps the list sorted.
                        list.RemoveAt(i);
                        found = true;
                        break;
                    }
                }
            }
            if (found) updateRequest();
		}

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="filename"></param>
		public AccessRanking( string filename, FromString fromString )
		{
			this.fromString = fromString;
			// The path is made absolute once, so later changes of the current directory do not
			// change which file is saved.
			fullpath = Path.GetFullPath( filename );
			load();
		}
	}
}
