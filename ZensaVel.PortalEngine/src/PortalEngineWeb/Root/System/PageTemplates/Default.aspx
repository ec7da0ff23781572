<%@ Page Language="C#" MasterPageFile="~/Root/System/PageTemplates/Default.master" %>
<%@ Register TagPrefix="wp" Namespace="System.Web.UI.WebControls.WebParts" Assembly="ZensaVel.Stubs.WebParts" %>
<%@ Register TagPrefix="zv" Namespace="ZensaVel.PortalEngine.Portlets.Navigator" Assembly="ZensaVel.PortalEngine.Portlets.Navigator" %>
<asp:Content ContentPlaceHolderID="Content" runat="server">
    <div class="snPortalNavigation" style="float:left;width:220px">
        <wp:WebPartZone ID="LeftZone" runat="server" HeaderText="Left">
            <ZoneTemplate>
                <zv:NavigatorPortlet ID="Navigator" runat="server" Title="Navigator" A_StartLevel="1" A_StartLevelEnd="2" A_ShowHiddenPages="false" />
            </ZoneTemplate>
        </wp:WebPartZone>
    </div>
    <div class="snPortalMain" style="margin-left:240px">
        <wp:WebPartZone ID="MainZone" runat="server" HeaderText="Main" />
    </div>
</asp:Content>
