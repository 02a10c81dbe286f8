/*
 * Holds the document root directory, taken from the ASP.NET application path or set explicitly.
 * From appSettings entries it builds the search lists for transformations, modules and selector
 * files. When an entry is missing, a quoted default under the root is used, and every value is
 * passed through Util.PathExtractor.
 */
using System;
using System.IO;
using System.Web;
using System.Configuration;

namespace ModulaFLibrary {
	public class FileLayout {
		private static string documentRootDirectory;
		static FileLayout() {
			// Any exception from the hosting runtime is swallowed, leaving the field null until
			// Reset or SetDocumentRootDirectory assigns it.
			try {
				documentRootDirectory = HttpRuntime.AppDomainAppPath;
			}
			catch(Exception) {
			}
		}
		public static void Reset(string documentRootDirectoryForOverwrite) {
			documentRootDirectory = documentRootDirectoryForOverwrite;
		}

		// system提供されているディレクトリ類を取得するメソード
		public static string DocumentRootDirectory {
			get {
				// The directory is checked, and created if absent, on every read.
				if (!System.IO.Directory.Exists(documentRootDirectory)) {
					System.IO.Directory.CreateDirectory(documentRootDirectory);
				}
				return documentRootDirectory;
			}
		}

		//app.configやパラメータ指定でセットできる可能性もあるので、何かが提供しなければならない
		public static void SetDocumentRootDirectory(string directory) {
			documentRootDirectory = directory;
		}

		public static string[] GetTransformationPath() {
			string path = ConfigurationSettings.AppSettings.Get("transformationPath");

			if (path == null) {
				path = "\"" + DocumentRootDirectory + "\"";
			}

			return Util.PathExtractor(path);
		}

		public static string[] GetModulePath() {
			string path = ConfigurationSettings.AppSettings.Get("modulePath");

			if (path == null) {
				path = "\"" + System.IO.Path.Combine(DocumentRootDirectory, "bin") + "\"";
			}

			return Util.PathExtractor(path);
		}

		public static string[] GetTransformationSelectorFile() {
			string selectorFiles = ConfigurationSettings.AppSettings.Get("transformationSelectorFile");

			if (selectorFiles == null) {
				// The user selector file is listed before the system one. Selector entries are
				// kept in load order and the first match wins, so user entries take precedence.
				selectorFiles = "\"" +
					System.IO.Path.Combine(DocumentRootDirectory, "userTransformationSelector.xml") +
					"\";\"" + System.IO.Path.Combine(DocumentRootDirectory, "systemTransformationSelector.xml") + "\"";
			}

			return Util.PathExtractor(selectorFiles);
		}
	}
}
