/*
 * Holds two shared ItemList instances, one for content files and one for system messages. Each is
 * created on the first read of its property, using the matching FileLayout file-name and
 * search-mask functions. Reset drops both, so the next access scans the folders again and builds
 * fresh lists.
 */
using MagSiteLib;


namespace MagSiteLib
{
	/// <summary>
	/// 日付を元に、ItemListにアクセスできるクラスです。
	/// 非インスタンス型（クラス内部からはインスタンスを作成できない）です。
	/// なので直接利用することはでき無く、必要なときは、マスターItemListを作成して
	/// 利用するコンストラクタが利用できます。
	/// </summary>
	public class ItemListManager
	{
		/// <summary>
		/// 一度アクセスしていない一覧管理ファイルの更新前のオブジェクト。
		/// </summary>
		private static ItemList contentList = null;

		/// <summary>
		/// コンテンツのItemListオブジェクトを得ます。
		/// </summary>
		public static ItemList ContentList
		{
			get
			{
				// The list is built on the first read only. Later reads return the same instance
				// until Reset clears it.
				if( contentList == null )
					contentList =
						new ItemList( new GetItemFileName( FileLayout.GetContentFileName ),
						              new GetItemSearchMask( FileLayout.GetContentSearchMask ) );
				return contentList;
			}
		}

		/// <summary>
		/// 一度アクセスしていないシステムメッセージ一覧管理ファイルの更新前のオブジェクト。
		/// </summary>
		private static ItemList systemMessageList = null;

		/// <summary>
		/// システムコンテンツのItemListオブジェクトを得ます。
		/// </summary>
		public static ItemList SystemMessageList
		{
			get
			{
				if( systemMessageList == null )
					systemMessageList =
						new ItemList( new GetItemFileName( FileLayout.GetSystemMessageFileName ),
						              new GetItemSearchMask( FileLayout.GetSystemMessageSearchMask ) );
				return systemMessageList;
			}
		}

		/// <summary>
		/// 上記２つのStaticキャッシュを消去して起動直後の状態に戻します。
		/// </summary>
		public static void Reset()
		{
			contentList = null;
			systemMessageList = null;
		}
	}
}
