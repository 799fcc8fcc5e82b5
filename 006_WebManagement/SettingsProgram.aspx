<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="src/SettingsProgram.aspx.cs" Inherits="WebManagement.SettingsProgram" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <meta charset="utf-8" />
    <title>Program</title>
</head>
<body>
    <form id="form1" runat="server">
        <p>Název: <asp:TextBox ID="tbProgramName" runat="server" /></p>
        <input type="hidden" id="programId" value="<%= program.Id %>" />
        <input type="hidden" id="baseDate" value="<%= baseDate %>" />
        <input type="hidden" id="modeDefaultId" value="<%= modeDefaultId %>" />
        <ul>
            <asp:Repeater ID="repeaterEventMode" runat="server">
                <ItemTemplate>
                    <li data-mode-id="<%# Eval("ID") %>"><%# Eval("Name") %> (<%# Eval("Value") %> °C)</li>
                </ItemTemplate>
            </asp:Repeater>
        </ul>
        <ul>
            <asp:Repeater ID="repeaterWeekDay" runat="server">
                <ItemTemplate>
                    <li><%# ((DateTime)Container.DataItem).ToString("dddd") %></li>
                </ItemTemplate>
            </asp:Repeater>
        </ul>
        <asp:Panel ID="controlPanelCalendar" runat="server" />
    </form>
</body>
</html>
