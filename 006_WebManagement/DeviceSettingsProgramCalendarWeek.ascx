<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="src/DeviceSettingsProgramCalendarWeek.ascx.cs" Inherits="WebManagement.DeviceSettingsProgramCalendarWeek" %>
