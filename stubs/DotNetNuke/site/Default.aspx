<%@ Page Language="C#" Inherits="DotNetNuke.Framework.CDefault" AutoEventWireup="false" %>
<!DOCTYPE html>
<html>
<head><title><%= Server.HtmlEncode(Title) %></title><link rel="stylesheet" href="portal.css" /></head>
<body>
<form id="Form" runat="server" enctype="multipart/form-data">
<div class="SignIn"><asp:PlaceHolder ID="SignIn" runat="server" /></div>
<asp:PlaceHolder ID="ContentPane" runat="server" />
</form>
</body>
</html>
