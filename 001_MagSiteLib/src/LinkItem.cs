/*
 * An immutable pair of a link URL and its description text.
 */
namespace MagSiteLib
{
	/// <summary>
	/// LinkItem の概要の説明です。
	/// リンクの単位を表すクラス
	/// </summary>
	public class LinkItem
	{
		public readonly string Url;
		public readonly string Description;

		public LinkItem(string url, string description)
		{
			this.Url = url;
			this.Description = description;
		}

	}
}
