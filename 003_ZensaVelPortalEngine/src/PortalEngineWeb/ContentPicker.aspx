<%@ Page Language="C#" AutoEventWireup="true" Inherits="ZensaVel.PortalEngine.PortalEngineWeb.ContentPicker" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Content picker</title></head>
<body>
<form id="form1" runat="server">
    <input type="hidden" id="SelectedValues" runat="server" />
</form>
</body>
</html>
