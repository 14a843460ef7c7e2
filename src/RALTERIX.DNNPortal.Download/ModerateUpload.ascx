<%@ Control Language="C#" Inherits="RALTERIX.DNN.Modules.Download.ModerateUpload" AutoEventWireup="false" %>
<asp:Table ID="tblMain" runat="server" Width="100%" CssClass="Normal">
  <asp:TableRow><asp:TableCell>
    <asp:Label ID="lblNoRecords" runat="server" Visible="false" CssClass="Normal" Text="There is nothing to moderate." />
    <asp:DataGrid ID="dgItem" runat="server" AutoGenerateColumns="false" AllowPaging="true" ShowHeader="false" GridLines="None"
      Width="100%" PagerStyle-Visible="false">
      <Columns>
        <asp:TemplateColumn>
          <ItemTemplate>
            <asp:Table ID="ItemDetailsTable" runat="server" Width="100%">
              <asp:TableRow>
                <asp:TableCell VerticalAlign="Top">
                  <asp:HyperLink ID="hlImage" runat="server" /><br />
                  <asp:Label ID="lblClickToView" runat="server" Text="Click to view" CssClass="Normal" />
                </asp:TableCell>
                <asp:TableCell VerticalAlign="Top" CssClass="Normal">
                  <span class="Head"><%# DataBinder.Eval(Container.DataItem, "Name") %></span><br />
                  <asp:Label ID="lblItemDetails" runat="server" /><br />
                  <asp:LinkButton ID="btnViewFile" runat="server" Text="View file" CommandName="ViewFile" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "ItemId") %>' CssClass="CommandButton" />
                  <asp:LinkButton ID="btnApprove" runat="server" Text="Approve" CommandName="Approve" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "ItemId") %>' CssClass="CommandButton" />
                  <asp:LinkButton ID="btnReject" runat="server" Text="Reject" CommandName="Reject" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "ItemId") %>' CssClass="CommandButton" />
                  <asp:Table ID="tblReject" runat="server" Visible="false">
                    <asp:TableRow><asp:TableCell CssClass="SubHead">Reason for the rejection:</asp:TableCell></asp:TableRow>
                    <asp:TableRow><asp:TableCell>
                      <asp:TextBox ID="txtReason" runat="server" TextMode="MultiLine" Rows="4" Columns="50" CssClass="NormalTextBox" /><br />
                      <asp:LinkButton ID="btnSendRejection" runat="server" Text="Send rejection" CommandName="SendRejection" CommandArgument='<%# DataBinder.Eval(Container.DataItem, "ItemId") %>' CssClass="CommandButton" />
                    </asp:TableCell></asp:TableRow>
                  </asp:Table>
                </asp:TableCell>
              </asp:TableRow>
            </asp:Table>
            <hr />
          </ItemTemplate>
        </asp:TemplateColumn>
      </Columns>
    </asp:DataGrid>
  </asp:TableCell></asp:TableRow>
  <asp:TableRow><asp:TableCell>
    <asp:LinkButton ID="lnkbPrev" runat="server" Text="&lt; Prev" CssClass="CommandButton" />
    <asp:Label ID="lblPageIndexText" runat="server" />
    <asp:LinkButton ID="lnkbNext" runat="server" Text="Next &gt;" CssClass="CommandButton" />
    <asp:LinkButton ID="lnkbReturn" runat="server" Text="Return" CssClass="CommandButton" />
  </asp:TableCell></asp:TableRow>
</asp:Table>
