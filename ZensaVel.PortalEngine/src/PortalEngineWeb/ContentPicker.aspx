<%@ Page Language="C#" AutoEventWireup="true" Inherits="ZensaVel.PortalEngine.PortalEngineWeb.ContentPicker" %>
<%@ Register TagPrefix="ZV" TagName="NodeGridView" Src="~/Views/NodeGridView.ascx" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Content picker</title></head>
<body>
<form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <sn:SNScriptManager ID="SNScriptManager1" runat="server" />
    <%-- A click on an item picks it (or leaves it out again), a double click opens a folder. --%>
    <ZV:NodeGridView ID="NodeGridView1" runat="server" />
    <asp:UpdatePanel ID="PickedPanel" runat="server">
        <ContentTemplate>
            <input type="hidden" id="SelectedValues" runat="server" />
            <pre id="Picked" runat="server"></pre>
        </ContentTemplate>
    </asp:UpdatePanel>
</form>
</body>
</html>
