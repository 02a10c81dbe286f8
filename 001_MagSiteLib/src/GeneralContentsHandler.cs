/*
 * Looks up items across published content and drafts. GetItem returns the dummy item for no item,
 * asks DraftManager for draft IDs and asks the content list otherwise. IsNoItemKeyword is true
 * only when neither source lists the keyword.
 */
namespace MagSiteLib {
	public class GeneralContentsHandler {
		public static Item GetItem(ItemID itemID) {
			if (itemID.IsNoItem()) {
				return Item.DummyItem;
			}
			if (itemID.IsDraftItemID()) {
				return DraftManager.GetItem(itemID);
			}
			return ItemListManager.ContentList.GetItem(itemID);
		}
		public static bool IsNoItemKeyword(FullKeyword keyword) {
			ItemID[] itemIDs = ItemListManager.ContentList.GetItemIDs(keyword);
			if (itemIDs.Length > 0) {
				return false;
			}
			var draftIDs = DraftManager.GetList(keyword);
			if (draftIDs.Length > 0) {
				return false;
			}
			return true;
		}
	}
}
