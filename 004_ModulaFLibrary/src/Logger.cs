/*
 * Appends timestamped lines to a per-day UTF-8 file in a fixed directory. Logging is on only if
 * that directory exists when the static constructor runs.
 */
using System;
using System.IO;
using System.Text;

namespace ModulaFLibrary {
	public class Logger {
		private const string logDirectory = @"c:\modulaf_log";
		private static bool logEnabled;
		
		static Logger() {
			logEnabled = false;
			if (System.IO.Directory.Exists(logDirectory)) {
				logEnabled = true;
			}
		}
		public static void Write(string msg) {
			if (logEnabled == false) {
				return;
			}
			// The lock on the type lets only one writer open the day's file at a time within the
			// process, so lines do not interleave.
			lock(typeof(Logger)) {
				DateTime today = DateTime.Now;
				string path = System.IO.Path.Combine(logDirectory, today.ToString("yyyyMMdd") + ".log");
				using (StreamWriter fs = new StreamWriter(path, true, Encoding.UTF8)) {
					fs.WriteLine(today.ToString("yyyy/MM/dd HH:mm:ss") + " : " + msg);
				}
			}
		}
	}
}
