/*
 * Builds the HTML administration page for one keyword using the NestedHtmlWriter element objects.
 * Page_Load checks the current user's access to the keyword parsed from the request and prepares
 * the robots file. It then opens a MyOutputDocument and calls the private writers in a fixed
 * order; they append to the shared body doc.B, so the call order is the order of sections on the
 * page. Users with master permission get an extra section. Every form and action link targets
 * AdminFn.aspx, naming the operation in an "fn" query value.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using NestedHtmlWriter;
using MagSiteLib;

namespace MagSite {
    /// <summary>
    /// Code-behind page with no fields; all output is produced during Load by Page_Load and the
    /// write helpers it calls.
    /// </summary>
    public class Admin : System.Web.UI.Page
    {

        /// <summary>
        /// Shared opening text for the three refusal branches in writeFunctionsForThisKeyword; each
        /// branch appends its own reason after it.
        /// </summary>
        private void writeCommonKeywordDeletingWarn(NhInline inline) {
            inline.WriteText("[このキーワードの削除機能は現在使用できません]");
        }

        /// <summary>
        /// Writes the page heading, which shows the keyword in 【】 brackets and is rendered by
        /// WriteKeyword against Admin.aspx for the signed-in user. Below it is a bracketed link to
        /// AdminWrite.aspx for adding content under this keyword.
        /// </summary>
        private void writeTopMenu(NhBlock nbc, FullKeyword keyword) {
            using(NhHx h1 = nbc.CreateHx(1)) {
                h1.WriteText("【");
                MagSiteLib.WriteLib.WriteKeyword(h1, keyword, "Admin.aspx", User.Identity.Name);
                h1.WriteText("】の管理ページ");
            }
            
            using(NhP p = nbc.CreateP()) {
                p.WriteText("[");
                using(NhA a = p.CreateA()) {
                    MagSiteLib.WriteLib.WriteHrefAttr(a, keyword, "AdminWrite.aspx");
                    a.WriteText("このキーワードに新しいコンテンツを追加する");
                }
                p.WriteText("]");
            }
        }
        
        /// <summary>
        /// Renders one table of items, with date, title, edit, trackback and delete columns, under
        /// an h2 title. It is used for both the draft list and the published list, branching on
        /// IsDraftItemID for the date and title cells.
        /// </summary>
        private void writeContentsListSub(FullKeyword keyword, NhQuickDocument doc, ItemID[] list, string title) {
            
            // Sorts the caller's array in place, using ItemID's own ordering, so the caller sees
            // the reordered array afterwards.
            Array.Sort(list);
            SectionDef pSectionDef = SectionDefManager.GetSectionDef(keyword);

            doc.B.WriteHxText(2, title);

            using(NhTable table = doc.B.CreateTable()) {
                using(NhTr tr = table.CreateTr()) {
                    using(NhThInline th = tr.CreateThInline()) {
                        th.WriteText("日付");
                    }
                    using(NhThInline th = tr.CreateThInline()) {
                        th.WriteText("タイトル");
                    }
                    using(NhThInline th = tr.CreateThInline()) {
                        th.WriteText("編集");
                    }
                    using(NhThInline th = tr.CreateThInline()) {
                        th.WriteText("トラックバック");
                    }
                    using(NhThInline th = tr.CreateThInline()) {
                        th.WriteText("削除");
                    }
                }
                // Walks the sorted array from the end, so rows come out in reverse sort order; a
                // list sorted as [a, b, c] renders rows c, b, a.
                for(int i = list.Length - 1; i >= 0; --i) {
                    DateTime d = list[i].GetDateOnly();
                    Item item = GeneralContentsHandler.GetItem(list[i]);
                    using(NhTr tr = table.CreateTr()) {
                        using(NhTdInline td1 = tr.CreateTdInline()) {
                            // Drafts take their date from DraftManager's timestamp; other items
                            // use the date part of the ID itself.
                            if(list[i].IsDraftItemID()) {
                                td1.WriteText(DraftManager.GetItemTimeStamp(list[i]).ToString("yyyy年MM月dd日"));
                            } else {
                                td1.WriteText(d.ToString("yyyy年MM月dd日"));
                            }
                        }
                        //タイトル
                        using(NhTdInline td = tr.CreateTdInline()) {
                            if(list[i].IsDraftItemID()) {
                                // A subject that is blank after trimming, such as "  ", shows the
                                // placeholder. Draft titles are never linked because drafts have
                                // no public page.
                                if(item.Subject.Trim().Length == 0) {
                                    td.WriteText("(タイトル未入力)");
                                } else {
                                    td.WriteText(item.Subject);
                                }
                            } else {
                                // Published titles link to Content.modf, with the ID URL-encoded
                                // so any reserved characters survive the query string.
                                td.WriteAText("Content.modf?id=" + HttpUtility.UrlEncode(item.ItemID.ToString()), item.Subject);
                            }
                        }

                        //編集
                        using(NhTdInline td2 = tr.CreateTdInline()) {
                            // The edit link uses list[i] rather than item.ItemID, so drafts and
                            // published items open the same editor with their own ID.
                            td2.WriteAText("AdminWrite.aspx?id=" + HttpUtility.UrlEncode(list[i].ToString()), "編集");
                        }
                        
                        //トラックバック
                        using(NhTdInline td3 = tr.CreateTdInline()) {
                            // The list link appears only when at least one trackback record exists
                            // for the item; otherwise the cell shows the "not received" text.
                            if(TrackBackRecordManager.GetRecords(item.ItemID).Length > 0) {
                                td3.WriteAText("AdminFn.aspx?fn=tblist&id=" + HttpUtility.UrlEncode(item.ItemID.ToString()), "リスト");
                            } else {
                                td3.WriteText("(未受信)");
                            }
                        }
                            
                        //削除
                        using(NhTdInline td4 = tr.CreateTdInline()) {
                            // Deletion is not done here: the link goes to the delcontconf function
                            // of AdminFn.aspx with the item ID.
                            td4.WriteAText("AdminFn.aspx?fn=delcontconf&id=" + HttpUtility.UrlEncode(item.ItemID.ToString()), "削除");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// HouseKeep runs before the list is read so expired drafts are dropped before being shown.
        /// With no drafts for the keyword, nothing is written, not even the heading.
        /// </summary>
        private void writeDraftContentsList(FullKeyword keyword, NhQuickDocument doc) {
            //古レコードは捨てる
            DraftManager.HouseKeep();
            ItemID[] thisKeywordDraftsList = DraftManager.GetList(keyword);
            if(thisKeywordDraftsList.Length == 0) {
                return;
            }

            writeContentsListSub(keyword, doc, thisKeywordDraftsList, "このキーワードの作成中コンテンツ一覧");
        }

        /// <summary>
        /// Lists the published items for the keyword from ItemListManager.ContentList; like the
        /// draft list, an empty result writes no heading and no table.
        /// </summary>
        private void writeContentsList(FullKeyword keyword, NhQuickDocument doc) {
            ItemID[] thisKeywordItemIDs = ItemListManager.ContentList.GetItemIDs(keyword);
            if(thisKeywordItemIDs.Length == 0) {
                return;
            }

            writeContentsListSub(keyword, doc, thisKeywordItemIDs, "このキーワードのコンテンツ一覧");
        }

        /// <summary>
        /// Writes the customize-display link, then a paragraph that either explains why the keyword
        /// cannot be deleted or offers the delete link.
        /// </summary>
        private void writeFunctionsForThisKeyword(NhBlock block, FullKeyword keyword) {
            block.WriteHxText(2, "このキーワードへの操作");

            using(NhP p = block.CreateP()) {
                p.WriteText("[");
                using(NhA a = p.CreateA()) {
                    WriteLib.WriteHrefAttr(a, keyword, "AdminEditDef.aspx");
                    a.WriteText("このキーワードの表示をカスタマイズする");
                }
                p.WriteText("]");
            }
            
            // This using has no braces, so it covers the whole if/else chain; the paragraph closes
            // after whichever branch ran. The branches are checked in order, and the first match
            // wins. For example, a leaf keyword holding only a draft fails the root and child
            // tests and stops at the third branch.
            using(NhP p = block.CreateP())
            if(keyword.IsRootKeyword()) {
                writeCommonKeywordDeletingWarn(p);
                p.WriteText(" 最上位キーワードは削除できません。");
            } else if(ItemListManager.ContentList.IsTerminalKeyword(keyword) == false) {
                writeCommonKeywordDeletingWarn(p);
                p.WriteText(" 子キーワードを持つキーワードは削除できません。");
                p.WriteText("たとえば、▲→A→Bというキーワードがあるとき、Aを削除するには、先にBを削除する必要があります。");
            } else if(GeneralContentsHandler.IsNoItemKeyword(keyword) == false) {
                writeCommonKeywordDeletingWarn(p);
                p.WriteText(" コンテンツが含まれるキーワードを削除することはできません。");
                p.WriteText("コンテンツには、作成中のドラフトコンテンツを含みます。");
                p.WriteText("このキーワードを削除するには、先にこのキーワードに属するコンテンツを削除して下さい。");
            } else {
                p.WriteText("[");
                using(NhA a = p.CreateA()) {
                    // The delete link passes ItemID.NoItem with fn "delkwconf", so it leads to
                    // AdminFn.aspx rather than deleting the keyword directly.
                    WriteLib.WriteHrefAttr(a, keyword, ItemID.NoItem, "AdminFn.aspx", "delkwconf");
                    a.WriteText("このキーワードを削除する");
                }
                p.WriteText("]");
            }
        }

        /// <summary>
        /// Form for creating a child keyword. Hidden fields send fn "addkw" and kw, the encoded
        /// current keyword, so the new keyword is placed under this one. Visible fields send the
        /// name in "new" and a short URL name in "sk".
        /// </summary>
        private void writeNewKeywordForm(NhBlock block, FullKeyword keyword) {
            using(NhForm form = block.CreateForm("AdminFn.aspx")) {
                form.WriteGetMethod();
                form.WriteHxText(3, "新しい下位キーワードの追加");
                using(NhP p = form.CreateP()) {
                    p.WriteText("新しい下位キーワード");
                    using(NhInput input = p.CreateInput()) {
                        input.WriteAttribute("type", "hidden");
                        input.WriteAttribute("name", "fn");
                        input.WriteAttribute("value", "addkw");
                    }
                    using(NhInput input = p.CreateInput()) {
                        input.WriteAttribute("type", "hidden");
                        input.WriteAttribute("name", "kw");
                        input.WriteAttribute("value", keyword.EncodedKeyword);
                    }
                    using(NhInput input = p.CreateInput()) {
                        input.WriteAttribute("type", "text");
                        input.WriteAttribute("name", "new");
                        input.WriteAttribute("value", "");
                    }
                    p.WriteBr();
                    p.WriteText(" URLで使う短い名前(半角アルファベット推奨)");
                    using(NhInput input = p.CreateInput()) {
                        input.WriteAttribute("type", "text");
                        input.WriteAttribute("name", "sk");
                        // The short name is prefilled from GetNewShortKeyword each time the page
                        // is rendered; the user may overwrite it before submitting.
                        input.WriteAttribute("value", ShortKeywordFinder.GetNewShortKeyword());
                    }
                    using(NhInput input = p.CreateInput()) {
                        input.WriteAttribute("type", "submit");
                        input.WriteAttribute("value", "追加実行");
                    }
                }
            }
        }
        
        /// <summary>
        /// Writes a single link to fn "fillShortKW". Page_Load calls this only for the root keyword
        /// and only for a master user.
        /// </summary>
        private void writeFillShortKeyword(NhBlock block, FullKeyword keyword) {
            block.WriteHxText(2, "特殊な管理用");

            using(NhP p = block.CreateP()) {
                p.WriteText("[");
                p.WriteAText("AdminFn.aspx?fn=fillShortKW", "短い名前が登録されていない全てのキーワードについて短い名前を割り当てる");
                p.WriteText("]");
            }
        }

        
        /// <summary>
        /// Form that submits the new master ID in "new" with fn "changemasteridconf". The notes
        /// below warn that a nonexistent ID is accepted and then blocks master sign-in.
        /// </summary>
        private void writeChangeMasterIDForm(NhBlock block) {
            block.WriteHxText(3, "マスターIDの変更");
            using(NhForm form = block.CreateForm("AdminFn.aspx")) {
                form.WriteGetMethod();
                using(NhP p = form.CreateP()) {
                    p.WriteText("変更するマスターID");
                    using(NhInput input = p.CreateInput()) {
                        input.WriteAttribute("type", "hidden");
                        input.WriteAttribute("name", "fn");
                        input.WriteAttribute("value", "changemasteridconf");
                    }
                    using(NhInput input = p.CreateInput()) {
                        input.WriteAttribute("type", "text");
                        input.WriteAttribute("name", "new");
                        input.WriteAttribute("value", "");
                    }
                    using(NhInput input = p.CreateInput()) {
                        input.WriteAttribute("type", "submit");
                        input.WriteAttribute("value", "変更実行");
                    }
                }
            }
            block.WritePText("\u3000マスターIDは、マスター権限の認証の対象となるIDです。一般の書き込み用のIDとは異なるものです。");
            block.WritePText("\u3000認証可能なIDの中から、1つのID名を指定してください。");
            block.WritePText("\u3000注意! マスターIDを存在しないIDに変更することができます。その場合、マスターIDで認証することが不可能になります。変更は慎重に行ってください。誤ったIDを設定した場合の回復の手順は、readme.txtを参照してください。");
        }
        
        /// <summary>
        /// Lists general writer IDs inherited from ancestor keywords, each with the nearest keyword
        /// that registered it. IDs registered on this keyword itself are left to
        /// writeGeneralIDTableForThisKeyword.
        /// </summary>
        private void writeGeneralIDTableForUpperKeywords(NhBlock block, FullKeyword keyword) {
            // A page with no keyword has no ancestors to inspect, so nothing is written.
            if(keyword.IsNoKeyword()) {
                return;
            }
            
            // 上位キーワードの一般管理者
            Hashtable alreadyRegisterdGeneralIDs = new Hashtable();
            FullKeyword searchingKeyword = keyword;
            // Walks from the keyword itself up through GetParentKeyword, one level per pass,
            // stopping at the first value for which IsNoKeyword is true.
            while(true) {
                if(searchingKeyword.IsNoKeyword()) {
                    break;
                }
                SectionDef searchingSectionDef = SectionDefManager.GetSectionDef(searchingKeyword);
                foreach(string generalAuthorizationID in searchingSectionDef.GetRawSectionDef().GeneralAuthrizationIDs) {
                    bool found = false;
                    foreach(string registerdID in alreadyRegisterdGeneralIDs.Keys) {
                        // Compares case-insensitively by scanning every collected key, because a
                        // Hashtable lookup would be case-sensitive. The first spelling seen is
                        // kept. For example, if keyword B has "ID1" and its parent A has "id1" and
                        // "ID2", the result is ID1→B and ID2→A, and "id1" is skipped.
                        if(generalAuthorizationID.ToLower() == registerdID.ToLower()) {
                            found = true;
                            break;
                        }
                    }
                    if(found) {
                        continue;
                    } else {
                        // Because the walk starts at the keyword itself and moves upward, each ID
                        // maps to the nearest keyword that lists it.
                        alreadyRegisterdGeneralIDs.Add(generalAuthorizationID, searchingKeyword);
                    }
                }
                // After this line, searchingKeyword refers to the parent level for the next pass.
                searchingKeyword = searchingKeyword.GetParentKeyword();
            }

            // 同じキーワードのものには"このキーワード"表のラベルをつける
            foreach(string id in ((Hashtable)alreadyRegisterdGeneralIDs.Clone()).Keys) {
                // The loop enumerates a clone because removing entries from a Hashtable while
                // enumerating its own Keys throws. Entries whose keyword equals this keyword are
                // dropped, so in the example above ID1→B is removed and only ID2→A remains.
                if(keyword.CompareTo(alreadyRegisterdGeneralIDs[id]) == 0) {
                    // 同じキーワードならば追跡不要
                    alreadyRegisterdGeneralIDs.Remove(id);
                }
            }

            // 表示
            if(alreadyRegisterdGeneralIDs.Count > 0) {
                // The heading and table appear only when at least one inherited ID remains after
                // the removal.
                block.WriteHxText(3, "このキーワードを管理できる一般ライター権限を持つID (上位キーワード)");
                using(NhTable table = block.CreateTable()) {
                    using(NhTr tr = table.CreateTr()) {
                        using(NhThInline th1 = tr.CreateThInline()) {
                            th1.WriteText("ID名");
                        }
                        using(NhThInline th2 = tr.CreateThInline()) {
                            th2.WriteText("このIDが登録されているキーワード");
                        }
                    }

                    // Hashtable enumeration order is unspecified, so the row order is not the
                    // order in which keywords were visited.
                    foreach(string ID in alreadyRegisterdGeneralIDs.Keys) {
                        using(NhTr regIDTr = table.CreateTr()) {
                            using(NhTdInline nameTd = regIDTr.CreateTdInline()) {
                                nameTd.WriteText(ID);
                            }
                            using(NhTdInline keyTd = regIDTr.CreateTdInline()) {
                                keyTd.WriteText("【");
                                MagSiteLib.WriteLib.WriteKeyword(keyTd, (FullKeyword)alreadyRegisterdGeneralIDs[ID], "Admin.aspx", User.Identity.Name);
                                keyTd.WriteText("】");
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Shows the general writer IDs registered directly on this keyword, each with a delete
        /// link; if there are none, nothing is written.
        /// </summary>
        private void writeGeneralIDTableForThisKeyword(NhBlock block, FullKeyword keyword) {

            SectionDef sectionDef = SectionDefManager.GetSectionDef(keyword);
            // Iterates a shallow clone of the ID list, so the loop does not enumerate the section
            // definition's own collection.
            ArrayList generalAuthorizationIDs =(ArrayList)sectionDef.GetRawSectionDef().GeneralAuthrizationIDs.Clone();
            if(generalAuthorizationIDs.Count > 0) {
                block.WriteHxText(3, "このキーワードを管理できる一般ライター権限を持つID (このキーワード)");
                using(NhTable table = block.CreateTable()) {
                    using(NhTr tr = table.CreateTr()) {
                        using(NhThInline th1 = tr.CreateThInline()) {
                            th1.WriteText("ID名");
                        }
                        using(NhThInline th1 = tr.CreateThInline()) {
                            th1.WriteText("削除");
                        }
                    }
                    foreach(string ID in generalAuthorizationIDs) {
                        using(NhTr rerIDTr = table.CreateTr()) {
                            using(NhTdInline nameTd = rerIDTr.CreateTdInline()) {
                                nameTd.WriteText(ID);
                            }
                            // The stacked using statements nest the anchor inside the cell; both
                            // close after the link text is written.
                            using(NhTdInline nameTd = rerIDTr.CreateTdInline())
                            using(NhA del = nameTd.CreateA()) {
                                // The link carries the ID as "generalid" with fn
                                // "delgeneralidconf", so the removal itself is handled by
                                // AdminFn.aspx.
                                WriteLib.WriteHrefAttr(del, keyword, ItemID.NoItem, "AdminFn.aspx", "delgeneralidconf", "generalid",  ID);
                                del.WriteText("削除");
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Form that adds a general writer ID to this keyword. It sends fn "addgeneralid", the
        /// encoded keyword in kw and the ID in "new". The notes below warn that an ID that does not
        /// exist is still accepted.
        /// </summary>
        private void writeAddGeneralIDForm(NhBlock nbc, FullKeyword keyword) {
            nbc.WriteHxText(3, "一般ライターIDの追加");
            nbc.WritePText(@"　このキーワードとその下位キーワードを管理できる一般ライターIDを追加します。");
            
            using(NhForm form = nbc.CreateForm("AdminFn.aspx")) {
                form.WriteGetMethod();
                using(NhP p = form.CreateP()) {
                    p.WriteText("追加する一般ライターID");
                    using(NhInput input = p.CreateInput()) {
                        input.WriteAttribute("type", "hidden");
                        input.WriteAttribute("name", "fn");
                        input.WriteAttribute("value", "addgeneralid");
                    }
                    using(NhInput input = p.CreateInput()) {
                        input.WriteAttribute("type", "hidden");
                        input.WriteAttribute("name", "kw");
                        input.WriteAttribute("value", keyword.EncodedKeyword);
                    }
                    using(NhInput input = p.CreateInput()) {
                        input.WriteAttribute("type", "text");
                        input.WriteAttribute("name", "new");
                        input.WriteAttribute("value", "");
                    }
                    using(NhInput input = p.CreateInput()) {
                        input.WriteAttribute("type", "submit");
                        input.WriteAttribute("value", "追加実行");
                    }
                }
            }
            nbc.WritePText("\u3000一般ライターIDは、一般ライター権限の認証の対象となるIDです。通常のコンテンツ書き込み用のIDです。");
            nbc.WritePText("\u3000認証可能なIDの中から、1つのID名を指定してください。");
            nbc.WritePText("\u3000注意! 存在しないIDを一般ライターIDとして追加することができます。存在しないIDを追加した場合、そのIDで使用することはできません。");
        }
        
        /// <summary>
        /// Entry point for the page. Access is checked first, before any output is written, then
        /// the sections are written in order inside the document's using block.
        /// </summary>
        private void Page_Load(object sender, System.EventArgs e) {
            // 認証処理
            Authorization.ConfirmAccessPermission(User.Identity.Name, URIQueryParser.ParseKeyword(Request.Params));
            
            // /robots.txtのファイルを生成(必要ならば)
            SiteMapLib.ConfirmRobotsTxtFile(MagSiteLib.WriteLib.CreateMyUri(Request.Url, "SiteMap.aspx", ""));

            // キーワードの取得
            FullKeyword thisKeyword = URIQueryParser.ParseKeyword(Request.Params);
            // The keyword is parsed from Request.Params a second time here, after being parsed
            // once for the access check.
            SectionDef thisSectionDef = SectionDefManager.GetSectionDef(thisKeyword);

            // ページ作成
            string title = MagSiteLib.WriteLib.KeywordToHumanReadableString(thisKeyword) + "管理ページ";
            // The title is the keyword's readable form followed by the admin-page suffix. All
            // section writers run inside this using, so they write into the open document.
            using(NhQuickDocument doc = new MagSiteLib.MyOutputDocument(Response.Output, title, thisKeyword)) {
                writeTopMenu(doc.B, thisKeyword);

                // 一般記事利用者ここから
                MagSiteLib.WriteLib.WriteChildKeywordsList(thisKeyword, doc, "このキーワードの下位キーワード", "Admin.aspx", User.Identity.Name);
                //一般記事利用者ここまで

                // 作成中のドラフト一覧
                writeDraftContentsList(thisKeyword, doc);

                //コンテンツ一覧
                writeContentsList(thisKeyword, doc);
                
                
                // The keyword operations and the new-keyword form are shown to every user who
                // passed the access check, not just to master users.
                writeFunctionsForThisKeyword(doc.B, thisKeyword);
                writeNewKeywordForm(doc.B, thisKeyword);

                // Everything in this block is shown only to users with master permission.
                if(Authorization.HasMasterAccessPermission(User.Identity.Name) == true) {
                    MagSiteLib.WriteLib.WriteHorizontalLine(doc.B);
                    doc.B.WriteHxText(2, "マスターID権限の管理機能");
                    // Filling short names and changing the master ID are offered only on the root
                    // keyword's page.
                    if(thisKeyword.IsRootKeyword()) {
                        // この機能はキーワード設定の変更機能と同様にマスター専用
                        writeFillShortKeyword(doc.B, thisKeyword);
                        writeChangeMasterIDForm(doc.B);
                    }
                    
                    // 一般ライターIDの一覧
                    writeGeneralIDTableForUpperKeywords(doc.B, thisKeyword);
                    // The inherited-ID table comes before this keyword's own table and the add
                    // form, so a master user sees the full chain of writer IDs before changing it.
                    writeGeneralIDTableForThisKeyword(doc.B, thisKeyword);
                    writeAddGeneralIDForm(doc.B, thisKeyword);
                }
                
                // The separator and admin footer are written for every user, after the optional
                // master section.
                MagSiteLib.WriteLib.WriteHorizontalLine(doc.B);
                MagSiteLib.WriteLib.WriteAdminFooter(doc.B, thisKeyword);
            }
        }
        
        #region Web Form Designer generated code
        /// <summary>
        /// Wires Page_Load to the Load event through InitializeComponent before base.OnInit runs.
        /// </summary>
        override protected void OnInit(EventArgs e)
        {
            //
            // CODEGEN: この呼び出しは、ASP.NET Web フォーム デザイナで必要とされます。
            //
            InitializeComponent();
            // base.OnInit runs after the handler is attached, so Page_Load is in place before the
            // page lifecycle continues.
            base.OnInit(e);
        }
        
        /// <summary>
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {    
            this.Load += new System.EventHandler(this.Page_Load);
        }
        #endregion
    }
}
