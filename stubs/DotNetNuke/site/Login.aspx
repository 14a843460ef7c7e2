<%@ Page Language="C#" Inherits="DotNetNuke.Framework.LoginPage" AutoEventWireup="false" %>
