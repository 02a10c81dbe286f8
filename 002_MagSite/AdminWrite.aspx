<%@ Page Language="C#" AutoEventWireup="false" Inherits="MagSite.AdminWrite" ValidateRequest="false" %>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml" lang="ja-JP" xml:lang="ja-JP">
<head>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>コンテンツの作成</title>
<link rel="stylesheet" type="text/css" href="<%= CssUrl %>" />
</head>
<body>
<h1><asp:Label ID="LabelKeyword" runat="server" />のコンテンツの作成</h1>
<form id="FormWrite" method="post" enctype="multipart/form-data" runat="server">
<p><asp:Label ID="LabelSupplyMessage" runat="server" /></p>
<div class="preview"><asp:Label ID="LabelPreview" runat="server" /></div>
<p><asp:Button ID="ButtonPreview" runat="server" Text="確認" />
<asp:Button ID="ButtonWrite" runat="server" Text="書き込む" />
<asp:Button ID="ButtonSaveDraft" runat="server" Text="後で書く" />
<asp:Button ID="ButtonDispose" runat="server" Text="破棄して終了" /></p>
<h2>日時</h2>
<p><asp:TextBox ID="TextBoxYear" runat="server" Columns="4" />年
<asp:TextBox ID="TextBoxMonth" runat="server" Columns="2" />月
<asp:TextBox ID="TextBoxDay" runat="server" Columns="2" />日
<asp:TextBox ID="TextBoxHour" runat="server" Columns="2" />時
<asp:TextBox ID="TextBoxMinute" runat="server" Columns="2" />分
<asp:TextBox ID="TextBoxSecond" runat="server" Columns="2" />秒</p>
<h2>タイトル</h2>
<p><asp:TextBox ID="TextBoxTitle" runat="server" Columns="80" /></p>
<h2>本文</h2>
<p>本文の形式: <asp:DropDownList ID="DropDownListBodyType" runat="server">
<asp:ListItem Value="PlaneText">プレーンテキスト</asp:ListItem>
<asp:ListItem Value="XHTML">XHTML</asp:ListItem>
<asp:ListItem Value="MagML">MagML</asp:ListItem>
</asp:DropDownList>
<asp:Button ID="ButtonToXhtml" runat="server" Text="XHTMLに変換" /></p>
<p><asp:TextBox ID="TextBoxBody" runat="server" TextMode="MultiLine" Rows="20" Columns="80" /></p>
<p><asp:Button ID="ButtonPreview2" runat="server" Text="確認" /></p>
<h2>添付ファイル</h2>
<p><asp:ListBox ID="ListBoxFiles" runat="server" Rows="5" /></p>
<p><asp:Button ID="ButtonFileDelete" runat="server" Text="選択したファイルを削除" /></p>
<p>新しい説明: <asp:TextBox ID="TextBoxFileNewName" runat="server" Columns="40" />
<asp:Button ID="ButtonChangeNameOfFile" runat="server" Text="選択したファイルの説明を変更" /></p>
<p>ファイル: <input type="file" id="FileUpload" runat="server" /></p>
<p>説明: <asp:TextBox ID="TextBoxFileTitle" runat="server" Columns="60" />
<asp:Button ID="ButtonSendFile" runat="server" Text="アップロード" /></p>
<h2>トラックバック</h2>
<p>トラックバック送信対象となるトラックバックURL (1行に1つ):<br />
<asp:TextBox ID="TextBoxWaitingTrackBacks" runat="server" TextMode="MultiLine" Rows="4" Columns="80" /></p>
<p>過去に送信エラーでペンディング指定されたトラックバック一覧:<br />
<asp:ListBox ID="ListboxPendingTrackBacks" runat="server" Rows="4" /></p>
<p><asp:Button ID="ButtonDeletePendingTrackBack" runat="server" Text="選択したURLを削除" />
<asp:Button ID="ButtonResendPendingTrackBack" runat="server" Text="選択したURLを送信対象に戻す" /></p>
<p>送信済みのトラックバック一覧:<br />
<asp:ListBox ID="ListboxAlreadySentTrackBacks" runat="server" Rows="4" /></p>
<asp:Panel ID="PanelPeruMenu" runat="server">
<asp:Label ID="LabelPeruMenu" runat="server" />
<table>
<tr><td><asp:Label ID="LabelPeruCode1" runat="server" /></td><td><asp:TextBox ID="PeruAsin1" runat="server" Columns="12" /></td><td><asp:Label ID="LabelPeruCode2" runat="server" /></td><td><asp:TextBox ID="PeruAsin2" runat="server" Columns="12" /></td></tr>
<tr><td><asp:Label ID="LabelPeruCode3" runat="server" /></td><td><asp:TextBox ID="PeruAsin3" runat="server" Columns="12" /></td><td><asp:Label ID="LabelPeruCode4" runat="server" /></td><td><asp:TextBox ID="PeruAsin4" runat="server" Columns="12" /></td></tr>
<tr><td><asp:Label ID="LabelPeruCode5" runat="server" /></td><td><asp:TextBox ID="PeruAsin5" runat="server" Columns="12" /></td><td><asp:Label ID="LabelPeruCode6" runat="server" /></td><td><asp:TextBox ID="PeruAsin6" runat="server" Columns="12" /></td></tr>
<tr><td><asp:Label ID="LabelPeruCode7" runat="server" /></td><td><asp:TextBox ID="PeruAsin7" runat="server" Columns="12" /></td><td><asp:Label ID="LabelPeruCode8" runat="server" /></td><td><asp:TextBox ID="PeruAsin8" runat="server" Columns="12" /></td></tr>
<tr><td><asp:Label ID="LabelPeruCode9" runat="server" /></td><td><asp:TextBox ID="PeruAsin9" runat="server" Columns="12" /></td><td><asp:Label ID="LabelPeruCode10" runat="server" /></td><td><asp:TextBox ID="PeruAsin10" runat="server" Columns="12" /></td></tr>
<tr><td><asp:Label ID="LabelPeruCode11" runat="server" /></td><td><asp:TextBox ID="PeruAsin11" runat="server" Columns="12" /></td><td><asp:Label ID="LabelPeruCode12" runat="server" /></td><td><asp:TextBox ID="PeruAsin12" runat="server" Columns="12" /></td></tr>
<tr><td><asp:Label ID="LabelPeruCode13" runat="server" /></td><td><asp:TextBox ID="PeruAsin13" runat="server" Columns="12" /></td><td><asp:Label ID="LabelPeruCode14" runat="server" /></td><td><asp:TextBox ID="PeruAsin14" runat="server" Columns="12" /></td></tr>
<tr><td><asp:Label ID="LabelPeruCode15" runat="server" /></td><td><asp:TextBox ID="PeruAsin15" runat="server" Columns="12" /></td><td><asp:Label ID="LabelPeruCode16" runat="server" /></td><td><asp:TextBox ID="PeruAsin16" runat="server" Columns="12" /></td></tr>
</table>
</asp:Panel>
</form>
</body>
</html>
