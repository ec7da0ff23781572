<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZensaVel.PortalEngine.PortalEngineWeb.Views.PreviewBrowser" %>
<%-- A click on an item posts back asynchronously from the empty panel; the items lie outside it, so its update leaves them. --%>
<asp:UpdatePanel ID="PreviewBrowserPanel" runat="server" UpdateMode="Conditional" />
<div id="PreviewBrowserItems" class="snPreviewPane" data-postback="<%= PreviewBrowserPanel.UniqueID %>"></div>
