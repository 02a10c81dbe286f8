/*
 * Makes scaled copies of an attached picture at a fixed set of widths. GenerateResizedPictures
 * walks the width list and, for each width below the limit, calls GetResizedPictureFullPath. That
 * method reads the attachment, draws it at that width and writes the result to the resize cache
 * path, replacing any earlier copy.
 */
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace MagSiteLib {
	public class ResizeManager {
		public static int[] GetResizeWidths() {
			return new int[] { 120, 300, 600, 750, 1000 };
		}
		public static string GetResizedPictureFullPath(ItemID itemID, string filename, int width) {
			string sourceName = FileLayout.GetAttachedFileName(itemID, filename);
			string resizedName = FileLayout.GetResizeCacheFileName(itemID, width, filename);

			using (Image image = Image.FromFile(sourceName)) {
				// Height keeps the aspect ratio using integer division: a 1600×1200 source at
				// width 300 gives 1200*300/1600 = 225.
				int height = image.Height * width / image.Width;

				using (Bitmap thumbnailImage = new Bitmap(width, height)) {
					using (Graphics graphics = Graphics.FromImage(thumbnailImage)) {
						graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
						graphics.DrawImage(image, new Rectangle(0, 0, thumbnailImage.Width, thumbnailImage.Height));
						graphics.Flush();
					}
					// The image is encoded into memory first, so the cache file is opened only
					// after encoding succeeds.
					MemoryStream memoryStream = new MemoryStream();
					thumbnailImage.Save(memoryStream, FileExtentionManager.FileNameToImageFormat(filename));
					using (FileStream fileStream = SafeFileStream.CreateFileStream(resizedName, FileMode.Create, FileAccess.Write, FileShare.None)) {
						fileStream.Write(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
					}
				}
			}

			return resizedName;
		}
		public static void GenerateResizedPictures(ItemID itemID, string filename, int limitWidth) {
			foreach (int width in ResizeManager.GetResizeWidths()) {
				// Only widths strictly below the limit are made: a limit of 600 yields the 120 and
				// 300 copies.
				if (width < limitWidth) {
					ResizeManager.GetResizedPictureFullPath(itemID, filename, width);
				}
			}
		}
	}
}
