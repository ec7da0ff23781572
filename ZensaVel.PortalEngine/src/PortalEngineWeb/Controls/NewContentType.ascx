<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZensaVel.PortalEngine.PortalEngineWeb.Controls.NewContentType" %>
<div>Content type definition (XML):</div>
<asp:TextBox ID="TbContentType" runat="server" TextMode="MultiLine" Rows="16" Columns="70" />
<div><asp:Button ID="BtnSave" runat="server" Text="Save" CommandName="Save" OnClick="OnClickEvent" /></div>
