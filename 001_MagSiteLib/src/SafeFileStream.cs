/*
 * Opens a FileStream, retrying while the file is busy.
 */
using System.IO;
using System.Threading;

namespace MagSiteLib {
	/// <summary>
	/// FileStream Safety
	/// </summary>
	public class SafeFileStream {
		public static FileStream CreateFileStream(string path, FileMode mode, FileAccess access, FileShare share) {
			int errors = 0;
			for (; ; ) {
				try {
					return new FileStream(path, mode, access, share);
				} catch (FileNotFoundException) {
					throw;
				} catch (IOException) {
					// The open is tried up to 11 times with 100 ms pauses between tries, about one
					// second in all, before the last IOException is rethrown.
					errors++;
					if (errors > 10) { throw; }
				}
				Thread.Sleep(100);
			}
		}
	}
}
