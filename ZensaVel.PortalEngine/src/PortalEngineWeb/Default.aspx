<%@ Page Language="C#" AutoEventWireup="true" Inherits="ZensaVel.PortalEngine.UI.PortalExplorer.Default" %>
<%@ Register TagPrefix="ZV" TagName="NodeGridView" Src="~/Views/NodeGridView.ascx" %>
<%@ Register TagPrefix="ZV" TagName="PreviewBrowser" Src="~/Views/PreviewBrowser.ascx" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title></title>
</head>
<body class="snPortalExplorer">
<form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePartialRendering="true" />
    <sn:SNScriptManager ID="SNScriptManager1" runat="server" />
    <asp:UpdateProgress ID="UpdateProgress9" runat="server"><ProgressTemplate><div class="snProgress">Loading...</div></ProgressTemplate></asp:UpdateProgress>
    <asp:Button ID="buttonCallBack" runat="server" style="display:none" />

    <asp:UpdatePanel ID="UppToolbar" runat="server" UpdateMode="Conditional">
        <ContentTemplate>
            <asp:Panel ID="UppToolbarPanel" runat="server" CssClass="snHeader">
                <asp:Label ID="LblCurrentUser" runat="server" CssClass="snCurrentUser" />
                <span class="snPath">Path: <asp:TextBox ID="TxtPath" runat="server" Width="400" />
                <asp:Button ID="BtnGo" runat="server" Text="Go" OnClick="BtnGo_OnClick" />
                <asp:Label ID="LblWrongPath" runat="server" Text="Wrong path" Visible="false" CssClass="snWrongPath" /></span>
            </asp:Panel>
        </ContentTemplate>
    </asp:UpdatePanel>
    <sn:Toolbar ID="Toolbar1" runat="server" OnClick="Toolbar1_Click1" />

    <div class="snLayout">
        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <input type="hidden" id="SelectedNodeIdHidden" runat="server" />
                <input type="hidden" id="SelectedTargetNodeIdHidden" runat="server" />
                <input type="hidden" id="SelectedTreeNodeIdHidden" runat="server" />
                <input type="hidden" id="SelectedGridNodeIdHidden" runat="server" />
                <input type="hidden" id="DeletedNodeParentIdHidden" runat="server" />
                <asp:Panel ID="PnlFTSearch" runat="server" CssClass="snSearchPane">
                    <asp:TextBox ID="txtFullTextSearch" runat="server" Width="160" />
                    <asp:Button ID="btnSearch" runat="server" Text="Search" OnClick="btnSearch_OnClick" />
                </asp:Panel>
            </ContentTemplate>
        </asp:UpdatePanel>
        <div id="FoldersPane" class="snFoldersPane">
            <sn:SNTree ID="SNTreeMain" runat="server" OnSelectionChange="SNTreeMain_OnSelectionChange" />
        </div>
        <div class="snListPane">
            <ZV:NodeGridView ID="NodeGridView1" runat="server" />
            <ZV:PreviewBrowser ID="PreviewBrowser" runat="server" />
            <asp:UpdatePanel ID="ListPaneUpdatePanel" runat="server">
                <ContentTemplate><asp:PlaceHolder ID="ListPanePlaceHolder" runat="server" /></ContentTemplate>
            </asp:UpdatePanel>
        </div>
        <div class="snInfoPane">
            <h3>Data sheet</h3>
            <asp:UpdatePanel ID="DataSheetUpdatePanel" runat="server" UpdateMode="Conditional">
                <ContentTemplate><asp:PlaceHolder ID="DataSheetPlaceHolder" runat="server" /></ContentTemplate>
            </asp:UpdatePanel>
            <h3>Versions</h3>
            <asp:UpdatePanel ID="VersionUpdatePanel" runat="server" UpdateMode="Conditional">
                <ContentTemplate><asp:PlaceHolder ID="VersionPlaceHolder" runat="server" /></ContentTemplate>
            </asp:UpdatePanel>
            <h3>Security</h3>
            <asp:UpdatePanel ID="SecurityUpdatePanel" runat="server" UpdateMode="Conditional">
                <ContentTemplate><asp:PlaceHolder ID="SecurityPlaceHolderMain" runat="server" /></ContentTemplate>
            </asp:UpdatePanel>
        </div>
    </div>

    <sn:SNDialog ID="SNDialog1" runat="server" Modal="true">
        <asp:UpdatePanel ID="upDialog" runat="server"><ContentTemplate></ContentTemplate></asp:UpdatePanel>
    </sn:SNDialog>

    <sn:SNDialog ID="SNDialogCMD" runat="server" Modal="true">
        <asp:UpdatePanel ID="CMDDialogHeaderUpdatePanel" runat="server" UpdateMode="Conditional">
            <ContentTemplate>
                <div>Selected: <asp:Label ID="LblCMDHeader" runat="server" /></div>
                <div>Target: <asp:Label ID="SelectedTreeItem" runat="server" /></div>
            </ContentTemplate>
        </asp:UpdatePanel>
        <sn:SNTree ID="SNTreeCMD" runat="server" />
        <asp:UpdatePanel ID="UpDialogCMD" runat="server">
            <ContentTemplate>
                <asp:Button ID="BtnMoveCMD" runat="server" OnClick="BtnMoveCMD_Click" />
                <asp:Button ID="BtnCopyCMD" runat="server" OnClick="BtnCopyCMD_Click" />
                <asp:Button ID="CloseDialog" runat="server" Text="Close" OnClientClick="SN.Dialog.hide(this.id.replace(/_CloseDialog$/, '')); return false;" />
            </ContentTemplate>
        </asp:UpdatePanel>
    </sn:SNDialog>

    <sn:SNDialog ID="SNContentPicker" runat="server">
        <iframe id="ContentPicker" runat="server" frameborder="0" width="100%" height="100%"></iframe>
    </sn:SNDialog>
</form>
</body>
</html>
