<%@ Control Language="C#" Inherits="RALTERIX.DNN.Modules.Download.EditComment" AutoEventWireup="false" %>
<asp:Table ID="tblMain" runat="server" CssClass="Normal">
  <asp:TableRow>
    <asp:TableCell CssClass="SubHead">Name</asp:TableCell>
    <asp:TableCell><asp:TextBox ID="txtName" runat="server" Columns="60" CssClass="NormalTextBox" /></asp:TableCell>
  </asp:TableRow>
  <asp:TableRow>
    <asp:TableCell CssClass="SubHead">Comment</asp:TableCell>
    <asp:TableCell><asp:TextBox ID="txtComment" runat="server" TextMode="MultiLine" Rows="6" Columns="60" CssClass="NormalTextBox" /></asp:TableCell>
  </asp:TableRow>
  <asp:TableRow>
    <asp:TableCell ColumnSpan="2">
      <asp:LinkButton ID="cmdUpdate" runat="server" Text="Update" CssClass="CommandButton" />
      <asp:LinkButton ID="cmdDelete" runat="server" Text="Delete" CssClass="CommandButton" />
      <asp:LinkButton ID="cmdCancel" runat="server" Text="Cancel" CssClass="CommandButton" />
    </asp:TableCell>
  </asp:TableRow>
</asp:Table>
