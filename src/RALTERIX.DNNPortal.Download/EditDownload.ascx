<%@ Control Language="C#" Inherits="RALTERIX.DNN.Modules.Download.EditDownload" AutoEventWireup="false" %>
<asp:Label ID="lblMessage" runat="server" CssClass="NormalRed" EnableViewState="false" />
<asp:Table ID="tblMain" runat="server" CssClass="Normal">
  <asp:TableRow><asp:TableCell CssClass="SubHead">Name</asp:TableCell>
    <asp:TableCell><asp:TextBox ID="txtName" runat="server" Columns="60" CssClass="NormalTextBox" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell CssClass="SubHead">Description</asp:TableCell>
    <asp:TableCell><asp:TextBox ID="txtDescription" runat="server" TextMode="MultiLine" Rows="5" Columns="60" CssClass="NormalTextBox" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell CssClass="SubHead">Author</asp:TableCell>
    <asp:TableCell><asp:TextBox ID="txtAuthor" runat="server" Columns="40" CssClass="NormalTextBox" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell CssClass="SubHead">Author e-mail</asp:TableCell>
    <asp:TableCell><asp:TextBox ID="txtAuthorEmail" runat="server" Columns="40" CssClass="NormalTextBox" />
      <asp:CheckBox ID="chkShowEMail" runat="server" Text="Show e-mail" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell CssClass="SubHead">Download roles</asp:TableCell>
    <asp:TableCell><asp:CheckBoxList ID="chkDownloadRoles" runat="server" RepeatDirection="Horizontal" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell CssClass="SubHead">Publish / expire (yyyy-mm-dd)</asp:TableCell>
    <asp:TableCell><asp:TextBox ID="txtPublishDate" runat="server" Columns="12" CssClass="NormalTextBox" />
      <asp:TextBox ID="txtExpireDate" runat="server" Columns="12" CssClass="NormalTextBox" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell CssClass="SubHead">Log downloads</asp:TableCell>
    <asp:TableCell><asp:CheckBox ID="chkLogDownloads" runat="server" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell CssClass="SubHead">File</asp:TableCell>
    <asp:TableCell><asp:FileUpload ID="ctlFile" runat="server" /> or from the portal:
      <asp:DropDownList ID="cboFileFolder" runat="server" AutoPostBack="true" /> <asp:DropDownList ID="cboFile" runat="server" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell CssClass="SubHead">Image</asp:TableCell>
    <asp:TableCell><asp:FileUpload ID="ctlImage" runat="server" /> or from the portal:
      <asp:DropDownList ID="cboImageFolder" runat="server" AutoPostBack="true" /> <asp:DropDownList ID="cboImage" runat="server" /></asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell ColumnSpan="2">
      <asp:LinkButton ID="cmdUpdate" runat="server" Text="Save" CssClass="CommandButton" />
      <asp:LinkButton ID="cmdCancel" runat="server" Text="Cancel" CssClass="CommandButton" /></asp:TableCell></asp:TableRow>
</asp:Table>
