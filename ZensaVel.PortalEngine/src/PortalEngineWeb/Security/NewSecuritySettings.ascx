<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZensaVel.PortalEngine.PortalEngineWeb.Security.NewSecuritySettings" %>
<div class="snNewSecuritySettings">
  <asp:DropDownList ID="Security_SearchType" runat="server" />
  <asp:TextBox ID="Security_SearchTypeFilter" runat="server" />
  <asp:Button ID="BtnSecurity_Search" runat="server" Text="Search" OnClick="BtnSecurity_Search_Click" />
  <table>
    <tr>
      <td><asp:ListBox ID="Security_SearchResult" runat="server" SelectionMode="Multiple" Rows="6" Width="200" /></td>
      <td>
        <asp:Button ID="BtnAddSelections" runat="server" Text="&gt;&gt;" OnClick="BtnAddSelections_Click" /><br />
        <asp:Button ID="BtnRemoveSelections" runat="server" Text="&lt;&lt;" OnClick="BtnRemoveSelections_Click" />
      </td>
      <td><asp:ListBox ID="Security_SelectedSecurityResult" runat="server" SelectionMode="Multiple" Rows="6" Width="200" /></td>
    </tr>
  </table>
  <asp:PlaceHolder ID="Security_SelectedSettings" runat="server" />
  <asp:Button ID="BtnAddSecuritySettings" runat="server" Text="Add" OnClick="BtnAddSecuritySettings_Click" />
  <asp:Button ID="BtnCancel" runat="server" Text="Cancel" OnClick="BtnCancel_Click" />
</div>
