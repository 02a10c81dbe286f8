/*
 * Exercises the MagSiteLib data layer, mostly against a fresh data folder that SiteData.Use sets
 * up and for which it resets the library's static caches. Items go in through
 * ItemListManager.ContentList, drafts through DraftManager and section settings through
 * SectionDefManager. Rankings are queued and then written by DelayedUpdater.Flash. Several tests
 * reset a manager before asserting, so the checks read what was saved to disk rather than cached
 * state.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using Xunit;
using MagSiteLib;

namespace MagSite.Tests
{
	public class MagSiteLibTests
	{
		[Fact]
		public void ItemsAreFoundAgainByKeywordAndIdAfterTheListIsRebuilt()
		{
			SiteData.Use();
			// The underscore, percent and colon in the components have to come back unchanged once
			// the list is rebuilt from disk.
			FullKeyword keyword = SiteData.Keyword("A_B%", "C:D");
			ItemID older = new ItemID(new DateTime(2004, 2, 22, 11, 11, 11));
			ItemID newer = new ItemID(new DateTime(2004, 3, 1, 0, 0, 0));
			ItemListManager.ContentList.AddItem(newer, "second", EBodyType.PlaneText, "text 2", keyword);
			// The older item is added second and goes to the parent keyword, so the parent alone
			// holds older and the child holds newer.
			ItemListManager.ContentList.AddItem(older, "first", EBodyType.PlaneText, "text 1", keyword.GetParentKeyword());

			ItemID message = new ItemID("20040301000000");
			// An empty system-message file named from an ID gives the rebuilt system-message list
			// an entry, which the removal after the reset deletes.
			File.WriteAllText(FileLayout.GetSystemMessageFileName(message, FullKeyword.NoKeyword), "");

			// Reset drops the cached lists, so the lookups below come from what AddItem stored in
			// the data folder.
			ItemListManager.Reset();
			ItemListManager.SystemMessageList.Remove(message);
			Assert.False(ItemListManager.SystemMessageList.IsExist(message));
			ItemList list = ItemListManager.ContentList;
			// Only newer is filed under the child itself; older belongs to the parent and is not
			// listed here.
			Assert.Equal(new[] { newer }, list.GetItemIDs(keyword));
			Assert.Equal("second", list.GetItem(newer).Subject);
			Assert.Equal(keyword, list.GetFullKeyword(newer));
			// An ID with no stored item yields a dummy item, not null, so IsDummyItem can be
			// called on it directly.
			Assert.True(list.GetItem(new ItemID("20990101000000")).IsDummyItem());

			FullKeyword parent = keyword.GetParentKeyword();
			// Including sub-keywords, the latest is newer (2004-03-01, in the child); without them
			// it is older (2004-02-22), the only item directly under the parent.
			Assert.Equal(newer, list.GetLatestItemIDIncludingSubKeywords(parent));
			Assert.Equal(older, list.GetLatestItemID(parent));
			// Stepping by keyword walks the parent and its sub-keywords in ID order: older comes
			// before newer, and nothing follows newer.
			Assert.Equal(older, list.GetPrevItemIDByKeyword(newer, parent));
			Assert.Equal(newer, list.GetNextItemIDByKeyword(older, parent));
			Assert.True(list.GetNextItemIDByKeyword(newer, parent).IsNoItem());
			Assert.Equal(new[] { keyword }, list.GetOneLevelSubKeywordList(parent));
			Assert.Contains(keyword, list.GetSubKeywordList(FullKeyword.RootKeyword));
		}

		[Fact]
		public void KeywordsAndIdsKeepTheirFileNameForms()
		{
			FullKeyword keyword = SiteData.Keyword("a/b", "x_y");
			// After the root component, each component gets a slash prefix and is percent-encoded:
			// a/b becomes %2Fa%2Fb and x_y becomes %2Fx%5Fy.
			Assert.Equal("▲%2Fa%2Fb%2Fx%5Fy", keyword.EncodedKeyword);
			Assert.Equal(SiteData.Keyword("a%b"), new FullKeyword(SiteData.Keyword("a%b").ToString()));
			Assert.True(FullKeyword.RootKeyword.GetParentKeyword().IsNoKeyword());
			Assert.True(new FullKeyword("").IsNoKeyword());

			ItemID normal = new ItemID("20040222111111");
			ItemID duplicated = normal.ToDuplicatedDraftItemID();
			// The leading digit 2 of the timestamp becomes 7, so 20040222111111 becomes
			// 70040222111111, and ToNormalItemID maps it back.
			Assert.Equal("70040222111111", duplicated.ID);
			Assert.True(duplicated.IsDuplicatedDraftItemID() && duplicated.IsDraftItemID());
			Assert.Equal(normal, duplicated.ToNormalItemID());
			// A draft number is padded to eight digits after ~draft, so 7 gives ~draft00000007.
			Assert.Equal("~draft00000007", ItemID.CreateDraftItemID(7).ID);
			Assert.True(ItemID.IsValidIDFormat("~draft00000007"));
			Assert.False(ItemID.IsValidIDFormat("2004022211111x"));
			// A reserved draft ID has no normal counterpart, so converting it throws.
			Assert.Throws<InvalidOperationException>(() => ItemID.CreateDraftItemID(1).ToNormalItemID());
			ItemID[] sorted = { new ItemID("20050101000000"), ItemID.NoItem, duplicated, normal, ItemID.CreateDraftItemID(0) };
			Array.Sort(sorted);
			// The two timestamp IDs sort last, in date order, so NoItem and both draft forms sort
			// before them.
			Assert.Equal(new[] { normal, new ItemID("20050101000000") }, new[] { sorted[3], sorted[4] });
		}

		[Fact]
		public void DraftsAreReservedDuplicatedListedAndRemoved()
		{
			SiteData.Use();
			FullKeyword keyword = SiteData.Keyword("drafts");
			ItemID first = DraftManager.ReserveDraftID(keyword);
			ItemID second = DraftManager.ReserveDraftID(keyword);
			Assert.True(first.IsUnderConstructionDraftItemID());
			Assert.NotEqual(first, second);
			Item draft = DraftManager.GetItem(first);
			draft.Subject = "draft title";
			draft.AddAttahedFile(1, "a.txt", "file", Size.Empty, false);
			// Changes on the fetched item are stored by Update and are then read back through a
			// fresh GetItem.
			draft.Update();
			Assert.Equal("draft title", DraftManager.GetItem(first).Subject);
			// An attachment prints as number, colon, description and file name in brackets;
			// ParseNumber reads the leading number back from that text.
			Assert.Equal("1: file (a.txt)", DraftManager.GetItem(first).AttachedFiles[0].ToString());
			Assert.Equal(1, Item.AttachedFile.ParseNumber(DraftManager.GetItem(first).AttachedFiles[0].ToString()));

			ItemID published = new ItemID("20040101000000");
			// The attachment is written under the published ID first, so the duplicate can be
			// checked for its own copy.
			File.WriteAllText(FileLayout.GetAttachedFileName(published, "p.txt"), "attached");
			ItemListManager.ContentList.AddItem(published, "published", EBodyType.XhtmlFragment, "<p>x</p>", keyword);
			ItemID duplicatedID = published.ToDuplicatedDraftItemID();
			DraftManager.AddDumplicatedDraftItem(ItemListManager.ContentList.GetItem(published), duplicatedID);
			Assert.Equal("published", DraftManager.GetItem(duplicatedID).Subject);
			Assert.True(File.Exists(FileLayout.GetAttachedFileName(duplicatedID, "p.txt")));

			// The keyword now has three drafts: the two reserved ones and the duplicate.
			Assert.Equal(3, DraftManager.GetList(keyword).Length);
			DraftManager.Remove(first);
			Assert.False(DraftManager.IsExist(first));
			Assert.True(DraftManager.GetItem(first).IsDummyItem());
			// After Remove, GetItem falls back to a dummy item, and two drafts are left overall.
			Assert.Equal(2, DraftManager.GetList().Length);
		}

		[Fact]
		public void PublishingADraftIsRefusedByTheExpiryCheckAndTheDraftStays()
		{
			SiteData.Use();
			ItemID draft = DraftManager.ReserveDraftID(FullKeyword.RootKeyword);
			ItemID target = new ItemID(new DateTime(2004, 1, 1));
			ApplicationException refusal = Assert.Throws<ApplicationException>(() =>
				ItemListManager.ContentList.AddItemFromUnderConstructionDraftItem(draft, target));
			// The draft stays and the target is not added, so the refused publish changes neither
			// list.
			Assert.StartsWith("利用期限を過ぎているため", refusal.Message);
			Assert.True(DraftManager.IsExist(draft));
			Assert.False(ItemListManager.ContentList.IsExist(target));
		}

		[Fact]
		public void SectionSettingsAreSavedReadBackAndInherited()
		{
			SiteData.Use();
			FullKeyword child = SiteData.Keyword("child");
			SectionDefManager.AddKeyword(child).Update();
			RawSectionDef root = SectionDefManager.GetSectionDef(FullKeyword.RootKeyword).GetRawSectionDef();
			root.Title = "Root title";
			// The child sets no title or IDs of its own here, so it inherits both from the root.
			root.GeneralAuthrizationIDs.Add("writer");
			root.Update();
			RawSectionDef raw = SectionDefManager.GetSectionDef(child).GetRawSectionDef();
			raw.ShortKeyword = "ch";
			raw.HeadTextType = EBodyType.XhtmlByText;
			raw.HeadText = "<b>head</b>";
			raw.Update();

			ShortKeywordFinder.Reset();
			// Both caches are reset so the reread definition and the short keyword come from what
			// Update saved.
			SectionDefManager.Reset();
			SectionDef reread = SectionDefManager.GetSectionDef(child);
			Assert.Equal(EBodyType.XhtmlByText, reread.HeadTextType);
			Assert.Equal("Root title", reread.Title);
			Assert.Equal(child, SectionDefManager.ShortKeywordToKeyword("ch"));

			Assert.True(Authorization.HasMasterAccessPermission("Administrator"));
			// The ID given as Forms\writer matches the root's writer entry; an unlisted ID is
			// refused.
			Assert.True(Authorization.HasAccessPermission("Forms\\writer", child));
			Assert.False(Authorization.HasAccessPermission("other", child));
			// The ID is added to the cached definition without Update, and it takes effect for the
			// child at once but grants nothing at the root.
			SectionDefManager.GetSectionDef(child).GetRawSectionDef().GeneralAuthrizationIDs.Add("other");
			Assert.True(Authorization.HasAccessPermission("other", child));
			Assert.False(Authorization.HasAccessPermission("other", FullKeyword.RootKeyword));
			Assert.Throws<NotPermittedException>(() => Authorization.ConfirmMasterAccessPermission("writer"));
		}

		[Fact]
		public void MagMLRendersCategoriesPicturesAndErrors()
		{
			SiteData.Use();
			ItemID itemID = new ItemID("20040101000000");
			Item.AttachedFile picture = new Item.AttachedFile(2, "photo.jpg", "a photo", new Size(800, 600), false);
			MagML magml = new MagML();
			magml.Compile("Hello & welcome$$category Travel$$!\r\n\r\n$$file 2$$!\r\n", new MagAttachedFileInformations(itemID, new[] { picture }), false);

			Assert.False(magml.EncountedError);
			Assert.Equal(new ArrayList { "Travel" }, magml.Categories);
			System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
			doc.LoadXml("<div>" + magml.RenderedBody + "</div>");
			Assert.Equal("Hello & welcome", doc.SelectSingleNode("/div/p").InnerText);
			Assert.Equal("Pic.aspx?id=20040101000000&n=2&w=600", doc.SelectSingleNode("/div/a/@href").Value);
			Assert.Equal("/abc/resize/20040101000000/300/photo.jpg", doc.SelectSingleNode("/div/a/img/@src").Value);
			Assert.True(picture.DisabledInMenu);
			magml.Compile("Hello", new MagAttachedFileInformations(itemID, new[] { picture }), false);
			Assert.False(picture.DisabledInMenu);

			MagML wrong = new MagML();
			wrong.Compile("$$nosuch x$$! and $$file 9$$! and $$category open", new MagAttachedFileInformations(itemID, new Item.AttachedFile[0]), true);
			Assert.True(wrong.EncountedError);
			Assert.Equal(3, new System.Text.RegularExpressions.Regex("magMLError").Matches(wrong.RenderedBody).Count);
		}

		[Fact]
		public void RankingsAreWrittenByTheDelayedUpdaterAndReadBackInOrder()
		{
			SiteData.Use();
			FullKeyword keyword = SiteData.Keyword("ranked");
			ItemID one = new ItemID("20040101000000");
			ItemID two = new ItemID("20040102000000");
			ItemListManager.ContentList.AddItem(one, "one", EBodyType.PlaneText, "1", keyword);
			ItemListManager.ContentList.AddItem(two, "two", EBodyType.PlaneText, "2", keyword);
			DateTime day = new DateTime(2004, 1, 5);
			ContentAccessRanking.AppendAccessedDate(one, day);
			ContentAccessRanking.AppendAccessedDate(two, day);
			ContentAccessRanking.AppendAccessedDate(two, day);
			KeywordAccessRanking.AppendAccessedDate(keyword, day);
			DelayedUpdater.Flash();

			Assert.True(File.Exists(FileLayout.GetContentAccessRankingFileName(keyword, day)));
			ContentAccessRanking.Reset();
			KeywordAccessRanking.Reset();
			PointTargetPair[] top = ContentAccessRanking.GetAccessRanking(keyword, day).GetTopList(5);
			Assert.Equal(new[] { "20040102000000", "20040101000000" }, Array.ConvertAll(top, p => p.Target.ToString()));
			Assert.Equal(new[] { 2, 1 }, Array.ConvertAll(top, p => p.Count));
			Assert.Equal(2, ContentAccessRanking.GetTotalAccessRanking(FullKeyword.RootKeyword).GetCount(two));
			Assert.Equal(1, KeywordAccessRanking.GetTotalAccessRanking(FullKeyword.RootKeyword).GetCount(keyword));
		}
	}
}
