<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="src/DeviceSettingsProgramCalendarDay.ascx.cs" Inherits="WebManagement.DeviceSettingsProgramCalendarDay" %>
<select id="calendarDay">
    <asp:Repeater ID="repeaterWeekDay" runat="server">
        <ItemTemplate>
            <option value="<%# ((DateTime)Container.DataItem).ToString("yyyy-MM-dd") %>"><%# ((DateTime)Container.DataItem).ToString("dddd") %></option>
        </ItemTemplate>
    </asp:Repeater>
</select>
