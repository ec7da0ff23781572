<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZensaVel.PortalEngine.PortalEngineWeb.Controls.VersionList" %>
<asp:PlaceHolder ID="VersionPlaceHolder" runat="server" />
