<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZensaVel.PortalEngine.PortalEngineWeb.Security.SecuritySettings" %>
<asp:PlaceHolder ID="SecurityPlaceHolder" runat="server" />
<asp:PlaceHolder ID="NewSecurityPlaceHolder" runat="server" />
<div id="SecuritySettingsFooter" runat="server"></div>
