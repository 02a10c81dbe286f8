<%@ Page Language="C#" AutoEventWireup="false" Inherits="MagSite.Logon" %>
<!DOCTYPE html PUBLIC "-//W3C//DTD XHTML 1.0 Transitional//EN" "http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd">
<html xmlns="http://www.w3.org/1999/xhtml" lang="ja-JP" xml:lang="ja-JP">
<head>
<meta http-equiv="Content-Type" content="text/html; charset=utf-8" />
<title>ログオン</title>
<link rel="stylesheet" type="text/css" href="default.css" />
</head>
<body>
<h1>ログオン</h1>
<form id="FormLogon" method="post" runat="server">
<p><asp:Literal ID="LiteralMessage" runat="server" /></p>
<p>ID: <asp:TextBox ID="TextBoxID" runat="server" /></p>
<p>パスワード: <asp:TextBox ID="TextBoxPassword" runat="server" TextMode="Password" /></p>
<p><asp:Button ID="ButtonOK" runat="server" Text="ログオン" /></p>
</form>
</body>
</html>
