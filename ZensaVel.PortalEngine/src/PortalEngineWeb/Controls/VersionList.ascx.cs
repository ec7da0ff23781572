/*
 * Lists a node's stored versions in a table with Restore and View link buttons, for the node given
 * by SelectedNodeId. OnInit builds the table on every request. The dynamically created buttons
 * therefore exist again, with the same IDs, before postback events are dispatched, and their Click
 * handlers can fire. Each button's ID carries a version after a fixed prefix. The handlers strip
 * the prefix and pass the text to Restore or View, which load the node at that version again.
 * Restore saves it and raises VersionRestored; View shows the version's field values in a
 * client-side alert.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using ZensaVel.PortalEngine.PortalFileSystem;
using System.Web.UI.WebControls;

namespace ZensaVel.PortalEngine.PortalEngineWeb.Controls
{
    public class VersionList : System.Web.UI.UserControl
    {
        protected PlaceHolder VersionPlaceHolder;
        /// <summary>
        /// Created anew by CreateTable on each BuildTable call and added to VersionPlaceHolder
        /// before its data rows are filled.
        /// </summary>
        private Table _table;
        /// <summary>
        /// The prefix lengths are used to cut the version back out of a clicked button's ID, so an
        /// ID built with one prefix must be parsed with that same prefix.
        /// </summary>
        private static readonly string BTN_RESTORE_PREFIX = "btnRestore_";
        private static readonly string BTN_VIEW_PREFIX = "btnView_";
        /// <summary>
        /// Must be above zero by the time OnInit runs, or no list and no buttons are built at all.
        /// </summary>
        public int SelectedNodeId { get; set; }
        public string VersionNodeName { get; set; }
        public event VersionRestored VersionRestored;
        
        #region -------- Event handlers ----------------------

        protected override void OnInit(EventArgs e)
        {
            if (SelectedNodeId > 0)
                BuildTable();

            base.OnInit(e);
        }

        protected void btnRestore_Click(object sender, EventArgs e)
        {
            // Example: a button whose ID is "btnRestore_" followed by a version text loses its
            // first 11 characters, leaving just that text for VersionNumber.Parse in Restore.
            string ver = (sender as LinkButton).ID.Substring(BTN_RESTORE_PREFIX.Length);
            Restore(ver);
        }

        protected void btnView_Click(object sender, EventArgs e)
        {
            string ver = (sender as LinkButton).ID.Substring(BTN_VIEW_PREFIX.Length);
            View(ver);
        }
        
        #endregion
        
        #region ----------- Action Methods -------------------

        private void BuildTable()
        {
            List<VersionNumber> versionList = Node.GetVersionNumbers(SelectedNodeId);

            // With zero or one version, the NoVersions text from the PortalExplorer global
            // resources is shown instead of a table.
            if (versionList.Count > 1 )
            {
                CreateTable();
                _table.Rows.Clear();
                _table.Rows.Add(CreateHeader());
                // The table is put into the placeholder before BuildRows fills it; rows added
                // afterwards still render because the same Table object is held.
                VersionPlaceHolder.Controls.Add(_table);
                BuildRows(versionList);
            }
            else
                VersionPlaceHolder.Controls.Add(new LiteralControl(HttpContext.GetGlobalResourceObject("PortalExplorer", "NoVersions") as string));

        }

        private void CreateTable()
        {
            _table = new Table();
            _table.CellPadding = 2;
            _table.CellSpacing = 2;
            _table.ID = "VersionEntryList";
        }

        private TableCell CreateNewTableCell()
        {
            return new TableCell();
        }

        private TableHeaderRow CreateHeader()
        {
            TableHeaderRow headerRow = new TableHeaderRow();
            headerRow.TableSection = TableRowSection.TableHeader;

            TableHeaderCell cell = new TableHeaderCell();
            cell.Text = "Version";
            cell.Font.Bold = true;
            cell.Width = new Unit(150);
            headerRow.Cells.Add(cell);

            cell = new TableHeaderCell();
            cell.Text = "Modification date";
            cell.Font.Bold = true;
            cell.Width = new Unit(150);
            headerRow.Cells.Add(cell);

            cell = new TableHeaderCell();
            cell.Text = "Modified by";
            cell.Font.Bold = true;
            cell.Width = new Unit(150);
            headerRow.Cells.Add(cell);

            cell = new TableHeaderCell();
            cell.Text = "Actions";
            cell.HorizontalAlign = HorizontalAlign.Right;            
            cell.Font.Bold = true;
            cell.Width = new Unit(150);
            headerRow.Cells.Add(cell);

            return headerRow;
        }

        private void BuildRows(List<VersionNumber> versionList)
        {
            TableRow tableRow;
            TableCell cell;

            int count = 0;

            foreach (VersionNumber ver in versionList)
            {
                // A version whose node fails to load gets no row and does not advance count.
                Node node = Node.LoadNode(SelectedNodeId, ver);
                if (node != null)
                {
                    count++;
                    tableRow = new TableRow();
                    cell = CreateNewTableCell();
                    Label lbl = new Label();
                    lbl.Text = ver.VersionString;
                    cell.Controls.Add(lbl);
                    tableRow.Cells.Add(cell);

                    cell = CreateNewTableCell();
                    Label mDate = new Label();
                    mDate.Text = node.ModificationDate.ToShortDateString() + " " + node.ModificationDate.ToLongTimeString();
                    cell.Controls.Add(mDate);
                    tableRow.Cells.Add(cell);

                    cell = CreateNewTableCell();
                    Label mBy = new Label();
                    mBy.Text = node.ModifiedBy.Name;
                    cell.Controls.Add(mBy);
                    tableRow.Cells.Add(cell);

                    // Example: with 3 versions that all load, count is 1 and 2 on the first two
                    // rows, so they get Restore, and 3 on the last, which does not. If one version
                    // fails to load, count never reaches 3, and every shown row gets Restore.
                    cell = CreateNewTableCell();
                    cell.HorizontalAlign = HorizontalAlign.Right;
                    // Skip version restore for the last item of the list
                    if (versionList.Count > count)
                    {
                        LinkButton btnRestore = new LinkButton();
                        btnRestore.Click += new EventHandler(btnRestore_Click);
                        btnRestore.Text = "Restore";
                        btnRestore.ID = BTN_RESTORE_PREFIX + ver;
                        cell.Controls.Add(btnRestore);
                        Label lblAux = new Label();
                        // A space keeps the Restore and View links apart.
                        lblAux.Text = " ";
                        cell.Controls.Add(lblAux);
                    }

                    LinkButton btnView = new LinkButton();
                    btnView.Click += new EventHandler(btnView_Click);
                    btnView.Text = "View";
                    btnView.ID = BTN_VIEW_PREFIX + ver;
                    cell.Controls.Add(btnView);

                    tableRow.Cells.Add(cell);

                    _table.Rows.Add(tableRow);
                }
            }

        }

        /// <summary>
        /// Loads the node at the chosen version and passes it to Node.Save, then notifies
        /// VersionRestored subscribers with null sender and arguments. If that version does not
        /// load, nothing is saved and no event is raised.
        /// </summary>
        private void Restore(string ver)
        {
            // Load the current node with the version
            Node node = Node.LoadNode(SelectedNodeId, VersionNumber.Parse(ver));

            if (node != null)
            {
                // Save the version and update the database
                node.Save();

                // Raise event
                if (VersionRestored != null)
                    VersionRestored(null, null);
            }
        }

        /// <summary>
        /// Shows the field values of that version in a message box; the list itself is built
        /// anew after every postback.
        /// </summary>
        private void View(string ver)
        {
            Node node = Node.LoadNode(SelectedNodeId, VersionNumber.Parse(ver));
            if (node == null)
                return;

            // Each field becomes one "Name: value" line; a null value gives an empty string
            // through Convert.ToString.
            var text = new System.Text.StringBuilder();
            foreach (ZensaVel.PortalEngine.Content.Field field in ZensaVel.PortalEngine.Content.Content.Create(node).Fields)
                text.Append(field.Name).Append(": ").Append(Convert.ToString(field.Value)).Append('\n');
            // JavaScriptStringEncode escapes quotes and line breaks so the text fits inside the
            // single-quoted string of the Ext.Msg.alert call, which is registered under the key
            // VersionView.
            UI.Tools.RegisterStartupScript("VersionView", string.Format("Ext.Msg.alert('Version {0}', '{1}');",
                node.Version.VersionString, HttpUtility.JavaScriptStringEncode(text.ToString())), Page);
        }
        #endregion

    }
}
