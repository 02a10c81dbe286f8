/*
 * Resolves a module file name to the first search directory that contains it. Results are cached
 * under the lowercased name. Search paths come from FileLayout when the type initializes, or from
 * Reset, which also empties the cache.
 */
using System;
using System.IO;
using System.Web;
using System.Collections;

namespace ModulaFLibrary {
	public class ModuleFinder {

		static ModuleFinder() {
			modulePathCache = new Hashtable();
			modulePaths = FileLayout.GetModulePath();
		}

		public static void Reset(string modulePath) {
			modulePaths = Util.PathExtractor(modulePath);
			modulePathCache.Clear();
		}

		/***********************************************/
		// Cache情報はHashにしないとだめ
		private static Hashtable modulePathCache;
		private static string[] modulePaths;

		public static string FindModule(string filename) {
			// A cache hit skips the existence check, so a path is returned even if the file was
			// later removed. Misses are not cached: every miss searches again and throws when
			// nothing is found.
			string cache = (string)modulePathCache[filename.ToLower()];
			if (cache != null) {
				return cache;
			}

			foreach(string path in modulePaths) {
				string newpath = Path.Combine(path, filename);
				if (File.Exists(newpath)) {
					// Writes are locked while reads are not; Hashtable supports one writer with
					// concurrent readers.
					lock (modulePathCache.SyncRoot) {
						modulePathCache[filename.ToLower()] = newpath;
					}
					return newpath;
				}
			}
			throw new ApplicationException("モジュール、" + filename + "は指定された検索パスより見付かりません。");
		}
	}
}
