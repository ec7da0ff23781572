<%@ Page Language="C#" AutoEventWireup="true" Inherits="ZensaVel.PortalEngine.PortalEngineWeb.DocumentLibrary" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Document library</title></head>
<body>
<form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <sn:SNScriptManager ID="SNScriptManager1" runat="server" />
    <input type="hidden" id="SelectedValues" runat="server" />
    <div id="DocLib" class="snDocLib"></div>
    <sn:SNDialog ID="DocumentLibraryUpload" runat="server" Modal="true">
        <asp:UpdatePanel ID="upDialog" runat="server"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
    </sn:SNDialog>
</form>
<script type="text/javascript">
    // The hosting Document library portlet sets SN.root (a folder path) and SN.rootName and calls
    // SN.createDocLib(): the folder is found by walking its path down from the root's items in
    // the Portal Explorer's grid data, then its items are listed from the same data under the
    // title SN.rootName.
    SN.root = '';
    SN.rootName = '';
    SN.createDocLib = function () {
        var data = '<%= ResolveUrl("~/Default.aspx") %>?ctl=grid&', box = document.getElementById('DocLib');
        function items(xhr) {
            return Array.prototype.map.call(xhr.responseXML.getElementsByTagName('Item'), function (item) {
                var row = {};
                Array.prototype.forEach.call(item.children, function (field) { row[field.nodeName] = field.textContent; });
                return row;
            });
        }
        function cell(tr, tag, text) { tr.appendChild(document.createElement(tag)).textContent = text; }
        function find(query) {
            SN.get(data + query, function (xhr) {
                var folder = items(xhr).filter(function (row) { return (SN.root + '/').indexOf(row.UrlPath + '/') === 0; })[0];
                if (folder) (folder.UrlPath === SN.root ? list : find)('node=' + folder.ID);
            });
        }
        function list(query) {
            SN.get(data + query, function (xhr) {
                box.innerHTML = '<h2></h2><table class="snGridTable"><tr><th>Name</th><th>Size</th><th>Modified</th><th>Modified by</th></tr></table>';
                box.firstChild.textContent = SN.rootName;
                items(xhr).forEach(function (row) {
                    var tr = box.lastChild.appendChild(document.createElement('tr'));
                    cell(tr.appendChild(document.createElement('td')), row.NodeType === '1' ? 'a' : 'span', row.Name);
                    cell(tr, 'td', SN.Controls.Grid.renderFileSize(row.Size));
                    cell(tr, 'td', row.ModifyDate);
                    cell(tr, 'td', row.ModifiedBy);
                    tr.firstChild.firstChild.href = row.UrlPath;
                });
            });
        }
        // Without a node the grid data lists the root's items.
        (SN.root === '/Root' ? list : find)('');
    };
</script>
</body>
</html>
