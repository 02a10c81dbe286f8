/*
 * Indexes the items of one folder by ID and by keyword, loading each item from its file only on
 * request and holding loaded items through weak references so they can be reclaimed. The
 * constructor scans the file names once to fill three tables: fullList maps each ID to its weak
 * reference (null until loaded), keywordList maps each ID to its keyword, and keywordBasedList
 * maps each keyword to a table of its IDs. Every ancestor keyword also gets an empty table. After
 * construction, changes to the tables are made under a lock on the instance, and each Item
 * receives notifyUpdate as a callback that moves its ID between keyword tables. Keyword queries
 * match keywordBasedList keys by prefix to take in sub-keywords, and ordering relies on
 * ItemID.CompareTo.
 */
using System;
using System.Collections;
using System.IO;

namespace MagSiteLib
{
	/// <summary>
	/// コンテンツ名をキーとして、ファイル情報やアイテム情報にアクセスできる
	/// ハッシュテーブルを内部に保持するクラスです。
	/// 初期化時に、指定されたユーザーファイルを検索して、一覧に加えます。
	/// ここでは、日付計算を行いポインタを算出する機能も持たせています
	/// </summary>
	public class ItemList
	{
		/// <summary>
		/// フルパスのファイル名を取得するための関数へのデリゲートオブジェクトです。
		/// </summary>
		private GetItemFileName getItemFileName;

		/// <summary>
		/// コンテンツ名一覧に指定のアイテムIDがあるかを返し、
		/// 実体が存在するかを返します。
		/// </summary>
		/// <param name="itemID">アイテムID</param>
		public bool IsExist( ItemID itemID )
		{
			// Only membership in fullList is checked; the item file itself is not examined. An ID
			// whose keyword was dropped by RemoveKeywordFromIndexes still counts as existing.
			lock( this )
				return fullList.ContainsKey( itemID );
		}

		/// <summary>
		/// 指定の日付のアイテムを削除します。
		/// </summary>
		public void Remove( ItemID itemID )
		{
			lock( this )
			{
				// The keyword is read before any table entry is removed, because it is needed both
				// to build the file name and to find the keyword table. It is null for an ID
				// without a keyword or one that is not registered.
				FullKeyword keywordToRemove = ( FullKeyword )keywordList[ itemID ];

				// ファイル情報とアイテム情報を削除する
				File.Delete( getItemFileName( itemID,  keywordToRemove ) );
				// The item's attached and resize-cache directories, including their backups, are
				// deleted together with the item.
				ItemFileManager.RemoveAttachedFiles( itemID );
				fullList.Remove( itemID );
				keywordList.Remove( itemID );

				// キーワードをベースにした一覧からも削除する
				// ファイル名に"_"のないアイテムはキーワードがnullなので、その一覧はない
				Hashtable removeKeywordList = keywordToRemove == null ? null : ( Hashtable )keywordBasedList[ keywordToRemove ];
				if( removeKeywordList != null )
					removeKeywordList.Remove( itemID );

				// After the indexes are cleared, the ID is also dropped from the access ranking
				// and the trackback records.
				ContentAccessRanking.RemoveItem( itemID );
				TrackBackRecordManager.RemoveContent( itemID );
			}
		}

		/// <summary>
		/// itemBaseのNotifyUpdateとして登録するもの。
		/// Keywordが更新された場合に、itemListのKeywordBasedListを更新する
		/// （itemList内から呼ばれる場合は、oldListには自分自身は存在しないので大丈夫）
		/// </summary>
		private void notifyUpdate( ItemID itemID, FullKeyword oldKeyword, FullKeyword newKeyword )
		{
			lock( this )
			{
				{
					// Removing the ID from the old table before adding it to the new one means an
					// unchanged keyword works: the ID leaves and re-enters the same table instead
					// of hitting the duplicate-key exception of Hashtable.Add.
					Hashtable oldKeywordList = ( Hashtable )keywordBasedList[ oldKeyword ];
					if( oldKeywordList != null )
						oldKeywordList.Remove( itemID );
				}
				{
					Hashtable newKeywordList = ( Hashtable )keywordBasedList[ newKeyword ];
					if( newKeywordList == null )
					{
						newKeywordList = new Hashtable();
						keywordBasedList.Add( newKeyword, newKeywordList );
					}
					// The new entry reuses whatever fullList holds for the ID, either a weak
					// reference or null. Hashtable.Add throws if the ID is already in the new
					// table.
					newKeywordList.Add( itemID, fullList[ itemID ] );
				}
				// keywordList is updated last; later GetFullKeyword and Remove calls then see the
				// new keyword.
				keywordList[ itemID ] = newKeyword;
			}
		}

		/// <summary>
		/// 親Keywordを表すKeywordがなかった場合に補充するための関数です。
		/// </summary>
		private void addEmptyParentKeyword( FullKeyword keyword )
		{
			// Registers each proper prefix of the keyword as an empty keyword if it is missing, so
			// parent keywords appear in GetKeywordList and IsKeyword. For Keywords ["a","b","c"]
			// it checks ["a"] and ["a","b"]. The full keyword itself is never added here, and a
			// one-part keyword adds nothing.
			for( int i = 1 ; i < keyword.Keywords.Length ; i++ )
			{
				string[] partialKeywords = new string[ i ];
				for( int j = 0 ; j < i ; j++ )
					partialKeywords[ j ] = keyword.Keywords[ j ];
				FullKeyword partialKeyword = new FullKeyword( partialKeywords );

				if( keywordBasedList[ partialKeyword ] == null )
					keywordBasedList.Add( partialKeyword, new Hashtable() );
			}
		}
		
		/// <summary>
		/// 指定した引数で、新規にアイテムエントリを作成し、
		/// アイテムファイルの実体を作成し、ItemListに加入させる。
		/// </summary>
		/// <param name="itemID">アイテムID</param>
		public void AddItem( ItemID itemID, Item templateItem )
		{
			lock( this )
			{
				// Draft IDs are rejected before any file or table is touched.
				if( itemID.IsDraftItemID() )
					throw new ApplicationException( "ID " + itemID.ID
						+ "はドラフト用なので、正規コンテンツとしては追加できません。" );

				Item newItem = new Item( itemID, templateItem, getItemFileName, new NotifyUpdate( notifyUpdate ) );
				// Update runs before registration, so if it throws, no table changes. A duplicate
				// ID makes the fullList.Add below throw ArgumentException, after Update has
				// already run.
				newItem.Update();

				// ファイルエントリに登録する
				fullList.Add( itemID, new WeakReference( newItem ) );
				keywordList.Add( itemID, newItem.Keyword );

				// キーワード一覧に登録する
				#region キーワード一覧に登録する
				Hashtable list = ( Hashtable )keywordBasedList[ newItem.Keyword ];
				// A new keyword gets its own table plus any missing ancestor keywords; an existing
				// keyword just gains the ID. The keyword table holds a separate WeakReference to
				// the same item.
				if( list == null )
				{
					list = new Hashtable();
					keywordBasedList.Add( newItem.Keyword, list );
					addEmptyParentKeyword( newItem.Keyword );
				}
				list.Add( itemID, new WeakReference( newItem ) );
				#endregion
			}
		}

		/// <summary>
		/// 指定した引数で、新規にアイテムエントリを作成し、
		/// アイテムファイルの実体を作成し、ItemListに加入させる。テンプレート版
		/// </summary>
		/// <param name="itemID">アイテムID</param>
		public void AddItem( ItemID   itemID, 
		                     string   subject, 
		                     EBodyType bodyType,
		                     string   body, 
		                     FullKeyword keyword,
		                     Item.AttachedFile[] attachedFiles )
		{
			// Builds an in-memory template item from the arguments and hands it to the
			// two-argument AddItem, which creates the stored item from it. The lock is taken
			// there, not here.
			Item newTemplate = new Item(
				getItemFileName, itemID, keyword,
				new NotifyUpdate( notifyUpdate ) );

			newTemplate.Subject = subject;
			newTemplate.BodyType = bodyType;
			newTemplate.Body = body;
			// Attachments are cleared before the given ones are added, so the template holds
			// exactly the array passed in. An empty array gives an item without attachments.
			newTemplate.ClearAttachedFiles();
			foreach( Item.AttachedFile attachedFile in attachedFiles )
				newTemplate.AddAttahedFile( attachedFile.Number, attachedFile.FileName,
				                            attachedFile.Name, attachedFile.PixelSize,
				                            attachedFile.DisabledInMenu );

			AddItem( itemID, newTemplate );
		}

		/// <summary>
		/// 指定した引数で、新規にアイテムファイルを作成し、ItemListに加入させる。
		/// 添付ファイルなしシグネチャ版
		/// </summary>
		/// <param name="itemID">アイテムID</param>
		/// <param name="subject">件名</param>
		/// <param name="bodyType">アイテム本文のタイプ</param>
		/// <param name="body">アイテム本文</param>
		/// <param name="keyword">キーワード</param>
		public void AddItem( ItemID   itemID, 
		                     string   subject, 
		                     EBodyType bodyType,
		                     string   body, 
		                     FullKeyword keyword )
		{
			// Delegates with an empty attachment array.
			AddItem( itemID, subject, bodyType, body, keyword, new Item.AttachedFile[0] );
		}

		/// <summary>
		/// 今日を上限とする日付制限を行います。
		/// 未来日は、テストのために停止を行います。
		/// </summary>
		private void DateLimitCheck()
		{
			// 厳密には、Item作成時時刻表示等の関係上、その日の24時以降の締切りとしておいた方がよい
			DateLimitChecker.Check( DateTime.Now, Customize.DateTimeToUse );
		}

		/// <summary>
		/// 未完成のドラフトアイテムからの位置づけの変更を行います。（日付指定）
		/// 指定IDが既に使用されている場合は例外がスローされます。
		/// </summary>
		/// <param name="underConstructionItemID">ドラフトアイテムのID</param>
		/// <param name="normalItemID">アイテムを保存するID</param>
		public void AddItemFromUnderConstructionDraftItem(
			ItemID underConstructionItemID, ItemID normalItemID )
		{
			// The date limit check runs before the lock is taken and before anything is changed.
			DateLimitCheck();
			lock( this )
			{
				// The ID is checked before anything moves. If the ID is taken, the draft, its
				// attachments and the categories stay untouched.
				if( IsExist( normalItemID ) )
					throw new IdAlreadyExistException( "指定された日付時刻は既に使用されています。別の日付時刻をお使い下さい。" );
				Item underConstructionItem = DraftManager.GetItem( underConstructionItemID );

				// 添付ファイルをmoveする
				ItemFileManager.MoveAttachedFiles(
					underConstructionItemID, normalItemID );

				// カテゴリ情報にコンテンツ名を追加し、カテゴリファイルを更新する
				foreach( string categoryName in underConstructionItem.GetCategoryNames() )
				{
					// Each category named by the draft gains the new ID and is saved.
					Category modifyCategory = CategoryManager.OnlyOneCache.GetCategory( categoryName );
					modifyCategory.Add( normalItemID.ID );
					modifyCategory.Update();
				}

				// アイテム情報を記憶し、ドラフトアイテム用のファイル情報を削除する。
				AddItem( normalItemID, underConstructionItem );

				// The draft is removed only after AddItem has registered the normal item.
				DraftManager.Remove( underConstructionItemID );
			}
		}

		/// <summary>
		/// 唯一の日付になるようにドラフトアイテムを断定します。
		/// 既に同じ日時に作成されたアイテムがあれば、それをドラフトアイテムを元に
		/// 置き換えます。
		/// </summary>
		public void ReplaceItemWithDuplicatedDraftItem(
			ItemID duplicatedDraftItemID, ItemID normalItemID )
		{
			DateLimitCheck();
			lock( this )
			{
				// There is no existence check here; the item to replace is fetched with GetItem.
				Item duplicatedDraftItem = DraftManager.GetItem( duplicatedDraftItemID );

				// 添付ファイルをmoveする
				ItemFileManager.MoveAttachedFiles(
					duplicatedDraftItemID, normalItemID );

				// カテゴリ情報を正しく更新する
				Item itemToReplace = GetItem( normalItemID );
				// Categories are compared before CopyFrom, because afterwards the target already
				// carries the draft's categories and the difference would be lost. For current
				// {A,B} and draft {B,C}, C gains the ID, A loses it, and B is not touched.
				lock( itemToReplace )
				{
					// これから含められるカテゴリを登録する
					foreach( string categoryName in duplicatedDraftItem.GetCategoryNames() )
						if( !itemToReplace.GetCategoryNames().Contains( categoryName ) )
						{
							Category modifyCategory = CategoryManager.OnlyOneCache.GetCategory( categoryName );
							modifyCategory.Add( normalItemID.ID );
							modifyCategory.Update();
						}

					// これから外すカテゴリを除去する
					foreach( string categoryName in itemToReplace.GetCategoryNames() )
						if( !duplicatedDraftItem.GetCategoryNames().Contains( categoryName ) )
						{
							Category modifyCategory = CategoryManager.OnlyOneCache.GetCategory( categoryName );
							modifyCategory.Remove( normalItemID.ID );
							modifyCategory.Update();
						}

					// アイテム情報を反映する。ファイル情報は触る必要なし。
					itemToReplace.CopyFrom( duplicatedDraftItem );
					// The ID stays the same, so the fullList and keywordList entries for it are
					// left as they are here.
					itemToReplace.Update();
				}

				// ドラフト用ファイル情報とアイテム情報を削除する
				DraftManager.Remove( duplicatedDraftItemID );
			}
		}

		/// <summary>
		/// 指定日付のItemが読み込まれたかどうかを判定します。
		/// </summary>
		/// <param name="itemID">アイテムID</param>
		/// <returns>読み込みが行われたらtrueが帰ります。読み込まれていなければfalseが返ります。</returns>
		public bool IsLoaded( ItemID itemID )
		{
			// Throws for unknown IDs. A null entry, as left by the constructor, counts as not
			// loaded, as does a weak reference whose target the garbage collector has reclaimed.
			lock( this )
			{
				// 日付がなければ例外
				if( !fullList.ContainsKey( itemID ) )
					throw new InvalidOperationException( itemID.ID + "は存在しないアイテムIDです。" );

				WeakReference item = ( WeakReference )fullList[ itemID ];
				if( item != null && item.Target != null )
					return true;
				else
					return false;
			}
		}

		/// <summary>
		/// ItemListの中に保持しているItemのインスタンスを取り出します。
		/// 日付が存在しない場合は、何もしないItemインスタンスが返されます。
		/// </summary>
		public Item GetItem( ItemID itemID )
		{
			lock( this )
			{
				// Unknown IDs return Item.DummyItem rather than null.
				if( !fullList.ContainsKey( itemID ) )
					return Item.DummyItem;

				WeakReference item = ( WeakReference )fullList[ itemID ];
				if( item != null )
				{
					// Target is read once into a local, because reading it twice could find the
					// object reclaimed between the check and the use.
					object targetItem = item.Target;
					if( targetItem != null )
						return ( Item )targetItem;
				}

				// If no live item exists, it is rebuilt from its file through getItemFileName and
				// the stored keyword. A fresh weak reference then replaces the entry in fullList,
				// so later calls return the same instance while it stays reachable.
				Item loadedItem =
					new Item( getItemFileName, itemID,
					          ( FullKeyword )keywordList[ itemID ], new NotifyUpdate( notifyUpdate ) );
				fullList[ itemID ] = new WeakReference( loadedItem );
				return loadedItem;
			}
		}

		/// <summary>
		/// 登録されたItemIDの一覧（順不動）を得ます。
		/// </summary>
		public ItemID[] GetItemIDs()
		{
			lock( this )
			{
				// The keys are copied into a new array under the lock, so callers can keep or
				// change the array without affecting the list.
				ItemID[] rtn = new ItemID[ fullList.Count ];
				fullList.Keys.CopyTo( rtn, 0 );
				return rtn;
			}
		}

		/// <summary>
		/// 指定されたキーワードに登録されたItemIDの一覧（順不動）を得ます。
		/// </summary>
		public ItemID[] GetItemIDs( FullKeyword keyword )
		{
			lock( this )
			{
				// An unregistered keyword gives an empty array. A registered parent keyword with
				// no items of its own also gives an empty array.
				Hashtable items = ( Hashtable )keywordBasedList[ keyword ];
				if( items == null )
					return new ItemID[0];

				ItemID[] rtn = new ItemID[ items.Count ];
				items.Keys.CopyTo( rtn, 0 );
				return rtn;
			}
		}

		/// <summary>
		/// 指定されたキーワードに登録されたItemIDの一覧を
		/// サブキーワード込みで得ます。ソートする場合は各キーワードグループ間
		/// の順番は保証されません。
		/// </summary>
		public ItemID[] GetItemIDsIncludingSubKeywords(
			FullKeyword keyword, bool sortEachKeyword )
		{
			lock( this )
			{
				// まず、大きさを特定します。
				int size = 0;
				// Works in two passes. The first totals the sizes of the keyword's own table and
				// of every sub-keyword table, so the result array is allocated once. The second
				// copies into it at a running offset.
				Hashtable keywordItems = ( Hashtable )keywordBasedList[ keyword ];
				FullKeyword[] subKeywordList = GetSubKeywordList( keyword );
				if( keywordItems != null )
					size += keywordItems.Keys.Count;
				foreach( FullKeyword subKeyword in subKeywordList )
				{
					Hashtable subItems = ( Hashtable )keywordBasedList[ subKeyword ];
					if( subItems != null )
						size += subItems.Keys.Count;
				}

				// 確保した一時バッファにコピーします。
				ItemID[] rtn = new ItemID[ size ];
				// The keyword's own IDs come first, then each sub-keyword group in
				// keywordBasedList key order. With 2 own IDs and one sub-keyword holding 3, the
				// groups fill indexes 0–1 and 2–4.
				int rtnStoreIndex = 0;
				if( keywordItems != null )
				{
					if( sortEachKeyword )
					{
						ItemID[] keywordItemIDList = new ItemID[ keywordItems.Count ];
						keywordItems.Keys.CopyTo( keywordItemIDList, 0 );
						Array.Sort( keywordItemIDList );
						keywordItemIDList.CopyTo( rtn, rtnStoreIndex );
					}
					else
						keywordItems.Keys.CopyTo( rtn, rtnStoreIndex );
					rtnStoreIndex += keywordItems.Keys.Count;
				}
				foreach( FullKeyword subKeyword in subKeywordList )
				{
					Hashtable subItems = ( Hashtable )keywordBasedList[ subKeyword ];
					if( subItems != null )
					{
						if( sortEachKeyword )
						{
							ItemID[] subItemIDList = new ItemID[ subItems.Count ];
							subItems.Keys.CopyTo( subItemIDList, 0 );
							Array.Sort( subItemIDList );
							subItemIDList.CopyTo( rtn, rtnStoreIndex );
						}
						else
							subItems.Keys.CopyTo( rtn, rtnStoreIndex );
						rtnStoreIndex += subItems.Keys.Count;
					}
				}

				return rtn;
			}
		}

		/// <summary>
		/// 指定されたキーワードに登録されたItemIDの一覧を
		/// サブキーワード込みで得ます。
		/// </summary>
		public ItemID[] GetItemIDsIncludingSubKeywords( FullKeyword keyword )
		{
			return GetItemIDsIncludingSubKeywords( keyword, false );
		}

		/// <summary>
		/// 指定されたキーワードに登録されたItemIDのうち、一番 結合の大きいItemID
		/// を得ます。無かった場合は、ItemID.NoItemが返ります。
		/// </summary>
		public ItemID GetLatestItemIDIncludingSubKeywords( FullKeyword keyword )
		{
			// A linear scan keeps the largest ID by ItemID.CompareTo. An empty list returns
			// ItemID.NoItem without any comparison.
			ItemID[] list = GetItemIDsIncludingSubKeywords( keyword );

			if( list.Length == 0 )
				return ItemID.NoItem;

			ItemID latest = list[ 0 ];
			for( int i = 1 ; i < list.Length ; i++ )
				if( list[ i ].CompareTo( latest ) > 0 )
					latest = list[ i ];
			return latest;
		}

		/// <summary>
		/// 指定されたキーワードに登録されたItemIDのうち、一番 結合の大きいItemID
		/// を得ます。無かった場合は、ItemID.NoItemが返ります。
		/// </summary>
		public ItemID GetLatestItemID( FullKeyword keyword )
		{
			// Same scan as GetLatestItemIDIncludingSubKeywords, but over the keyword's own IDs
			// only.
			ItemID[] list = GetItemIDs( keyword );

			if( list.Length == 0 )
				return ItemID.NoItem;

			ItemID latest = list[ 0 ];
			for( int i = 1 ; i < list.Length ; i++ )
				if( list[ i ].CompareTo( latest ) > 0 )
					latest = list[ i ];
			return latest;
		}

		/// <summary>
		/// 指定キーワードにある結合の小さなコンテンツ名で、
		/// 「~about_keyword」であるものを検索し、コンテンツ名を返します。
		/// 存在しなかったときは、ItemID.NoItemが返ります
		/// </summary>
		public ItemID GetAboutKeywordID( FullKeyword keyword )
		{
			// Returns the first match in table order among the keyword's own IDs; sub-keywords are
			// not searched.
			ItemID[] list = GetItemIDs( keyword );
			foreach( ItemID itemID in list )
				if( itemID.IsAboutKeywordItemID() )
					return itemID;

			return ItemID.NoItem;
		}

		/// <summary>
		/// 指定キーワードにある結合の小さなコンテンツ名で、
		/// 「~common_notice」であるものを検索し、コンテンツ名を返します。
		/// 存在しなかったときは、ItemID.NoItemが返ります
		/// </summary>
		public ItemID GetCommonNotifyID( FullKeyword keyword )
		{
			// Like GetAboutKeywordID, this looks only at the keyword's own IDs and returns the
			// first match in table order.
			ItemID[] list = GetItemIDs( keyword );
			foreach( ItemID itemID in list )
				if( itemID.IsCommonNoticeItemID() )
					return itemID;

			return ItemID.NoItem;
		}

		/// <summary>
		/// 指定されたキーワードが登録されているかどうかを調べます。
		/// </summary>
		public bool IsKeyword( FullKeyword keyword )
		{
			// nokeywordは、常にあるとみなします。
			if( keyword.IsNoKeyword() )
				return true;

			// それ以外はリストを見て判定します。
			return keywordBasedList.ContainsKey( keyword );
		}

		/// <summary>
		/// キーワードが末端だった場合はtrueが返ります。
		/// </summary>
		public bool IsTerminalKeyword( FullKeyword keyword )
		{
			// A keyword counts as terminal when no registered keyword extends it. This also holds
			// for a keyword that is not registered at all.
			return GetSubKeywordList( keyword ).Length == 0;
		}

		/// <summary>
		/// キーワード一覧を得ます。
		/// </summary>
		public FullKeyword[] GetKeywordList()
		{
			// The result includes empty parent keywords and those added by AddNewKeyword, not only
			// keywords that carry items.
			FullKeyword[] rtn = new FullKeyword[ keywordBasedList.Count ];
			keywordBasedList.Keys.CopyTo( rtn, 0 );
			return rtn;
		}

		/// <summary>
		/// サブキーワードのリストを得ます
		/// </summary>
		public FullKeyword[] GetSubKeywordList( FullKeyword keyword )
		{
			// Collects every registered keyword that is strictly longer than the given one and
			// whose leading parts equal it part by part. For ["a"], both ["a","b"] and
			// ["a","b","c"] qualify, while ["a"] itself and ["ab"] do not. The result follows
			// table order.
			ArrayList tmpList = new ArrayList();
			foreach( FullKeyword keywordInKey in keywordBasedList.Keys )
				if( keywordInKey.Keywords.Length > keyword.Keywords.Length )
				{
					// あるキーワードが、指定された文字列を含んでいることを調べます。
					bool isSubKeyword = true;
					for( int i = 0 ; i < keyword.Keywords.Length ; i++ )
						if( keywordInKey.Keywords[ i ] != keyword.Keywords[ i ] )
						{
							isSubKeyword = false;
							break;
						}
					if( isSubKeyword )
						tmpList.Add( keywordInKey );
				}

			FullKeyword[] rtn = new FullKeyword[ tmpList.Count ];
			tmpList.CopyTo( rtn );
			return rtn;
		}

		/// <summary>
		/// サブキーワードのうち、１つ下の階層までのリストを得ます
		/// </summary>
		public FullKeyword[] GetOneLevelSubKeywordList( FullKeyword keyword )
		{
			// Uses the same prefix test as GetSubKeywordList, but only keywords exactly one part
			// longer qualify. So ["a"] yields ["a","b"] but not ["a","b","c"].
			ArrayList tmpList = new ArrayList();
			foreach( FullKeyword keywordInKey in keywordBasedList.Keys )
				if( keywordInKey.Keywords.Length == keyword.Keywords.Length + 1 )
				{
					// あるキーワードが、指定された文字列を含んでいることを調べます。
					bool isSubKeyword = true;
					for( int i = 0 ; i < keyword.Keywords.Length ; i++ )
						if( keywordInKey.Keywords[ i ] != keyword.Keywords[ i ] )
						{
							isSubKeyword = false;
							break;
						}
					if( isSubKeyword )
						tmpList.Add( keywordInKey );
				}

			FullKeyword[] rtn = new FullKeyword[ tmpList.Count ];
			tmpList.CopyTo( rtn );
			return rtn;
		}


		/// <summary>
		/// 結合が指定前に付いていて、直近のコンテンツを指定します。
		/// 指定IDに等しいもの（順位としては存在）はパスします。
		/// 無かったときは、ItemID.NoItemが返ります。
		/// </summary>
		public ItemID GetNextItemIDByKeyword( ItemID itemID, FullKeyword targetKeyword )
		{
			// The combined list is sorted in ascending order and the given ID is located by its ID
			// string; the neighbour at i+1 is returned. An ID that is absent, or that is last in
			// order, gives ItemID.NoItem.
			ItemID[] list = GetItemIDsIncludingSubKeywords( targetKeyword );
			Array.Sort( list );

			for( int i = 0 ; i < list.Length ; i++ )
				if( list[ i ].ID == itemID.ID )
				{
					if( i >= list.Length - 1 )
						break;
					return list[ i + 1 ];
				}
			
			return ItemID.NoItem;
		}

		/// <summary>
		/// 結合が指定後に付いていて、直近のコンテンツを指定します。
		/// 指定IDに等しいもの（順位としては存在）はパスします。
		/// 無かったときは、ItemID.NoItemが返ります。
		/// </summary>
		public ItemID GetPrevItemIDByKeyword( ItemID itemID, FullKeyword targetKeyword )
		{
			// Mirrors GetNextItemIDByKeyword but returns the neighbour at i−1. An ID that is
			// absent, or that is first in order, gives ItemID.NoItem.
			ItemID[] list = GetItemIDsIncludingSubKeywords( targetKeyword );
			Array.Sort( list );

			for( int i = 0 ; i < list.Length ; i++ )
				if( list[ i ].ID == itemID.ID )
				{
					if( i <= 0 )
						break;
					return list[ i - 1 ];
				}
			
			return ItemID.NoItem;
		}

		/// <summary>
		/// 指定した日付のコンテンツのキーワード（非パース型）を得ます。
		/// </summary>
		public FullKeyword GetFullKeyword( ItemID itemID )
		{
			// Returns null for an ID without a keyword or one that is not registered, since the
			// Hashtable indexer yields null for a missing key.
			return ( FullKeyword )keywordList[ itemID ];
		}

		/// <summary>
		/// アクセス回数を持たないキーワードを登録します
		/// </summary>
		public void AddNewKeyword( FullKeyword keyword )
		{
			lock( this )
			{
				// Only a missing keyword is added, together with its missing ancestors. An
				// existing keyword and its items are left alone.
				Hashtable targetKeywordList = ( Hashtable )keywordBasedList[ keyword ];
				if( targetKeywordList == null )
				{
					targetKeywordList = new Hashtable();
					keywordBasedList.Add( keyword, targetKeywordList );
					addEmptyParentKeyword( keyword );
				}
			}
		}

		/// <summary>
		/// キーワードｔｏ除外検索用索引から、キーワードを削除します。
		/// キーワードを削除後にアイテムを検索しても、指定キーワードのアイテムは
		/// 見つかりません。ファイル等の削除を行うのではないので注意して下さい。
		/// </summary>
		/// <param name="keyword">削除したいキーワード</param>
		public void RemoveKeywordFromIndexes( FullKeyword keyword )
		{
			lock( this )
			{
				// キーワードをベースにした一覧から削除します。
				keywordBasedList.Remove( keyword );

				// 一応なので、従属するitem一覧にも影響を行います。
				ArrayList keysToRemove = new ArrayList();
				// IDs are collected first and removed in a second loop, because a Hashtable cannot
				// be changed while its keys are being enumerated. The IDs stay in fullList, so
				// IsExist and GetItemIDs() still report them, and sub-keyword tables are left in
				// place.
				foreach( ItemID itemID in keywordList.Keys )
					if( ( FullKeyword )keywordList[ itemID ] == keyword )
						keysToRemove.Add( itemID );
				foreach ( ItemID itemIDToRemove in keysToRemove )
					keywordList.Remove( itemIDToRemove );
			}
		}

		/// <summary>
		/// 登録されたコンテンツ情報を表現するハッシュテーブルデータ
		/// </summary>
		private Hashtable fullList = new Hashtable();

		/// <summary>
		/// 登録されたコンテンツのキーワード情報を表現するハッシュテーブルデータ
		/// </summary>
		private Hashtable keywordList = new Hashtable();

		/// <summary>
		/// 登録されたコンテンツをキーワードをベースにして表わすハッシュテーブルデータ
		/// </summary>
		private Hashtable keywordBasedList = new Hashtable();

		/// <summary>
		/// 指定されたフォルダの下にある対象年月のフォルダを日検索して、
		/// 日付一覧やそこから求める年月一覧等を作成します。
		/// コンテンツ名は「 yyyy-mm-dd_XXXXXXXXXX.xml 」で、
		/// XXXXXXXXXXが結合です。結合
		/// 付きのコンテンツ名は、「yyyy-mm-dd.XX.XX_XXXXXXXXXX.xml」になります。
		/// XXがキーワードで、最大９つ設定できます。
		/// </summary>
		/// <remarks>
		/// 単に存在するコンテンツ一覧を作って管理するだけで、ItemBaseの生成は
		/// ダウンロードがあってから行われます。
		/// </remarks>
		public ItemList( GetItemFileName getItemFileName,
		                 GetItemSearchMask getItemSearchMask )
		{
			// The search mask supplies both the folder, through its directory part, and the file
			// pattern, through its name part.
			this.getItemFileName = getItemFileName;

			// 一覧コンテンツファイルの名前をリストアップする
			string[] contentFiles = Directory.GetFiles(
				Path.GetDirectoryName( getItemSearchMask() ),
				Path.GetFileName( getItemSearchMask() ) );

			// ファイル名から、日付及び、存在すればキーワードを抜き出す
			int underBarIndex;
			ItemID itemID;
			string itemName;
			FullKeyword keyword;
			Hashtable targetKeywordList;
			foreach( string file in contentFiles )
			{
				// Each file name without its extension is split at the first underscore.
				// "abc_def.xml" gives the ID "abc" and a keyword built from "def"; any later
				// underscores stay in the keyword part. A name without an underscore becomes an ID
				// with a null keyword and joins no keyword table.
				itemName = Path.GetFileNameWithoutExtension( file );
				underBarIndex = itemName.IndexOf("_");
				if( underBarIndex < 0 )
				{
					// Hashtable.Add throws if two files yield the same ID, such as "abc.xml" and
					// "abc_def.xml", and construction then fails.
					fullList.Add( new ItemID( itemName ), null );
					keywordList.Add( new ItemID( itemName ), null );
				}
				else
				{

					itemID = new ItemID( itemName.Substring( 0, underBarIndex ) );
					keyword = new FullKeyword( itemName.Substring( underBarIndex + 1 ) );
					// Entries start as null; an Item is created only when GetItem is first called
					// for that ID.
					fullList.Add( itemID, null );
					keywordList.Add( itemID, keyword );

					// キーワード一覧に登録する
					targetKeywordList = ( Hashtable )keywordBasedList[ keyword ];
					if( targetKeywordList == null )
					{
						targetKeywordList = new Hashtable();
						keywordBasedList.Add( keyword, targetKeywordList );
						addEmptyParentKeyword( keyword );
					}
					targetKeywordList.Add( itemID, null );
				}
			}

			// セクション定義で設定されているキーワードをキーワードファイルから
			// 読み込みます。
			FullKeyword[] keywordsInSectionDefs
				= SectionDefManager.GetKeywordsInSectionDefs();
			// Keywords named in the section definitions are registered afterwards, so they exist
			// even when no file carries them.
			foreach( FullKeyword newKeyword in keywordsInSectionDefs )
				AddNewKeyword( newKeyword );
		}
	}
}
