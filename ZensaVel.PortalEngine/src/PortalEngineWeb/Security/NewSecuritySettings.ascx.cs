/*
 * Lets a user pick users, groups or organizational units and set permission values for them on one
 * node. OnInit fills the search-type dropdown and adds one SecurityEntryControl per permission
 * type. The search button loads nodes of the chosen type into the result list, and the add and
 * remove buttons move items between the result list and the selected list. The add-settings button
 * writes the changed permission values for every selected principal, clears the hosting
 * placeholder, and asks a SecuritySettings parent to rebuild its table. The host must set
 * SelectedNodeId and ParentControl before these buttons are used.
 */
namespace ZensaVel.PortalEngine.PortalEngineWeb.Security
{
    using System;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using ZensaVel.PortalEngine.PortalFileSystem;
    using ZensaVel.PortalEngine.PortalFileSystem.Security;
    using ZensaVel.PortalEngine.PortalFileSystem.Schema;
    using ZensaVel.PortalEngine.PortalFileSystem.Search;
    using ZensaVel.PortalEngine.UI.PortalExplorer;

    public class NewSecuritySettings : UserControl
    {
        private UserControl _parentControl;

        protected DropDownList Security_SearchType;
        protected TextBox Security_SearchTypeFilter;
        protected Button BtnSecurity_Search;
        protected ListBox Security_SearchResult;
        protected Button BtnAddSelections;
        protected Button BtnRemoveSelections;
        protected ListBox Security_SelectedSecurityResult;
        protected PlaceHolder Security_SelectedSettings;
        protected Button BtnAddSecuritySettings;
        protected Button BtnCancel;

        /// <summary>
        /// Gets or sets the currently selected node's id.
        /// </summary>
        public int SelectedNodeId { get; set; }

        /// <summary>
        /// Uses the same session key as SecuritySettings.SelectedRowIndex, so both controls share
        /// one row index for the session.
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
        /// SecuritySettings sets this when it loads this control, and BtnAddSecuritySettings_Click
        /// uses it to refresh the host's table after saving.
        /// </summary>
        public UserControl ParentControl
        {
            get
            {
                return _parentControl;
            }
            set
            {
                _parentControl = value;
            }
        }

        /// <summary>
        /// The dropdown items and the permission entry controls are created here, before postback
        /// data is loaded, so the chosen search type and permission values are applied to them
        /// again on each postback.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            AddSearchType();
            AddSecuritySettings();
            base.OnInit(e);
        }

        protected void BtnSecurity_Search_Click(object sender, EventArgs e)
        {
            BindSearchResult();
        }

        /// <summary>
        /// Moves every highlighted item from the search results to the selected list. Items are
        /// collected first and removed in a second pass, because removing them while walking the
        /// list by index would shift later items and skip some. FindByValue matches on the
        /// principal id and returns the first item with that value.
        /// </summary>
        protected void BtnAddSelections_Click(object sender, EventArgs e)
        {
            if (Security_SearchResult.SelectedIndex != -1)
            {
                var itemCollection = new ListItemCollection();
                for (int i = 0; i < Security_SearchResult.Items.Count; i++)
                {
                    ListItem item = Security_SearchResult.Items[i];
                    if (item.Selected)
                    {

                        Security_SelectedSecurityResult.Items.Add(item);
                        itemCollection.Add(item);
                    }
                }

                for (int i = 0; i < itemCollection.Count; i++)
                    Security_SearchResult.Items.Remove(
                        Security_SearchResult.Items.FindByValue(itemCollection[i].Value));
            }
        }

        /// <summary>
        /// Does the reverse of BtnAddSelections_Click: highlighted items go back from the selected
        /// list to the search results, using the same two-pass removal.
        /// </summary>
        protected void BtnRemoveSelections_Click(object sender, EventArgs e)
        {
            if (Security_SelectedSecurityResult.SelectedIndex != -1)
            {
                var itemCollection = new ListItemCollection();
                for (int i = 0; i < Security_SelectedSecurityResult.Items.Count; i++)
                {
                    ListItem item = Security_SelectedSecurityResult.Items[i];
                    if (item.Selected)
                    {
                        Security_SearchResult.Items.Add(item);
                        itemCollection.Add(item);
                    }
                }

                for (int i = 0; i < itemCollection.Count; i++)
                    Security_SelectedSecurityResult.Items.Remove(
                        Security_SelectedSecurityResult.Items.FindByValue(itemCollection[i].Value));
            }
        }

        /// <summary>
        /// Every item in the selected list gets the permissions, whether it is highlighted or not.
        /// If the list is empty, nothing is written, but the placeholder is still cleared and the
        /// parent is still asked to rebuild.
        /// </summary>
        protected void BtnAddSecuritySettings_Click(object sender, EventArgs e)
        {
            foreach (ListItem item in Security_SelectedSecurityResult.Items)
            {
                var node = Node.LoadNode(SelectedNodeId);
                var principal = Node.LoadNode(Common.SafeInt(item.Value));

                // Save the permissions
                CreateNewSecuritySettings(node, principal);
            }
            ClearParentPlaceHolder();

            // The host's table is rebuilt only when ParentControl is a SecuritySettings; any other
            // host just loses this control.
            if (ParentControl is SecuritySettings secs) secs.RebuildSecurityTable();
        }

        protected void BtnCancel_Click(object sender, EventArgs e)
        {
            ClearParentPlaceHolder();
        }

        #region Create new setting parts

        /// <summary>
        /// Add search type to the dropdown
        /// </summary>
        private void AddSearchType()
        {
            Security_SearchType.Items.Clear();
            Security_SearchType.Items.Add(new ListItem("User", "User"));
            Security_SearchType.Items.Add(new ListItem("Group", "Group"));
            Security_SearchType.Items.Add(new ListItem("OrganizationalUnit", "OrganizationalUnit"));
        }

        /// <summary>
        /// Search for users, groups, and organizationalunits
        /// set the result in the list box
        /// </summary>
        private void BindSearchResult()
        {
            NodeQuery query = new NodeQuery();

            if (Security_SearchType.SelectedValue == "User")
                query.Add(new TypeExpression(ActiveSchema.NodeTypes[User.NodeTypeName], false));

            if (Security_SearchType.SelectedValue == "Group")
                query.Add(new TypeExpression(ActiveSchema.NodeTypes[Group.NodeTypeName], false));

            if (Security_SearchType.SelectedValue == "OrganizationalUnit")
                query.Add(new TypeExpression(ActiveSchema.NodeTypes[OrganizationalUnit.NodeTypeName], false));

            // An empty filter box adds no name condition, so every node of the chosen type is
            // listed, sorted by name ascending.
            if (!string.IsNullOrEmpty(Security_SearchTypeFilter.Text))
                query.Add(new StringExpression(StringAttribute.Name, StringOperator.Contains, Security_SearchTypeFilter.Text));

            query.Orders.Add(new SearchOrder(StringAttribute.Name, OrderDirection.Asc));

            NodeList<Node> result = query.Execute();

            AddList2SearchResult(result);
        }

        /// <summary>
        /// Each result is cast to the selected type, so the list must hold only nodes of that type.
        /// Each item shows the node's name and stores its id as the value, which
        /// BtnAddSecuritySettings_Click parses back into a principal.
        /// </summary>
        private void AddList2SearchResult(NodeList<Node> result)
        {
            Security_SearchResult.Items.Clear();

            if (Security_SearchType.SelectedValue == "User")
                foreach (User user in result)
                    Security_SearchResult.Items.Add(new ListItem(user.Name, user.Id.ToString()));

            if (Security_SearchType.SelectedValue == "Group")
                foreach (Group group in result)
                    Security_SearchResult.Items.Add(new ListItem(group.Name, group.Id.ToString()));

            if (Security_SearchType.SelectedValue == "OrganizationalUnit")
                foreach (OrganizationalUnit ou in result)
                    Security_SearchResult.Items.Add(new ListItem(ou.Name, ou.Id.ToString()));
        }

        /// <summary>
        /// Adds security settings to this user control based on available permissiontypes
        /// </summary>
        private void AddSecuritySettings()
        {
            Security_SelectedSettings.Controls.Clear();
            PermissionType pt;

            // Permission type ids start at 1. With NumberOfPermissionTypes of 3, the loop asks for
            // ids 1, 2 and 3, and any id for which GetById returns null gets no control. Each
            // control is created with NonDefined as its value.
            for (int i = 0; i < PermissionType.NumberOfPermissionTypes; i++)
            {
                pt = PermissionType.GetById((i + 1));
                if (pt != null)
                {
                    var newSetting = new SecurityEntryControl(pt.Name, PermissionValue.NonDefined);
                    Security_SelectedSettings.Controls.Add(newSetting);
                }
            }
        }

        /// <summary>
        /// Removes all controls in NewSecuritySettings page
        /// </summary>
        private void ClearParentPlaceHolder()
        {
            // Clears every control in the parent placeholder, this one included; if the parent is
            // not a PlaceHolder, nothing is removed.
            if (this.Parent is PlaceHolder)
                this.Parent.Controls.Clear();
        }

        /// <summary>
        /// Create new security settings for a node.
        /// </summary>
        /// <param name="node">The node the permissions are set on</param>
        /// <param name="principal">The user or group the permissions are set for</param>
        private void CreateNewSecuritySettings(Node node, Node principal)
        {
            PermissionType pt;
            // Walks the same 1-based permission ids as AddSecuritySettings and finds each entry
            // control by the permission type's name plus "_settings".
            for (int i = 0; i < PermissionType.NumberOfPermissionTypes; i++)
            {
                pt = PermissionType.GetById((i + 1));
                if (pt != null)
                {
                    var securitySettings = Security_SelectedSettings.FindControl(pt.Name + "_settings") as SecurityEntryControl;
                    // Only permission types whose selected value differs from
                    // OriginalSelectedEntryValue are written; the rest stay as they are on the
                    // node.
                    if (securitySettings.SelectedEntryValue != securitySettings.OriginalSelectedEntryValue)
                    {
                        // The principal is written as a user or as a group; any other node type,
                        // such as an organizational unit picked from the search, gets no
                        // permission set here.
                        if (principal is User)
                        {
                            node.Security.SetPermission(principal as IUser, pt, securitySettings.SelectedEntryValue);
                        }
                        else if (principal is Group)
                        {
                            node.Security.SetPermission(principal as IGroup, pt, securitySettings.SelectedEntryValue);
                        }
                    }
                }
            }
        }
        #endregion

    }
}
