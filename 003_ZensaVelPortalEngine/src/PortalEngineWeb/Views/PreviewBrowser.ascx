<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZensaVel.PortalEngine.PortalEngineWeb.Views.PreviewBrowser" %>
<div id="PreviewBrowserItems" class="snPreviewPane"></div>
