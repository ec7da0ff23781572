<%@ Control Language="C#" AutoEventWireup="true" Inherits="ZensaVel.PortalEngine.PortalEngineWeb.Views.NodeGridView" %>
<sn:SNGrid ID="SNGridMain2" runat="server" OnSelectionChange="SNGridMain2_OnSelectionChange" OnRowDblClick="SNGridMain2_OnRowDblClick" />
