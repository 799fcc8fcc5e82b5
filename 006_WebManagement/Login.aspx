<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="src/Login.aspx.cs" Inherits="WebManagement.Login" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Přihlášení</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>Jméno: <asp:TextBox ID="tbUserName" runat="server" /></p>
        <p>Heslo: <asp:TextBox ID="tbPassword" runat="server" TextMode="Password" /></p>
        <p><asp:Button ID="btnLogin" runat="server" Text="Přihlásit" OnClick="btnLogin_Click" /></p>
        <p><asp:Literal ID="lblMessage" runat="server" /></p>
    </form>
</body>
</html>
