<%@ Control Language="C#" Inherits="RALTERIX.DNN.Modules.Download.Settings" AutoEventWireup="false" %>
<%@ Register TagPrefix="dnn" Namespace="DotNetNuke.UI.UserControls" Assembly="DotNetNuke" %>
<h3>General</h3>
<table id="tblGeneralSetting" runat="server" class="Normal">
  <tr><td class="SubHead">Page size</td><td><asp:TextBox ID="txtPageSize" runat="server" Columns="5" CssClass="NormalTextBox" /></td></tr>
  <tr><td class="SubHead">Largest upload (KB, -1 for any)</td><td><asp:TextBox ID="txtMaxUploadSize" runat="server" Columns="8" CssClass="NormalTextBox" /></td></tr>
  <tr><td class="SubHead">Default sort order</td><td>
    <asp:DropDownList ID="cboDefaultSortOrder" runat="server" CssClass="NormalTextBox">
      <asp:ListItem Value="UpdatedDate">Updated date</asp:ListItem>
      <asp:ListItem Value="CreatedDate">Created date</asp:ListItem>
      <asp:ListItem Value="Title">Title</asp:ListItem>
      <asp:ListItem Value="Hits">Downloads</asp:ListItem>
      <asp:ListItem Value="Rating">Rating</asp:ListItem>
    </asp:DropDownList></td></tr>
  <tr><td class="SubHead">RSS feed</td><td><asp:CheckBox ID="chkRSS" runat="server" /></td></tr>
  <tr><td class="SubHead">Item name in the page title</td><td><asp:CheckBox ID="chkShowTitle" runat="server" /></td></tr>
  <tr><td class="SubHead">Image files as their own preview</td><td><asp:CheckBox ID="chkAutoPreview" runat="server" /></td></tr>
  <tr><td class="SubHead">Log downloads of new items</td><td><asp:CheckBox ID="chkDefaultLog" runat="server" /></td></tr>
  <tr><td class="SubHead">Description</td><td><asp:Panel ID="pnlRichTextBox" runat="server"><dnn:TextEditor ID="ftbDesktopText" runat="server" /></asp:Panel></td></tr>
</table>
<h3>Permissions</h3>
<table id="tblPermissionSetting" runat="server" class="Normal">
  <tr><td class="SubHead">Who may rate</td><td><asp:CheckBoxList ID="chkRatingRoles" runat="server" RepeatDirection="Horizontal" /></td></tr>
  <tr><td class="SubHead">Who may comment</td><td><asp:CheckBoxList ID="chkCommentRoles" runat="server" RepeatDirection="Horizontal" /></td></tr>
  <tr><td class="SubHead">Who may upload</td><td><asp:CheckBoxList ID="chkUploadRoles" runat="server" RepeatDirection="Horizontal" /></td></tr>
  <tr><td class="SubHead">Who may upload without moderation</td><td><asp:CheckBoxList ID="chkUnmoderatedUploadRoles" runat="server" RepeatDirection="Horizontal" /></td></tr>
  <tr><td class="SubHead">Who may download</td><td><asp:CheckBoxList ID="chkDownloadRoles" runat="server" RepeatDirection="Horizontal" /></td></tr>
  <tr><td class="SubHead">Moderators</td><td><asp:CheckBoxList ID="chkModeratorRoles" runat="server" RepeatDirection="Horizontal" /></td></tr>
</table>
<h3>Template</h3>
<table id="tblTemplateSetting" runat="server" class="Normal">
  <tr><td class="SubHead">Template</td><td><asp:DropDownList ID="cboTemplate" runat="server" CssClass="NormalTextBox" /></td></tr>
  <tr><td class="SubHead">Rating images</td><td><asp:DropDownList ID="cboRatingsImages" runat="server" CssClass="NormalTextBox" /></td></tr>
</table>
<h3>Notifications</h3>
<table id="tblNotificationSettings" runat="server" class="Normal">
  <tr><td class="SubHead">Mail on ratings</td><td><asp:CheckBox ID="chkRatingNotification" runat="server" AutoPostBack="true" /></td></tr>
  <tr id="trRatingNotificationEmail" runat="server"><td class="SubHead">to ([AUTHOR] for the item's author)</td><td><asp:TextBox ID="txtRatingNotificationEmail" runat="server" Columns="40" CssClass="NormalTextBox" /></td></tr>
  <tr><td class="SubHead">Mail on comments</td><td><asp:CheckBox ID="chkCommentNotification" runat="server" AutoPostBack="true" /></td></tr>
  <tr id="trCommentNotificationEmail" runat="server"><td class="SubHead">to ([AUTHOR] for the item's author)</td><td><asp:TextBox ID="txtCommentNotificationEmail" runat="server" Columns="40" CssClass="NormalTextBox" /></td></tr>
  <tr><td class="SubHead">Mail moderators on uploads</td><td><asp:CheckBox ID="chkUploadNotification" runat="server" AutoPostBack="true" /></td></tr>
  <tr id="trUploadNotificationEmail" runat="server"><td class="SubHead">to</td><td><asp:TextBox ID="txtUploadNotificationEmail" runat="server" Columns="40" CssClass="NormalTextBox" /></td></tr>
  <tr><td class="SubHead">Mail on unmoderated uploads</td><td><asp:CheckBox ID="chkUnmoderatedUploadNotification" runat="server" AutoPostBack="true" /></td></tr>
  <tr id="trUnmoderatedUploadNotificationEmail" runat="server"><td class="SubHead">to</td><td><asp:TextBox ID="txtUnmoderatedUploadNotificationEmail" runat="server" Columns="40" CssClass="NormalTextBox" /></td></tr>
</table>
