<%@ Page Language="C#" AutoEventWireup="false" Inherits="MagSite.toauthor" %>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml" lang="ja-JP" xml:lang="ja-JP">
<head>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>著者へのメッセージ</title>
<link rel="stylesheet" type="text/css" href="<%= CssUrl %>" />
</head>
<body>
<h1>著者へのメッセージ</h1>
<form id="FormToAuthor" method="post" runat="server">
<p><asp:Label ID="LabelMessage" runat="server" /></p>
<p>コンテンツID: <asp:TextBox ID="TextBoxID" runat="server" /></p>
<p>コンテンツ: <asp:Label ID="LabelAbout" runat="server" /></p>
<p>著者: <asp:Label ID="LabelAuthorName" runat="server" /></p>
<p>お名前: <asp:TextBox ID="TextBoxName" runat="server" /></p>
<p>メールアドレス: <asp:TextBox ID="TextBoxMailAddress" runat="server" /></p>
<p>本文:<br /><asp:TextBox ID="TextBoxBody" runat="server" TextMode="MultiLine" Rows="10" Columns="60" /></p>
<p><asp:Button ID="ButtonSend" runat="server" Text="送信" /></p>
</form>
</body>
</html>
