<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="src/Settings.aspx.cs" Inherits="WebManagement.Settings" %>
<%@ Register Src="~/ctrlGroupButton.ascx" TagPrefix="uc" TagName="ctrlGroupButton" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Nastavení zařízení</title>
</head>
<body>
    <form id="form1" runat="server">
        <h1><asp:Label ID="deviceName" runat="server" /></h1>
        <p>Korekce [°C]: <uc:ctrlGroupButton ID="ctrlGroupButton" runat="server" MinValue="-4" MaxValue="4" /></p>
        <ul>
            <asp:Repeater ID="Repeater1" runat="server">
                <ItemTemplate>
                    <li class="<%# ((MessageTypes.IPSmartBoard.ModeProgram.Program)Container.DataItem).Id == device.ProgramId ? "selected" : "" %>">
                        <a href="javascript:__doPostBack('SetProgramID','<%# ((MessageTypes.IPSmartBoard.ModeProgram.Program)Container.DataItem).Id %>')"><%# ((MessageTypes.IPSmartBoard.ModeProgram.Program)Container.DataItem).Name %></a>
                        <a href="SettingsProgram.aspx?ID=<%# ((MessageTypes.IPSmartBoard.ModeProgram.Program)Container.DataItem).Id %>">Upravit</a>
                    </li>
                </ItemTemplate>
            </asp:Repeater>
        </ul>
        <p><a href="SettingsProgram.aspx?DeviceID=<%= deviceId %>">Nový program</a></p>
    </form>
</body>
</html>
