/*
 * Shows the permission entries of one node as a table and lets the user open, edit and save one
 * entry, break inheritance from another node, or open NewSecuritySettings to add entries. All rows
 * and buttons are built in code, so OnInit rebuilds the whole table on every request. It then
 * reads the ScriptManager's posted value, which names the control behind a partial postback, to
 * decide which extra rows and which child control to recreate before click handlers run. Each
 * view/edit button ID encodes the row index, mode, defined-on node id and principal id, and that
 * ID and the row index are kept in session so the save postback can find the entry again.
 */
namespace ZensaVel.PortalEngine.PortalEngineWeb.Security
{
    using System;
    using System.Collections.Generic;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using ZensaVel.PortalEngine.PortalFileSystem;
    using ZensaVel.PortalEngine.PortalFileSystem.Security;
    using ZensaVel.PortalEngine.PortalFileSystem.Schema;
    using ZensaVel.PortalEngine.PortalFileSystem.Search;
    using ZensaVel.PortalEngine.UI.PortalExplorer;

    public class SecuritySettings : UserControl
    {
        /// <summary>
        /// BuildSecurityTable replaces this with a new table each time, so rows such as the details
        /// row must be added after that call within the same request.
        /// </summary>
        private Table SecurityTable;
        protected PlaceHolder SecurityPlaceHolder;
        protected PlaceHolder NewSecurityPlaceHolder;
        protected HtmlGenericControl SecuritySettingsFooter;

        public int SelectedNodeId { get; set; }
        public string SecurityNodeName { get; set; }

        /// <summary>
        /// Keeps the ID of the last view/edit button clicked, in the form
        /// row_mode_definedOn_principal, across postbacks; btnSave_Click and the session helpers
        /// split it to find the entry being saved.
        /// </summary>
        public string CommandButtonID
        {
            get
            {
                return Session["SecurityCommandButtonID"] as string;
            }
            set
            {
                Session["SecurityCommandButtonID"] = value;
            }
        }

        /// <summary>
        /// Shares its session key with NewSecuritySettings.SelectedRowIndex. It holds the table
        /// index of the entry row whose details row sits directly below it, at SelectedRowIndex +
        /// 1.
        /// </summary>
        public int SelectedRowIndex
        {
            get
            {
                return Common.SafeInt(Session["SecuritySelectedRowIIndex"]);
            }
            set
            {
                Session["SecuritySelectedRowIIndex"] = value;
            }
        }

        /// <summary>
        /// Nothing is built when SelectedNodeId is 0, when the node cannot be loaded, or when the
        /// current user lacks SeePermissions; the placeholders then stay empty.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            // Select the node corresponding to the selected node id
            if (SelectedNodeId != 0)
            {
                var node = Node.LoadNode(SelectedNodeId);
                if (null != node)
                {
                    // Verify the current user's permissions
                    if (node.Security.HasPermission(User.Current, PermissionType.SeePermissions))
                    {
                        BuildSecurityTable(node);

                        // This is the ScriptManager's posted field, which carries the unique ID of
                        // the control that started a partial postback. When the field is absent,
                        // request is null, and neither the child control nor the add-setting row
                        // is created.
                        string request = Request[ScriptManager.GetCurrent(Page).ID];
                        if (request != null)
                        {
                            // Postbacks from inside the child control, or from the link that opens
                            // it, recreate NewSecuritySettings so its own controls and events work
                            // again; in that case the add-setting row is not added.
                            if (request.Contains("NewSecuritySettingsUC") || request.Contains("NewSecurityEntryButton"))
                            {
                                LoadNewSecuritySettings();
                            }
                            else
                            { // Rerender the new security settings button
                                AddNewSecuritySettingButton();
                            }
                        }

                        // Requests whose trigger ID includes this control's ID and comes from a
                        // view/edit button or the save button also recreate the details row, so
                        // its entry controls are back in the tree before their posted values and
                        // the click handler are processed.
                        if (request != null && request.Contains(ID) && (request.Contains("_View_") || request.Contains("_Edit_") || request.Contains("BtnSecuritySave")))
                        {
                            CreatePermissionList(request);
                        }

                        // The table is placed only after all its rows, including any details row,
                        // are in place.
                        SecurityPlaceHolder.Controls.Add(SecurityTable);

                        // Rerender the save button
                        AddSecuritySaveButton();
                    }
                }
            }

            base.OnInit(e);
        }

        /// <summary>
        /// Saves the values of the security groups
        /// </summary>
        /// <declaration>protected void btnSave_Click(object sender, EventArgs e)</declaration>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            // CommandButtonID was stored when an Edit button was clicked; for "3_Edit_12_45", part
            // [2] is defined-on node 12 and part [3] is principal 45.
            int definedOnNodeId = Convert.ToInt32(CommandButtonID.Split("_".ToCharArray())[2]);
            int principalId = Convert.ToInt32(CommandButtonID.Split("_".ToCharArray())[3]);
            SecurityEntry entry = GetActualEntry(definedOnNodeId, principalId);
            // Slot i maps to permission type id i + 1, the same mapping AddGroupControls used to
            // create the controls, so each control is found by the type name plus "_settings".
            for (int i = 0; i < entry.PermissionValues.Length; i++)
            {
                PermissionType pt = PermissionType.GetById((i + 1));
                if (pt != null)
                {
                    SecurityEntryControl newSetting = SecurityPlaceHolder.FindControl(pt.Name + "_settings") as SecurityEntryControl;
                    // Only changed values are written, and only for user or group principals; the
                    // principal is reloaded from part [3] of CommandButtonID.
                    if (newSetting.SelectedEntryValue != newSetting.OriginalSelectedEntryValue)
                    {
                        Node node = Node.LoadNode(SelectedNodeId);
                        Node principal = Node.LoadNode(Common.SafeInt(CommandButtonID.Split("_".ToCharArray())[3]));
                        if (principal is User)
                        {
                            node.Security.SetPermission(principal as IUser, pt, newSetting.SelectedEntryValue);
                        }
                        else if (principal is Group)
                        {
                            node.Security.SetPermission(principal as IGroup, pt, newSetting.SelectedEntryValue);
                        }
                    }
                }
            }

            (SecurityPlaceHolder.FindControl(CommandButtonID) as LinkButton).Text = "Edit";
            // OnInit inserted the details row at SelectedRowIndex + 1 for this save request. It is
            // removed here, and then the table is rebuilt from the saved node data, which replaces
            // the table in the placeholder.
            SecurityTable.Rows.RemoveAt(SelectedRowIndex + 1);
            RebuildSecurityTable();
        }

        /// <declaration>protected void NewPermissionLinkButton_Click(object sender, EventArgs e)</declaration>
        protected void NewPermissionLinkButton_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Switches a view/edit button between its label and "Close details". Opening needs no row
        /// work because OnInit already inserted the details row for this request; closing removes
        /// that row at SelectedRowIndex + 1.
        /// </summary>
        protected void ViewPermissions_Click(object sender, EventArgs e)
        {
            LinkButton lb = sender as LinkButton;
            if (lb.Text == "View" || lb.Text == "Edit")
            {
                lb.Text = "Close details";
            }
            else
            {
                // The button ID contains its mode segment, so Edit buttons go back to "Edit" and
                // View buttons to "View".
                if (lb.ID.Contains("Edit")) lb.Text = "Edit";
                else lb.Text = "View";

                SecurityTable.Rows.RemoveAt(SelectedRowIndex + 1);
            }
        }

        /// <summary>
        /// The button's ID is the defined-on node id set in BuildRows, so an ID of "12" breaks
        /// inheritance from node 12 on the selected node. The table is not rebuilt here.
        /// </summary>
        protected void BreakInheritanceButton_Click(object sender, EventArgs e)
        {
            int definedOnNodeId = Convert.ToInt32((sender as LinkButton).ID);

            Node node = Node.LoadNode(SelectedNodeId);
            node.Security.BreakInheritance(definedOnNodeId);
        }

        protected void lbNew_Click(object sender, EventArgs e)
        {
            LoadNewSecuritySettings();
        }

        #region Create and build table

        private void CreateSecurityTable()
        {
            SecurityTable = new Table();
            SecurityTable.ID = "SecurityEntryList";
        }

        private TableCell CreateNewTableCell()
        {
            return new TableCell();
        }

        /// <summary>
        /// Builds four header cells, each 150 pixels wide, in the same order in which BuildRows
        /// fills the data cells.
        /// </summary>
        private TableHeaderRow CreateHeader()
        {
            TableHeaderRow headerRow = new TableHeaderRow();
            headerRow.TableSection = TableRowSection.TableHeader;

            // Add cells
            TableHeaderCell cell = new TableHeaderCell
            {
                Text = "Group/User",
                Font = { Bold = true },
                Width = new System.Web.UI.WebControls.Unit(150)
            };
            headerRow.Cells.Add(cell);

            cell = new TableHeaderCell
            {
                Text = "Inherited from",
                Font = { Bold = true },
                Width = new System.Web.UI.WebControls.Unit(150)
            };
            headerRow.Cells.Add(cell);

            cell = new TableHeaderCell
            {
                Text = "Break inheritance",
                Font = { Bold = true },
                Width = new System.Web.UI.WebControls.Unit(150)
            };
            headerRow.Cells.Add(cell);

            cell = new TableHeaderCell
            {
                Text = "View / edit",
                Font = { Bold = true },
                Width = new System.Web.UI.WebControls.Unit(150)
            };
            headerRow.Cells.Add(cell);

            // Return row
            return headerRow;
        }

        /// <summary>
        /// Adds one row per entry with four cells: principal, source path, break-inheritance
        /// control and view/edit button. Entries must already be sorted by DefinedOnNodeId, because
        /// prevDefinedOn compares each entry only with the one before it. An empty list adds no
        /// rows.
        /// </summary>
        private void BuildRows(List<SecurityEntry> entries)
        {
            if (entries.Count > 0)
            {
                TableRow tRow;
                TableCell tCell;

                int prevDefinedOn = 0;
                int buttonCounter = 0;

                foreach (SecurityEntry entry in entries)
                {
                    tRow = new TableRow();
                    tCell = CreateNewTableCell();

                    // Group or user column
                    Node curNode = Node.LoadNode(entry.PrincipalId);
                    // A user shows as "Full Name (login)", or just the login name when FullName is
                    // empty; a group shows its name; any other principal type leaves the cell
                    // empty.
                    if (curNode is User)
                    {
                        string displayName = (curNode as User).FullName;
                        string userName = curNode.Name;

                        if (string.IsNullOrEmpty(displayName))
                        {
                            tCell.Text = userName;
                        }
                        else
                        {
                            tCell.Text = displayName + " (" + userName + ")";
                        }
                    }
                    else if (curNode is Group)
                    {
                        tCell.Text = curNode.Name;
                    }
                    tRow.Cells.Add(tCell);

                    // Inherited from column
                    tCell = CreateNewTableCell();
                    Node definedOnNode = Node.LoadNode(entry.DefinedOnNodeId);
                    string definedOnNodePath = definedOnNode.Path;
                    Node currentNode = Node.LoadNode(SelectedNodeId);
                    // The path is shown only for entries that come from another node; entries
                    // defined on the selected node leave the cell blank.
                    if (!definedOnNodePath.Equals(currentNode.Path))
                        tCell.Text = definedOnNodePath;

                    tRow.Cells.Add(tCell);

                    // Break inheritance column
                    tCell = CreateNewTableCell();
                    // The cell is blank for entries on the selected node. The first entry from
                    // each other node gets a "break" link, and later entries from that same node
                    // get "|". For defined-on ids 5, 5, 9 the cells read break, |, break.
                    if (SelectedNodeId == entry.DefinedOnNodeId)
                    {
                        tCell.Text = string.Empty;
                    }
                    else
                    {
                        if (entry.DefinedOnNodeId == prevDefinedOn)
                        {
                            tCell.Text = "|";
                        }
                        else
                        {
                            LinkButton lb = new LinkButton
                                                {
                                                    Text = "break",
                                                    ID = string.Empty + entry.DefinedOnNodeId
                                                };
                            lb.Click += BreakInheritanceButton_Click;
                            tCell.Controls.Add(lb);
                        }
                    }

                    prevDefinedOn = entry.DefinedOnNodeId;
                    tRow.Cells.Add(tCell);

                    // View / Edit permissions column
                    tCell = CreateNewTableCell();
                    var lb2 = new LinkButton();
                    lb2.Click += ViewPermissions_Click;             // add button handler

                    lb2.Text = entry.DefinedOnNodeId == SelectedNodeId ? "Edit" : "View";
                    // buttonCounter starts at 1 and equals the row's table index, because the
                    // header is row 0. The third data row, for node 12 and principal 45, gets
                    // "3_Edit_12_45" if 12 is the selected node and "3_View_12_45" otherwise. The
                    // Get...FromRequest helpers read these parts back by position.
                    lb2.ID = (++buttonCounter) + "_" + (entry.DefinedOnNodeId == SelectedNodeId ? "Edit" : "View") + "_" + entry.DefinedOnNodeId + "_" + entry.PrincipalId;
                    tCell.Controls.Add(lb2);
                    tRow.Cells.Add(tCell);

                    SecurityTable.Rows.Add(tRow);
                }
            }
        }

        /// <summary>
        /// Creates a new table, adds the header as row 0, then adds the entries sorted by the node
        /// they are defined on, so entries from the same node are next to each other for BuildRows.
        /// A null node throws ArgumentNullException.
        /// </summary>
        private void BuildSecurityTable(Node node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            CreateSecurityTable();
            SecurityTable.Rows.Clear();

            TableHeaderRow headerRow = CreateHeader();
            SecurityTable.Rows.Add(headerRow);

            List<SecurityEntry> entries = new List<SecurityEntry>(node.Security.GetEntries());
            entries.Sort(delegate(SecurityEntry se1, SecurityEntry se2)
                            {
                                return se1.DefinedOnNodeId.CompareTo(se2.DefinedOnNodeId);
                            });

            BuildRows(entries);
        }

        #endregion

        /// <summary>
        /// Creates a security group table and displays its permissions
        /// </summary>
        /// <param name="fromWhere">holds the request from OnInit</param>
        /// <declaration>private void CreatePermissionList(string fromWhere)</declaration>
        private void CreatePermissionList(string fromWhere)
        {
            int definedNodeId = 0;
            int principalId = 0;
            int rowIndex = 0;
            // For Edit and View requests, the node, principal and row come from the clicked
            // button's ID, and the ID and row are stored in session. Edit builds editable
            // controls, while View builds read-only text.
            if (fromWhere.Contains("_Edit_"))
            {
                definedNodeId = GetDefinedNodeIdFromRequest(fromWhere);
                principalId = GetPrincipalIdFromRequest(fromWhere);
                CommandButtonID = GetCommandButtonIDFromRequest(fromWhere);
                rowIndex = GetRowIndexFromRequest(fromWhere);
                SelectedRowIndex = rowIndex;

                var actualEntry = GetActualEntry(definedNodeId, principalId);

                AddSecurityGroupToTable(actualEntry, rowIndex, false);
            }
            else if (fromWhere.Contains("_View_"))
            {
                definedNodeId = GetDefinedNodeIdFromRequest(fromWhere);
                principalId = GetPrincipalIdFromRequest(fromWhere);
                CommandButtonID = GetCommandButtonIDFromRequest(fromWhere);
                rowIndex = GetRowIndexFromRequest(fromWhere);
                SelectedRowIndex = rowIndex;

                var actualEntry = GetActualEntry(definedNodeId, principalId);

                AddSecurityGroupToTable(actualEntry, rowIndex, true);
            }
            else if (fromWhere.Contains("BtnSecuritySave"))
            {
                // A save request carries no entry button ID, so the entry and row come from the
                // values stored in session when Edit was clicked. The editable row is rebuilt so
                // btnSave_Click can read the posted choices.
                definedNodeId = GetDefinedOnNodeIdFromSession();
                principalId = GetPrincipalIdFromSession();
                rowIndex = SelectedRowIndex;

                var actualEntry = GetActualEntry(definedNodeId, principalId);

                AddSecurityGroupToTable(actualEntry, rowIndex, false);
            }
        }

        #region Create additional elements after postback

        /// <summary>
        /// Adds a save button to the page and adds a handler for it's click event
        /// </summary>
        private void AddSecuritySaveButton()
        {
            Button b = new Button();
            b.Text = "Save";
            b.ID = "BtnSecuritySave";
            b.Click += btnSave_Click;

            // The save button is recreated on every request so its Click can be raised. It is
            // added only when a control with ID SecuritySettingsFooter is found and is an
            // HtmlGenericControl.
            if (FindControl("SecuritySettingsFooter") is HtmlGenericControl replaced)
            {
                replaced.Controls.Add(b);
            }
        }

        /// <summary>
        /// Adds a security entry to the table
        /// </summary>
        private void AddSecurityGroupToTable(SecurityEntry entry, int rowIndex, bool view)
        {
            TableRow newTableRow = new TableRow();
            TableCell newTableCell = CreateNewTableCell();

            if (!view)
                AddGroupControls(entry, newTableCell);
            else
                AddGroupText(entry, newTableCell);

            newTableCell.ColumnSpan = 8;
            newTableCell.HorizontalAlign = HorizontalAlign.Right;
            newTableRow.Cells.Add(newTableCell);

            // The details row holds one right-aligned cell and goes directly below the entry whose
            // button was clicked; with rowIndex 3, it becomes row 4.
            SecurityTable.Rows.AddAt(rowIndex + 1, newTableRow);
        }

        /// <summary>
        /// Adds a text version of the security entry
        /// </summary>
        private void AddGroupText(SecurityEntry entry, Control target)
        {
            // Slot i is shown as "Name - Value" plus a line break, for permission type id i + 1;
            // slots whose type id resolves to null are skipped.
            for (int i = 0; i < entry.PermissionValues.Length; i++)
            {
                PermissionType pt = PermissionType.GetById((i + 1));
                var literal = new Literal()
                {
                    Text = "<br />"
                };

                if (pt != null)
                {
                    Label label = new Label()
                    {
                        Text = string.Format("{0} - {1}", pt.Name, entry.PermissionValues[i].ToString())
                    };

                    target.Controls.Add(label);
                    target.Controls.Add(literal);
                }
            }
        }

        /// <summary>
        /// Adds the security group controls
        /// </summary>
        /// <param name="entry">A security entry</param>
        /// <param name="target">The table's cell where the control should be added to</param>
        private void AddGroupControls(SecurityEntry entry, Control target)
        {
            for (int i = 0; i < entry.PermissionValues.Length; i++)
            {
                PermissionType pt = PermissionType.GetById((i + 1));
                if (pt != null)
                {
                    PermissionValue value = PermissionValue.NonDefined;

                    // The stored value is matched by its name; any name other than Allow, Deny or
                    // NonDefined leaves the control at NonDefined.
                    if (entry.PermissionValues[i].ToString() == "Allow")
                        value = PermissionValue.Allow;
                    if (entry.PermissionValues[i].ToString() == "Deny")
                        value = PermissionValue.Deny;
                    if (entry.PermissionValues[i].ToString() == "NonDefined")
                        value = PermissionValue.NonDefined;

                    var newSetting = new SecurityEntryControl(pt.Name, value);
                    target.Controls.Add(newSetting);
                }
            }
        }

        /// <summary>
        /// Adds a button for ading new security settings
        /// </summary>
        private void AddNewSecuritySettingButton()
        {

            // Adds a row at the end of the table with the link that opens NewSecuritySettings
            // through lbNew_Click.
            TableRow row = new TableRow();
            TableCell cell = new TableCell();
            cell.ColumnSpan = 8;
            cell.Text = "new";

            LinkButton lb = new LinkButton();
            // OnInit looks for this ID in the triggering control's ID and loads
            // NewSecuritySettings when it finds it.
            lb.ID = "NewSecurityEntryButton";
            lb.Text = "Add new security setting";
            lb.Click += lbNew_Click;

            cell.Controls.Add(lb);
            row.Cells.Add(cell);
            SecurityTable.Rows.Add(row);
        }

        private void LoadNewSecuritySettings()
        {
            // OnInit looks for "NewSecuritySettingsUC" in later requests, so postbacks from the
            // child's buttons recreate the child before its handlers run. ParentControl lets the
            // child call RebuildSecurityTable after it saves.
            NewSecuritySettings sc = LoadControl("NewSecuritySettings.ascx") as NewSecuritySettings;
            sc.ID = "NewSecuritySettingsUC";
            sc.SelectedNodeId = SelectedNodeId;
            NewSecurityPlaceHolder.Controls.Add(sc);

            if (sc != null)
                sc.ParentControl = this;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Searches the selected node's entries for one with both the given defined-on node id and
        /// principal id, and returns the first match, or null if there is none.
        /// </summary>
        private SecurityEntry GetActualEntry(int definedOnNodeId, int principalId)
        {
            SecurityEntry actualEntry = null;
            Node node = Node.LoadNode(SelectedNodeId);
            SecurityEntry[] entries = node.Security.GetEntries();
            foreach (SecurityEntry entry in entries)
            {
                if (entry.DefinedOnNodeId == definedOnNodeId && entry.PrincipalId == principalId)
                {
                    actualEntry = entry;
                    break;
                }
            }
            return actualEntry;
        }

        /// <summary>
        /// Both session helpers split the stored CommandButtonID on "_"; for "3_Edit_12_45", part
        /// [3] is principal 45 and part [2] is defined-on node 12.
        /// </summary>
        private int GetPrincipalIdFromSession()
        {
            return Convert.ToInt32(CommandButtonID.Split("_".ToCharArray())[3]);
        }

        private int GetDefinedOnNodeIdFromSession()
        {
            return Convert.ToInt32(CommandButtonID.Split("_".ToCharArray())[2]);
        }

        /// <summary>
        /// Naming containers in a unique ID are separated by "$", so the text after the last "$" is
        /// the button's own ID, such as "3_View_12_45". The helpers below split that text on "_"
        /// and read part [0] as the row, [2] as the defined-on node and [3] as the principal.
        /// </summary>
        private static string GetCommandButtonIDFromRequest(string fromWhere)
        {
            return fromWhere.Substring(fromWhere.LastIndexOf("$") + 1);
        }

        private static int GetRowIndexFromRequest(string fromWhere)
        {
            return Convert.ToInt32(fromWhere.Substring(fromWhere.LastIndexOf("$") + 1).Split("_".ToCharArray())[0]);
        }

        private static int GetPrincipalIdFromRequest(string fromWhere)
        {
            return Convert.ToInt32(fromWhere.Substring(fromWhere.LastIndexOf("$") + 1).Split("_".ToCharArray())[3]);
        }

        private static int GetDefinedNodeIdFromRequest(string fromWhere)
        {
            return Convert.ToInt32(fromWhere.Substring(fromWhere.LastIndexOf("$") + 1).Split("_".ToCharArray())[2]);
        }

        /// <summary>
        /// Forces a rebuild of the security table.
        /// </summary>
        public void RebuildSecurityTable()
        {
            // Reloads the selected node and replaces the placeholder's contents with a new table;
            // nothing changes if the node cannot be loaded. It is called after a save here and by
            // NewSecuritySettings after it adds entries. The new table has no add-setting row and
            // no details row.
            Node selectedNode = Node.LoadNode(SelectedNodeId);
            if (selectedNode != null)
            {
                SecurityPlaceHolder.Controls.Clear();
                BuildSecurityTable(selectedNode);
                SecurityPlaceHolder.Controls.Add(SecurityTable);
            }
        }
        #endregion
    }
}
