namespace ZensaVel.PortalEngine.UI.PortalExplorer
{
    public partial class Default
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::ZensaVel.PortalEngine.UI.Controls.SNScriptManager SNScriptManager1;
        protected global::System.Web.UI.UpdateProgress UpdateProgress9;
        protected global::System.Web.UI.WebControls.Button buttonCallBack;
        protected global::System.Web.UI.UpdatePanel UppToolbar;
        protected global::System.Web.UI.WebControls.Panel UppToolbarPanel;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden SelectedNodeIdHidden;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden SelectedTargetNodeIdHidden;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden SelectedTreeNodeIdHidden;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden SelectedGridNodeIdHidden;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden DeletedNodeParentIdHidden;
        protected global::System.Web.UI.WebControls.TextBox TxtPath;
        protected global::System.Web.UI.WebControls.Button BtnGo;
        protected global::System.Web.UI.WebControls.Label LblWrongPath;
        protected global::System.Web.UI.WebControls.Label LblCurrentUser;
        protected global::ZensaVel.PortalEngine.UI.Controls.Toolbar Toolbar1;
        protected global::ZensaVel.PortalEngine.UI.Controls.SNTree SNTreeMain;
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;
        protected global::System.Web.UI.WebControls.Panel PnlFTSearch;
        protected global::System.Web.UI.WebControls.TextBox txtFullTextSearch;
        protected global::System.Web.UI.WebControls.Button btnSearch;
        protected global::ZensaVel.PortalEngine.PortalEngineWeb.Views.NodeGridView NodeGridView1;
        protected global::ZensaVel.PortalEngine.PortalEngineWeb.Views.PreviewBrowser PreviewBrowser;
        protected global::System.Web.UI.UpdatePanel ListPaneUpdatePanel;
        protected global::System.Web.UI.WebControls.PlaceHolder ListPanePlaceHolder;
        protected global::System.Web.UI.UpdatePanel DataSheetUpdatePanel;
        protected global::System.Web.UI.WebControls.PlaceHolder DataSheetPlaceHolder;
        protected global::System.Web.UI.UpdatePanel VersionUpdatePanel;
        protected global::System.Web.UI.WebControls.PlaceHolder VersionPlaceHolder;
        protected global::System.Web.UI.UpdatePanel SecurityUpdatePanel;
        protected global::System.Web.UI.WebControls.PlaceHolder SecurityPlaceHolderMain;
        protected global::ZensaVel.PortalEngine.UI.Controls.SNDialog SNDialog1;
        protected global::System.Web.UI.UpdatePanel upDialog;
        protected global::ZensaVel.PortalEngine.UI.Controls.SNDialog SNDialogCMD;
        protected global::System.Web.UI.UpdatePanel CMDDialogHeaderUpdatePanel;
        protected global::System.Web.UI.WebControls.Label LblCMDHeader;
        protected global::System.Web.UI.WebControls.Label SelectedTreeItem;
        protected global::ZensaVel.PortalEngine.UI.Controls.SNTree SNTreeCMD;
        protected global::System.Web.UI.UpdatePanel UpDialogCMD;
        protected global::System.Web.UI.WebControls.Button BtnMoveCMD;
        protected global::System.Web.UI.WebControls.Button BtnCopyCMD;
        protected global::System.Web.UI.WebControls.Button CloseDialog;
        protected global::ZensaVel.PortalEngine.UI.Controls.SNDialog SNContentPicker;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl ContentPicker;
    }
}
