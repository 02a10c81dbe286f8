/*
 * Pairs an ItemID with an Item.AttachedFile array, both set once by the constructor.
 */
namespace MagSiteLib
{
	/// <summary>
	/// 継承属性用データ
	/// </summary>
	public class MagAttachedFileInformations
	{
		public readonly ItemID ItemID;
		public readonly Item.AttachedFile[] AttachedFiles;

		public MagAttachedFileInformations(ItemID itemID, Item.AttachedFile[] attachedFiles)
		{
			this.ItemID = itemID;
			this.AttachedFiles = attachedFiles;
		}
	}
}
