<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="src/Default.aspx.cs" Inherits="WebManagement.Default" %>
<%@ Register Src="~/clientJavascript.ascx" TagPrefix="uc" TagName="clientJavascript" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Zařízení</title>
</head>
<body>
    <form id="form1" runat="server">
        <uc:clientJavascript ID="clientJavascript" runat="server" />
        <p>Přihlášen: <asp:Literal ID="lblLoggedUser" runat="server" />
            <asp:LinkButton ID="btnLogout" runat="server" OnClick="btnLogout_Click">Odhlásit</asp:LinkButton></p>
        <ul>
            <asp:Repeater ID="RepeaterDevices" runat="server">
                <ItemTemplate>
                    <li><a href="Settings.aspx?ID=<%# Eval("ID") %>"><%# Eval("Name") %></a> <%# Eval("IP") %></li>
                </ItemTemplate>
            </asp:Repeater>
        </ul>
    </form>
</body>
</html>
