/*
 * Keeps per-item lists of received trackback records and loads them from the item's trackback
 * files on first use. The cache holds each list only through a weak reference, so the garbage
 * collector may drop it, and the next access reloads it from disk. Every public method except
 * IsGCedItem locks on the class type. Adding and removing records keeps the cached list and the
 * files in step.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Web.Caching;

namespace MagSiteLib {
	public class TrackBackRecordManager {
		// 各アイテムに紐付けられた TrackBackRecord キャッシュ
		// キー: ItemID
		// 値: WeakReference(ArrayList)
		private static readonly Hashtable cache = new Hashtable();
		public static void Reset() {
			lock (typeof(TrackBackRecordManager)) {
				cache.Clear();
			}
		}
		/// <summary>
		/// Returns true only when a cache entry exists and its list has been collected; an item
		/// that was never loaded gives false.
		/// </summary>
		public static bool IsGCedItem(ItemID itemID) {
			WeakReference wr = (WeakReference)cache[itemID];
			if (wr != null) {
				if (!wr.IsAlive) {
					return true;
				}
			}
			return false;
		}
		private static ArrayList loadRecords(ItemID itemID) {
			ArrayList records = new ArrayList();
			string searchMask = FileLayout.GetRecievedTrackBackSearchMask(itemID);
			// A missing directory returns null without caching anything, and callers treat that as
			// no records.
			if (!Directory.Exists(Path.GetDirectoryName(searchMask))) {
				return null;
			}
			string[] fileNames = Directory.GetFiles(Path.GetDirectoryName(searchMask), Path.GetFileName(searchMask));
			// File names use the receive-time format, so sorting them by name orders the records
			// chronologically.
			Array.Sort(fileNames);
			foreach (string fileName in fileNames) {
				try {
					// Files whose name or content does not parse are skipped instead of failing
					// the whole load.
					DateTime recievedDate = DateTime.ParseExact(Path.GetFileNameWithoutExtension(fileName), TrackBackRecord.TrackBackDateTimeFormat, null);
					TrackBackRecord record = new TrackBackRecord(itemID, recievedDate);
					records.Add(record);
				} catch (XmlException) {
				} catch (FormatException) {
				}
			}
			cache[itemID] = new WeakReference(records);
			return records;
		}
		private static ArrayList getRecords(ItemID itemID) {
			ArrayList records = null;
			WeakReference wr = (WeakReference)cache[itemID];
			if (wr == null) {
				records = loadRecords(itemID);
			} else {
				records = (ArrayList)wr.Target;
				if (records == null) {
					records = loadRecords(itemID);
				}
			}
			return records;
		}
		public static TrackBackRecord[] GetRecords(ItemID itemID) {
			lock (typeof(TrackBackRecordManager)) {
				ArrayList records = getRecords(itemID);
				if (records == null) {
					return new TrackBackRecord[0];
				}
				return (TrackBackRecord[])records.ToArray(typeof(TrackBackRecord));
			}
		}
		public static void AddRecord(ItemID itemID, TrackBackRecord record) {
			lock (typeof(TrackBackRecordManager)) {
				ArrayList records = getRecords(itemID);
				// With no list (no directory yet), a new list is cached; otherwise the record is
				// added and the list is re-sorted by receive time.
				if (records == null) {
					records = new ArrayList();
					cache[itemID] = new WeakReference(records);
					records.Add(record);
					record.Update();
				} else {
					records.Add(record);
					records.Sort();
					record.Update();
				}
			}
		}
		public static void RemoveRecord(ItemID itemID, DateTime recievedTime) {
			lock (typeof(TrackBackRecordManager)) {
				ArrayList records = getRecords(itemID);
				if (records == null) {
					return;
				}
				foreach (TrackBackRecord record in records) {
					if (record.RecievedDateTime == recievedTime) {
						File.Delete(FileLayout.GetRecievedTrackBackFileName(itemID, recievedTime));
						// Returning right after Remove is needed, because continuing the foreach
						// over the changed list would throw.
						records.Remove(record);
						return;
					}
				}
			}
		}
		public static void RemoveContent(ItemID itemID) {
			lock (typeof(TrackBackRecordManager)) {
				try {
					string dirName = FileLayout.GetTrackBackDirectoryNameWithoutMkDir(itemID);
					Directory.Delete(dirName, true);
				} catch (DirectoryNotFoundException) {
				}
				cache.Remove(itemID);
			}
		}
	}
}
