<%@ Control Language="C#" Inherits="RALTERIX.DNN.Modules.Download.Download" AutoEventWireup="false" %>
<asp:Table ID="tblMain" runat="server" Width="100%">
  <asp:TableRow>
    <asp:TableCell><asp:Label ID="lblDescription" runat="server" CssClass="Normal" /></asp:TableCell>
  </asp:TableRow>
  <asp:TableRow>
    <asp:TableCell>
      <asp:TextBox ID="txtSearch" runat="server" CssClass="NormalTextBox" />
      <asp:Button ID="btnSearchButton" runat="server" Text="Search" CssClass="CommandButton" />
      <asp:DropDownList ID="cboSortOrder" runat="server" AutoPostBack="true" CssClass="NormalTextBox">
        <asp:ListItem Value="UpdatedDate">Updated date</asp:ListItem>
        <asp:ListItem Value="CreatedDate">Created date</asp:ListItem>
        <asp:ListItem Value="Title">Title</asp:ListItem>
        <asp:ListItem Value="Hits">Downloads</asp:ListItem>
        <asp:ListItem Value="Rating">Rating</asp:ListItem>
      </asp:DropDownList>
      <asp:Button ID="btnUserUpload" runat="server" Text="Upload" CssClass="CommandButton" />
      <asp:Button ID="btnModerateUploads" runat="server" CssClass="CommandButton" />
      <asp:ImageButton ID="btnRSS" runat="server" AlternateText="RSS" />
      <asp:Label ID="lblSearchError" runat="server" CssClass="NormalRed" />
    </asp:TableCell>
  </asp:TableRow>
  <asp:TableRow>
    <asp:TableCell>
      <asp:DataGrid ID="dgItems" runat="server" AutoGenerateColumns="false" AllowPaging="true" ShowHeader="false"
        GridLines="None" Width="100%" PagerStyle-Visible="false">
        <Columns>
          <asp:TemplateColumn>
            <ItemTemplate><asp:PlaceHolder ID="PlaceHolder" runat="server" /></ItemTemplate>
          </asp:TemplateColumn>
        </Columns>
      </asp:DataGrid>
    </asp:TableCell>
  </asp:TableRow>
  <asp:TableRow>
    <asp:TableCell CssClass="Normal">
      <asp:LinkButton ID="lnkPrev" runat="server" Text="&lt; Prev" CssClass="CommandButton" />
      <asp:Label ID="lblPageIndexText" runat="server" />
      <asp:LinkButton ID="lnkNext" runat="server" Text="Next &gt;" CssClass="CommandButton" />
    </asp:TableCell>
  </asp:TableRow>
</asp:Table>
