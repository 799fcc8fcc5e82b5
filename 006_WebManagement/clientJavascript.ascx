<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="src/clientJavascript.ascx.cs" Inherits="WebManagement.clientJavascript" %>
