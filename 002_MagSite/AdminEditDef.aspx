<%@ Page Language="C#" AutoEventWireup="false" Inherits="MagSite.AdminEditDef" ValidateRequest="false" %>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml" lang="ja-JP" xml:lang="ja-JP">
<head>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>キーワードの表示のカスタマイズ</title>
<link rel="stylesheet" type="text/css" href="<%= CssUrl %>" />
</head>
<body>
<h1><asp:Label ID="LabelKeyword" runat="server" />の表示のカスタマイズ</h1>
<form id="FormEditDef" method="post" runat="server">
<table>
<tr><th>タイトル</th><td><asp:TextBox ID="TextBoxTitle" runat="server" Columns="60" /><asp:Label ID="LabelAlterTitle" runat="server" /></td></tr>
<tr><th>ヘッダーの文章</th><td><asp:TextBox ID="TextBoxHeadText" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /><br /><asp:CheckBox ID="CheckBoxHeaderTextType" runat="server" Text="XHTMLのマークアップを含む" /><asp:Label ID="LabelAlterHeadText" runat="server" /></td></tr>
<tr><th>フッターの文章</th><td><asp:TextBox ID="TextBoxFootText" runat="server" TextMode="MultiLine" Rows="4" Columns="60" /><br /><asp:CheckBox ID="CheckboxFootTextType" runat="server" Text="XHTMLのマークアップを含む" /><asp:Label ID="LabelAlterFootText" runat="server" /></td></tr>
<tr><th>システムメッセージの見出し</th><td><asp:TextBox ID="TextBoxSystemMessageTitle" runat="server" Columns="60" /><asp:Label ID="LabelAlterSystemMessageTitle" runat="server" /></td></tr>
<tr><th>最近のコンテンツ一覧の見出し</th><td><asp:TextBox ID="TextBoxNewContentsTitle" runat="server" Columns="60" /><asp:Label ID="LabelAlterNewContentsTitle" runat="server" /></td></tr>
<tr><th>よく読まれたコンテンツの見出し</th><td><asp:TextBox ID="TextBoxTopContentsTitle" runat="server" Columns="60" /><asp:Label ID="LabelAlterTopContentsTitle" runat="server" /></td></tr>
<tr><th>よく読まれたキーワードの見出し</th><td><asp:TextBox ID="TextBoxTopKeywordsTitle" runat="server" Columns="60" /><asp:Label ID="LabelAlterTopKeywordsTitle" runat="server" /></td></tr>
<tr><th>下位のキーワード一覧の見出し</th><td><asp:TextBox ID="TextBoxChildKeywordsTitle" runat="server" Columns="60" /><asp:Label ID="LabelAlterChildKeywordsTitle" runat="server" /></td></tr>
<tr><th>コンテンツ一覧の見出し</th><td><asp:TextBox ID="TextBoxContentsListTitle" runat="server" Columns="60" /><asp:Label ID="LabelAlterContentsListTitle" runat="server" /></td></tr>
<tr><th>リンクの見出し</th><td><asp:TextBox ID="TextBoxLinkTitle" runat="server" Columns="60" /><asp:Label ID="LabelAlterLinkTitle" runat="server" /></td></tr>
<tr><th>管理者の名前</th><td><asp:TextBox ID="TextBoxAdminstratorName" runat="server" Columns="60" /><asp:Label ID="LabelAlterAdminstratorName" runat="server" /></td></tr>
<tr><th>管理者のメールアドレス</th><td><asp:TextBox ID="TextBoxAdminstratorMailAddress" runat="server" Columns="60" /><asp:Label ID="LabelAlterAdminstratorMailAddress" runat="server" /></td></tr>
<tr><th>自動通知の送信先メールアドレス</th><td><asp:TextBox ID="TextBoxAutoReportMailAddress" runat="server" Columns="60" /><asp:Label ID="LabelAlterAutoReportMailAddress" runat="server" /></td></tr>
<tr><th>SMTPサーバーのホスト名</th><td><asp:TextBox ID="TextBoxSmtpServerHostName" runat="server" Columns="60" /><asp:Label ID="LabelAlterSmtpServerHostName" runat="server" /></td></tr>
<tr><th>タイトル画像のURI</th><td><asp:TextBox ID="TextBoxTitlePictureURI" runat="server" Columns="60" /><asp:Label ID="LabelAlterTitlePictureURI" runat="server" /></td></tr>
<tr><th>スタイルシートのURI</th><td><asp:TextBox ID="TextBoxStyleSheetURI" runat="server" Columns="60" /><asp:Label ID="LabelAlterStyleSheetURI" runat="server" /></td></tr>
<tr><th>Google AdSense ID</th><td><asp:TextBox ID="TextBoxGoogleAdSenseID" runat="server" Columns="60" /><asp:Label ID="LabelGoogleAdSenseID" runat="server" /></td></tr>
<tr><th>Gamer Tag</th><td><asp:TextBox ID="TextBoxGamerTag" runat="server" Columns="60" /><asp:Label ID="LabelGamerTag" runat="server" /></td></tr>
<asp:Panel ID="PanelPeruMenu" runat="server">
<tr><th><asp:Label ID="LabelPeruName" runat="server" /></th><td><asp:TextBox ID="TextBoxPeruAssociateID" runat="server" Columns="60" /><asp:Label ID="LabelAlterPeruAssociateID" runat="server" /></td></tr>
</asp:Panel>
<tr><th>URLで使う短い名前</th><td><asp:TextBox ID="TextBoxShortKeyword" runat="server" Columns="20" /></td></tr>
</table>
<p><asp:Button ID="ButtonSubmit" runat="server" Text="変更する" /></p>
</form>
</body>
</html>
