<%@ Page Language="C#" Inherits="DotNetNuke.Framework.InstallPage" AutoEventWireup="false" %>
