/*
 * Renders a text as white sans-serif on black, saves it as PNG and GIF files, and returns the URL
 * under which one of them is published. The first request for a text in a format draws and saves
 * both files and remembers the URL in that format's table. Later requests return the remembered
 * URL. The URL names the image by the text's UTF-8 bytes in Base64, with '+', '/' and '=' replaced
 * by '!', '$' and '-'.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Drawing.Imaging;
using System.Drawing.Text;

namespace MagSiteLib
{
	/// <summary>
	/// テキストからビットマップ用ファイルoを作る
	/// Base64 インターネット用文字 = url エンコードできる文字。大文字小文字あり。
	/// </summary>
	public class BitmapText
	{
		// search と replace を返す
		public static string SpecialCharacterFixer( string text )
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			foreach ( char ch in text )
			{
				switch (ch)
				{
					case '+': sb.Append('!'); break;
					case '/': sb.Append('$'); break;
					case '=': sb.Append('-'); break;
					default: sb.Append(ch); break;
				}
			}
			return sb.ToString();
		}

		// 文法 = Base64( utf-8-string )
		public static string EncodeText( string text )
		{
			return SpecialCharacterFixer(
				Convert.ToBase64String( System.Text.Encoding.UTF8.GetBytes( text )));
		}

		/// <summary>
		/// ビットマップ　ファイルを作る
		/// </summary>
		/// <param name="text">書かれるテキスト</param>
		private static void createBitmapTextFile( string text )
		{
			using ( Font font = new Font( FontFamily.GenericSansSerif.Name, 12 ) )
			{
				//基準画像の大きさを取る
				using ( Bitmap dummyImage = new Bitmap( 1, 1 ) )
				{
					using ( Graphics dummyGraphics = Graphics.FromImage( dummyImage ) )
					{
						// The text is measured on a 1x1 scratch bitmap because a Graphics is
						// needed before the real image exists; the int casts truncate fractional
						// sizes.
						SizeF size = dummyGraphics.MeasureString( text, font );

						// テキスト画像を作る
						using ( Bitmap image = new Bitmap( (int)size.Width, (int)size.Height ) )
						{
							// テキストを書く
							using ( Graphics graphics = Graphics.FromImage( image ) )
							{
								graphics.Clear(Color.Black);

								using ( Brush brush = new SolidBrush( Color.White ) )
								{
									graphics.DrawString( text, font, brush, 0, 0 );
								}
							}
							// 結果を保存する
							image.Save( FileLayout.GetBitmapTextFilenamePng( text ), ImageFormat.Png );
							image.Save( FileLayout.GetBitmapTextFilenameGif( text ), ImageFormat.Gif );
						}
					}
				}
			}
		}

		private static Hashtable tablePng = new Hashtable(); // Key = text, Value = URL
		private static Hashtable tableGif = new Hashtable(); // Key = text, Value = URL

        // テーブルを参照してからURLを作る
		private static string getPictureUrl( string text, string extention, Hashtable table )
		{
			// Entries are keyed by the text itself; Reset empties both tables so the next request
			// draws again. The lock keeps two requests for one text from drawing it at once.
			lock ( typeof( BitmapText ) )
			{
				if ( table[text] != null ) return (string)table[text];

				createBitmapTextFile( text );
				string result = FileLayout.ExternalDocumentRootURLHeader + "text/" + EncodeText( text ) + extention;

				table.Add( text, result );
				return result;
			}
		}

		// PNGフォーマットのURLを取る
		public static string GetPictureUrlPng( string text )
		{
			return getPictureUrl( text, ".png", tablePng );
		}

		// GIFフォーマットのURLを取る
		public static string GetPictureUrlGif( string text )
		{
			return getPictureUrl( text, ".gif", tableGif );
		}

		public static void Reset()
		{
			tablePng.Clear();
			tableGif.Clear();
		}
	}
}
