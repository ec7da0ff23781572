using System;
using System.Collections;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using ZensaVel.PortalEngine.PortalFileSystem;
using ZensaVel.PortalEngine.Content.Controls;
using ZensaVel.PortalEngine.Content;
using System.Reflection;
using System.Web;
using System.Text;
using System.Web.UI.HtmlControls;
using System.IO;
using ZensaVel.PortalEngine.UI.Controls;
using ZensaVel.PortalEngine.Content.Approving;
using ZensaVel.PortalEngine;
using ZensaVel.PortalEngine.Virtualization;
using System.Collections.Generic;
using ZensaVel.PortalEngine.UI;

namespace ZensaVel.PortalEngine.Portlets.PortalRemoteControl
{
    public class PortalRemoteControl : System.Web.UI.UserControl
    {
        #region Fields and Properties

        #region Controls

        private SNDialog _sndlgPRC = null;
        private SNUpdatePanel _snupDlgPRC = null;
        private SNUpdatePanel _updatePRC = null;
        private SNUpdatePanel _updatePageDetails = null;
        private SNUpdatePanel _updEditPage;

        private LinkButton lbCheck = null;
        private LinkButton lbBrowsePage = null;
        private LinkButton lbEditPortlets = null;
        private LinkButton lbAddPortlet = null;
        private LinkButton lbModifyPortlets = null;
        private LinkButton lbEditPage = null;
        private LinkButton lbDeletePage = null;

        private LinkButton _lbUndoChekOut = null;
        private LinkButton _lbPublish = null;

        private DropDownList _ddlWebPartZones = null;
        private CheckBoxList _cblWebParts = null;
        private Button _btnAddWebPart = null;
        private Button _btnCancelWebPart = null;
        private Hashtable _webparts = new Hashtable();

        private Literal _litDeletePageText = null;
        private Button _btnDeletePageOk = null;
        private Button _btnDeletePageCancel = null;

        private Literal _litHeader = null;
        private Panel _panelPrcBottom = null;

        private Literal _literalPageDetails = null;

        #endregion

        #endregion



        #region Portlet parameters

        private string _dllFileLocation;
        /// <summary>
        /// Null when the page has no WebPartManager; otherwise the set value, or the mapped ~/bin
        /// path by default.
        /// </summary>
        public string DllFileLocation { get { if (WPManager != null) return _dllFileLocation == null ? HttpContext.Current.Server.MapPath("~/bin") : _dllFileLocation; else return null; } set { _dllFileLocation = value; } }

        private string _displayMode;

        #endregion

        #region Init and load

        public WebPartManager WPManager
        { get { return WebPartManager.GetCurrentWebPartManager(Page); } }

        protected override void OnInit(EventArgs e)
        {
            // Expects both a WebPartManager and a ScriptManager on the page. The handler is
            // attached during Init so that later selection changes in the lifecycle reach it.
            WebPartManager.GetCurrentWebPartManager(Page).SelectedWebPartChanged += new WebPartEventHandler(WPManager_SelectedWebPartChanged);
            // Only the exact value "Debug" selects debug scripts; any other value, null included,
            // means release.
            ScriptManager.GetCurrent(Page).ScriptMode = Portal.ScriptMode == "Debug" ? ScriptMode.Debug : ScriptMode.Release;

            base.OnInit(e);
        }

        public void WPManager_SelectedWebPartChanged(Object sender, WebPartEventArgs e)
        {
            ToggleEditorZone(e.WebPart);
        }
        /// <summary>
        /// The editor dialog is shown in Edit or Connect mode when a part is selected, and in
        /// Catalog mode always. Nothing here hides it. The master page must contain
        /// "sndlgToolPanel", or every selection change throws.
        /// </summary>
        private void ToggleEditorZone(WebPart webPart)
        {
            WebPartManager wpMgr = WebPartManager.GetCurrentWebPartManager(Page);
            WebPartDisplayMode oldMode = wpMgr.DisplayMode;

            bool show = (oldMode == WebPartManager.EditDisplayMode && wpMgr.SelectedWebPart != null) ||
             (oldMode == WebPartManager.CatalogDisplayMode) ||
             (oldMode == WebPartManager.ConnectDisplayMode && wpMgr.SelectedWebPart != null);

            HtmlGenericControl childDialog = Page.Master.FindControl("sndlgToolPanel") as HtmlGenericControl;
            if (childDialog == null)
                throw new ApplicationException("sndlgToolPanel element does not exist in the MasterPage.");

            if (show)
            {
                // A null part gives "Properties of Portlet Properties". An empty title falls back
                // to the part's type name.
                string header = string.Format("Properties of {0}", webPart == null ? "Portlet Properties" : webPart.Title == string.Empty ? webPart.GetType().Name : webPart.Title);

                // Script to show the dialog box; the title is encoded for the script string.
                Tools.RegisterStartupScript("PropertyGridEditorShow", string.Format("var sdialog = new Ext.BasicDialog('{0}', {{modal:true,collapsible:false,closable:false,width:305,height:600,shadow:true,minWidth:305,minHeight:400,title:'{1}'}}); sdialog.show(); ", childDialog.ClientID, HttpUtility.JavaScriptStringEncode(header)), Page);
            }
        }


        protected override void OnLoad(EventArgs e)
        {
            // Nothing is built or registered for users without Save permission on the current
            // page; the control then renders no content of its own.
            if (ZensaVel.PortalEngine.Page.Current.Security.HasPermission(User.Current, PortalFileSystem.Schema.PermissionType.Save))
            {
                RegisterJS();
                CreateControls();
            }

            base.OnLoad(e);
        }


        /// <summary>
        /// ScriptManager emits references in the order they are added, so prc.js comes after the
        /// libraries it is loaded with.
        /// </summary>
        private void RegisterJS()
        {
            AddScript(Portal.TinyMCEPath);
            AddScript(Portal.ExtJSPath);
            AddScript(Portal.SNScriptPath);
            AddScript("/Root/System/PRC/js/prc.js");
        }

        #endregion

        protected void AddScript(string scriptPath)
        {
            ScriptReference script = new ScriptReference();
            script.Path = scriptPath;
            ScriptManager.GetCurrent(Page).Scripts.Add(script);
        }

        #region Creation panel

        /// <summary>
        /// Order matters. The shared dialog and any dialog being posted back are rebuilt first, so
        /// their controls exist when events fire. The panel buttons follow. RefreshControls runs
        /// last because it needs every panel and button created above.
        /// </summary>
        protected void CreateControls()
        {
            CreatePRCDialog();
            CreatePostBackDialogContent();

            #region ___ PRC items ___

            _updatePRC = new SNUpdatePanel();
            _updatePRC.ID = "UpdatePortlet";
            _updatePRC.UpdateMode = UpdatePanelUpdateMode.Conditional;

            // The markup is split across three literals around the update panels. sbUf1 opens
            // PortalRemoteControlPortlet, and sbUf2 opens PortalRemoteControl and
            // PortalRemoteControlData. helper then closes those three in reverse order. Controls
            // added between literalUf2 and literalHelper render inside the data div.
            StringBuilder sbUf1 = new StringBuilder();
            StringBuilder sbUf2 = new StringBuilder();
            StringBuilder helper = new StringBuilder();
            sbUf1.Append(RegisterStylesheet());
            sbUf1.Append(Div("PortalRemoteControlPortlet"));

            Literal litUf1 = new Literal();
            litUf1.Text = sbUf1.ToString();

            _updatePageDetails = new SNUpdatePanel();
            _updatePageDetails.ID = "_updatePageDetails";
            _updatePageDetails.UpdateMode = UpdatePanelUpdateMode.Conditional;

            CreatePageDetails();
            _updatePageDetails.ContentTemplateContainer.Controls.Add(_literalPageDetails);

            sbUf2.Append("<div id=\"PortalRemoteControl\" class=\"PortalRemoteControl\">");
            // Header
            sbUf2.Append("<div class=\"PortalRemoteControlHeader\" >");
            sbUf2.Append("Portal Remote Control");

            sbUf2.Append("<a title=\"Close Portal Remote Control\" onclick=\"javascript:PortalRemoteControl.PRCClose();\">Close</a>");

            sbUf2.Append(DivEnd());

            // Data
            sbUf2.Append(Div("PortalRemoteControlData"));

            _litHeader = new Literal();
            CreateHeaderDisplay();

            Panel panelPRCTop = new Panel();
            panelPRCTop.ID = "panelPrcTop";
            panelPRCTop.Controls.Add(_litHeader);




            Panel panelOtherButtons = new Panel();
            panelOtherButtons.ID = "panelPrcOtherButtons";
            panelOtherButtons.CssClass = "panelPrcOtherButtons";
            panelOtherButtons.Style["display"] = "none";

            panelPRCTop.Controls.Add(panelOtherButtons);

            Literal litOtherButtons = new Literal();
            panelOtherButtons.Controls.Add(litOtherButtons);
            
            Panel panelTopButtons = new Panel();
            panelTopButtons.ID = "panelPrcTopButtons";
            panelTopButtons.CssClass = "panelPrcTopButtons";
            panelPRCTop.Controls.Add(panelTopButtons);

                CreateNewSubpageButtons(panelTopButtons);
                CreateCheckButtons(panelTopButtons);
                CreateUndoChekOutButtons(panelTopButtons);
                CreatePublishButtons(panelTopButtons);
                CreateEditPageButtons(panelTopButtons);
                CreateDeletePageButtons(panelTopButtons);
                
                Literal horizontalRuler = new Literal();
                panelTopButtons.Controls.Add(horizontalRuler);

                CreateOpenPEButtons(panelTopButtons);

                panelTopButtons.Controls.Add(BrLiteral());

                CreateAddPortletButtons(panelTopButtons);

            ///////////// WebPart manager gombok
            _panelPrcBottom = new Panel();
            _panelPrcBottom.ID = "panelPrcPortletButtons";

            AddWebPartManagerButtons(_panelPrcBottom);

            // Closes PortalRemoteControlData. The closing div after the footer closes
            // PortalRemoteControl, and the last one closes PortalRemoteControlPortlet.
            helper.Append(DivEnd());

            // Footer
            helper.Append("<div class=\"PortalRemoteControlFooter\">&#160;</div>");

            helper.Append(DivEnd());

            helper.Append(DivEnd());


            // The client object is initialized only on a full page request, so partial postbacks
            // of the update panels do not run the init again.
            if (!ScriptManager.GetCurrent(Page).IsInAsyncPostBack)
                Tools.RegisterStartupScript("PortalRemoteControlInit", string.Format("PortalRemoteControl.PRCInitialize('{0}','{1}'); ", "PortalRemoteControl", "PortalRemoteControlHeader"), Page);




            Literal literalUf2 = new Literal();
            literalUf2.Text = sbUf2.ToString();
            Literal literalHelper = new Literal();
            literalHelper.Text = helper.ToString();

            // The page-details panel goes in before literalUf2, so the open icon renders outside
            // the PortalRemoteControl container.
            Controls.Add(litUf1);
            Controls.Add(_updatePageDetails);
            Controls.Add(literalUf2);

            _updatePRC.ContentTemplateContainer.Controls.Add(panelPRCTop);

            Controls.Add(_updatePRC);
            Controls.Add(_panelPrcBottom);
            Controls.Add(literalHelper);

            RefreshControls();
            #endregion

        }
        #endregion

        #region Dialogs

        /// <summary>
        /// This is built both when the user opens the dialog and when its own Add or Cancel posts
        /// back. In the postback case the checkbox list and zone list must exist again, with the
        /// same items, for the posted selections and btnAddWebPart_Click to apply.
        /// </summary>
        private void CreateAddPortletDialog()
        {
            _sndlgPRC.HeaderText = "Add portlet";
            _sndlgPRC.Width = 550;
            _sndlgPRC.Height = 560;

            _cblWebParts = new CheckBoxList();
            _cblWebParts.ID = "cblWebParts";
            _cblWebParts.RepeatColumns = 2;
            _cblWebParts.RepeatDirection = RepeatDirection.Horizontal;

            List<string> assemblies = ReflectParts();
            foreach (string item in assemblies)
            {
                WebPart wp = _webparts[item] as WebPart;
                if (wp != null)
                {
                    // For a WebPart that keeps object.ToString(), this is the type's full name.
                    // That is the same key ReflectParts uses, so AddWebPart can find the instance
                    // from item.Value. A type that overrides ToString yields a value with no
                    // match, and AddWebPart skips it.
                    string itemValue = wp.ToString();
                    string itemText = String.Empty;
                    Portlet portlet = wp as Portlet;
                    if (portlet == null)
                        itemText = wp.ToString().Substring(wp.ToString().LastIndexOf(".") + 1);
                    else
                        if (String.IsNullOrEmpty(portlet.Name))
                        itemText = wp.ToString().Substring(wp.ToString().LastIndexOf(".") + 1);
                    else itemText = portlet.Name;

                    // The label is written as markup: the name in bold, with the description on
                    // the next line.
                    ListItem li = new ListItem("<strong>" + itemText + "</strong><br />" + wp.Description, itemValue);
                    _cblWebParts.Items.Add(li);
                }
            }

            _ddlWebPartZones = new DropDownList();
            _ddlWebPartZones.ID = "_ddlWebPartZones";
            foreach (WebPartZone zone in WPManager.Zones)
            {
                _ddlWebPartZones.Items.Add(new ListItem(zone.DisplayTitle, zone.ID));
            }

            _btnAddWebPart = new Button();
            _btnAddWebPart.ID = "btnAddWebPart";
            _btnAddWebPart.Text = "Add";
            _btnAddWebPart.Click += new EventHandler(btnAddWebPart_Click);

            _btnCancelWebPart = new Button();
            _btnCancelWebPart.ID = "btnCancelWebPart";
            _btnCancelWebPart.Text = "Cancel";
            _btnCancelWebPart.Click += new EventHandler(btnCancelWebPart_Click);

            CreateAddPortletControls();

            PostBackTrigger ptrigger = new PostBackTrigger();
            ptrigger.ControlID = "btnAddWebPart";
            _snupDlgPRC.Triggers.Add(ptrigger);
            // Mono's UpdatePanel took its triggers as it loaded, before this dialog is made: the
            // button is registered directly, so that Add posts back in full.
            ScriptManager.GetCurrent(Page).RegisterPostBackControl(_btnAddWebPart);

            // On the dialog's own postback it is not shown again. Cancel hides it, and Add leaves
            // it closed while the full postback reloads the page.
            if (!IsAddWebPartDialogPostBack())
                _sndlgPRC.Show();
        }

        private Control CreateAddPortletControls()
        {
            Control content = _snupDlgPRC.ContentTemplateContainer;
            content.Controls.Add(CreateTag("div", "snViewContainer snAddPortlet"));
            content.Controls.Add(CreateTag("div", "snViewContainerTop"));
            content.Controls.Add(CreateTag("div", "snViewHeader"));
            content.Controls.Add(CreateTag("div", "snIconBig snIconBigNew_Portlet"));
            content.Controls.Add(CreateTagEnd("div"));//snIconBig
            content.Controls.Add(CreateTag("div", "snViewHeaderText"));
            content.Controls.Add(CreateTag("h2", "snViewHeaderTitle"));
            content.Controls.Add(CreateLiteral("Add portlets"));
            content.Controls.Add(CreateTagEnd("h2"));
            content.Controls.Add(CreateLiteral("A page is a collection of Portlets that combines list data, timely information, or useful graphic into dynamic Web page."));
            content.Controls.Add(CreateTagEnd("div"));
            content.Controls.Add(CreateTagEnd("div"));
            content.Controls.Add(CreateTagEnd("div"));
            content.Controls.Add(CreateTag("div", "snViewContainerMain"));
            content.Controls.Add(CreateTag("div", "snViewBody"));
            content.Controls.Add(_cblWebParts);
            content.Controls.Add(CreateTagEnd("div"));//snViewBody
            content.Controls.Add(CreateTagEnd("div"));//snViewContainerMain
            content.Controls.Add(CreateTag("div", "snViewContainerBottom"));
            content.Controls.Add(CreateTag("div", "snViewFooter snClearfix"));
            content.Controls.Add(_ddlWebPartZones);
            content.Controls.Add(_btnAddWebPart);
            content.Controls.Add(_btnCancelWebPart);
            content.Controls.Add(CreateTagEnd("div"));//snViewFooter
            content.Controls.Add(CreateTagEnd("div"));//snViewContainerBottom
            content.Controls.Add(CreateTagEnd("div"));//snViewContainer
            return content;
        }

        private Literal CreateTag(string tag, string cssClass)
        {
            return CreateLiteral("<" + tag + " class=\"" + cssClass + "\">");
        }

        private Literal CreateTagEnd(string tag)
        {
            return CreateLiteral("</" + tag + ">");
        }

        private Literal CreateLiteral(string text)
        {
            Literal literal = new Literal();
            literal.Text = text;
            return literal;
        }

        private void CreateDeletePageDialog()
        {
            _sndlgPRC.HeaderText = "Delete page";
            _sndlgPRC.Width = 250;
            _sndlgPRC.Height = 140;

            _litDeletePageText = new Literal();
            _litDeletePageText.Text = "Do you really want to delete this page?<br />If you choose Yes you will navigate to the " + ((ZensaVel.PortalEngine.Page.Current.Parent is ZensaVel.PortalEngine.Page) ? "parent page.<br />" : "Portal Explorer.<br />");

            _btnDeletePageOk = new Button();
            _btnDeletePageOk.ID = "btnDeletePageOk";
            _btnDeletePageOk.Text = "Yes";
            _btnDeletePageOk.Click += new EventHandler(btnDeletePageOk_Click);

            _btnDeletePageCancel = new Button();
            _btnDeletePageCancel.ID = "btnDeletePageCancel";
            _btnDeletePageCancel.Text = "Cancel";
            _btnDeletePageCancel.Click += new EventHandler(btnDeletePageCancel_Click);

            _snupDlgPRC.ContentTemplateContainer.Controls.Add(BrLiteral());
            _snupDlgPRC.ContentTemplateContainer.Controls.Add(_litDeletePageText);
            _snupDlgPRC.ContentTemplateContainer.Controls.Add(BrLiteral());
            _snupDlgPRC.ContentTemplateContainer.Controls.Add(_btnDeletePageOk);
            _snupDlgPRC.ContentTemplateContainer.Controls.Add(_btnDeletePageCancel);

            _sndlgPRC.Show();
        }

        /// <summary>
        /// On the postback of its Ok button this is rebuilt with empty texts, only so that
        /// btnAlertOk exists again to raise its Click.
        /// </summary>
        private void CreateAlertDialog(string headerText, string alertText)
        {
            _sndlgPRC.HeaderText = headerText;
            _sndlgPRC.Width = 250;
            _sndlgPRC.Height = 140;

            LiteralControl litAlertText = new LiteralControl(alertText);

            Button btnAlertOk = new Button();
            btnAlertOk.ID = "btnAlertOk";
            btnAlertOk.Text = "Ok";
            btnAlertOk.Click += new EventHandler(btnAlertOk_Click);

            _snupDlgPRC.ContentTemplateContainer.Controls.Add(BrLiteral());
            _snupDlgPRC.ContentTemplateContainer.Controls.Add(litAlertText);
            _snupDlgPRC.ContentTemplateContainer.Controls.Add(BrLiteral());
            _snupDlgPRC.ContentTemplateContainer.Controls.Add(btnAlertOk);

            _sndlgPRC.Show();
        }

        private void btnAlertOk_Click(object sender, EventArgs e)
        {
            HidePRCDialog();
            RefreshPage();
        }

        /// <summary>
        /// Every dialog shares _snupDlgPRC, so its contents are cleared here to let the next dialog
        /// in the same request start empty.
        /// </summary>
        private void HidePRCDialog()
        {
            _sndlgPRC.Hide();
            _snupDlgPRC.ContentTemplateContainer.Controls.Clear();
        }


        /// <summary>
        /// Dialog controls are created in code, so after a postback the same dialog has to be
        /// rebuilt, with the same IDs, before ASP.NET raises its Click or UserAction. Which dialog
        /// to rebuild is judged only from the posted form. More than one test can match. Each
        /// Create call resets the header and size, so the last match wins those, while the contents
        /// of all matches pile up in the shared panel.
        /// </summary>
        private void CreatePostBackDialogContent()
        {

            string request = HttpContext.Current.Request.Form.ToString();
            if (request.IndexOf("sndlg") > -1)
            {
                if (IsAlertDialogPostBack())
                    CreateAlertDialog(string.Empty, string.Empty);

                if (IsEditPageDialogPostBack())
                    CreateEditPageDialog();

                if (IsNewPageDialogPostBack())
                    CreateNewPageDialog();

                if (IsDeletePageDialogPostBack())
                    CreateDeletePageDialog();

                if (IsAddWebPartDialogPostBack())
                    CreateAddPortletDialog();
            }
        }

        private static bool IsAlertDialogPostBack()
        {
            return IsPostBack("btnAlertOk");
        }
        private static bool IsEditPageDialogPostBack()
        {
            // Both content views post a "btnSave" and a "btnCancel", so the view ID "cvEditPage"
            // is what tells this dialog apart from the new-page one.
            return IsPostBack("cvEditPage") && (IsPostBack("btnSave") || IsPostBack("btnCancel"));
        }
        private static bool IsNewPageDialogPostBack()
        {
            // Same pairing as the edit dialog, keyed on the "cvNewPage" view ID.
            return IsPostBack("cvNewPage") && (IsPostBack("btnSave") || IsPostBack("btnCancel"));
        }
        private static bool IsDeletePageDialogPostBack()
        {
            return IsPostBack("btnDeletePageCancel") || IsPostBack("btnDeletePageOk");
        }
        private static bool IsAddWebPartDialogPostBack()
        {
            return IsPostBack("btnAddWebPart") || IsPostBack("btnCancelWebPart");
        }
        private static bool IsContentVewBaseAction()
        {
            return IsPostBack("btnSave") || IsPostBack("btnCheckOut") || IsPostBack("btnCheckIn") || IsPostBack("btnUndoCheckOut") || IsPostBack("btnPublish") || IsPostBack("btnApprove") || IsPostBack("btnReject");
        }

        /// <summary>
        /// Form.ToString() is the url-encoded body, so this is a substring match over every posted
        /// name and value. For example, "btnCancel" also matches a body holding "btnCancelWebPart";
        /// that is why the page dialogs pair the button key with their content-view ID.
        /// </summary>
        private static bool IsPostBack(string key)
        {
            return HttpContext.Current.Request.Form.ToString().IndexOf(key) > -1;
        }
        public PortalRemoteControl()
        {
        }

        /// <summary>
        /// One dialog and one update panel serve every dialog type. Each Create method resets the
        /// header and size and adds its own controls.
        /// </summary>
        private void CreatePRCDialog()
        {
            _sndlgPRC = new SNDialog();
            _sndlgPRC.ID = "sndlgPRC";
            _sndlgPRC.Modal = true;

            _sndlgPRC.HeaderText = "";
            _sndlgPRC.Width = 550;
            _sndlgPRC.Height = 560;

            _snupDlgPRC = new SNUpdatePanel();
            _snupDlgPRC.ID = "snupDlgPRC";
            _snupDlgPRC.Triggers.Clear();
            _snupDlgPRC.ContentTemplateContainer.Controls.Clear();

            _sndlgPRC.Controls.Add(_snupDlgPRC);

            Controls.Add(_sndlgPRC);
        }

        private void CreateNewPageDialog()
        {
            _sndlgPRC.HeaderText = "New page";
            _sndlgPRC.Width = 550;
            _sndlgPRC.Height = 560;

            ContentView cv = CreateNewPageControl();
            _snupDlgPRC.ContentTemplateContainer.Controls.Add(cv);

            _sndlgPRC.Show();
        }

        /// <summary>
        /// The new page is a child of the current page, with the same page template and the initial
        /// name "New page". The content is kept in a field because the save handler needs its final
        /// name for the redirect.
        /// </summary>
        private ContentView CreateNewPageControl()
        {
            Page pg = new ZensaVel.PortalEngine.Page(ZensaVel.PortalEngine.Page.Current);
            pg.Name = "New page";
            pg.PageTemplateNode = ZensaVel.PortalEngine.Page.Current.PageTemplateNode;

            _contentNewPage = Content.Content.Create(pg);
            _contentViewNewPage = ContentView.Create(_contentNewPage, Page, ViewMode.New);
            _contentViewNewPage.ID = "cvNewPage";
            _contentViewNewPage.Init += new EventHandler(_contentViewNewPage_Init);
            _contentViewNewPage.UserAction += new EventHandler<UserActionEventArgs>(_contentView_UserAction);
            return _contentViewNewPage;
        }

        private Content.Content _contentNewPage = null;
        private ContentView _contentViewNewPage = null;



        /// <summary>
        /// UpdateContent copies the form input into the content before the validity checks. An
        /// exception from Save is handed to the view to display, and the dialog stays open.
        /// </summary>
        private void _contentView_UserAction(object sender, UserActionEventArgs e)
        {
            switch (e.ActionName)
            {
                case "save":
                    e.ContentView.UpdateContent();
                    if (e.ContentView.IsUserInputValid && e.ContentView.Content.IsValid)
                    {
                        try
                        {
                            e.ContentView.Content.Save();
                            HidePRCDialog();

                            string url = Virtualization.PortalContext.Current.OriginalUri.ToString();
                            // The new page is a direct child of the current one, so its URL is the
                            // current request URI extended by the new page's name.
                            Response.Redirect(PfsPath.Combine(url, _contentNewPage.ContentHandler.Name));
                        }
                        catch (Exception ex)
                        {
                            e.ContentView.ContentException = ex;
                        }
                    }
                    break;
                case "cancel":
                    HidePRCDialog();
                    break;
                default:
                    break;
            }
        }

        private void _contentViewNewPage_Init(object sender, EventArgs e)
        {
            Button btnSave = (sender as ContentView).FindControl("btnSave") as Button;
            if (btnSave != null)
                btnSave.Focus();
        }

        /// <summary>
        /// The root application maps to an empty string, so appending a path starting with "/"
        /// never yields "//". For example, "/portal" plus "/Root/x" gives "/portal/Root/x", and "/"
        /// gives "/Root/x".
        /// </summary>
        private static string GetApplicationPath()
        {
            string path = HttpContext.Current.Request.ApplicationPath;
            return path == "/" ? string.Empty : path;
        }

        private string GetPagePath(Page page)
        {
            Site site = ZensaVel.PortalEngine.Site.GetSiteByNode(page);
            if (site != null)
            {
                string currentUrl = Virtualization.PortalContext.Current.OriginalUri.GetComponents(UriComponents.Host | UriComponents.Port | UriComponents.Path, UriFormat.Unescaped);
                foreach (string url in site.UrlList.Keys)
                    if (currentUrl.StartsWith(url + "/"))
                        return "http://" + url + page.Path.Substring(site.Path.Length);
            }
            return string.Empty;
        }

        private void CreateEditPageDialog()
        {
            _sndlgPRC.HeaderText = "Edit page datasheet";
            _sndlgPRC.Width = 550;
            _sndlgPRC.Height = 560;

            ContentView cv = CreateEditPageControl();
            _snupDlgPRC.ContentTemplateContainer.Controls.Add(cv);

            _sndlgPRC.Show();
        }

        /// <summary>
        /// Only Save and Cancel stay visible. Check-in happens after a successful save, in the
        /// UserAction handler, through Check(true). If the view has no "DefaultButtons1", the
        /// buttons keep their defaults.
        /// </summary>
        private ContentView CreateEditPageControl()
        {
            _contentEditPage = Content.Content.Create(ZensaVel.PortalEngine.Page.Current);
            _contentViewEditPage = ContentView.Create(_contentEditPage, Page, ViewMode.Edit);
            _contentViewEditPage.ID = "cvEditPage";

            DefaultButtons defaultButtons = _contentViewEditPage.FindControl("DefaultButtons1") as DefaultButtons;
            if (defaultButtons != null)
            {
                defaultButtons.VisibleCancel = true;
                defaultButtons.VisibleSave = true;
                defaultButtons.VisibleCheckIn = false;
                defaultButtons.VisibleCheckOut = false;
                defaultButtons.VisibleUndoCheckOut = false;
                defaultButtons.VisiblePublish = false;
                defaultButtons.VisibleApprove = false;
                defaultButtons.VisibleReject = false;
            }

            _contentViewEditPage.UserAction += new EventHandler<UserActionEventArgs>(_contentViewEditPage_UserAction);
            return _contentViewEditPage;
        }

        /// <summary>
        /// The sender must be the Button that raised the action. Save copies the input into the
        /// content, validates it, saves, closes the dialog and checks the page back in.
        /// </summary>
        private void _contentViewEditPage_UserAction(object sender, UserActionEventArgs e)
        {
            if ((sender as Button).CommandName == "save")
            {
                e.ContentView.UpdateContent();
                _contentEditPage.Validate();

                if (e.ContentView.IsUserInputValid && _contentEditPage.IsValid)
                {
                    // Read before Save, so a rename can be detected and the browser sent to the
                    // page again.
                    string oldName = ZensaVel.PortalEngine.Page.Current.Name;
                    _contentEditPage.Save();

                    HidePRCDialog();
                    Check(true);

                    if (oldName != _contentEditPage.ContentHandler.Name)
                    {
                        RefreshPage();
                    }
                }
            }

            if ((sender as Button).CommandName == "cancel")
            {
                HidePRCDialog();
            }
        }

        private Content.Content _contentEditPage = null;
        private ContentView _contentViewEditPage = null;
        #endregion

        #region Setting visibles

        /// <summary>
        /// Set visible control elements
        /// </summary>
        private void SetButtonsVisible()
        {
            SetCheckVisible();
            SetPublishVisible();
            SetUndoCheckOutVisible();
            SetEditPageVisible();
            SetDeleteVisible();
            SetAddPortletVisible();
            SetEditPortletsVisible();
            SetWebPartManagerVisible();

            lbCheck.CssClass = GetCheckButtonClass();
            lbCheck.Text = GetCheckButtonTitle();
        }

        private void SetWebPartManagerVisible()
        {
            // lbEditPortlets exists only when the page was in Browse mode as the buttons were
            // built, hence the null test. lbAddPortlet is always created before the first refresh.
            _panelPrcBottom.Visible = (lbAddPortlet.Visible || (lbEditPortlets != null && lbEditPortlets.Visible));
        }
        /// <summary>
        /// Most page actions are offered only while the page can be checked in or out.
        /// </summary>
        private void SetCheckVisible()
        {
            if (lbCheck != null)
                lbCheck.Visible = ContentStateMachine.HasCheckIn(ZensaVel.PortalEngine.Page.Current) || ContentStateMachine.HasCheckOut(ZensaVel.PortalEngine.Page.Current);
        }
        private void SetPublishVisible()
        {
            if (_lbPublish != null)
                _lbPublish.Visible = ContentStateMachine.HasPublish(ZensaVel.PortalEngine.Page.Current);
        }
        private void SetUndoCheckOutVisible()
        {
            if (_lbUndoChekOut != null)
                _lbUndoChekOut.Visible = ContentStateMachine.HasUndoCheckOut(ZensaVel.PortalEngine.Page.Current);
        }
        private void SetEditPageVisible()
        {
            if (lbEditPage != null)
                lbEditPage.Visible = ContentStateMachine.HasCheckOut(ZensaVel.PortalEngine.Page.Current) || ContentStateMachine.HasCheckIn(ZensaVel.PortalEngine.Page.Current);
        }
        private void SetDeleteVisible()
        {
            if (lbDeletePage != null)
                lbDeletePage.Visible = ContentStateMachine.HasCheckOut(ZensaVel.PortalEngine.Page.Current) || ContentStateMachine.HasCheckIn(ZensaVel.PortalEngine.Page.Current);
        }
        private void SetAddPortletVisible()
        {
            if (lbAddPortlet != null)
                lbAddPortlet.Visible = ContentStateMachine.HasCheckOut(ZensaVel.PortalEngine.Page.Current) || ContentStateMachine.HasCheckIn(ZensaVel.PortalEngine.Page.Current);
        }
        private void SetEditPortletsVisible()
        {
            if (lbEditPortlets != null)
                lbEditPortlets.Visible = ContentStateMachine.HasCheckOut(ZensaVel.PortalEngine.Page.Current) || ContentStateMachine.HasCheckIn(ZensaVel.PortalEngine.Page.Current);
        }
        #endregion

        #region Create controls

        /// <summary>
        /// Cleared and rebuilt on each refresh, so the buttons follow the current display mode.
        /// Only the enabled "Browse", "Design" and "Edit" modes are considered. The Browse button
        /// appears only outside Browse and the Edit button only inside it, so at most one of the
        /// two shows.
        /// </summary>
        private void AddWebPartManagerButtons(Panel panel)
        {
            panel.Controls.Clear();
            foreach (WebPartDisplayMode mode in WPManager.SupportedDisplayModes)
            {
                string modeName = mode.Name;

                if (mode.IsEnabled(WPManager))
                {
                    switch (modeName)
                    {
                        // buttons to switch WPManager's WP modes:
                        case "Browse":
                            CreateBrowsePageButtons(panel);
                            break;
                        case "Design":
                            CreateModifyPortletsButtons(panel);
                            break;
                        case "Edit":
                            CreateEditPortletsButtons(panel);
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        private void CreateNewSubpageButtons(Panel panel)
        {
            LinkButton lbNewSubpage = new LinkButton();
            lbNewSubpage.ID = "lbNewSubpage";
            lbNewSubpage.CssClass = "PRC_NewSubPage";
            lbNewSubpage.Text = "New subpage";
            lbNewSubpage.Click += new EventHandler(lbNewSubpage_Click);

            panel.Controls.Add(lbNewSubpage);
        }

        private void CreateCheckButtons(Panel panel)
        {
            string title = GetCheckButtonTitle();

            lbCheck = new LinkButton();
            lbCheck.ID = "lbCheck";
            lbCheck.CssClass = GetCheckButtonClass();
            lbCheck.Text = title;
            lbCheck.Click += new EventHandler(lbCheck_Click);

            panel.Controls.Add(lbCheck);
        }

        private void CreateUndoChekOutButtons(Panel panel)
        {
            _lbUndoChekOut = new LinkButton();
            _lbUndoChekOut.ID = "lbUndoChekOut";
            _lbUndoChekOut.Text = "Undo check-out";
            _lbUndoChekOut.CssClass = "PRC_UndoCheckOut";
            _lbUndoChekOut.Click += new EventHandler(lbUndoChekOut_Click);
            // Registered as a full postback even inside the update panel, so the whole page
            // renders again with the new version state.
            ScriptManager.GetCurrent(Page).RegisterPostBackControl(_lbUndoChekOut);
            panel.Controls.Add(_lbUndoChekOut);
        }

        private void CreatePublishButtons(Panel panel)
        {
            _lbPublish = new LinkButton();
            _lbPublish.ID = "lbPublish";
            _lbPublish.Text = "Publish";
            _lbPublish.CssClass = "PRC_Publish";
            _lbPublish.Click += new EventHandler(lbPublish_Click);
            // A full postback as well: Publish notifies every portlet and switches the manager to
            // Browse mode, which affects the whole page.
            ScriptManager.GetCurrent(Page).RegisterPostBackControl(_lbPublish);
            panel.Controls.Add(_lbPublish);
        }

        private void CreateBrowsePageButtons(Panel panel)
        {
            if (WPManager.DisplayMode != WPManager.DisplayModes["Browse"])
            {
                lbBrowsePage = new LinkButton();
                lbBrowsePage.ID = "lbBrowsePage";
                lbBrowsePage.Text = "Preview mode";
                lbBrowsePage.CssClass = "PRC_Browse";
                lbBrowsePage.Click += new EventHandler(lbBrowsePage_Click);

                panel.Controls.Add(lbBrowsePage);
            }
        }

        private void CreateEditPortletsButtons(Panel panel)
        {
            if (WPManager.DisplayMode == WPManager.DisplayModes["Browse"])
            {
                lbEditPortlets = new LinkButton();
                lbEditPortlets.ID = "lbEditPortlets";
                lbEditPortlets.Text = "Edit mode";
                lbEditPortlets.CssClass = "PRC_ModifyPortlets";
                lbEditPortlets.Click += new EventHandler(lbEditPortlets_Click);

                panel.Controls.Add(lbEditPortlets);
            }
        }

        private void CreateEditPageButtons(Panel panel)
        {
            lbEditPage = new LinkButton();
            lbEditPage.ID = "lbEditPage";
            lbEditPage.Text = "Edit page datasheet";
            lbEditPage.CssClass = "PRC_EditPage";
            lbEditPage.Click += new EventHandler(lbEditPage_Click);
            panel.Controls.Add(lbEditPage);
        }

        private void CreateDeletePageButtons(Panel panel)
        {
            lbDeletePage = new LinkButton();
            lbDeletePage.ID = "lbDeletePage";
            lbDeletePage.Text = "Delete page";
            lbDeletePage.CssClass = "PRC_DeletePage";
            lbDeletePage.Click += new EventHandler(lbDeletePage_Click);
            panel.Controls.Add(lbDeletePage);
        }

        private void CreateAddPortletButtons(Panel panel)
        {
            lbAddPortlet = new LinkButton();
            lbAddPortlet.ID = "lbAddPortlet";
            lbAddPortlet.Text = "Add portlet";
            lbAddPortlet.CssClass = "PRC_AddPortlet";
            lbAddPortlet.Click += new EventHandler(lbAddPortlet_Click);

            panel.Controls.Add(lbAddPortlet);
        }
        private void CreateModifyPortletsButtons(Panel panel)
        {
            lbModifyPortlets = new LinkButton();
            lbModifyPortlets.ID = "lbModifyPortlets";
            lbModifyPortlets.Text = "Modify portlets";
            lbModifyPortlets.CssClass = "PRC_ModifyPortlets";
            lbModifyPortlets.Click += new EventHandler(lbModifyPortlets_Click);
        }

        private void CreateOtherOptionsButtons(Panel panel)
        {
            LinkButton lbOtherOptions = new LinkButton();
            lbOtherOptions.ID = "lbOtherOptions";
            lbOtherOptions.Text = "Other options";
            lbOtherOptions.CssClass = "PRC_OtherOptions";
            lbOtherOptions.Click += new EventHandler(lbOtherOptions_Click);
        }

        private void CreateOpenPEButtons(Panel panel)
        {
            LinkButton lbOpenPE = new LinkButton();
            lbOpenPE.ID = "lbOpenPE";
            lbOpenPE.Text = "Open Portal Explorer";
            lbOpenPE.CssClass = "PRC_OpenPE";
            lbOpenPE.Click += new EventHandler(lbOpenPE_Click);
            panel.Controls.Add(lbOpenPE);
        }

        private void CreatePageDetails()
        {
            _literalPageDetails = new Literal();


            StringBuilder sb = new StringBuilder();

            _literalPageDetails.Text = "<a id=\"PRC-Icon\" title=\"Open Portal Remote Control\" class=\"PRC_OpenPRC\" onclick=\"javascript: PortalRemoteControl.PRCOpen();  \">Open PRC</a>";
        }

        /// <summary>
        /// Page values are HTML-encoded. The mode title is fixed text.
        /// </summary>
        private void CreateHeaderDisplay()
        {
            StringBuilder sb = new StringBuilder();
            Page page = ZensaVel.PortalEngine.Page.Current;

            sb.Append("<div class=\"PortalRemoteControlPageProperties\">");
            sb.Append("Page name: ").Append(HttpUtility.HtmlEncode(page.Name)).Append(Br());
            sb.Append("Version: ").Append(HttpUtility.HtmlEncode(GetVersionString(page))).Append(Br());
            sb.Append("Page template: ").Append(HttpUtility.HtmlEncode(page.PageTemplateNode.Name)).Append(Br());
            sb.Append("Mode: ").Append(GetModeTitle());
            sb.Append("</div>");

            _litHeader.Text = sb.ToString();
        }

        /// <summary>
        /// With versioning off, only the status text is shown. Otherwise it is the version string,
        /// a space, then the status. The Locked case expects LockedBy to be set.
        /// </summary>
        private static string GetVersionString(Page page)
        {
            string str = string.Empty;
            switch (page.Version.Status)
            {
                case VersionStatus.Approving:
                    str = global::PortalRemoteControl.Properties.Resources.Approving;
                    break;
                case VersionStatus.Draft:
                    str = global::PortalRemoteControl.Properties.Resources.Draft;
                    break;
                case VersionStatus.Locked:
                    str = global::PortalRemoteControl.Properties.Resources.CheckedOutBy + " " + page.Lock.LockedBy.Name;
                    break;
                case VersionStatus.Approved:
                    str = global::PortalRemoteControl.Properties.Resources.Public;
                    break;
                case VersionStatus.Rejected:
                    str = global::PortalRemoteControl.Properties.Resources.Reject;
                    break;
                default:
                    break;
            }
            return
                (page.VersioningMode == VersioningType.None) ? str :
                (page.Version.VersionString + " " + str);
        }

        /// <summary>
        /// The links are application-relative and emitted in this order. Rules of equal specificity
        /// in later sheets override earlier ones, so system.css wins over prc.css.
        /// </summary>
        private static string RegisterStylesheet()
        {
            string css = GetApplicationPath() + "/Root/System/PRC/css/prc.css";
            string result = "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + css + "\" />";

            css = GetApplicationPath() + "/Root/System/Common/js/ext-1.1/css/ext-all.css";
            result += "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + css + "\" />";

            css = GetApplicationPath() + "/Root/System/Common/js/ext-1.1/css/xtheme-vista.css";
            result += "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + css + "\" />";

            css = GetApplicationPath() + "/Root/System/Common/css/icons.css";
            result += "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + css + "\" />";

            css = GetApplicationPath() + "/Root/System/Common/css/system.css";
            result += "<link rel=\"stylesheet\" type=\"text/css\" href=\"" + css + "\" />";

            return result;
        }
        #endregion

        #region Titles

        private string GetCheckButtonTitle()
        {
            return ZensaVel.PortalEngine.Page.Current.Version.Status == VersionStatus.Locked ? "Check-in" : "Check-out";
        }

        private static string GetCheckButtonClass()
        {
            return ZensaVel.PortalEngine.Page.Current.Version.Status == VersionStatus.Locked ? "PRC_CheckIn" : "PRC_CheckOut";
        }

        private static string GetCheckStatusTitle()
        {
            return ZensaVel.PortalEngine.Page.Current.Version.Status == VersionStatus.Locked ? ("Checked-out (" + (ZensaVel.PortalEngine.Page.Current.Lock.LockedBy != null ? ZensaVel.PortalEngine.Page.Current.Lock.LockedBy.Name : string.Empty) + ")") : "Checked-in";
        }

        private string GetModeTitle()
        {
            // A null manager gives "---". Browse mode gives "Preview", and every other mode,
            // Catalog and Design included, gives "Edit".
            return WPManager != null ? (WPManager.DisplayMode == WPManager.DisplayModes["Browse"]) ? "Preview" : "Edit" : "---";
        }

        #endregion

        #region Basic functions

        /// <summary>
        /// Each checked part is inserted at index 0 of the chosen zone, so the last checked item
        /// ends up on top. The instances are the ones ReflectParts built while this request rebuilt
        /// the dialog. With no matching zone, nothing is added and the mode stays. The cast expects
        /// the page's manager to be an SNWebPartManager.
        /// </summary>
        private void AddWebPart()
        {
            WebPartZone selectedZone = GetSelectedWebPartZone();
            if (selectedZone != null)
            {
                foreach (ListItem item in _cblWebParts.Items)
                {
                    if (item.Selected)
                    {
                        WebPart wp = _webparts[item.Value] as WebPart;
                        if (wp != null)
                            WPManager.AddWebPart(wp, selectedZone, 0);
                    }
                }

                // After adding, the manager goes to Edit mode so the new parts can be set up at
                // once.
                WebPartDisplayMode selectedMode = WPManager.SupportedDisplayModes["Edit"];
                if (selectedMode != null)
                {
                    WPManager.DisplayMode = selectedMode;
                    ModeChanged();
                }

                (WPManager as SNWebPartManager).SetDirty();
            }
        }

        private WebPartZone GetSelectedWebPartZone()
        {
            foreach (WebPartZone zone in WPManager.Zones)
            {
                // Expects the zone list to have a selected item, which means the page has at least
                // one zone.
                if (_ddlWebPartZones.SelectedItem.Value == zone.ID)
                {
                    return zone;
                }
            }
            return null;
        }

        private void NewSubPage()
        {
            CreateNewPageDialog();
        }

        /// <summary>
        /// checkin=true checks in only when the page is locked by the current user, then switches
        /// to Edit mode and redirects. A lock held by someone else just reloads the page, and an
        /// unlocked page is left as is. checkin=false checks out an unlocked page and reloads one
        /// locked by another user. The inner catch only logs and rethrows, so every failure ends in
        /// the alert dialog.
        /// </summary>
        private void Check(bool checkin)
        {
            try
            {
                if (checkin)
                {
                    if (ZensaVel.PortalEngine.Page.Current.Version.Status == VersionStatus.Locked)
                    {
                        if (ZensaVel.PortalEngine.Page.Current.Lock.LockedBy != null && ZensaVel.PortalEngine.Page.Current.Lock.LockedBy.Id == User.Current.Id)
                        {
                            ZensaVel.PortalEngine.Page.Current.CheckIn();
                            WebPartDisplayMode wpm = WPManager.SupportedDisplayModes["Edit"];
                            try
                            {
                                WPManager.DisplayMode = wpm;
                                ModeChanged();
                                RefreshPage();
                            }
                            catch (Exception ex)
                            {
                                System.Diagnostics.Debug.WriteLine(string.Format("Message: {0}", ex.Message));
                                throw;
                            }
                        }
                        else
                        {
                            RefreshPage();
                        }
                    }
                }
                else
                {
                    if (ZensaVel.PortalEngine.Page.Current.Version.Status != VersionStatus.Locked)
                    {
                        ZensaVel.PortalEngine.Page.Current.CheckOut();
                    }
                    else if (ZensaVel.PortalEngine.Page.Current.Lock.LockedBy != null && ZensaVel.PortalEngine.Page.Current.Lock.LockedBy.Id != User.Current.Id)
                    {
                        RefreshPage();
                    }
                }

                // Runs after any redirect, since RefreshPage does not end the response; the
                // refreshed controls still render for this response.
                RefreshControls();

                if (!ScriptManager.GetCurrent(Page).IsInAsyncPostBack)
                    Tools.RegisterStartupScript("PRCMakeDraggable", string.Format("PortalRemoteControl.PRCMakeDraggable('{0}','{1}'); ", "PortalRemoteControl", "PortalRemoteControlHeader"), Page);
            }
            catch (Exception ex)
            {
                CreateAlertDialog("Alert", ex.Message);
            }
        }

        private void Check()
        {
            // The single check button toggles: locked means checked out, so the click checks in;
            // otherwise it checks out.
            Check(ZensaVel.PortalEngine.Page.Current.Version.Status == VersionStatus.Locked);
        }

        private void UndoChekOut()
        {
            try
            {
                ZensaVel.PortalEngine.Page.Current.UndoCheckOut();
                RefreshControls();
                RefreshPage();
            }
            catch (Exception ex)
            {
                CreateAlertDialog("Alert", ex.Message);
            }
        }

        private void Publish()
        {
            try
            {
                ZensaVel.PortalEngine.Page.Current.Publish();
                NotifyPortlets();
                RefreshControls();
                BrowsePage();
            }
            catch (Exception ex)
            {
                CreateAlertDialog("Alert", ex.Message);
            }
        }

        private void NotifyPortlets()
        {
            System.Diagnostics.Debug.WriteLine(string.Format("WebParts.Count = {0}; ", WPManager.WebParts.Count));
            foreach (WebPart wp in WPManager.WebParts)
            {
                Portlet p = wp as Portlet;
                if (p != null)
                    p.NotifyCheckin();
                else
                    System.Diagnostics.Debug.WriteLine(string.Format("PartId= {0} TypeName={1}", wp.ID, wp.GetType().FullName));
            }
        }

        private void RefreshControls()
        {
            CreatePageDetails();
            CreateHeaderDisplay();

            _updatePRC.Update();
            _updatePageDetails.Update();

            AddWebPartManagerButtons(_panelPrcBottom);

            SetButtonsVisible();
        }

        /// <summary>
        /// Checks the page out first; that does nothing if the current user already holds the lock.
        /// Then it switches to Edit mode.
        /// </summary>
        private void EditPortlets()
        {
            try
            {
                Check(false);
                WebPartDisplayMode wpm = WPManager.SupportedDisplayModes["Edit"];
                if (wpm != null)
                {
                    WPManager.DisplayMode = wpm;
                    ModeChanged();
                }
            }
            catch (Exception ex)
            {
                CreateAlertDialog("Alert", ex.Message);
            }
        }

        private void EditPage()
        {
            try
            {
                Check(false);
                CreateEditPageDialog();
            }
            catch (Exception ex)
            {
                CreateAlertDialog("Alert", ex.Message);
            }
        }

        /// <summary>
        /// A page with children is not deleted. Only a client-side message box is shown, and the
        /// confirmation dialog is not built.
        /// </summary>
        private void DeletePage()
        {
            try
            {
                if (ZensaVel.PortalEngine.Page.Current.Version.Status == VersionStatus.Locked && ZensaVel.PortalEngine.Page.Current.Lock.LockedBy != null && ZensaVel.PortalEngine.Page.Current.Lock.LockedBy.Id != User.Current.Id)
                {
                    RefreshPage();
                }
                if (ZensaVel.PortalEngine.Page.Current.Children.Count > 0)
                {
                    ShowAlertBox("Alert", "You can't delete this page until it has any subitems.");
                    _updatePRC.Update();
                }
                else
                {
                    CreateDeletePageDialog();
                }
            }
            catch (Exception ex)
            {
                CreateAlertDialog("Alert", ex.Message);
            }
        }

        /// <summary>
        /// endResponse is false, so the caller carries on after this and the rest of the request
        /// still runs. If several redirects are issued in one request, the last one sets the
        /// target.
        /// </summary>
        private void RefreshPage()
        {
            Response.Redirect(GetPagePath(ZensaVel.PortalEngine.Page.Current), false);
        }

        private void BrowsePage()
        {
            WebPartDisplayMode wpm = WPManager.SupportedDisplayModes["Browse"];
            if (wpm != null)
            {
                WPManager.DisplayMode = wpm;
                ModeChanged();
            }
        }

        private void ModeChanged()
        {
            RefreshControls();
        }

        /// <summary>
        /// Checks the page out before the dialog opens, then unchecks every item so the list starts
        /// empty.
        /// </summary>
        private void AddPortlet()
        {
            try
            {
                Check(false);
                CreateAddPortletDialog();
                foreach (ListItem item in _cblWebParts.Items)
                    item.Selected = false;
            }
            catch (Exception ex)
            {
                CreateAlertDialog("Alert", ex.Message);
            }
        }

        private void ModifyPortlets()
        {
            try
            {
                Check(false);
                WebPartDisplayMode wpm = WPManager.SupportedDisplayModes["Design"];
                if (wpm != null)
                {
                    WPManager.DisplayMode = wpm;
                }
            }
            catch (Exception ex)
            {
                CreateAlertDialog("Alert", ex.Message);
            }
        }
        private void OtherOptions()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        private void OpenPE()
        {
            // The path starts at the host root, not under GetApplicationPath().
            Response.Redirect(HttpContext.Current.Request.Url.Scheme + "://" + HttpContext.Current.Request.Url.Authority + "/Root/PE/default.aspx");
        }

        private void DeletePageCancel()
        {
            HidePRCDialog();
        }

        /// <summary>
        /// The target is worked out before DeletePhysical, while Parent can still be read. A parent
        /// page leads to its path under the application, and anything else leads to the application
        /// root. This matches the wording of the delete confirmation text.
        /// </summary>
        private void DeletePageOk()
        {
            try
            {
                string location = string.Empty;

                if (ZensaVel.PortalEngine.Page.Current.Parent is ZensaVel.PortalEngine.Page)
                {
                    location = GetApplicationPath() + (ZensaVel.PortalEngine.Page.Current.Parent as ZensaVel.PortalEngine.Page).Path;
                }
                else
                {
                    location = HttpContext.Current.Request.ApplicationPath;
                }

                ZensaVel.PortalEngine.Page.Current.DeletePhysical();

                Response.Redirect(location);
            }
            catch (Exception ex)
            {
                CreateAlertDialog("Alert", ex.Message);
            }
        }

        private void ShowAlertBox(string headerText, string message)
        {
            // Registration uses a fixed key, so within one request only the first message with
            // this key is emitted.
            string script = string.Format(@"Ext.Msg.alert(""{0}"", ""{1}"");", headerText, message);

            ScriptManager.RegisterClientScriptBlock(Page, Page.GetType(), "MsgBoxInfo123", script, true);
        }


        #endregion

        #region Reflection

        /// <summary>
        /// The cache is rebuilt on every call. Candidates come from PluginHandler.GetAssemblies(),
        /// and DllFileLocation only has to exist. Any assembly whose name starts with "System" is
        /// skipped, "SystemTools" included. A type is taken only if it is a public, non-abstract
        /// WebPart subclass whose parameterless construction succeeds.
        /// </summary>
        private List<string> ReflectParts()
        {
            _webparts.Clear();
            List<string> partIds = new List<string>();

            if (DllFileLocation != null)
            {
                DirectoryInfo directory = new DirectoryInfo(DllFileLocation);
                if (directory.Exists)
                {
                    foreach (Assembly assembly in PluginHandler.GetAssemblies())
                    {
                        AssemblyName assemblyName = assembly.GetName();
                        if (assemblyName.Name.StartsWith("System"))
                            continue;

                        foreach (Type type in assembly.GetTypes())
                        {
                            WebPart webPart = null;
                            if (type.BaseType != null && type.IsSubclassOf(typeof(WebPart)) && !type.IsAbstract && !type.IsNotPublic)
                            {
                                object instance = null;
                                try
                                {
                                    instance = Activator.CreateInstance(type);
                                }
                                catch (Exception)
                                {
                                    continue;
                                }
                                webPart = (WebPart)instance;
                                // The ID is the type's full name. If two assemblies hold the same
                                // full name, the map keeps the later instance but the list gets
                                // the name twice, so the dialog shows two items backed by one
                                // part.
                                webPart.ID = type.FullName;
                            }

                            if (webPart != null)
                            {
                                partIds.Add(webPart.ID);
                                _webparts[webPart.ID] = webPart;
                            }
                        }
                    }
                }
            }
            return partIds;
        }

        #endregion

        private static void Space(HtmlTextWriter writer)
        {
            writer.Write(" ");
        }

        private static void Br(HtmlTextWriter writer)
        {
            CreateLiteral(writer, Br());
        }

        private static string Br()
        {
            return "<br />";
        }

        private static Literal BrLiteral()
        {
            Literal literal = new Literal();
            literal.Text = Br();
            return literal;
        }

        private static void Div(HtmlTextWriter writer, string css)
        {
            CreateLiteral(writer, Div(css));
        }

        /// <summary>
        /// The class value is written without quotes, so it must be a single class name with no
        /// spaces.
        /// </summary>
        private static string Div(string css)
        {
            return "<div class=" + css + ">";
        }

        private static void DivEnd(HtmlTextWriter writer)
        {
            CreateLiteral(writer, DivEnd());
        }

        private static string DivEnd()
        {
            return "</div>";
        }

        private static void CreateLiteral(HtmlTextWriter writer, string html)
        {
            Literal literal = new Literal();
            literal.Text = html;
            literal.RenderControl(writer);
        }

        private static Literal CreateLiteralDiv(string css, StringBuilder sb)
        {
            Literal lit = new Literal();
            lit.ID = css;
            lit.Text = Div(css) + sb.ToString() + DivEnd();
            return lit;
        }
        #region Events

        private void btnDeletePageCancel_Click(object sender, EventArgs e)
        {
            DeletePageCancel();
        }
        private void btnDeletePageOk_Click(object sender, EventArgs e)
        {
            DeletePageOk();
        }
        private void btnAddWebPart_Click(object sender, EventArgs e)
        {
            AddWebPart();
        }
        private void btnCancelWebPart_Click(object sender, EventArgs e)
        {
            HidePRCDialog();
        }

        private void ibNewSubpage_Click(object sender, ImageClickEventArgs e)
        {
            NewSubPage();
        }

        private void lbNewSubpage_Click(object sender, EventArgs e)
        {
            NewSubPage();
        }

        private void ibCheck_Click(object sender, ImageClickEventArgs e)
        {
            Check();
        }

        private void lbCheck_Click(object sender, EventArgs e)
        {
            Check();
        }

        private void lbUndoChekOut_Click(object sender, EventArgs e)
        {
            UndoChekOut();
        }

        private void ibPublish_Click(object sender, ImageClickEventArgs e)
        {
            Publish();
        }

        private void lbPublish_Click(object sender, EventArgs e)
        {
            Publish();
        }

        private void ibEditPortlets_Click(object sender, ImageClickEventArgs e)
        {
            EditPortlets();
        }

        private void lbEditPortlets_Click(object sender, EventArgs e)
        {
            EditPortlets();
        }

        private void ibEditPage_Click(object sender, ImageClickEventArgs e)
        {
            EditPage();
        }

        private void lbEditPage_Click(object sender, EventArgs e)
        {
            EditPage();
        }

        private void ibDeletePage_Click(object sender, ImageClickEventArgs e)
        {
            DeletePage();
        }

        private void lbDeletePage_Click(object sender, EventArgs e)
        {
            DeletePage();
        }

        private void ibBrowsePage_Click(object sender, ImageClickEventArgs e)
        {
            BrowsePage();
        }

        private void lbBrowsePage_Click(object sender, EventArgs e)
        {
            BrowsePage();
        }

        private void ibAddPortlet_Click(object sender, ImageClickEventArgs e)
        {
            AddPortlet();
        }

        private void lbAddPortlet_Click(object sender, EventArgs e)
        {
            AddPortlet();
        }

        private void ibModifyPortlets_Click(object sender, ImageClickEventArgs e)
        {
            ModifyPortlets();
        }

        private void lbModifyPortlets_Click(object sender, EventArgs e)
        {
            ModifyPortlets();
        }

        private void ibOtherOptions_Click(object sender, ImageClickEventArgs e)
        {
            OtherOptions();
        }

        private void lbOtherOptions_Click(object sender, EventArgs e)
        {
            OtherOptions();
        }

        private void ibOpenPE_Click(object sender, ImageClickEventArgs e)
        {
            OpenPE();
        }

        private void lbOpenPE_Click(object sender, EventArgs e)
        {
            OpenPE();
        }

        #endregion

    }
}
