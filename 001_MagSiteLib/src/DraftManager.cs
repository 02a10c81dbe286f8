/*
 * Stores draft items as files in the draft folder. Each file is named by a 14-character item ID, a
 * separator and the full keyword, and drafts are found by listing that folder with the draft
 * search mask and matching the start of each name. Every public method locks on the DraftManager
 * type, so listing, numbering, writing and deleting drafts do not interleave between threads.
 * GetItemTimeStamp calls GetItem while already holding that lock, which the re-entrant monitor
 * allows. Items get FileLayout.GetContentFileName as their file-name callback and are written by
 * Item.Update, while ItemFileManager copies or removes attached files.
 */
using System;
using System.IO;

namespace MagSiteLib
{
	/// <summary>
	/// 下書きへのアクセスを制御するクラスです。
	/// </summary>
	public class DraftManager
	{
		/// <summary>
		/// Update callback handed to every draft Item; it does nothing, so keyword changes on
		/// drafts start no further work here.
		/// </summary>
		private static void notifyUpdate(ItemID itemID,FullKeyword oldKeyword,FullKeyword newKeyword)
		{
		}

		public static Item GetItem(ItemID draftItemID)
		{
			lock(typeof(DraftManager))
			{ 
					
				string searchPath = FileLayout.GetDraftContentSearchMask();
				string[] filePathes = System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(searchPath),System.IO.Path.GetFileName(searchPath));
				
				foreach (string fullFilePath in filePathes)
				{
					
					string itemIDAndKeyword = System.IO.Path.GetFileNameWithoutExtension(fullFilePath); //filename => id0.key.w.o.r.d
					
					// The first 14 characters must equal the whole ID. Substring(15) then skips
					// the one separator character after the ID, and the rest becomes the keyword:
					// an ID followed by ".news" yields keyword "news".
					if  ((itemIDAndKeyword.Length>=14)&&(itemIDAndKeyword.Substring(0,14)==draftItemID.ID))
					{
						return new Item(new GetItemFileName(FileLayout.GetContentFileName),draftItemID,new FullKeyword(itemIDAndKeyword.Substring(15)),new NotifyUpdate(notifyUpdate));
					}
				}

				// A missing draft gives Item.DummyItem rather than null; callers test IsDummyItem.
				return Item.DummyItem;
			}
		}

		public static void AddDumplicatedDraftItem(Item templateItem,ItemID newItemID)
		{
			lock(typeof(DraftManager))
			{
				// The new item takes its content from templateItem under newItemID. Nothing is
				// written until Update below, after the attached files are copied.
				Item item = new Item(newItemID,templateItem,new GetItemFileName(FileLayout.GetContentFileName),new NotifyUpdate(notifyUpdate));
		
				ItemFileManager.CopyAttachedFiles(templateItem.ItemID,newItemID);
				
				item.Update();
			}
		}

		public static ItemID ReserveDraftID(FullKeyword keyword)
		{
			lock(typeof(DraftManager))
			{ 

				string searchPath = FileLayout.GetDraftContentSearchMask();
				string[] filePathes = System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(searchPath),System.IO.Path.GetFileName(searchPath));
				int draftNumber = 0;

				// Finds the lowest draft number whose ID is not a prefix of any draft file name.
				// With drafts 0 and 1 on disk, numbers 0 and 1 match and the loop stops at 2. The
				// folder is listed once, before the loop.
				while (true)
				{

					bool find = false;
					foreach (string fullFilePath in filePathes)
					{
						string itemIDAndKeyword = System.IO.Path.GetFileNameWithoutExtension(fullFilePath); //filename => id0.key.w.o.r.d
						if ((itemIDAndKeyword.Length>=14)&&(itemIDAndKeyword.StartsWith(ItemID.CreateDraftItemID(draftNumber).ID)))
						{
							find = true;
							break;
						}
					}
					if (!find) break;
					draftNumber = draftNumber + 1;

				}
				
				ItemID itemID = ItemID.CreateDraftItemID(draftNumber);
				
				Item item = new Item(new GetItemFileName(FileLayout.GetContentFileName),itemID,keyword,new NotifyUpdate(notifyUpdate));
				// Writing an empty MagML draft at once puts a file with the new ID on disk, so the
				// next ReserveDraftID skips this number.
				lock(item)
				{ //初期化しておく。
					item.Subject="";
					item.BodyType = EBodyType.MagML;
					item.Body = "";
					item.Update();
				}
				return itemID;
			}
		}

		public static void Remove(ItemID itemID)
		{
			lock(typeof(DraftManager))
			{

				string searchPath = FileLayout.GetDraftContentSearchMask();// 全てのドラフトを対象
				string[] filePathes = System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(searchPath),System.IO.Path.GetFileName(searchPath));

				foreach (string fullFilePath in filePathes)
				{
					string itemIDAndKeyword = System.IO.Path.GetFileNameWithoutExtension(fullFilePath); //filename => id0.key.w.o.r.d
					// Only the first file starting with the ID is deleted. Attached files are
					// removed afterwards even when no content file matched.
					if ((itemIDAndKeyword.Length>=14)&&(itemIDAndKeyword.StartsWith(itemID.ID)))
					{
						System.IO.File.Delete(fullFilePath); //記事ファイル本体の削除
						break;
					}
				}

				ItemFileManager.RemoveAttachedFiles(itemID);
			}
		}

		private static ItemID[] getList(string searchPath)
		{
			lock(typeof(DraftManager))
			{

				string[] filePathes = System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(searchPath),System.IO.Path.GetFileName(searchPath));
				System.Collections.ArrayList itemIDs = new System.Collections.ArrayList();
				foreach (string fullFilePath in filePathes)
				{
					string fileName = System.IO.Path.GetFileName(fullFilePath); //filename => id0.key.w.o.r.d
					// Unlike the other scans, the length test uses the name with its extension.
					// Names whose first 14 characters fail ItemID.IsValidIDFormat are skipped
					// rather than raising an error.
					if (fileName.Length>=14)
					{
						string itemIDString = System.IO.Path.GetFileName(fullFilePath).Substring(0,14);
						if (ItemID.IsValidIDFormat(itemIDString)) itemIDs.Add(new ItemID(itemIDString));
					}
				}
				return (ItemID[])(itemIDs.ToArray(typeof(ItemID)));
			}
		}

		public static ItemID[] GetList(FullKeyword keyword)
		{
			return getList(FileLayout.GetDraftContentSearchMask(keyword));
		}

		public static ItemID[] GetList()
		{
			return getList(FileLayout.GetDraftContentSearchMask());
		}

		public static DateTime GetItemTimeStamp(ItemID itemID) // Item とか GetItemしてTimeStampとるのは記事に対するロックが無いので却下。
		{
			lock(typeof(DraftManager))
			{ 
			
				// Only draft IDs are accepted, and a missing draft raises
				// InvalidOperationException instead of returning a default time. The result is the
				// last write time of the content file built from the ID and the stored keyword.
				if (!itemID.IsDraftItemID()) throw new System.InvalidOperationException("DraftManager.GetItemTimeStampはドラフトにのみ使用できます。");
				Item item = GetItem(itemID);
				if (item.IsDummyItem()) throw new System.InvalidOperationException("DraftManager.GetItemTimeStampに存在しないドラフトIDが指定されました。");
				string fileName = FileLayout.GetContentFileName(itemID,item.Keyword);
				return System.IO.File.GetLastWriteTime(fileName);

			}

		}

		/// <summary>
		/// Deletes each .bak file whose content file no longer exists, where the content file is
		/// the same path with the draft mask's extension. It takes no lock itself and relies on
		/// HouseKeep holding one.
		/// </summary>
		private static void removeAloneBackupFiles()
		{
				
			string searchPath = FileLayout.GetDraftContentSearchMask();
			string ext = System.IO.Path.GetExtension(searchPath);
			string bakSearchPath = System.IO.Path.ChangeExtension(searchPath,".bak");
			string[] filePathes = System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(bakSearchPath),System.IO.Path.GetFileName(bakSearchPath));
				
			foreach (string fullFilePath in filePathes)
			{
				string mainContentPath = System.IO.Path.ChangeExtension(fullFilePath,ext);
				if (!System.IO.File.Exists(mainContentPath)) System.IO.File.Delete(fullFilePath);
			}
		}


		public static void HouseKeep()
		{
			lock(typeof(DraftManager))
			{ 
				removeAloneBackupFiles();
			}
		}
		
		public static bool IsExist(ItemID draftItemID)
		{
			lock(typeof(DraftManager))
			{

				string searchPath = FileLayout.GetDraftContentSearchMask();
				string[] filePathes = System.IO.Directory.GetFiles(System.IO.Path.GetDirectoryName(searchPath),System.IO.Path.GetFileName(searchPath));
				
				foreach (string fullFilePath in filePathes)
				{
					
					string itemIDAndKeyword = System.IO.Path.GetFileNameWithoutExtension(fullFilePath); //filename => id0.key.w.o.r.d
					
					// Same exact 14-character match as GetItem, without building an Item.
					if  ((itemIDAndKeyword.Length>=14)&&(itemIDAndKeyword.Substring(0,14)==draftItemID.ID))
					{
						return true;
					}
				}

				return false;
			}
		}
	
	}
}
