/*
 * Drives a page for browsing portal nodes in a tree and a grid. It shows the selected node's
 * content view, versions and security settings, and runs new, upload, move, copy and delete
 * commands through dialogs. Selection lives in hidden fields (node, tree folder, grid row, move
 * target, deleted parent). The list view, the last content type name and the deep-link id live in
 * session. Each postback is classified by the posted event argument and by the script manager's
 * posted field, which names the control that raised an async postback: OnInit recreates dynamic
 * controls through InitializeControls, event handlers change the ids, and
 * OnLoadCompletePortalExplorer reloads the tree, grid and panes from them.
 */
using System;
using System.Configuration;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Web.Security;
using System.Threading;
using System.Globalization;
using ZensaVel.PortalEngine.PortalFileSystem;
using ZensaVel.PortalEngine.PortalFileSystem.Schema;
using ZensaVel.PortalEngine.PortalFileSystem.Search;
using ZensaVel.PortalEngine.Handlers;
using ZensaVel.PortalEngine.Content;
using ZensaVel.PortalEngine.UI.Controls;
using ZensaVel.PortalEngine.PortalEngineWeb;
using ZensaVel.PortalEngine.PortalEngineWeb.Controls;
using ZensaVel.PortalEngine.PortalEngineWeb.Views;
using PortalExplorer.Presenters;
using PortalExplorer.Presenters.ViewInterfaces;
using Properties = ZensaVel.PortalEngine.PortalEngineWeb.Properties;

namespace ZensaVel.PortalEngine.UI.PortalExplorer
{
    public partial class Default : System.Web.UI.Page
    {
        #region PrivateProperties

        /// <summary>
        /// PageException itself is not enough to be involved in all our modification tasks, because
        /// after the first exception is thrown, it will be overwritten by any subsequent exceptions.
        /// We need a property that can be used as 
        /// a flag to determine if the _pageException is engaged, and it can only store the first 
        /// exception that was thrown
        /// </summary>
        private bool HasError
        {
            // ScriptManager1_AsyncPostBackError reads this to prefer the kept exception over the
            // one it is handed.
            get { return _pageException == null ? false : true; }
        }
        #endregion

        #region Private fields
        /// <summary>
        /// _content and _contentView hold the content and view last built in this request by
        /// CreateView or BuildContentViewDialog; approve and reject in ContentView_UserAction read
        /// _content.
        /// </summary>
        private Content.Content _content;
        private ContentView _contentView;
        /// <summary>
        /// Set to New by BuildContentViewDialog and exposed through DialogViewMode.
        /// </summary>
        private ViewMode _dialogViewMode;
        private SNDialog _dialog;
        /// <summary>
        /// Created anew by each LoadAndAddControl call with an empty path; it raises the selection
        /// and double-click events this page handles.
        /// </summary>
        private NodeGridPresenter _nodeGridPresenter;
        /// <summary>
        /// Presenter attached to a view control that LoadAndAddControl loaded from a path.
        /// </summary>
        private Presenter _genericPresenter;
        /// <summary>
        /// Kept in session state, so the last content type name the user chose is kept across his
        /// requests. It supplies the type when a new-content postback carries no action name.
        /// </summary>
        private string _currentCTName
        {
            // Returns null when the session holds no string under this key, for example before any
            // new-content toolbar action in the session.
            get { return Session["CurrentCTName"] as string; }
            set { Session["CurrentCTName"] = value; }
        }
        /// <summary>
        /// Backing field for PageException; only the first assignment is kept.
        /// </summary>
        private Exception _pageException;
        #endregion

        #region Overrides

        /// <summary>
        /// OnPreInit
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreInit(EventArgs e)
        {
            base.OnPreInit(e);
            
            // The ID query value is stored in session as RequestedNodeId: ?ID=57 stores 57, and a
            // missing or empty ID stores 0. A non-numeric value makes Convert.ToInt32 throw a
            // FormatException.
            string requestId = HttpContext.Current.Request.QueryString["ID"];
            
            if (requestId != null && requestId != string.Empty)
                RequestedNodeId = Convert.ToInt32(requestId);
            else
                RequestedNodeId = 0;

            // Debug script mode is used only when Portal.ScriptMode is exactly "Debug"; any other
            // value, including a different letter case, gives Release.
            ScriptManager1.ScriptMode = Portal.ScriptMode == "Debug" ? ScriptMode.Debug : ScriptMode.Release;
        }

        /// <summary>
        /// Adds the editor script, the two Flash helper scripts and a debug script to the given
        /// script manager, each with NotifyScriptLoaded set.
        /// </summary>
        private void AddScripts(ScriptManager sm)
        {
            sm.Scripts.Add(GetScriptReference(Portal.TinyMCEPath));
            sm.Scripts.Add(GetScriptReference(@"/Root/System/Common/js/swfobject.js"));
            sm.Scripts.Add(GetScriptReference(@"/Root/System/Common/js/swfupload.js"));
            sm.Scripts.Add(GetScriptReference(@"/sn-debug.js"));
        }

        private ScriptReference GetScriptReference(string path)
        {
            return new ScriptReference {Path= path, NotifyScriptLoaded=true};
        }
 
        
        
        /// <summary>
        /// OnInit
        /// </summary>
        /// <param name="e"></param>
        protected override void OnInit(EventArgs e)
        {
            // Resources are set outside the try block, so a failure here is not stored as
            // PageException.
            SetResources();

            // Pressing Enter in the path box fires BtnGo through the WebForms default-button
            // helper, so typing a path and pressing Enter runs BtnGo_OnClick.
            TxtPath.Attributes.Add("onkeypress", "javascript:return WebForm_FireDefaultButton(event, 'BtnGo')");
            try
            {
                // Hooked before anything else can fail, so errors from the rest of an async
                // postback reach the handler that builds the client error message.
                ScriptManager1.AsyncPostBackError += new EventHandler<AsyncPostBackErrorEventArgs>(ScriptManager1_AsyncPostBackError);

                int count = ActiveSchema.NodeTypes.Count;
                SetMainTreeProperties();

                string ctl = null;
                string cmd = null;
                // A ctl value of "tree" or "grid" only sets that control's data source. No dialog
                // controls are recreated and the path box is left alone. Any other ctl value does
                // nothing.
                if (HttpContext.Current.Request["ctl"] != null)
                {
                    ctl = HttpContext.Current.Request["ctl"];
                    
                    switch (ctl)
                    {
                        case "tree":
                            SetDataSource(SetControlType.Tree);
                            break;
                        case "grid":
                            SetDataSource(SetControlType.Grid);
                            break;
                    }
                }
                else
                {
                    // On an async postback the dialog controls that were added dynamically on the
                    // previous request are recreated here, in OnInit. ASP.NET can only route the
                    // Click event of a dynamically created button if a control with the same ID
                    // exists before postback events are raised. Without this, ConfirmDeleteButton
                    // and BtnAlertOk would do nothing. Mono's ScriptManager sets IsInAsyncPostBack
                    // only when it loads the post data, after Init, so its posted field is read.
                    if (!string.IsNullOrEmpty(Request[ScriptManager1.ID]))
                    {
                        cmd = Request[ScriptManager1.ID];
                        if (cmd.Contains("ConfirmDeleteButton"))
                            CreateDeleteControls();
                        if (cmd.Contains("BtnAlertOk"))
                            CreateAlertControl(string.Empty);
                    }
                    // Runs on every request that has no ctl value, including the first request,
                    // where none of the postback tests match.
                    InitializeControls();

                    // On a first request the path box starts at the root unless QueryHandler later
                    // puts a node's path in it.
                    TxtPath.Text = "/";
                }
            } 
            catch (Exception ex)
            {
                PageException = ex;
                // Only an async postback reports it (ScriptManager1_AsyncPostBackError).
                if (string.IsNullOrEmpty(Request[ScriptManager1.ID]))
                    throw;
            }

            // base.OnInit runs after the controls above are recreated, and also after an async
            // failure that was caught and stored.
            base.OnInit(e);
        }

        /// <summary>
        /// OnPreLoad
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreLoad(EventArgs e)
        {
            base.OnPreLoad(e);

            // A click in the move/copy dialog's tree only sets the target id and refreshes the
            // dialog header; the main selection is untouched.
            if (IsDialogTreePostBack())
                ProcessDialogTreePostBack();

            // After the posted hidden fields are loaded, so that the clicked item stays selected.
            if (IsPreviewBrowserPostBack())
                ProcessPreviewBrowserPostBack();
        }

        /// <summary>
        /// OnLoadComplete
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoadComplete(EventArgs e)
        {
            // The NodeId deep link is honoured only on a first request, so later postbacks keep
            // the user's own selection.
            if (!IsPostBack)
            {
                QueryHandler();
            }

            base.OnLoadComplete(e);

            // Runs after base.OnLoadComplete, so the postback's control events have already
            // changed the selection ids it reads.
            OnLoadCompletePortalExplorer();
            // Render this script on if the the current request
            // is not an asnc postback
            if (!ScriptManager1.IsInAsyncPostBack)
                RenderFixScript();
        }

        /// <summary>
        /// OnLoad
        /// </summary>
        /// <param name="e"></param>
        protected override void OnLoad(EventArgs e)
        {
            // A request made as the visitor account gets a 401 with the access-denied text.
            // Response.End stops the page there, before base.OnLoad raises Load and Page_Load.
            if (ZensaVel.PortalEngine.User.Current.Id == ZensaVel.PortalEngine.User.Visitor.Id)
            {
                HttpResponse res = HttpContext.Current.Response;
                res.StatusCode = 401;
                res.StatusDescription = "Access Denied";
                res.Write(ZensaVel.PortalEngine.PortalEngineWeb.Properties.Resources.AccessDenied);
                res.Flush();
                res.End();
            }

            base.OnLoad(e);
        }
     
        /// <summary>
        /// Page_Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            
            // The user label and toolbar menu are built on a first request only. On postbacks the
            // toolbar is rebuilt after a new content is saved or when the Actions button is
            // clicked.
            if (!IsPostBack)
            {
                LblCurrentUser.Text = String.Format(Properties.Resources.UserLoggedIn, ZensaVel.PortalEngine.User.Current.Name);
                ReconfigureToolbar();
            }

            if (ScriptManager1.IsInAsyncPostBack)
            {
                // IMPORTANT: this can be refactored later, but the important fact is that
                // we need to close the upload dialog if the uploader needs to refresh it's content,
                // because the uploader iframe doesn't support ajax updateViews!
                if (IsFileUploadPostBack())
                {
                    SNDialog1.Hide();
                }

                // The posted control name decides which command button the move/copy dialog shows.
                // "BtnCopy" and "BtnMove" also match the BtnCopyCMD and BtnMoveCMD ids, so a click
                // on either keeps that same button shown.
                var cmd = Request[ScriptManager1.ID];
                if (cmd.Contains("BtnCopy"))
                    {
                        BtnCopyCMD.Visible = true;
                        BtnMoveCMD.Visible = false;
                    }
                if (cmd.Contains("BtnMove"))
                    {
                        BtnCopyCMD.Visible = false;
                        BtnMoveCMD.Visible = true;
                    }
            }
        }

        /// <summary>
        /// Registers an error handler in case of an async postback error
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void ScriptManager1_AsyncPostBackError(object sender, AsyncPostBackErrorEventArgs e)
        {
            // When the page kept an exception from OnInit, its message, source and stack trace are
            // sent. Otherwise the handed exception's message is sent with its ExtraInfo data entry
            // if present, or else with its source and stack trace.
            string msg = string.Empty;
            if(!HasError)
                if (e.Exception.Data["ExtraInfo"] != null)
                    msg = e.Exception.Message + Environment.NewLine + e.Exception.Data["ExtraInfo"];
                else
                    msg = e.Exception.Message + Environment.NewLine + e.Exception.Source + Environment.NewLine + e.Exception.StackTrace;
            else
                msg = PageException.Message + Environment.NewLine + PageException.Source + Environment.NewLine + PageException.StackTrace;
            
            ScriptManager1.AsyncPostBackErrorMessage = msg;
        }

        #endregion

        #region PortalExplorer specific stuff
        /// <summary>
        /// Property for getting and setting the exception during page load,
        /// we use this to handle exceptions that happened in different contexts
        /// </summary>
        public Exception PageException
        {
            get { return _pageException; }
            // Later assignments are ignored while one is held, so a second failure cannot hide the
            // first failure of the request.
            set { if (_pageException == null)  _pageException = value; }
        }

        /// <summary>
        /// View mode of the content view shown in the dialog
        /// </summary>
        public ViewMode DialogViewMode
        {
            get { return _dialogViewMode; }
            set { _dialogViewMode = value; }
        }

        /// <summary>
        /// Helper method for getting the value of a hidden field on the page
        /// </summary>
        /// <param name="hiddenFieldId"></param>
        /// <returns></returns>
        internal string GetHiddenValue(string hiddenFieldId)
        {
            // Returns empty when no such control exists. An empty control value falls back to the
            // posted form field of the same name. A control with that id that is not an
            // HtmlInputHidden makes the cast throw.
            string val = null;
            // try first by element instance
            var hiddenField = (HtmlInputHidden) FindControl(hiddenFieldId);
            if (hiddenField == null)
                return string.Empty;
            
            val = hiddenField.Value;
            if (string.IsNullOrEmpty(val))
                val = HttpContext.Current.Request.Form[hiddenFieldId];

            return val;
        }

        /// <summary>
        /// Helper method for setting a hidden field's value on the page
        /// </summary>
        /// <param name="hiddenFieldId">HiddenField id</param>
        /// <param name="value">The value to be set</param>
        internal void SetHiddenValue(string hiddenFieldId, object value)
        {
            // Does nothing when the field is missing. Values are written with Convert.ToString, so
            // 0 is stored as "0".
            var hiddenField = (HtmlInputHidden)FindControl(hiddenFieldId);

            if (hiddenField != null)
            {
                string val = Convert.ToString(value);
                hiddenField.Value = val;
            }
        }

        /// <summary>
        /// Main selected node id stored in hiddenfield SelectedNodeIdHidden
        /// </summary>
        private int SelectedNodeId
        {
            get
            {
                // Empty or missing gives 0, which the toolbar and dialog code treat as no
                // selection. A non-numeric value makes Convert.ToInt32 throw.
                string s = GetHiddenValue("SelectedNodeIdHidden");
                if (String.IsNullOrEmpty(s))
                    return 0;
                return Convert.ToInt32(s);
            }
            set
            {
                SetHiddenValue("SelectedNodeIdHidden", value);
            }
        }

        /// <summary>
        /// 'Move to'/'Copy to' target node stored in hiddenfield SelectedTargetNodeIdHidden
        /// </summary>
        private int SelectedTargetNodeId
        {
            get
            {
                // Written by ProcessDialogTreePostBack and read by the copy and move handlers; 0
                // when nothing was picked.
                string s = GetHiddenValue("SelectedTargetNodeIdHidden");
                if (String.IsNullOrEmpty(s))
                    return 0;
                return Convert.ToInt32(s);
            }
            set
            {
                SetHiddenValue("SelectedTargetNodeIdHidden", value);
            }
        }

        /// <summary>
        /// Selected node id in the tree stored in hiddenfield SelectedTreeNodeIdHidden
        /// </summary>
        public int SelectedTreeNodeId
        {
            get
            {
                // The folder selected in the main tree: the grid lists its children, and new
                // content and uploads go into it.
                string s = GetHiddenValue("SelectedTreeNodeIdHidden");
                if (String.IsNullOrEmpty(s))
                    return 0;
                return Convert.ToInt32(s);
            }
            set
            {
                SetHiddenValue("SelectedTreeNodeIdHidden", value);
            }
        }

        /// <summary>
        /// Selected node id in the grid stored in hiddenfield SelectedGridNodeIdHidden
        /// </summary>
        public int SelectedGridNodeId
        {
            get
            {
                // Non-zero only while a grid row is selected; UpdateSelectedIds and
                // OnLoadCompletePortalExplorer branch on it being 0.
                string s = GetHiddenValue("SelectedGridNodeIdHidden");
                if (String.IsNullOrEmpty(s))
                    return 0;
                return Convert.ToInt32(s);
            }
            set
            {
                SetHiddenValue("SelectedGridNodeIdHidden", value);
            }
        }

        /// <summary>
        /// Deleted node id in the grid stored in hiddenfield DeletedNodeParentIdHidden
        /// </summary>
        public int DeletedNodeParentId
        {
            get
            {
                // Written by BtnConfirmDelete_Click. The delete step of
                // OnLoadCompletePortalExplorer selects this parent when the tree's selected folder
                // no longer loads.
                string s = GetHiddenValue("DeletedNodeParentIdHidden");
                if (String.IsNullOrEmpty(s))
                    return 0;
                return Convert.ToInt32(s);
            }
            set
            {
                SetHiddenValue("DeletedNodeParentIdHidden", value);
            }
        }

        /// <summary>
        /// Support for deep linking, keeps the requested nodeId until page load
        /// </summary>
        public int RequestedNodeId
        {
            get
            {
                // Kept in session; OnPreInit writes it on every request, with 0 when there is no
                // ID query value.
                return Common.SafeInt(Session["RequestedNodeId"]);
            }
            set
            {
                Session["RequestedNodeId"] = value;
            }
        }

        /// <summary>
        /// Returns true if the current content list is the result of a search.
        /// </summary>
        public bool IsSearchList
        {
            get
            {
                // Convert.ToBoolean of a missing session entry (null) gives false, so a new
                // session starts without a search list.
                return System.Convert.ToBoolean(Session["IsSearchList"]);
            }
            set
            {
                this.Session["IsSearchList"] = value;
            }
        }

        /// <summary>
        /// Property for keeping track of the selected view in the content list area
        /// </summary>
        private string ActiveListPaneView
        {
            get
            {
                // Defaults to "listview" when unset. ShowListPane and ShowPreviewBrowser store
                // "listview" or "preview", and tree postbacks act on the stored value.
                string result = Session["ActiveListPaneView"] as string;
                if (string.IsNullOrEmpty(result))
                    result = "listview";
                return result;
            }
            set
            {
                Session["ActiveListPaneView"] = value;
            }
        }

        /// <summary>
        /// Handles tihe Save, Cancel and the commands coming from the ContentView control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ContentView_UserAction(object sender, UserActionEventArgs e)
        {
            var contentView = e.ContentView;
            var content = contentView.Content;
            var contentHandler = content.ContentHandler;

            // make wure all updates on our ui are validated
            contentView.UpdateContent();

            // Each case reports its own failure by setting ContentException on the view instead of
            // throwing. Cases that return early skip the selection update and leave the dialog
            // open.
            switch (e.ActionName)
            {
                case "save":
                    // Invalid content is not saved: DontSave is called and the dialog stays open.
                    if (content.IsValid)
                    {
                        try
                        {
                            content.Save();
                        }
                        catch (Exception ex)
                        {
                            contentView.ContentException = ex;
                            return;
                        }
                        
                        // Only a successful save updates the selection and closes the dialog.
                        UpdateSelectedIds(contentHandler);
                        SNDialog1.Hide();
                    }
                    else
                    {
                        content.DontSave();
                    }

                    break;

                case "checkin":
                    // Check-in runs only when the handler is locked by the current user; otherwise
                    // nothing happens and no error is set. The ids are updated even when CheckIn
                    // failed.
                    var savelock = contentHandler != null && contentHandler.Lock.Locked && contentHandler.Lock.LockedBy != null &&
                                contentHandler.Lock.LockedBy.Id == ZensaVel.PortalEngine.User.Current.Id;

                    if (savelock)
                    {
                        try
                        {
                            content.CheckIn();
                        }
                        catch (Exception ex)
                        {
                            contentView.ContentException = ex;
                        }

                        UpdateSelectedIds(contentHandler);
                    }

                    break;
                case "checkout":
                    // Checkout runs only on an unlocked handler. GenericContent uses its own
                    // CheckOut; any other node just takes the lock.
                    bool checkoutlock = contentHandler == null || contentHandler.Lock.Locked;
                    if (!checkoutlock)
                    {
                        try
                        {
                            if (contentHandler is GenericContent)
                                (contentHandler as GenericContent).CheckOut();
                            else
                                contentHandler.Lock.Lock();
                        }
                        catch (Exception ex)
                        {
                            contentView.ContentException = ex;
                        }
                        UpdateSelectedIds(contentHandler);
                    }

                    break;
                case "undocheckout":
                    // Undo runs only on a locked handler and only for GenericContent. An unlocked
                    // handler gets a fixed error message on the view.
                    var undolock = contentHandler == null || !contentHandler.Lock.Locked;

                    if (!undolock)
                    {
                        try
                        {
                            if (contentHandler is GenericContent)
                                (contentHandler as GenericContent).UndoCheckOut();
                        }
                        catch (Exception ex)
                        {
                            contentView.ContentException = ex;
                        }
                    }
                    else
                        contentView.ContentException = new Exception("This content is cheked in.");

                    break;

                case "publish":
                    // Publish does nothing on invalid content; a failed publish returns with the
                    // error on the view.
                    if (content.IsValid)
                    {
                        try
                        {
                            content.Publish();
                        }
                        catch (Exception ex)
                        {
                            contentView.ContentException = ex;
                            return;
                        }
                    }

                    break;

                case "approve":
                    // Approve and reject test and change _content, the page's last built content,
                    // not the content of the view that raised the event. They run only when that
                    // handler is not locked. GenericContent uses its own method; other nodes are
                    // saved with Approved or Rejected status and no version raise.
                    var approvelock = _content.ContentHandler == null || _content.ContentHandler.Lock.Locked;

                    if (!approvelock)
                    {
                        try
                        {
                            if (_content.ContentHandler is GenericContent)
                                (_content.ContentHandler as GenericContent).Approve();
                            else
                                _content.ContentHandler.Save(VersionRaising.None, VersionStatus.Approved);
                        }
                        catch (Exception ex)
                        {
                            contentView.ContentException = ex;
                            return;
                        }
                    }

                    break;

                case "reject":
                    var rejectlock = _content.ContentHandler == null || _content.ContentHandler.Lock.Locked;

                    if (!rejectlock)
                    {
                        try
                        {
                            if (_content.ContentHandler is GenericContent)
                                (_content.ContentHandler as GenericContent).Reject();
                            else
                                _content.ContentHandler.Save(VersionRaising.None, VersionStatus.Rejected);
                        }
                        catch (Exception ex)
                        {
                            contentView.ContentException = ex;
                            return;
                        }
                    }

                    break;

                // Cancel closes the dialog without touching the content.
                case "cancel":
                    SNDialog1.Hide();
                    break;
                    
                case "forcecheckin":
                    // Force check-in requires the right that ContentStateMachine reports for the
                    // view's content, and then undoes the checkout; without that right nothing
                    // happens.
                    if (ZensaVel.PortalEngine.Content.Approving.ContentStateMachine.HasForceChekInRight(contentView.Content.ContentHandler as GenericContent))
                    {
                        try
                        {
                            if (contentHandler is GenericContent)
                                (contentHandler as GenericContent).UndoCheckOut();
                        }
                        catch (Exception ex)
                        {
                            contentView.ContentException = ex;
                        }
                        UpdateSelectedIds(contentHandler);
                    }
                    break;
            }
        }

        /// <summary>
        /// Makes the given node the selected node. When a grid row was selected, the tree moves to
        /// the node's parent (or the root) and the grid row moves to the node. For example, saving
        /// node 57 in folder 12 gives tree 12, grid 57, node 57. With no grid row selected, only
        /// SelectedNodeId changes.
        /// </summary>
        private void UpdateSelectedIds(Node contentHandler)
        {
            SelectedNodeId = contentHandler.Id;
            if (SelectedGridNodeId != 0)
            {
                SelectedTreeNodeId = contentHandler.Parent != null ? contentHandler.Parent.Id :
                    Portal.Root.Id;
                SelectedGridNodeId = SelectedNodeId;
            }
        }

        /// <summary>
        /// Refreshes the tree element(s) and grid (if required) after node editing
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="node"></param>
        private void RefreshTreeAndGrid(IFolder parentNode, Node node)
        {
        }

        private void ReloadGridView(Node node)
        {
        }

        /// <summary>
        /// Reads and returns with the requested nodeId from the request
        /// </summary>
        /// <returns></returns>
        private string GetRequestNodeId()
        {
            // Returns the second colon-separated part of the posted event argument, such as "42"
            // from "x:42". Returns null when there is no argument or no colon; the text is not
            // checked to be numeric.
            string id = null;

            string commandArgument = HttpContext.Current.Request.Form[postEventArgumentID];
            if (commandArgument != null)
            {
                string[] actionParsed = commandArgument.Split(':');
                if (actionParsed.Length > 1)
                {
                    id = actionParsed[1];
                }

            }
            return id;
        }

        /// <summary>
        /// Dispatches the current postback to the matching processing method
        /// </summary>
        private void InitializeControls()
        {
            // Only the first matching test runs. Search and folders toolbar clicks only reset ids.
            // The grid, tree, edit, security, version and inheritable-version tests run only when
            // none of the four tests above matched.
            if (IsNewContentTypeAsyncPostBack())
            {
                LoadNewContentTypeControls();
            }
            else if (IsToolbarSearchPostBack())
            {
                // A toolbar search clears both the node and the grid selection before results
                // load.
                SelectedGridNodeId = 0;
                SelectedNodeId = 0;
            }
            else if (IsToolbarFoldersPostBack())
            {
                SelectedGridNodeId = 0;
                // Switching back to folders makes the tree's folder the selected node again.
                SelectedNodeId = SelectedTreeNodeId;
            }
            else if (IsNewContentViewPostBack())
            {
                // A postback from the new-content dialog rebuilds the same view so its save and
                // cancel events are routed. The argument's second part names the type when present
                // (such as "tbNewFolder"); otherwise the type stored in session by the last
                // toolbar action is used. BuildContentViewDialog strips any "tbNew" prefix either
                // way.
                string actionName = GetToolbarActionName();
                if (string.IsNullOrEmpty(actionName))
                {
                    BuildContentViewDialog(_currentCTName);
                }
                else
                {
                    BuildContentViewDialog(actionName);
                    _currentCTName = actionName;
                }
            }
            else
            {
                if (IsGridPostback())
                {
                    ProcessGridPostBack();
                }
                else if (IsTreePostback())
                {
                    ProcessTreePostBack();
                }
                else if (IsEditContentViewPostBack())
                {
                    BuildInfoPaneDataSheet();
                }
                else if (IsSecurityPostBack())
                {
                    ProcessSecurityPostBack();
                }
                else if (IsVersionListPostBack())
                {
                    ProcessVersionListPostBack();
                }
                else if (IsInheritableVersionPostBack())
                {
                    ProcessInheritableVersionPostBack();
                }
            }
        }

        /// <summary>
        /// Refreshes the tree, the grid and the info panes after the page has loaded
        /// </summary>
        protected void OnLoadCompletePortalExplorer()
        {
            // Loaded once, from the id as it stands before the steps below change it, and used for
            // the path box at the end.
            Node selectedNode = null;
            if (SelectedNodeId != 0)
                selectedNode = Node.LoadNode(SelectedNodeId);

            if (IsTreePostback())
            {
                // In list view, a tree click reloads the grid for the clicked folder unless a grid
                // row is still selected. In preview view, the preview is switched to instead.
                if (ActiveListPaneView == "listview")
                {
                    if (SelectedGridNodeId == 0)
                        ReloadGrid(SelectedTreeNodeId);
                }
                else if (ActiveListPaneView == "preview")
                    ShowPreviewBrowser();
            }

            // A grid click takes focus away from the main tree.
            if (IsGridPostback())
                SNTreeMain.LoseFocus();

            if (IsDeletePostBack())
            {
                // If the tree's selected folder was the deleted node, it no longer loads. The
                // deleted node's parent, or else the root, then becomes the tree selection before
                // the grid and tree reload.
                Node treeNode = GetSelectedTreeNode();
                if (treeNode == null)
                {
                    treeNode = Node.LoadNode(DeletedNodeParentId);
                    SelectedTreeNodeId = treeNode != null ? treeNode.Id : Portal.Root.Id;
                }
                ReloadGrid(SelectedTreeNodeId);
                ReloadTreeElement(SelectedTreeNodeId);
                SelectedNodeId = SelectedTreeNodeId;
            }

            if (IsEditContentViewPostBack())
            {
                // When the node, grid and tree ids are all equal, the edited node is the tree's
                // own folder, so its parent's tree branch and list are reloaded. Otherwise only
                // the current folder's list reloads.
                if (SelectedGridNodeId == SelectedNodeId && SelectedNodeId == SelectedTreeNodeId)
                {
                    Node parentNode = GetSelectedTreeNode().Parent;
                    int parentId = parentNode != null ? parentNode.Id : Portal.Root.Id;
                    ReloadTreeElement(parentId);
                    ReloadGrid(parentId);
                }
                else
                {
                    ReloadGrid(SelectedTreeNodeId);
                }
                // Reselects the edited row after the grid reload.
                GridView.SetSelectedRow(SelectedGridNodeId);
            }

            if (IsNewContentViewPostBack())
            {
                // After a successful save, UpdateSelectedIds has made the new node the selected
                // one. The toolbar menu and the current folder's branch and list are rebuilt, and
                // the new row is selected.
                ReconfigureToolbar();
                ReloadTreeElement(SelectedTreeNodeId);
                ReloadGrid(SelectedTreeNodeId);
                GridView.SetSelectedRow(SelectedNodeId);
            }

            // Closing the upload dialog and moving a node both reload the current folder's list.
            // For a move, BtnMoveCMD_Click has set the tree id to the moved node's old parent.
            if (IsFileUploadPostBack())
                ReloadGrid(SelectedTreeNodeId);

            if (IsMovePostBack())
                ReloadGrid(SelectedTreeNodeId);

            // For a copy, UpdateSelectedIds(target) has made the target the selected node, so the
            // target's branch and contents are reloaded.
            if (IsCopyPostBack())
            {
                ReloadTreeElement(SelectedNodeId);
                ReloadGrid(SelectedNodeId);
            }

            // The Folders button lists the tree folder again and shows the folders pane on the
            // client.
            if (IsToolbarFoldersPostBack())
            {
                ReloadGrid(SelectedTreeNodeId);
                ToggleFoldersPane();
            }

            if (IsToolbarSearchPostBack())
                ToggleSearchPane();

            // The data sheet is rebuilt unless the current content view carries an error, invalid
            // input or invalid content. In that case the failing view stays as _contentView with
            // its messages instead of being replaced.
            if (_contentView == null || (_contentView.ContentException == null && _contentView.IsUserInputValid && _contentView.Content.IsValid))
            {
                BuildInfoPaneDataSheet();
            }

            // The security and version panes and the path box refresh on every request except
            // toolbar clicks other than Folders and Search. The security pane is not rebuilt when
            // it raised the postback itself. The path box is left alone while the wrong-path label
            // shows, so the typed path and its error stay.
            if (!IsToolbarPostback() || IsToolbarFoldersPostBack() || IsToolbarSearchPostBack())
            {
                if (!IsSecurityPostBack())
                    DisplaySecurityInfo();
                UpdateInfoPaneVersion(SelectedNodeId);
                if (!LblWrongPath.Visible) UpdateToolbar(selectedNode != null ? selectedNode.Path : string.Empty);
            }

            // A search postback refreshes the version pane and clears the path box.
            if (IsSearchPostBack())
            {
                UpdateInfoPaneVersion(SelectedNodeId);
                UpdateToolbar(string.Empty);
            }
        }

        /// <summary>
        /// Selects the node that was selected in the grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleSelectionChangeEvent(object sender, NodeGridEventArgs e)
        {
            // The grid passes the row id as text, and Convert.ToInt32 throws if it is not numeric.
            // The row becomes both the grid selection and the main selection.
            if (e == null)
                throw new ArgumentNullException("e");

            SelectedGridNodeId = Convert.ToInt32(e.Id);
            SelectedNodeId = SelectedGridNodeId;
        }

        /// <summary>
        /// Opens the node that was double clicked in the grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HandleDoubleClickEvent(object sender, NodeGridEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            // The double-clicked node is highlighted in the tree, its folder (or a file's parent)
            // is listed, and its path is shown before the selection ids are set below.
            Node node = Node.LoadNode(Common.SafeInt(e.Id));
            SelectNodeInTree(node);
            UpdateListPane(node);
            UpdateToolbar(node.Path);

            // The grid's script posts no click before a double click: a folder becomes the
            // selection as a click on it in the tree makes it, a file as a click on its row does.
            if (node is IFolder)
                SNTreeMain_OnSelectionChange(sender, new SNTreeNodeEventArgs(e.Id));
            else
                HandleSelectionChangeEvent(sender, e);
        }

        /// <summary>
        /// Selects the node that was selected in the main tree and clears the grid selection
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void SNTreeMain_OnSelectionChange(object sender, SNTreeNodeEventArgs e)
        {
            if (e == null)
                throw new ArgumentNullException("e");

            // The clicked tree folder becomes the main selection. The grid selection is cleared on
            // the server and, through a startup script, in the client grid.
            SelectedTreeNodeId = Common.SafeInt(e.Id);
            SelectedNodeId = SelectedTreeNodeId;
            SelectedGridNodeId = 0;

            Tools.RegisterStartupScript("clearGridSelection1",
                String.Format("SN.getCmp('{0}').selModel.clearSelections();", NodeGridView1.GridId), Page);
        }
        #endregion

        #region Browse methods
        /// <summary>
        /// Processes the grid postback (clicked in the grid)
        /// </summary>
        private void ProcessGridPostBack()
        {
            // The row id comes after the first colon of the argument and becomes the node and grid
            // selection. The grid and its presenter are set up here, during Init, so the
            // presenter's selection and double-click handlers are hooked for this postback.
            string result = "";
            string commandArgument = HttpContext.Current.Request.Form[postEventArgumentID];
            if (commandArgument != null)
            {
                string[] actionParsed = commandArgument.Split(':');
                if (actionParsed.Length > 1)
                {
                    SelectedNodeId = Convert.ToInt32(actionParsed[1]);
                    SelectedGridNodeId = Convert.ToInt32(actionParsed[1]);
                    LoadAndAddControl(result);
                }
            }
        }

        /// <summary>
        /// Processes the tree postback (clicked in the tree)
        /// </summary>
        private void ProcessTreePostBack()
        {
            // The folder id comes after the first colon and becomes the node and tree selection;
            // any grid row is deselected on the server and in the grid.
            string commandArgument = HttpContext.Current.Request.Form[postEventArgumentID];
            if (commandArgument != null)
            {
                string[] actionParsed = commandArgument.Split(':');
                if (actionParsed.Length > 1)
                {
                    SelectedNodeId = Convert.ToInt32(actionParsed[1]);
                    SelectedTreeNodeId = Convert.ToInt32(actionParsed[1]);

                    SelectedGridNodeId = 0;
                    GridView.SetSelectedRow(0);
                }
            }
        }

        private void ProcessContentViewPostBack()
        {
            // Rebuilds the data sheet only when the posted argument has a second colon-separated
            // part.
            string commandArgument = HttpContext.Current.Request.Form[postEventArgumentID];
            if (commandArgument != null)
            {
                string[] actionParsed = commandArgument.Split(':');
                if (actionParsed.Length > 1)
                {
                    string controlName = Request[ScriptManager1.ID];
                    BuildInfoPaneDataSheet();
                }
            }
        }

        /// <summary>
        /// Processes the preview browser button postbacks
        /// </summary>
        private void ProcessPreviewBrowserPostBack()
        {
            // Only the node id changes; the tree and grid selections stay as they were.
            string commandArgument = HttpContext.Current.Request.Form[postEventArgumentID];
            if (commandArgument != null)
            {
                string[] actionParsed = commandArgument.Split(':');
                if (actionParsed.Length > 1)
                    SelectedNodeId = Convert.ToInt32(actionParsed[1]);
            }
        }

        /// <summary>
        /// Processes the tree postback (clicked in the tree dialog)
        /// </summary>
        private void ProcessDialogTreePostBack()
        {
            // Acts only when the posting control name contains both the dialog id and the dialog
            // tree id, the same test as IsDialogTreePostBack. The header labels then show the
            // source path and the picked target path.
            string commandArgument = HttpContext.Current.Request.Form[postEventArgumentID];
            if (commandArgument != null)
            {
                string[] actionParsed = commandArgument.Split(':');
                if (actionParsed.Length > 1)
                {
                    string controlName = HttpContext.Current.Request[ScriptManager1.ID];

                    if (!String.IsNullOrEmpty(controlName) &&
                        (controlName.Contains(SNDialogCMD.ID) &&
                         controlName.Contains(SNTreeCMD.ID)))
                    {
                        SelectedTargetNodeId = Convert.ToInt32(actionParsed[1]);

                        LblCMDHeader.Text = DataSourceHandler.GetPathById(SelectedNodeId);
                        SelectedTreeItem.Text = DataSourceHandler.GetPathById(SelectedTargetNodeId);

                        CMDDialogHeaderUpdatePanel.Update();

                    }
                }
            }
        }

        /// <summary>
        /// A security postback rebuilds the data sheet and the security pane during Init.
        /// </summary>
        private void ProcessSecurityPostBack()
        {
            BuildInfoPaneDataSheet();
            DisplaySecurityInfo();
        }

        /// <summary>
        /// Rebuilds the version list for the selected node during Init, so the VersionList1 control
        /// exists again for the postback.
        /// </summary>
        private void ProcessVersionListPostBack()
        {
            BuildInfoPaneVersionTab(SelectedNodeId);
        }

        /// <summary>
        /// Handles only names starting with "tbNew"; the rest of the name is the node type, so
        /// "tbNewFolder" gives "Folder". A content type opens the content-type designer at 600×400.
        /// Any other type opens a new-content view at 600×500 and stores the type in session for
        /// the dialog's later postbacks. With no selected node, an alert is shown instead.
        /// </summary>
        private void ProcessToolbarAction(string actionName)
        {
            
            // Execute actions that comming from the script
            if (actionName.StartsWith("tbNew"))
            {
                // work out the requested nodetype
                var nodeTypeName = actionName.Replace("tbNew", string.Empty);
                if (SelectedNodeId != 0)
                {
                    if (nodeTypeName == Schema.ContentType.NodeTypeName)
                    {
                        LoadNewContentTypeControls();
                        SNDialog1.HeaderText = string.Empty;
                        SNDialog1.DialogType = nodeTypeName;
                        SNDialog1.Width = 600; SNDialog1.Height = 400;
                        SNDialog1.Show();
                    }
                    else
                    {
                        BuildContentViewDialog(nodeTypeName);
                        _currentCTName = nodeTypeName;
                        SNDialog1.HeaderText = string.Empty;
                        SNDialog1.DialogType = nodeTypeName;
                        SNDialog1.Width = 600; SNDialog1.Height = 500;
                        SNDialog1.Show();
                    }

                }
                else
                    ShowAlertBox(Properties.Resources.AlertTypeInformationText, String.Format(Thread.CurrentThread.CurrentUICulture,
                            Properties.Resources.ErrorSelectionRequired, Properties.Resources.ActionNewFolderText));
            }
        }
        /// <summary>
        /// Rebuilds the version tab after the inheritable-version button posted back.
        /// </summary>
        private void ProcessInheritableVersionPostBack()
        {
            BuildInfoPaneVersionTab(SelectedNodeId);
        }

        private bool IsFileUploadPostBack()
        {
            // True when the event argument contains "ReloadGrid", which the upload dialog's close
            // button posts (see LoadNewFileControls).
            string index = Request.Form[postEventArgumentID];

            if (index != null && (index.Length > 0 && index.IndexOf("ReloadGrid") > -1))
                return true;
            else
                return false;
        }

        private bool IsToolbarSearchPostBack()
        {
            // Toolbar search is recognised by "tbSearch:" in the event argument, and the folders
            // button by "tbFolders:" in the method below.
            string index = Request.Form[postEventArgumentID];

            if (index != null && (index.Length > 0 && index.IndexOf("tbSearch:") > -1))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns with true if the search button was clicked on the toolbar(ascyn postback)
        /// </summary>
        /// <returns></returns>
        private bool IsSearchPostBack()
        {
            string controlName = Request[ScriptManager1.ID];
            if (!string.IsNullOrEmpty(controlName) && controlName.Contains("btnSearch"))
                return true;
            else
                return false;
        }

        private bool IsToolbarFoldersPostBack()
        {
            string index = Request.Form[postEventArgumentID];

            if (index != null && (index.Length > 0 && index.IndexOf("tbFolders:") > -1))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Delete, move and copy confirmations are recognised by their button ids in the posted
        /// control name.
        /// </summary>
        private bool IsDeletePostBack()
        {
            var controlName = Request[ScriptManager1.ID];
            if (!string.IsNullOrEmpty(controlName) && controlName.Contains("ConfirmDeleteButton"))
                return true;
            else
                return false;
        }

        private bool IsMovePostBack()
        {
            var controlName = Request[ScriptManager1.ID];
            if (!string.IsNullOrEmpty(controlName) && controlName.Contains("BtnMoveCMD"))
                return true;
            else
                return false;
        }

        private bool IsCopyPostBack()
        {
            var controlName = Request[ScriptManager1.ID];
            if (!string.IsNullOrEmpty(controlName) && controlName.Contains("BtnCopyCMD"))
                return true;
            else
                return false;
        }

        private bool IsGridPostback()
        {
            bool result = false;
            var controlName = Request[ScriptManager1.ID];
            // Any postback from a control whose name contains the grid's id counts; a debug line
            // is written for tracing.
            if (!string.IsNullOrEmpty(controlName) && controlName.Contains(NodeGridView1.ID))
            {
                result = true;
                System.Diagnostics.Debug.WriteLine("******* PortalExplorer -> IsGridPostback " + controlName);
            }
            return result;
        }

        private bool IsTreePostback()
        {
            bool result = false;
            var controlName = Request[ScriptManager1.ID];
            if (!string.IsNullOrEmpty(controlName) && controlName.Contains(SNTreeMain.ID))
            {
                result = true;
                System.Diagnostics.Debug.WriteLine("******* PortalExplorer -> IsTreePostback " + controlName);
            }
            return result;
        }

        /// <summary>
        /// True for any postback from inside the move/copy dialog.
        /// </summary>
        private bool IsDialogPostBack()
        {
            bool result = false;
            var controlName = Request[ScriptManager1.ID];
            if (!string.IsNullOrEmpty(controlName) && controlName.Contains(SNDialogCMD.ID))
            {
                result = true;
                System.Diagnostics.Debug.WriteLine("******* PortalExplorer -> IsDialogPostBack " + controlName);
            }
            return result;
        }

        private bool IsDialogTreePostBack()
        {
            bool result = false;
            var controlName = Request[ScriptManager1.ID];
            if (!string.IsNullOrEmpty(controlName) &&
                (controlName.Contains(SNDialogCMD.ID) &&
                 controlName.Contains(SNTreeCMD.ID)))
                result = true;
            return result;
        }

      
        /// <summary>
        /// Needs the toolbar's id in the control name and a third part "toolbar" in the argument.
        /// For example, "a:b:toolbar" splits into three parts with "toolbar" last; a two-part
        /// argument does not count.
        /// </summary>
        private bool IsToolbarPostback()
        {
            bool result = false;
            var commandParsed = HttpContext.Current.Request.Form[postEventArgumentID];
            var controlName = HttpContext.Current.Request[ScriptManager1.ID];
            if (!string.IsNullOrEmpty(commandParsed)
                && !String.IsNullOrEmpty(controlName) &&
                controlName.Contains(Toolbar1.ID))
            {
                var actionParsed = commandParsed.Split(':');
				if (actionParsed.Length > 2 && actionParsed[2] == "toolbar")
                    result = true;
            }
            return result;
        }

        private bool IsNewContentViewPostBack()
        {
            bool result = false;
            var controlName = Request[ScriptManager1.ID];
            if (!string.IsNullOrEmpty(controlName) &&
                controlName.Contains("ContentView_New_0"))
                result = true;
            return result;
        }

        /// <summary>
        /// The edit view's name holds the view mode and the selected node id. With SelectedNodeId
        /// 57, the control name must contain "ContentView_Edit_57".
        /// </summary>
        private bool IsEditContentViewPostBack()
        {
            bool result = false;
            var controlName = Request[ScriptManager1.ID];
            if (!string.IsNullOrEmpty(controlName) &&
                controlName.Contains("ContentView_" + Enum.GetName(typeof(ViewMode), ViewMode.Edit) + "_" + SelectedNodeId))
                result = true;
            return result;
        }

        /// <summary>
        /// This test and the version and preview tests below match the fixed IDs that
        /// DisplaySecurityInfo, BuildInfoPaneVersionTab and LoadAndAddControl give their controls.
        /// </summary>
        private bool IsSecurityPostBack()
        {
            var controlName = Request[ScriptManager1.ID];
            if (!string.IsNullOrEmpty(controlName) && controlName.Contains("SecuritySettingsControl"))
                return true;
            else
                return false;
        }

        private bool IsVersionListPostBack()
        {
            bool result = false;
            var controlName = Request[ScriptManager1.ID];
            if (!string.IsNullOrEmpty(controlName) &&
                controlName.Contains("VersionList1"))
            {
                result = true;
            }
            return result;
        }

        private bool IsPreviewBrowserPostBack()
        {
            bool result = false;
            var controlName = Request[ScriptManager1.ID];
            if (!string.IsNullOrEmpty(controlName) &&
                controlName.Contains("PreviewBrowser"))
            {
                result = true;
            }
            return result;
        }

        private bool IsInheritableVersionPostBack()
        {
            var controlName = Request[ScriptManager1.ID];
            return !string.IsNullOrEmpty(controlName) && controlName.Contains("BtnApplyInheritableVersion");
        }

        /// <summary>
        /// Matches the ID that LoadNewContentTypeControls gives the designer control.
        /// </summary>
        private bool IsNewContentTypeAsyncPostBack()
        {
            var commandParsed = Request[ScriptManager1.ID];

            if (!string.IsNullOrEmpty(commandParsed)
                && commandParsed.Contains("NewContentTypeUserControl"))
                return true;
            else
                return false;
        }
        #endregion

        #region Property helpers
        /// <summary>
        /// Returns the second colon-separated part of the argument, such as "tbNewFolder" from
        /// "x:tbNewFolder", or null when there is none.
        /// </summary>
        private string GetToolbarActionName()
        {
            string actionName = HttpContext.Current.Request.Form[postEventArgumentID];

            if (actionName != null)
            {
                string[] actionParsed = actionName.Split(':');
                // the first item is an id only in the toolbar
                if (actionParsed.Length > 1)
                    return actionParsed[1];
            }
            return null;
        }

		/// <summary>
		/// Gets the given node's path built from node ids.
		/// </summary>
		/// <param name="node"></param>
		/// <returns></returns>
		private string GetIdPath(Node node)
		{
			// Recurses to the root first, then appends each id. A node 9 in folder 5 under root 2
			// gives "/2/5/9"; the root alone gives "/2".
			var result = String.Empty;
			if (node.Parent != null)
			{
				result = this.GetIdPath(node.Parent);
			}
			return result + "/" + node.Id.ToString();
		}
        /// <summary>
        /// Returns a Node object for the selected node of the sitetree using the id stored in a hidden field.
        /// </summary>
        /// <returns></returns>
        private Node GetSelectedTreeNode()
        {
            // Loads the node again on each call, from whatever SelectedTreeNodeId currently holds.
            return Node.LoadNode(SelectedTreeNodeId);
        }

		/// <summary>
		/// Returns the content's contenttype content folder in the contentviews folder.
		/// </summary>
		/// <param name="viewName"></param>
		/// <returns></returns>
		private string GetViewPfsPath(string viewName)
		{
            // Needs _content to be set. The path joins the content views folder, the content's
            // node type name and the view name plus ".ascx", prefixed by "~".
            return "~" + PfsPath.Combine(Portal.ContentViewsFolderPath,
				"/" + this._content.ContentHandler.NodeType.Name + "/" + viewName + ".ascx");
		}

        /// <summary>
        /// Selects the node given by the NodeId query string parameter in the tree, as the page's selection
        /// </summary>
        private void QueryHandler()
        {
            // A NodeId that is missing, empty or non-numeric is ignored.
            string requestedNodeId = HttpContext.Current.Request["NodeId"];
            int nodeId = 0;
            if (requestedNodeId != null && requestedNodeId.Length > 0 && int.TryParse(requestedNodeId, out nodeId))
            {
                SelectNodeInTreeById(nodeId);
                // The node becomes the page's selection as Go to its path makes it: a folder as a
                // click on it in the tree does, a file in its folder's list.
                TxtPath.Text = DataSourceHandler.GetPathById(nodeId);
                BtnGo_OnClick(this, EventArgs.Empty);
            }
        }
        #endregion

        #region Delegates for Events

        /// <summary>
        /// Delegate for events of the belonging to the Search button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSearch_OnClick(object sender, EventArgs e)
        {
            Search();
        }

        /// <summary>
        /// Delegate for events of the belonging to the 'Go' button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void BtnGo_OnClick(object sender, EventArgs e)
        {
            // An empty box does nothing. A path that loads no node only shows the wrong-path label
            // and leaves the selection as it was.
            if (TxtPath.Text.Length == 0)
                return;

            Node node = Node.LoadNode(TxtPath.Text);
            if (node != null)
            {
                SelectedNodeId = node.Id;
                LblWrongPath.Visible = false;

                // A folder becomes the tree selection. For a file, its parent (or the root) is
                // highlighted and the parent's id becomes the tree selection, so the grid lists
                // the folder that holds the file.
                if (node is IFolder)
                {
                    SelectNodeInTree(node);
                    SelectedTreeNodeId = SelectedNodeId;
                }
                else
                {
                    SelectNodeInTree(node.Parent != null ? node.Parent : Portal.Root);
                    SelectedTreeNodeId = node.Parent.Id;
                }

                ReloadGrid(SelectedTreeNodeId);
            }
            else
            {
                LblWrongPath.Visible = true;
            }
        }

        /// <summary>
        /// Delegate for events of the belonging to the Toolbar.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Toolbar1_Click1(object sender, ToolBarEventArgs e)
        {
            // An HttpException from a "tbNew" action is shown as a warning alert and ends the
            // handler.
            try
            {
                ProcessToolbarAction(e.ToolBarItemName);
            }
            catch (HttpException httpEx)
            {
                ShowAlertBox(Properties.Resources.AlertTypeWarningText, httpEx.Message);
                return;
            }
        
            // Names that match no case, including the "tbNew" ones already handled above, fall
            // through and do nothing.
            switch(e.ToolBarItemName)
            {
                case "tbPreview":
                    ShowPreviewBrowser();
                    break;

                case "tbList":
                    ShowListPane();
                    break;

                case "tbUploadNewItem":
                    // Upload needs a tree folder, because the uploader posts that folder's id as
                    // ParentId.
                    if (SelectedTreeNodeId != 0)
                    {
                        LoadNewFileControls();
                        SNDialog1.DialogType = "file";
                        SNDialog1.HeaderText = Properties.Resources.DialogNewFileHeader;
                        SNDialog1.Width = 320; SNDialog1.Height = 200;
                        SNDialog1.Show();
                    }
                    else
                        ShowAlertBox(Properties.Resources.AlertTypeInformationText, String.Format(Thread.CurrentThread.CurrentUICulture,
                            Properties.Resources.ErrorSelectionRequired, Properties.Resources.ActionNewFileText));
                    break;

                case "tbMove":
                    if (SelectedNodeId != 0)
                    {
                        SNDialogCMD.HeaderText = Properties.Resources.DialogMoveHeader;
                        SNDialogCMD.Width = 500;
                        SNDialogCMD.Height = 400;
                        BtnCopyCMD.Visible = false;
                        BtnMoveCMD.Visible = true;

                        // The dialog tree is refreshed from the root each time the dialog opens;
                        // move and copy use the same script key.
                        Tools.RegisterStartupScript("RefreshDialogCmdTree", String.Format("SN.Controls.Tree.refreshChildNodes('{0}','{1}');", SNTreeCMD.ClientID, Portal.Root.Id), Page);

                        SNDialogCMD.Show();

                        UpdateDialogHeader();
                    }
                    else
                        ShowAlertBox(Properties.Resources.AlertTypeInformationText, String.Format(Thread.CurrentThread.CurrentUICulture,
                            Properties.Resources.ErrorSelectionRequired, Properties.Resources.ActionMoveText));
                    break;

                case "tbCopy":
                    if (SelectedNodeId != 0)
                    {
                        SNDialogCMD.HeaderText = Properties.Resources.DialogCopyHeader;
                        SNDialogCMD.Width = 500;
                        SNDialogCMD.Height = 400;
                        BtnCopyCMD.Visible = true;
                        BtnMoveCMD.Visible = false;

                        Tools.RegisterStartupScript("RefreshDialogCmdTree", String.Format("SN.Controls.Tree.refreshChildNodes('{0}','{1}');", SNTreeCMD.ClientID, Portal.Root.Id), Page);

                        SNDialogCMD.Show();

                        UpdateDialogHeader();
                    }
                    else
                        ShowAlertBox(Properties.Resources.AlertTypeInformationText, String.Format(Thread.CurrentThread.CurrentUICulture,
                            Properties.Resources.ErrorSelectionRequired, Properties.Resources.ActionCopyText));
                    break;

                case "tbDelete":
                    // The confirmation button is first created here. On its postback, OnInit
                    // recreates it so the click reaches BtnConfirmDelete_Click.
                    if (SelectedNodeId != 0)
                    {
                        CreateDeleteControls();
                        SNDialog1.HeaderText = Properties.Resources.DialogDeleteHeader;
                        SNDialog1.Width = 500;
                        SNDialog1.Height = 200;
                        SNDialog1.Show();
                    }
                    else
                        ShowAlertBox(Properties.Resources.AlertTypeInformationText, String.Format(Thread.CurrentThread.CurrentUICulture,
                            Properties.Resources.ErrorSelectionRequired, Properties.Resources.ActionDeleteText));
                    break;
                case "tbActions":
                    ReconfigureToolbar();
                    break;
            }
        }
        #endregion

        #region Dialog Events Handling
        /// <summary>
        /// Click event handler for new content type instance
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void _newContentTypeInstancel_ClickEvent(object sender, ContentTypeEventArgs e)
        {
            // Only the "Save" action installs the type. On failure, the dialog's content is
            // replaced by the error text and the dialog stays open.
            if (e.ActionName == "Save")
            {
                try
                {
                    // save the content type's xml here
                    ZensaVel.PortalEngine.Schema.ContentTypeInstaller.InstallContentType(e.ContentTypeDefinitionXml);
                    
                    SNDialog1.Hide();
                }
                catch (Exception ex)
                {
                    string result = String.Format("The following error has occured during installing your contenttype: {0} {1} {2} ", ex.Message, ex.Source, ex.StackTrace);
                    upDialog.ContentTemplateContainer.Controls.Clear();
                    upDialog.ContentTemplateContainer.Controls.Add(new LiteralControl(result));
                }
            }
        }
        /// <summary>
        /// Update version info
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void verList_VersionListUpdate(object sender, EventArgs e)
        {
            // Raised by the version list after a version is restored.
            UpdateInfoPaneVersion(SelectedNodeId);
        }
        #endregion

        #region SNDialog1 events handler

        /// <summary>
        /// Implements what happens when the 'Copy' button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void BtnCopyCMD_Click(object sender, EventArgs e)
        {
            Node node = null;
            Node target = null;

            try
            {
                // Both nodes are loaded from the hidden ids. A missing one raises an
                // ApplicationException, which is rethrown, so on an async postback the error
                // handler reports its message.
                node = Node.LoadNode(SelectedNodeId);
                target = Node.LoadNode(SelectedTargetNodeId);
                
                if (node == null)
                    throw new ApplicationException("Selected node is not available.");
                if (target == null)
                    throw new ApplicationException("Target path is not available.");

                Node.Copy(node.Path, target.Path);
            }
            catch (ApplicationException)
            {
                throw;
            }

            // The target becomes the selected node, which the copy step of
            // OnLoadCompletePortalExplorer then reloads.
            UpdateSelectedIds(target);

            SNDialogCMD.Hide();
        }

        /// <summary>
        /// Implements what happens when the 'Move' button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void BtnMoveCMD_Click(object sender, EventArgs e)
        {
            Node node = null;
            Node target = null;
            // The old parent id is read before the move, because after the move the node's parent
            // is the target.
            int nodeParentId = 0;
            try
            {
                node = Node.LoadNode(SelectedNodeId);
                if (node == null)
                    throw new ApplicationException("Selected node is not available.");
                nodeParentId = node.Parent != null ? node.Parent.Id : Portal.Root.Id;

                target = Node.LoadNode(SelectedTargetNodeId);

                if (target == null)
                    throw new ApplicationException("Target path is not available.");

                Node.Move(node.Path, target.Path);
            }
            catch (Exception)
            {
                throw;
            }

            // The old parent's tree branch is refreshed and the parent becomes the node and tree
            // selection; the grid selection is cleared.
            SNTreeMain.RefreshChildNodes(nodeParentId);
            SelectedGridNodeId = 0;
            SelectedNodeId = nodeParentId;
            SelectedTreeNodeId = nodeParentId;

            SNDialogCMD.Hide();
              
          }

        /// <summary>
        /// Implements what happens when the 'Confirm Delete' button is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void BtnConfirmDelete_Click(object sender, EventArgs e)
        {
            // The parent id is read before deleting. A failed delete replaces the dialog content
            // with an alert whose OK button closes the dialog.
            var nodeToBeDeleted = Node.LoadNode(SelectedNodeId);
            int nodeParentId = nodeToBeDeleted.Parent.Id;

            try
            {
                ZensaVel.PortalEngine.PortalFileSystem.Node.DeletePhysical(nodeToBeDeleted.Path);
                SNDialog1.Hide();
                DeletedNodeParentId = nodeParentId;
                SelectedGridNodeId = 0;
            }
            catch (Exception ex)
            {
                CreateAlertControl(ex.Message);
            }
        }

        #endregion

        #region Dialog create controls

        /// <summary>
        /// Creates the Alert Control.
        /// </summary>
        private void CreateAlertControl(string message)
        {
            // The dialog content is cleared first, so the alert replaces the delete confirmation.
            // The fixed ID "BtnAlertOk" lets OnInit recreate the button on the next postback, so
            // its click closes the dialog.
            upDialog.ContentTemplateContainer.Controls.Clear();
            Label labelAlert = new Label();
            labelAlert.ID = "LblAlertMessage";
            labelAlert.Text = message;

            Button btnOk = new Button();
            btnOk.ID = "BtnAlertOk";
            btnOk.Text = Properties.Resources.AlertOk;

            btnOk.Click += new EventHandler(btnOk_Click);

            upDialog.ContentTemplateContainer.Controls.Add(labelAlert);
            upDialog.ContentTemplateContainer.Controls.Add(btnOk);
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            SNDialog1.Hide();
        }

        public void _contentView_Init(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Creates the Delete Control.
        /// </summary>
        private void CreateDeleteControls()
        {
            // The question shows the selected node's path. The fixed ID "ConfirmDeleteButton" is
            // what OnInit and IsDeletePostBack look for in the posted control name.
            Label labAreYouSure = new Label();
            labAreYouSure.ID = "ConfirmDeleteText";
            labAreYouSure.Text = string.Format(Properties.Resources.DialogDeleteFeedbackLabel, DataSourceHandler.GetPathById(SelectedNodeId));

            Button btnYes = new Button();
            btnYes.ID = "ConfirmDeleteButton";
            btnYes.Text = Properties.Resources.DialogDeleteSubmit;
            btnYes.Click += new EventHandler(BtnConfirmDelete_Click);

            upDialog.ContentTemplateContainer.Controls.Add(labAreYouSure);
            upDialog.ContentTemplateContainer.Controls.Add(btnYes);
        }

        #endregion

        #region Properties Data Source stuff
        /// <summary>
        /// Gets the content.
        /// </summary>
        /// <value>The content.</value>
        public Content.Content Content
        {
            get { return _content; }
        }

        /// <summary>
        /// Gets the content view.
        /// </summary>
        /// <value>The content view.</value>
        public ContentView ContentView
        {
            get { return _contentView; }
        }

        #endregion

        #region Private Helper Methods
        /// <summary>
        /// Refreshes the child nodes of the given node in the main tree
        /// after the structure of the Portal has changed.
        /// </summary>
        /// <param name="nodeId">Id of the activated node</param>
        protected void ReloadTreeElement(int nodeId)
        {
            // Throws an ApplicationException when the id loads no node. For the root and for any
            // other node, the tree refreshes the children of that id.
            Node activeNode = Node.LoadNode(nodeId);
            if (activeNode == null)
                throw new ApplicationException(
                    String.Format("Tree cannot loads node with {0} id.", nodeId));

            if (activeNode.Name == ZensaVel.PortalEngine.Portal.Root.Name)
            {
                // its the root itself
                SNTreeMain.RefreshChildNodes(activeNode.Id);
            }
            else
                SNTreeMain.RefreshChildNodes(nodeId);
        }

        /// <summary>
        /// The grid needs to be refreshed after the update of node.
        /// It never influce the tree.
        /// </summary>
        /// <param name="nodeId">Id of the folder to be listed</param>
        protected void ReloadGrid(int nodeId)
        {
            // Lists the children of the folder with this id in whichever control GridView returns.
            GridView.LoadItemsInAFolder(nodeId.ToString());
        }

        /// <summary>
        /// Sets the selected row in the grid on page load
        /// </summary>
        /// <param name="node">The node that should be selected</param>
        protected void SelectGridRow(Node node)
        {
            GridView.SetSelectedRow(node.Id);
        }

        /// <summary>
        /// Sets the resources of the UI
        /// </summary>
        private void SetResources()
        {
            // Texts come from the global "PortalExplorer" resource; a missing key leaves null.
            Page.Title = ((HttpContext.GetGlobalResourceObject("PortalExplorer", "PageTitle")) as string);

            BtnCopyCMD.Text = (HttpContext.GetGlobalResourceObject("PortalExplorer", "CopyButtonText") as string);
            BtnMoveCMD.Text = (HttpContext.GetGlobalResourceObject("PortalExplorer", "MoveButtonText") as string);
        }

        /// <summary>
        /// Sets the data binding properties of the main tree
        /// </summary>
        private void SetMainTreeProperties()
        {
            // The tree shows node names and uses node ids as values; the tree postback handlers
            // read these ids after the first colon of the event argument.
            SNTreeMain.DataTextField = "Name";
            SNTreeMain.DataValueField = "Id";
            SNTreeMain.ItemCls = "Cls";
            SNTreeMain.EnableDragAndDrop = false;
        }

        /// <summary>
        /// Loads the list pane for the given node
        /// </summary>
        /// <param name="node"></param>
        private void LoadListPane(Node node)
        {
            // Shows the grid, then rebuilds the version tab for the selected node.
            SetView(node);
            UpdateInfoPaneVersion(SelectedNodeId);
        }

        private void SetView(Node node)
        {
            // Always shows the grid, by passing an empty view path.
            LoadAndAddControl(string.Empty);
        }

        /// <summary>
        /// Shows the grid, or loads the given view control into the list pane, and attaches a presenter to it
        /// </summary>
        /// <param name="viewPath">Path of the view control; empty for the grid</param>
        private void LoadAndAddControl(string viewPath)
        {
            Control viewControl = null;
            AsyncPostBackTrigger trigger;

            // An empty path reuses NodeGridView1 with a new NodeGridPresenter wired to the page's
            // selection and double-click handlers. Either way an async trigger on the control is
            // added to the data sheet panel, so that control's postbacks refresh the data sheet.
            if (string.IsNullOrEmpty(viewPath))
            {
                NodeGridView1.Show = true;
                viewControl = NodeGridView1;

                var gridView = viewControl as INodeGridView;
                _nodeGridPresenter = new NodeGridPresenter(gridView);
                _nodeGridPresenter.SelectionChangeEvent += new EventHandler<NodeGridEventArgs>(HandleSelectionChangeEvent);
                _nodeGridPresenter.DoubleClickEvent += new EventHandler<NodeGridEventArgs>(HandleDoubleClickEvent);
                gridView.AttachPresenter(_nodeGridPresenter);

                trigger = new AsyncPostBackTrigger();
                trigger.ControlID = viewControl.ClientID;
                DataSheetUpdatePanel.Triggers.Add(trigger);
            }
            else
            {
                NodeGridView1.Show = false;
                viewControl = Page.LoadControl(viewPath);

                // The preview control gets the fixed ID "PreviewBrowser", which
                // IsPreviewBrowserPostBack matches. Any other view gets a new GUID each time it is
                // loaded.
                if (viewPath.Contains("PreviewBrowser.ascx"))
                    viewControl.ID = "PreviewBrowser";
                else
                    viewControl.ID = Guid.NewGuid().ToString();

                var view = viewControl as IView;
                _genericPresenter = new Presenter(view);
                view.AttachPresenter(_genericPresenter);

                ListPaneUpdatePanel.ContentTemplateContainer.Controls.Add(viewControl);

                trigger = new AsyncPostBackTrigger();
                trigger.ControlID = viewControl.ClientID;
                DataSheetUpdatePanel.Triggers.Add(trigger);
            }
        }

        /// <summary>
        /// Create a content view of a node.
        /// </summary>
        /// <param name="node">The node to be viewed.</param>
        /// <param name="viewMode">View mode</param>
        private void CreateView(Node node, ViewMode viewMode)
        {
            // Builds the content and a view in the given mode and routes its UserAction to
            // ContentView_UserAction; the view is not added to the page here.
            _content = ZensaVel.PortalEngine.Content.Content.Create(node);
            _contentView = ContentView.Create(_content, this, viewMode);
            _contentView.Init += new EventHandler(_contentView_Init);
            _contentView.UserAction += ContentView_UserAction;
        }

        /// <summary>
        /// Adds the content view (that contains information about the node) to the DataSheetPlaceHolder.
        /// </summary>
        private void AddContentView2DataSheetPlaceHolder()
        {
            // clean up first
            DataSheetPlaceHolder.Controls.Clear();

            DataSheetPlaceHolder.Controls.Add(_contentView);


        }

        /// <summary>
        /// Adds the content view (that contains information about the node) to the Dialog.
        /// </summary>
        private void AddContentView2Dialog()
        {
            // Nothing is added when no view was built.
            if (_contentView != null)
                upDialog.ContentTemplateContainer.Controls.Add(_contentView);
        }

        /// <summary>
        /// Creates a content view for a new content in the dialog.
        /// </summary>
        /// <param name="contentTypeName">The type of the new content.</param>
        private void BuildContentViewDialog(string contentTypeName)
        {
            // The content is created under the tree's selected folder, not under the selected grid
            // row. Any "tbNew" prefix is stripped, so "tbNewFolder" and "Folder" name the same
            // type.
            DialogViewMode = ViewMode.New;

            string path;
            var parentNode = GetSelectedTreeNode();

            _content = ZensaVel.PortalEngine.Content.Content.CreateNew(contentTypeName.Replace("tbNew", string.Empty), parentNode, string.Empty);
            path = GetViewPfsPath("New");
            
            _contentView = ContentView.Create(_content, this, ViewMode.New);
            _contentView.Init += new EventHandler(_contentView_Init);
            _contentView.UserAction += ContentView_UserAction;

            AddContentView2Dialog();
        }

        /// <summary>
        /// Creates a content view of the selected node.
        /// </summary>
        private void BuildInfoPaneDataSheet()
        {
            // An id of 0, or a node that does not load, leaves the data sheet as it is. A node the
            // current user lacks Open permission on clears the data sheet.
            if (SelectedNodeId != 0)
            {
                var node = Node.LoadNode(SelectedNodeId);
                    
                if (node != null)
                {
                    // check for viewing rights
                    if (node.Security.HasPermission(ZensaVel.PortalEngine.User.Current, PermissionType.Open))
                    {
                        CreateView(node, ViewMode.Edit);
                        AddContentView2DataSheetPlaceHolder();
                    }
                     else
                    {
                        // clear datasheet placeholder for not allowed items
                        DataSheetPlaceHolder.Controls.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Dynamically Loads the New Content Type Control (when clicked on the action 'NewContentType')
        /// </summary>
        private void LoadNewContentTypeControls()
        {
            // The fixed ID lets IsNewContentTypeAsyncPostBack recognise the designer's postbacks;
            // InitializeControls then loads it again so its ClickEvent fires.
            var ctrl = this.LoadControl("Controls/NewContentType.ascx") as UserControl;
            var uc = ctrl as NewContentType;

            if (uc != null)
                uc.ClickEvent += new EventHandler<ContentTypeEventArgs>(_newContentTypeInstancel_ClickEvent);

            ctrl.ID = "NewContentTypeUserControl";
            upDialog.ContentTemplateContainer.Controls.Add(ctrl);
        }

        /// <summary>
        /// Dynamically Loads the Controls belonging to 'NewFile' in order to take the Flash upload in use.
        /// </summary>
        private void LoadNewFileControls()
        {
            var uploadCtrl = new Upload();
            uploadCtrl.ID = "uploader";
            // URLs are built from the application's virtual path with exactly one slash between
            // the parts. "/" gives "/Root/...", and "/portal" gives "/portal/Root/...".
            uploadCtrl.FlashUrl = HttpRuntime.AppDomainAppVirtualPath.EndsWith("/") ?
                HttpRuntime.AppDomainAppVirtualPath + "Root/System/Common/js/swfupload_f9.swf" :
                HttpRuntime.AppDomainAppVirtualPath + "/Root/System/Common/js/swfupload_f9.swf";

            uploadCtrl.UploadUrl = HttpRuntime.AppDomainAppVirtualPath.EndsWith("/") ?
                HttpRuntime.AppDomainAppVirtualPath + "Upload/UploadProxy.ashx" :
                HttpRuntime.AppDomainAppVirtualPath + "/Upload/UploadProxy.ashx";

            uploadCtrl.Begin_upload_on_queue = true;
            uploadCtrl.File_queue_limit = 0;

            // The size limit comes from the UploadFileSize app setting, or "8192" when that
            // setting is missing or empty; it is passed on as text.
            string uploadFileSize = ConfigurationManager.AppSettings["UploadFileSize"];

            if (String.IsNullOrEmpty(uploadFileSize))
                uploadFileSize = "8192";

            uploadCtrl.File_size_limit = uploadFileSize;
            uploadCtrl.File_types = "*.*";
            uploadCtrl.File_types_description = "All files";
            uploadCtrl.File_upload_limit = 0;
            // Each upload posts the tree's folder as ParentId and the name of the NewFile action.
            uploadCtrl.Post_params.Add("ParentId", SelectedTreeNodeId.ToString());
            string uploadAction = Enum.GetName(typeof(ZensaVel.PortalEngine.Handlers.UploadHandler.UploadActions),
              ZensaVel.PortalEngine.Handlers.UploadHandler.UploadActions.NewFile);
            uploadCtrl.Post_params.Add("Action", uploadAction);

            Button btnClose = new Button();
            btnClose.ID = "closeUploadDialog";
            btnClose.Text = "Close dialog";
            // The close button works only on the client: it closes the dialog and forces a
            // postback with "ReloadGrid". IsFileUploadPostBack detects that argument, so the
            // folder's list reloads. Returning false stops the button's own postback.
            btnClose.OnClientClick = String.Format("SN.PortalExplorer.closeDialog('{0}');SN.PortalExplorer.forcePostBack('{0}','ReloadGrid');return false;", SNDialog1.ClientID);

            upDialog.ContentTemplateContainer.Controls.Add(uploadCtrl);
            upDialog.ContentTemplateContainer.Controls.Add(btnClose);

            Tools.RegisterStartupScript("FileUploader",
                String.Format("SN.PortalExplorer.addFileUploadCallback('{0}','{1}');",
                uploadCtrl.GetContainerId, 
                SNDialog1.ClientID), Page);
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Selects the given node in the left side tree view
        /// </summary>
        /// <param name="folder"></param>
        private void SelectNodeInTree(Node folder)
        {
            // Selects by the id path from GetIdPath, which is never empty for a loaded node.
            string folderPath = GetIdPath(folder);

            if (folderPath != null && folderPath.Length > 0)
                SNTreeMain.SetSelectedNodeByPath(folderPath);
        }

        private void SelectNodeInTreeById(int nodeId)
        {
            // Does nothing when the id loads no node.
            Node node = Node.LoadNode(nodeId);
            if (node != null)
            {
                string nodeIdPath = GetIdPath(node);

                if (nodeIdPath != null && nodeIdPath.Length > 0)
                    SNTreeMain.SetSelectedNodeByPath(nodeIdPath);
            }

        }

        /// <summary>
        /// Updates the grid based on the given node
        /// </summary>
        /// <param name="node"></param>
        private void UpdateListPane(Node node)
        {
            // A folder lists its own children. Any other node lists its parent's children and has
            // its own row selected. Nothing is listed when GridView is not a NodeGridView.
            Node containerNode = node;
            IFolder nodeIsFolder = node as IFolder;
            if (nodeIsFolder == null)
                containerNode = node.Parent;

            if (GridView != null && GridView is NodeGridView)
            {
                GridView.LoadItemsInAFolder(containerNode.Id.ToString());

                if (nodeIsFolder == null)
                    GridView.SetSelectedRow(node.Id);
            }
        }

        private void UpdateInfoPaneVersion(int id)
        {
            // Rebuilds the version tab and refreshes the data sheet panel.
            BuildInfoPaneVersionTab(id);
            DataSheetUpdatePanel.Update();
        }

        private string GetVersionTitle()
        {
            // The title resource may hold a {0} for the content's name. With no content the raw
            // title is returned, and if formatting fails the raw title is used.
            string title = ((HttpContext.GetGlobalResourceObject("PortalExplorer", "VersionsTitle")) as string);
            string formattedTitle = "";
            if (_content == null) return title;
            try
            {
                formattedTitle = String.Format(title, _content.ContentHandler.Name);
            }
            catch (System.Exception)
            {
                formattedTitle = title;
            }
            return formattedTitle;
        }

        private void BuildInfoPaneVersionTab(int id)
        {

            // The list is reloaded each time with the fixed ID "VersionList1", which
            // IsVersionListPostBack matches, and shows the versions of SelectedNodeId. A restore
            // calls back to refresh it.
            var versionListControl = this.LoadControl("Controls/VersionList.ascx") as UserControl;
            versionListControl.ID = "VersionList1";
            ((VersionList)versionListControl).VersionRestored += this.verList_VersionListUpdate;
            ((VersionList) versionListControl).SelectedNodeId = SelectedNodeId;
            ((VersionList) versionListControl).VersionNodeName = GetVersionTitle();
            VersionUpdatePanel.ContentTemplateContainer.Controls.Clear();
            VersionUpdatePanel.ContentTemplateContainer.Controls.Add(versionListControl);
            VersionUpdatePanel.Update();
        }

        /// <summary>
        /// Updates the path text field with the given node path
        /// </summary>
        /// <param name="path"></param>
        private void UpdateToolbar(string path)
        {
            // Showing a path also hides the wrong-path label; the toolbar panel is refreshed for
            // async postbacks.
            TxtPath.Text = path;
            LblWrongPath.Visible = false;

            UppToolbar.Update();
        }

        /// <summary>
        /// Updates the path textbox of the header parts of the CMD dialog
        /// </summary>
        private void UpdateDialogHeader()
        {
            string dialogPath = DataSourceHandler.GetPathById(SelectedNodeId);
            // An empty path is shown as the text "NULL".
            LblCMDHeader.Text = String.IsNullOrEmpty(dialogPath) ? "NULL" : dialogPath;
            CMDDialogHeaderUpdatePanel.Update();
        }
        /// <summary>
        /// Shows the Folders pane on the client side.
        /// </summary>
        private void ToggleFoldersPane()
        {
            // Script keys include the page's ClientID, so each pane script is registered once per
            // request.
            Tools.RegisterStartupScript("ToggleFoldersPane" + ClientID,
                                String.Format("SN.PortalExplorer.Layout.showFoldersPane();"), Page);
        }

        private void ToggleSearchPane()
        {
            Tools.RegisterStartupScript("ToggleSearchPane" + ClientID,
                                String.Format("SN.PortalExplorer.Layout.showSearchPane('{0}');", GridView.ControlClientID), Page);
        }

        /// <summary>
        /// Switch to square view.
        /// </summary>
        private void ShowPreviewBrowser()
        {
            // The view is kept in session so later tree clicks keep the preview; the script
            // receives the tree folder's id.
            ActiveListPaneView = "preview";

            Tools.RegisterStartupScript("ShowPreviewBrowser" + ClientID,
                String.Format("SN.PortalExplorer.PreviewObject.switchListPaneViews('preview',{0});", SelectedTreeNodeId), Page);
        }

        /// <summary>
        /// Switch to list view.
        /// </summary>
        private void ShowListPane()
        {
            // The script receives the grid's client id and 0.
            ActiveListPaneView = "listview";

            Tools.RegisterStartupScript("ShowListPane" + ClientID,
                    String.Format("SN.PortalExplorer.PreviewObject.switchListPaneViews('{0}', {1});", GridView.ControlClientID, 0), Page);
        }

        /// <summary>
        /// Render client-side script to correct script path. Can not override PreviewObjects conrol, because its base script are defined for other location.
        /// </summary>
        private void RenderFixScript()
        {
            // Keeps the URL path up to and including its last slash, so
            // "/portal/PortalExplorer/Default.aspx" becomes "/portal/PortalExplorer/". The result
            // is JavaScript-encoded before it goes into the script.
            string fixedPath = HttpContext.Current.Request.Url.GetComponents(UriComponents.Path, UriFormat.SafeUnescaped);

            string tmpHerePath = fixedPath.Substring(0, fixedPath.LastIndexOf("/") + 1);
            Tools.RegisterStartupScript("FixClientComponents3", string.Format("SN.PortalExplorer.PreviewObject.set_baseUrl('{0}')", HttpUtility.JavaScriptStringEncode(tmpHerePath)), this.Page);
        }

        
        /// <summary>
        /// Chooses which data source SetDataSource sets; None sets nothing.
        /// </summary>
        public enum SetControlType
        {
            None,
            Grid,
            Tree
        }

        /// <summary>
        /// Set data source for the NodeGridView1 control and the FolderTreeMain control
        /// </summary>
        private void SetDataSource(SetControlType type)
        {
            switch (type)
            {
                case SetControlType.Grid:
                    DataSourceHandler.SetGridDataSource(GridView);
                    break;
                case SetControlType.Tree:
                    DataSourceHandler.SetTreeDataSource(SNTreeMain);
                    break;
            }
        }

        /// <summary>
        /// Shows a Javascript alert box
        /// </summary>
        /// <param name="headerText"></param>
        /// <param name="message"></param>
        private void ShowAlertBox(string headerText, string message)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Apostrophes are removed because the message is placed inside a single-quoted script
            // string. The fixed key "MsgBoxInfo" means a second alert in the same request is not
            // registered again.
            message = message.Replace("'", string.Empty);
            sb.Append(@"Ext.onReady(function() { ");
            sb.Append(@String.Format(CultureInfo.CurrentCulture, @"Ext.Msg.alert('{0}', '{1}');", headerText, message));
            sb.Append("});");

            // show the message box
            ScriptManager.RegisterClientScriptBlock(this.Page,
                                     typeof(Page),
                                     "MsgBoxInfo",
                                     sb.ToString(),
                                     true);
        }
        /// <summary>
        /// Renders the security settings of the selected node.
        /// </summary>
        private void DisplaySecurityInfo()
        {
            // The settings control gets the fixed ID "SecuritySettingsControl", which
            // IsSecurityPostBack matches, and replaces whatever the security panel held.
            var securityCtrl = this.LoadControl("Security/SecuritySettings.ascx") as UserControl;
            ((ZensaVel.PortalEngine.PortalEngineWeb.Security.SecuritySettings)securityCtrl).SelectedNodeId = SelectedNodeId; 
            ((ZensaVel.PortalEngine.PortalEngineWeb.Security.SecuritySettings) securityCtrl).SecurityNodeName = GetSecurityTitle();
            securityCtrl.ID = "SecuritySettingsControl";
            SecurityUpdatePanel.ContentTemplateContainer.Controls.Clear();
            SecurityUpdatePanel.ContentTemplateContainer.Controls.Add(securityCtrl);
            SecurityUpdatePanel.Update();
        }

        private string GetSecurityTitle()
        {
            // Same formatting and fallbacks as GetVersionTitle, using the security title resource.
            string title = ((HttpContext.GetGlobalResourceObject("PortalExplorer", "SecurityTitle")) as string);
            string formattedTitle = "";
            if (_content == null) return title;
            try
            {
                formattedTitle = String.Format(title, _content.ContentHandler.Name);
            }
            catch (System.Exception)
            {
                formattedTitle = title;
            }
            return formattedTitle;
        }
        #endregion
        #region Search functions
        private void Search()
        {
            // The full-text box becomes one search expression. The grid loads by the query's XML
            // when it is a NodeGridView, and the node and grid selections are cleared either way.
            NodeQuery query = new NodeQuery();
            query.Add(new SearchExpression(txtFullTextSearch.Text));

            if (GridView != null && GridView is NodeGridView)
            {
                GridView.LoadItemsByQuery(query.ToXml());
            }
            SelectedGridNodeId = 0;
            SelectedNodeId = 0;
        }
        #endregion

        #region View helper methods

        private INodeGridView GridView
        {
            get
            {
                // A control placed in ListPanePlaceHolder takes precedence; if it is not an
                // INodeGridView, the result is null.
                if (ListPanePlaceHolder.Controls.Count != 0)
                    return ListPanePlaceHolder.Controls[0] as INodeGridView;
                else
                    return NodeGridView1;
            }
        }
        #endregion

        private void ReconfigureToolbar()
        {
            // In the template, {0} takes the Actions menu items and {1} the toolbar id; doubled
            // braces are literal braces for String.Format.
            string tpl = @"[
                {{ id: 'tbUploadNewItem${1}', iconCls: 'snIconSmallNew_File', text: 'Upload new file', handler: $find('{1}')._onClick}},
                new Ext.Toolbar.Separator(),
                {{ id: 'tbSearch${1}', iconCls: 'snIconSmall_Search', text: 'Search', toggleGroup: 'SearchAndFolders', toggleHandler: $find('{1}')._onClick, enableToggle: true }},
                {{ id: 'tbFolders${1}', iconCls: 'snIconSmall_Folders', text: 'Folders', toggleGroup: 'SearchAndFolders', toggleHandler: $find('{1}')._onClick, enableToggle: true, pressed: true }},
                new Ext.Toolbar.Separator(),
                {{ id: 'tbMove${1}', iconCls: 'snIconSmall_Move', text: 'Move', handler: $find('{1}')._onClick }},
                {{ id: 'tbCopy${1}', iconCls: 'snIconSmall_Copy', text: 'Copy', handler: $find('{1}')._onClick }},
                {{ id: 'tbDelete${1}', iconCls: 'snIconSmall_Delete', text: 'Delete', handler: $find('{1}')._onClick }},
                {{ id: 'tbActions${1}', iconCls: 'snIconSmall_Actions', text: 'Actions', menu: {{items: {0} }}, handler: $find('{1}')._onClick }},
                {{ id: 'tbViews${1}', iconCls: 'snIconSmall_Views', text: 'Views', menu: [{{ id: 'tbList', iconCls: 'snIconSmall_ViewsList', text: 'List', handler: $find('{1}')._onClick }} , {{ id: 'tbPreview', iconCls: 'snIconSmall_ViewsPreview', text: 'Preview', handler: $find('{1}')._onClick }} ] }}
                ]";
            var sb = new StringBuilder();
            var contentTypeNames = ZensaVel.PortalEngine.Content.Content.GetContentTypeNames();

            sb.Append("[");
            
            foreach (var contentTypeName in contentTypeNames)
            {
                // Every content type except GenericContent and MasterPage gets a "New" item whose
                // id is "tbNew", the type name, "$" and the toolbar id. ProcessToolbarAction acts
                // on that "tbNew" prefix.
                if (contentTypeName != "GenericContent" && contentTypeName != "MasterPage")
                {
                    var iconClass = "snIconSmall snIconSmallNew_" + Schema.ContentType.GetByName(contentTypeName).Icon;
                    sb.Append("{");
                    sb.Append(String.Format(" id: 'tbNew{0}${2}', iconCls: '{3}', text: '{1}', handler: $find('{2}')._onClick", contentTypeName, "New " + contentTypeName, Toolbar1.ID, iconClass));

                    sb.Append("}");
                    sb.Append(",");
                }
            }
            // Drops the trailing comma after the last item before the array is closed.
            sb.Remove(sb.Length-1, 1);
            sb.Append("]");
            Toolbar1.Reconfigure(String.Format(tpl, sb.ToString(), Toolbar1.ID));
        }
    }
}
