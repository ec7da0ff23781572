/*
 * Wraps an SNGrid control so it can act as the INodeGridView that a NodeGridPresenter drives.
 * Properties and load methods pass straight through to SNGridMain2. The grid's selection and row
 * double-click events go to the presenter given by AttachPresenter, which must be attached before
 * those events fire. On each load the grid gets a column model built from a template whose headers
 * come from localized resources. LoadItemsInAFolderJS emits script that hands the same model to a
 * notifyGrid function in the parent window.
 */
namespace ZensaVel.PortalEngine.PortalEngineWeb.Views
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Xml;
    using Properties;
    using PortalExplorer.Presenters;
    using PortalExplorer.Presenters.ViewInterfaces;
    using ZensaVel.PortalEngine.UI.Controls;
    
	public class NodeGridView : System.Web.UI.UserControl, INodeGridView
    {
        #region -------- Member variables ---------------

        /// <summary>
        /// Grid control from the markup; every interface member forwards to it.
        /// </summary>
        protected SNGrid SNGridMain2;
        /// <summary>
        /// Cached visibility flag; starts true and changes only through the Show setter.
        /// </summary>
        private bool _show = true;
        /// <summary>
        /// Null until AttachPresenter runs; both grid event handlers dereference it.
        /// </summary>
        private NodeGridPresenter _presenter;
        
        // A string constant that defines the meta data for the grid columns. 
        // This schema is sent by the server side code and each time the model 
        // changes, it should be reentered here.
        // It is a JSON conforming data structure, which has a collection of column model.
        // Check your JSON at www.jsonlint.com 
        private static string COLUMN_MODEL = @"[
				{{header: '{0}', width: 30, dataIndex: 'ID', sortable: true, hidden: true}},
                {{header: '{1}', width: 180, dataIndex: 'Name', sortable: true, hidden: true}},
                {{header: '{2}', width: 80, dataIndex: 'Size', sortable: true, hidden: true, renderer: SN.Controls.Grid.renderFileSize}},
                {{header: '{3}', width: 10, dataIndex: 'NodeType', sortable: true, hidden: true}},
                {{header: '{4}', width: 180, dataIndex: 'IconAndName', sortable: true, renderer:  SN.Controls.Grid.renderIconAndName}},
                {{header: '{5}', width: 100, dataIndex: 'CreationDate', sortable: true, hidden: true}}, 
                {{header: '{6}', width: 80, dataIndex: 'CreatedBy', sortable: true, hidden: true}},
                {{header: '{7}', width: 100, dataIndex: 'ModifyDate', sortable: true}},                
                {{header: '{8}', width: 80, dataIndex: 'ModifiedBy', sortable: true}},
                {{header: '{9}', width: 25, dataIndex: 'UrlPath', sortable: false, renderer: SN.Controls.Grid.renderDownloadLink}},
                {{header: '{10}', width: 120, dataIndex: 'LockedBy', sortable: true, renderer: SN.Controls.Grid.renderLockedBy}},
                {{header: 'Index', width: 80, dataIndex: 'Index', sortable: true, hidden: true}}
            ]";
        
        private static string ColumnModel
        {
            get
            {
                // Doubled braces in the template are literal braces for string.Format.
                // Placeholders 0 to 10 take the eleven localized headers in order, while the
                // twelfth column's header, Index, is fixed text.
                string s = string.Format(
                    CultureInfo.CurrentCulture,
                    COLUMN_MODEL, 
                    Resources.GridColumnID, 
                    Resources.GridColumnName,
                    Resources.GridColumnSize,
                    Resources.GridColumnNodeType,
                    Resources.GridColumnIconAndName,
                    Resources.GridColumnCreationDate,
                    Resources.GridColumnCreatedBy,
                    Resources.GridColumnModifyDate,
                    Resources.GridColumnModifiedBy, 
                    Resources.GridColumnUrlPath, 
                    Resources.GridColumnLockedBy);

                // Clean the column model string in order to avoid javascript exceptions
                string clean = s.Replace("\n", string.Empty).Replace("\t", string.Empty).Replace("\r", string.Empty);

                // Only line breaks and tabs are removed, so the model becomes one line that can be
                // placed into script; spaces stay.
                return clean;
            }
        }

        #endregion

        /// <summary>
        /// Same value as ControlClientID: the client-side ID of the inner grid.
        /// </summary>
        public string GridId
        {
            get { return SNGridMain2.ClientID; }
        }
        
        #region -------- Data retrieve and event handlers ---------------------

        /// <summary>
        /// Sets NodeGridViewIsShow to true in view state on every init, whatever Show holds.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Initialize the view state
            ViewState["NodeGridViewIsShow"] = true;
			
            // Call the parents method
            base.OnInit(e);
        }

        /// <summary>
        /// Handles the Load event of the Page control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        /// <remarks>
        /// Sets the column model and the default sorting of the grid.
        /// </remarks>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The model is assigned on every load, postbacks included, and the default sort column
            // and direction are set to empty strings.
            SNGridMain2.ColumnModel = ColumnModel;
            SNGridMain2.DefaultSortColumn = string.Empty;
            SNGridMain2.DefaultSortColumnDirection = string.Empty;
        }

        protected void SNGridMain2_OnSelectionChange(object sender, SNGridEventArgs e)
        {
            // A null event argument throws before the presenter is reached; otherwise the selected
            // row's Id goes to the presenter. ContentPicker, for one, subscribes to the
            // presenter's SelectionChangeEvent and DoubleClickEvent.
            if (e == null) throw new ArgumentNullException("e");

            _presenter.SelectionChange(e.Id);
        }

        protected void SNGridMain2_OnRowDblClick(object sender, SNGridEventArgs e)
        {
            if (e == null)
            {
                throw new ArgumentNullException("e");
            }

            // Same path as a selection, ending in the presenter's DoubleClick.
            _presenter.DoubleClick(e.Id);
        }
        
        #endregion

        #region ------------- INodeGridView implementation ---------------

        public bool Show
        {
            // Returns the cached flag; it does not ask the grid.
            get { return _show; }

            set
            {
                if (value)
                    SNGridMain2.Show();
                else
                    SNGridMain2.Hide();

                // Stored only after the grid has been shown or hidden.
                _show = value;
            }
        }

        public string ParentNodeId
        {
            get
            {
                return SNGridMain2.ParentNodeId;
            }

            set
            {
                SNGridMain2.ParentNodeId = value;
            }
        }

        public string SelectedNode
        {
            get { return SNGridMain2.SelectedNode; }
            set { SNGridMain2.SelectedNode = value; }
        }

        /// <summary>
        /// ContentPicker passes a node Id as a string here to open that folder.
        /// </summary>
        public void LoadItemsInAFolder(string nodeId)
        {
            SNGridMain2.LoadItemsInAFolder(nodeId);            
        }

        public void LoadItemsByQuery(string query)
        {
            SNGridMain2.LoadItemsByQuery(query);
        }
        
        /// <summary>
        /// Only stores the reference; a later call replaces an earlier presenter.
        /// </summary>
        public void AttachPresenter(NodeGridPresenter presenter)
        {
            _presenter = presenter;
        }

        public XmlDocument DataSource
        {
            set { SNGridMain2.DataSource = value; }
            get { return SNGridMain2.DataSource; }
        }

        public void SetSelectedRow(int nodeId)
        {
            SNGridMain2.SetSelectedRow(nodeId);            
        }
        
        /// <summary>
        /// JavsScript version of the LoadItemsInAFolder method. Loads the data
        /// that is needed for the viewstate grid control.
        /// </summary>
        /// <param name="nodeId">The unique identifier of the node.</param>
        /// <returns>The javascript string.</returns>
        public string LoadItemsInAFolderJS(string nodeId)
        {
            // The script registers ajaxNotifyGrid with the Sys.Application load event and removes
            // it at the end of its first run, so it acts once. It calls parent.notifyGrid only
            // when the parent window defines notifyGrid.
            StringBuilder sb = new StringBuilder();

            sb.Append(" Sys.Application.add_load(ajaxNotifyGrid); ");
            
            sb.Append("  function ajaxNotifyGrid() { ");

            sb.Append(" if (window.parent.notifyGrid) { ");
            // The grid's client ID is written without quotes, so the script passes it as a
            // JavaScript identifier. The node Id and Default.aspx are quoted strings, and the
            // one-line column model goes in as an array literal.
            sb.Append(string.Format(
                          CultureInfo.InvariantCulture,
                          " parent.notifyGrid({0}, '{1}', '{2}', {3}); ", 
                          SNGridMain2.ClientID, 
                          nodeId, 
                          "Default.aspx",
                          ColumnModel));
            sb.Append(" } ");

            sb.Append(" Sys.Application.remove_load(ajaxNotifyGrid); ");
            sb.Append(" } ");

            return sb.ToString();
        }

        public string ControlClientID
        {
            get { return SNGridMain2.ClientID; }
        }


        #endregion
    }
}
