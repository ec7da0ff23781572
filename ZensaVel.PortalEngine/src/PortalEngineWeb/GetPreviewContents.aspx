<%@ Page Language="C#" AutoEventWireup="true" Inherits="ZensaVel.PortalEngine.PortalEngineWeb.GetPreviewContents" %>
<form id="form1" runat="server"></form>
