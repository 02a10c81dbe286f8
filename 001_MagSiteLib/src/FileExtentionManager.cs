/*
 * Tells picture files from other attached files by their extension.
 */
using System.Drawing.Imaging;
using System.IO;

namespace MagSiteLib
{
	/// <summary>
	/// Sorts file names into picture formats, from the extension alone.
	/// </summary>
	public class FileExtentionManager
	{
		/// <summary>画像として扱うファイルかどうか</summary>
		public static bool IsBitmap( string fileName )
		{
			return FileNameToImageFormat( fileName ) != null;
		}

		/// <summary>拡張子に対応する画像形式。画像でなければnull</summary>
		public static ImageFormat FileNameToImageFormat( string fileName )
		{
			// The extension is lowercased first, so "Photo.JPG" maps to Jpeg, and a name without
			// an extension falls through to null.
			switch( Path.GetExtension( fileName ).ToLower() )
			{
				case ".jpg":
				case ".jpeg":
					return ImageFormat.Jpeg;
				case ".gif":
					return ImageFormat.Gif;
				case ".png":
					return ImageFormat.Png;
				default:
					return null;
			}
		}
	}
}
