<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="src/ctrlGroupButton.ascx.cs" Inherits="WebManagement.ctrlGroupButton" %>
<asp:Repeater ID="Repeater1" runat="server">
    <ItemTemplate>
        <a href="<%# Page.ClientScript.GetPostBackClientHyperlink(this, Container.DataItem.ToString()) %>" class="<%# (int)Container.DataItem == DefaultValue ? "selected" : "" %>"><%# ((int)Container.DataItem).ToString("+0;-0;0") %></a>
    </ItemTemplate>
</asp:Repeater>
