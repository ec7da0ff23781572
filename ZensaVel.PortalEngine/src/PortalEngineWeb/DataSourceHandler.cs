/*
 * Builds the data sources for a portal content tree and a content grid from parameters in the
 * current HTTP request. For the tree, the "node" parameter gives either one root entry or the
 * folder-like children of a loaded node. For the grid, the code runs one of three paths: a
 * full-text search parsed from an XML "searchQuery" parameter, a listing of one node's children,
 * or a listing of the portal root's children. Every grid path renders its rows as Item elements
 * through one shared routine. That routine resolves creator and modifier names through a
 * process-wide user cache guarded by a lock, and a session flag records whether the last grid fill
 * was a search.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using PortalExplorer.Presenters.ViewInterfaces;
using ZensaVel.PortalEngine.PortalFileSystem.Search;
using ZensaVel.PortalEngine.PortalFileSystem;
using ZensaVel.PortalEngine.PortalFileSystem.Schema;

namespace ZensaVel.PortalEngine.PortalEngineWeb
{
    public static class DataSourceHandler
    {
        public enum OperationState
        {
            Copy,
            Move,
            Delete
        }

        /// <summary>
        /// Picks the tree's data source from the "node" request parameter. The literal "root" gives
        /// a one-entry list for the portal root. A numeric value loads that node, and its
        /// folder-like children become the source. A non-numeric value, or an id with no node
        /// behind it, leaves DataSource unchanged. The parsed long is narrowed to int before the
        /// load.
        /// </summary>
        public static void SetTreeDataSource(ZensaVel.PortalEngine.UI.Controls.SNTree tree)
        {
            if (tree == null)
                throw new ArgumentNullException("tree");

            long nodeId = 0;
            Node parent = null;

            switch (HttpContext.Current.Request["node"])
            {
                case "root":
                    tree.DataSource = GetTreeRoot(Portal.Root);
                    break;
                default:
                    if (long.TryParse(HttpContext.Current.Request["node"], out nodeId))
                    {
                        parent = Node.LoadNode((int)nodeId);
                        if (parent != null)
                        {
                            tree.DataSource = GetSubTree(parent);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Wraps the single root entry in a list so the tree gets the same list shape that
        /// GetSubTree returns.
        /// </summary>
        private static object GetTreeRoot(Node folder)
        {
            if (folder == null)
                throw new ArgumentNullException("folder");

            List<ZensaVel.PortalEngine.UI.Controls.SNTreeNode> treeNodes = new List<ZensaVel.PortalEngine.UI.Controls.SNTreeNode>();

            ZensaVel.PortalEngine.UI.Controls.SNTreeNode treeNode = new ZensaVel.PortalEngine.UI.Controls.SNTreeNode();
            treeNode.Id = folder.Id.ToString();
            treeNode.Name = folder.Name;
            treeNode.IconCls = "treeFolder treeNode";
            treeNodes.Add(treeNode);

            return treeNodes;
        }

        /// <summary>
        /// Children come from IFolder.Children for folders and from a ParentId query for
        /// organizational units. Any other node gives an empty list. Only children that are
        /// themselves IFolder or organizational units become tree nodes, so the tree only ever
        /// shows nodes that can be expanded further.
        /// </summary>
        private static object GetSubTree(Node node)
        {
            if (node == null)
                throw new ArgumentNullException("node");

            if (node != null)
            {
                // Starts out empty, so a node that is neither a folder nor a unit falls through to
                // an empty result.
                NodeList<Node> nodes = new NodeList<Node>();

                // items under a Folder object
                if (IsIFolder(node))
                {
                    nodes = (node as IFolder).Children;
                }
                // items under an organizational unit
                else if (IsOrganizationalUnit(node))
                {
                    nodes = GetOUChildren(node as OrganizationalUnit);
                }

                List<ZensaVel.PortalEngine.UI.Controls.SNTreeNode> treeNodes = new List<ZensaVel.PortalEngine.UI.Controls.SNTreeNode>();

                if (nodes.Count > 0)
                {
                    foreach (Node item in nodes)
                    {
                        // ignore files, make a tree node for everything else
                        if (IsIFolder(item) || IsOrganizationalUnit(item))
                        {
                            ZensaVel.PortalEngine.UI.Controls.SNTreeNode treeNode = new ZensaVel.PortalEngine.UI.Controls.SNTreeNode();
                            treeNode.Id = item.Id.ToString();
                            treeNode.Name = item.Name;

                            // The first matching check wins. A node that passes several tests gets
                            // the icon of the earliest branch, and a node that passes none keeps
                            // IconCls unset.
                            if (IsDomain(item))
                            {
                                treeNode.IconCls = "treeNode snIconSmall_Domain";
                            }
                            else if (IsContentType(item))
                            { 
                                treeNode.IconCls = "treeNode snIconSmall_ContentType";
                            }
                            else if (IsSite(item))
                            {
                                treeNode.IconCls = "treeNode snIconSmall_Site";
                            }
                            else if (IsFolder(item))
                            {
                                treeNode.IconCls = "treeNode snIconSmall_Folder";
                            }
                            else if (IsFile(item))
                            {
                                treeNode.IconCls = "treeNode snIconSmall_File";
                            }
                            else if (IsUser(item))
                            {
                                treeNode.IconCls = "treeNode snIconSmall_User";
                            }
                            else if (IsPage(item))
                            {
                                treeNode.IconCls = "treeNode snIconSmall_Page";
                            }
                            else if (IsOrganizationalUnit(item))
                            {
                                treeNode.IconCls = "treeNode snIconSmall_OrgUnit";
                            }
                            else if (IsGroup(item))
                            {
                                treeNode.IconCls = "treeNode snIconSmall_Group";
                            }

                            treeNodes.Add(treeNode);
                        }
                    }
                }

                return treeNodes;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Kept in session state so the flag lasts across requests from the same session.
        /// Convert.ToBoolean turns a missing entry, which is null, into false.
        /// </summary>
        public static bool IsSearchList
        {
            get
            {
                return Convert.ToBoolean(HttpContext.Current.Session["IsSearchList"]);
            }
            set
            {
                HttpContext.Current.Session["IsSearchList"] = value;
            }
        }

        /// <summary>
        /// The three branches run in priority order: a searchQuery parameter wins over node, and
        /// with neither parameter the portal root's children are listed. Every branch sets
        /// IsSearchList before filling the grid.
        /// </summary>
        public static void SetGridDataSource(INodeGridView gridView)
        {
            if (gridView == null)
                throw new ArgumentNullException("gridView");

            if (HttpContext.Current.Request["searchQuery"] != null)
            {
                IsSearchList = true;

                XmlDocument xmlQueryDoc = new XmlDocument();
                // XmlResolver is cleared before the request-supplied XML is parsed, so external
                // references are not resolved.
                xmlQueryDoc.XmlResolver = null;
                xmlQueryDoc.LoadXml(HttpContext.Current.Request["searchQuery"]);
                // Takes the text of the first FullText element. If the query has no such element,
                // the indexer returns null and reading InnerText throws.
                string ftsearch = xmlQueryDoc.GetElementsByTagName("FullText")[0].InnerText;

                NodeQuery query = new NodeQuery();

                // Type tokens are consumed here and the remaining text is returned. For example,
                // "type:Folder report" adds a Folder type filter and returns " report".
                string extraText = AddTypeExpressions(ftsearch, query);

                bool hasPropertyExpression = AddPropertyExpressions(ftsearch, query);

                // Free text is only added when no name: token was found, so "name:readme docs"
                // searches by name alone. For " report" the expression becomes "* report*" in
                // quotes, and the inner space comes from how AddTypeExpressions joins tokens.
                if (!hasPropertyExpression)
                    query.Add(new SearchExpression("\"*" + extraText + "*\""));

                // Only the first 30 hits are fetched, starting at index 1.
                query.PageSize = 30;
                query.StartIndex = 1;

                NodeList<Node> nodes = query.Execute();
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
                XmlElement xmlEl = xmlDoc.CreateElement("Items");

                // Items becomes the document element, and each hit is appended below it as an
                // Item.
                xmlDoc.AppendChild(xmlEl);

                // fill the grid
                AddListToXml(nodes, xmlDoc, xmlEl);

                gridView.DataSource = xmlDoc;
            }
            else if (HttpContext.Current.Request["node"] != null)
            {
                IsSearchList = false;

                long nodeId = 0;
                Node parent = null;

                if (long.TryParse(HttpContext.Current.Request["node"], out nodeId))
                {
                    parent = Node.LoadNode((int)nodeId);
                    // Both checks run in turn. A node that is both an IFolder and an
                    // organizational unit ends up with the unit listing, because the second
                    // assignment overwrites DataSource. ParentNodeId is only set in the folder
                    // branch.
                    if (parent != null && parent is IFolder)
                    {
                        gridView.DataSource = GetNodesByParent(parent);
                        gridView.ParentNodeId = parent.Id.ToString();
                    }
                    if (parent != null && IsOrganizationalUnit(parent))
                    {
                        gridView.DataSource = GetOUNodesByParent(parent as OrganizationalUnit);
                    }
                }
                else
                {
                    // A non-numeric node value passes null here, and GetNodesByParent throws
                    // ArgumentNullException for it.
                    gridView.DataSource = GetNodesByParent(null);
                    gridView.ParentNodeId = String.Empty;
                }
            }
            else
            {
                IsSearchList = false;

                gridView.DataSource = GetNodesByParent(Portal.Root);
                gridView.ParentNodeId = Portal.Root.Id.ToString();
            }
        }

        /// <summary>
        /// Adds an exact Name match for each "name:" token; for example, "name:readme.txt" matches
        /// Name equal to "readme.txt". Several such tokens each add their own expression. The
        /// method returns whether at least one was added. Splitting on single spaces yields empty
        /// parts for repeated spaces, and those are skipped.
        /// </summary>
        private static bool AddPropertyExpressions(string ftsearch, NodeQuery query)
        {
            var hasPropertyExpression = false;
            var parts = ftsearch.Split(' ');
            foreach (string part in parts)
            {
                if (String.IsNullOrEmpty(part))
                    continue;

                if (part.StartsWith("name:"))
                {
                    query.Add(new StringExpression(StringAttribute.Name, StringOperator.Equal, part.Substring(5)));
                    hasPropertyExpression = true;
                }
            }
            return hasPropertyExpression;
        }

        /// <summary>
        /// Tokens of the form "type:X" collect types to include and tokens of the form "-type:X"
        /// collect types to exclude. The includes are OR-ed into one expression, and the excludes
        /// are OR-ed and then wrapped in a NotExpression. Each kind is added to the query only when
        /// non-empty. A type lookup that yields null drops its token without a filter, but the
        /// token is still removed from the free text. For example, "type:Folder type:Page
        /// -type:File x" adds (Folder or Page), then not (File), and returns " x".
        /// </summary>
        private static string AddTypeExpressions(string ftsearch, NodeQuery query)
        {
            var tes = new List<TypeExpression>();
            var nes = new List<TypeExpression>();
            var parts = ftsearch.Split(' ');
            var extraText = String.Empty;
            foreach (string part in parts)
            {
                if (String.IsNullOrEmpty(part))
                    continue;

                if (part.StartsWith("type:"))
                {
                    var type = ActiveSchema.NodeTypes[part.Substring(5)];
                    if (type != null)
                        tes.Add(new TypeExpression(type));
                    continue;
                }

                // A token starting with "-type:" never matches the "type:" test above, because of
                // its leading dash, so each prefix reaches only its own branch.
                if (part.StartsWith("-type:"))
                {
                    var type = ActiveSchema.NodeTypes[part.Substring(6)];
                    if (type != null)
                        nes.Add(new TypeExpression(type));
                    continue;
                }
                // Every other token, name: tokens included, is appended after a space, so a
                // non-empty result always starts with a space.
                extraText += " " + part;
            }
            if (tes.Count > 0)
                query.Add(new ExpressionList(ChainOperator.Or, tes.ToArray()));
            if (nes.Count > 0)
                query.Add(new NotExpression(new ExpressionList(ChainOperator.Or, nes.ToArray())));

            return extraText;
        }

        /// <summary>
        /// Static, so the cache is shared by all requests and lives for the application domain;
        /// entries are never removed. It is used under _userLoadCacheLock, since requests run at
        /// the same time.
        /// </summary>
        private static Dictionary<int, User> UserLoadCache
        {
            // The dictionary is created on first access. Both shown callers reach this getter only
            // inside _userLoadCacheLock, so the lock also covers this null check.
            get
            {
                if (_userLoadCache == null)
                    _userLoadCache = new Dictionary<int, User>();
                return _userLoadCache;
            }
        }
        private static Dictionary<int, User> _userLoadCache;
        private static readonly object _userLoadCacheLock = new object();

        /// <summary>
        /// Id 0 is treated as "no user" and is never looked up. The lookup scans the keys one by
        /// one and returns the entry whose key equals userId, which gives the same result as a
        /// keyed lookup.
        /// </summary>
        private static User GetUserFromLoadCache(int userId)
        {
            if (userId == 0)
                return null;

            lock (_userLoadCacheLock)
                foreach (int key in UserLoadCache.Keys)
                    if (key == userId)
                        return UserLoadCache[key];
            return null;
        }

        /// <summary>
        /// The first instance stored for an id wins. Later instances with the same id are ignored,
        /// so names shown in the grid come from the first load in the process.
        /// </summary>
        private static void AddUserToLoadCache(User user)
        {
            if (user == null)
                throw new ArgumentNullException("user is null");

            var userId = user.Id;
            lock (_userLoadCacheLock)
                if (!UserLoadCache.ContainsKey(userId))
                    UserLoadCache.Add(userId, user);
        }

        /// <summary>
        /// Appends one Item element per node under xmlEl, and each Item always gets twelve children
        /// in a fixed order. A field that is not filled stays as an empty element, so the grid sees
        /// the same shape for every row.
        /// </summary>
        private static void AddListToXml(NodeList<Node> nodeList, XmlDocument xmlDoc, XmlElement xmlEl)
        {
            if (nodeList == null)
                throw new ArgumentNullException("nodeList");
            if (xmlDoc == null)
                throw new ArgumentNullException("xmlDoc");
            if (xmlEl == null)
                throw new ArgumentNullException("xmlEl");

            foreach (Node item in nodeList)
            {
                XmlElement subXmlEl = xmlDoc.CreateElement("Item");
                XmlElement iconAndNameXmlEl = xmlDoc.CreateElement("IconAndName");
                XmlElement creationDateXmlEl = xmlDoc.CreateElement("CreationDate");
                XmlElement createdByXmlEl = xmlDoc.CreateElement("CreatedBy");
                XmlElement modifyDateXmlEl = xmlDoc.CreateElement("ModifyDate");
                XmlElement modifiedByXmlEl = xmlDoc.CreateElement("ModifiedBy");
                XmlElement lockedByXmlEl = xmlDoc.CreateElement("LockedBy");
                XmlElement idXmlEl = xmlDoc.CreateElement("ID");
                XmlElement nameXmlEl = xmlDoc.CreateElement("Name");
                XmlElement sizeXmlEl = xmlDoc.CreateElement("Size");
                XmlElement nodeTypeXmlEl = xmlDoc.CreateElement("NodeType");
                XmlElement urlXmlEl = xmlDoc.CreateElement("UrlPath");
                XmlElement indexXmlEl = xmlDoc.CreateElement("Index");

                idXmlEl.InnerText = item.Id.ToString();
                nameXmlEl.InnerText = item.Name;
                var applicationPath = HttpRuntime.AppDomainAppVirtualPath;
                // Prefixes the application's virtual path unless the application runs at the site
                // root. For example, an application at /portal and an item at /Root/Docs give
                // /portal/Root/Docs.
                urlXmlEl.InnerText = applicationPath != "/" ? applicationPath + item.Path : item.Path;
                indexXmlEl.InnerText = item.Index.ToString();

                creationDateXmlEl.InnerText = item.CreationDate.ToString();
                // The cache is filled on a miss and read again, so the name always comes from the
                // cached instance; a creator or modifier that is no user (any more) leaves it empty.
                var creator = GetUserFromLoadCache(item.CreatedById);
                if (creator == null && item.CreatedBy is User)
                    AddUserToLoadCache(item.CreatedBy as User);
                creator = GetUserFromLoadCache(item.CreatedById);
                createdByXmlEl.InnerText = creator != null ? creator.Name : String.Empty;
                modifyDateXmlEl.InnerText = item.ModificationDate.ToString();
                var modifier = GetUserFromLoadCache(item.ModifiedById);
                if (modifier == null && item.ModifiedBy is User)
                    AddUserToLoadCache(item.ModifiedBy as User);
                modifier = GetUserFromLoadCache(item.ModifiedById);
                modifiedByXmlEl.InnerText = modifier != null ? modifier.Name : String.Empty;

                // Any exception while reading the lock state leaves LockedBy empty instead of
                // stopping the whole listing.
                try
                {
                    lockedByXmlEl.InnerText = item.Lock.Locked ? item.Lock.LockedBy.Name : String.Empty;
                }
                catch (Exception)
                {
                }

                // The branch order decides the NodeType code, so a node that passes several tests
                // gets the earliest matching code. IconAndName is built from four parts in order:
                // a one-digit prefix, the lowercased name with spaces turned into underscores, a
                // space, and the original name. The prefix is 0 in the folder, content type,
                // domain, page, organizational unit and site branches, and 1 in the rest. For
                // example, a folder named "My Docs" gives "0my_docs My Docs".
                if (IsFolder(item))
                {
                    nodeTypeXmlEl.InnerText = "0";
                    iconAndNameXmlEl.InnerText = "0" + item.Name.ToLower().Replace(" ", "_") + " " + item.Name;
                }
                else if (IsContentType(item))
                {
                    nodeTypeXmlEl.InnerText = "8";
                    iconAndNameXmlEl.InnerText = "0" + item.Name.ToLower().Replace(" ", "_") + " " + item.Name;
                }
                else if (IsDomain(item))
                {
                    nodeTypeXmlEl.InnerText = "9";
                    iconAndNameXmlEl.InnerText = "0" + item.Name.ToLower().Replace(" ", "_") + " " + item.Name;
                }
                else if (IsPage(item))
                {
                    nodeTypeXmlEl.InnerText = "3";
                    iconAndNameXmlEl.InnerText = "0" + item.Name.ToLower().Replace(" ", "_") + " " + item.Name;
                }
                else if (IsUser(item))
                {
                    nodeTypeXmlEl.InnerText = "2";
                    iconAndNameXmlEl.InnerText = "1" + item.Name.ToLower().Replace(" ", "_") + " " + item.Name;
                }
                else if (IsIFile(item))
                {
                    nodeTypeXmlEl.InnerText = "1";
                    iconAndNameXmlEl.InnerText = "1" + item.Name.ToLower().Replace(" ", "_") + " " + item.Name;
                }
                else if (IsOrganizationalUnit(item))
                {
                    nodeTypeXmlEl.InnerText = "4";
                    iconAndNameXmlEl.InnerText = "0" + item.Name.ToLower().Replace(" ", "_") + " " + item.Name;
                }
                else if (IsGroup(item))
                {
                    nodeTypeXmlEl.InnerText = "5";
                    iconAndNameXmlEl.InnerText = "1" + item.Name.ToLower().Replace(" ", "_") + " " + item.Name;
                }
                else if (IsSite(item))
                {
                    nodeTypeXmlEl.InnerText = "6";
                    iconAndNameXmlEl.InnerText = "0" + item.Name.ToLower().Replace(" ", "_") + " " + item.Name;
                }
                else
                {
                    // A node that matches none of the checks gets code 7 and prefix 1.
                    nodeTypeXmlEl.InnerText = "7";
                    iconAndNameXmlEl.InnerText = "1" + item.Name.ToLower().Replace(" ", "_") + " " + item.Name;
                }

                // Only File instances get a size and a shortened URL. A failure in either call
                // keeps whatever was set before it, so if the size lookup throws, UrlPath keeps
                // the application-prefixed path. The short path replaces that value and carries no
                // application prefix.
                if (IsFile(item))
                {
                    try
                    {
                        sizeXmlEl.InnerText = GetSizeFromNode(item);
                        urlXmlEl.InnerText = GetShortUrlPath(item);
                    }
                    catch { }
                }

                subXmlEl.AppendChild(idXmlEl);
                subXmlEl.AppendChild(nameXmlEl);
                subXmlEl.AppendChild(sizeXmlEl);
                subXmlEl.AppendChild(iconAndNameXmlEl);
                subXmlEl.AppendChild(creationDateXmlEl);
                subXmlEl.AppendChild(createdByXmlEl);
                subXmlEl.AppendChild(modifyDateXmlEl);
                subXmlEl.AppendChild(modifiedByXmlEl);
                subXmlEl.AppendChild(nodeTypeXmlEl);
                subXmlEl.AppendChild(urlXmlEl);
                subXmlEl.AppendChild(lockedByXmlEl);
                subXmlEl.AppendChild(indexXmlEl);

                xmlEl.AppendChild(subXmlEl);
            }
        }

        /// <summary>
        /// Each helper is a plain runtime type test. IsIFile and IsIFolder test interfaces, while
        /// IsFile and IsFolder test classes, so a node can pass one test of a pair and fail the
        /// other.
        /// </summary>
        private static bool IsSite(Node item)
        {
            return (item as Site != null) ? true : false;
        }

        private static bool IsFolder(Node node)
        {
            return (node as Folder != null) ? true : false;
        }

        private static bool IsContentType(Node node)
        {
            return (node as ZensaVel.PortalEngine.Schema.ContentType != null) ? true : false;
        }

        private static bool IsDomain(Node node)
        {
            return (node as Domain != null) ? true : false;
        }

        private static bool IsPage(Node node)
        {
            return (node as Page != null) ? true : false;
        }

        private static bool IsIFile(Node node)
        {
            return (node as IFile != null) ? true : false;
        }

        private static bool IsUser(Node node)
        {
            return (node as User != null) ? true : false;
        }

        private static bool IsGroup(Node node)
        {
            return (node as Group != null) ? true : false;
        }

        private static bool IsOrganizationalUnit(Node node)
        {
            return (node as OrganizationalUnit != null) ? true : false;
        }

        private static bool IsFile(Node node)
        {
            return (node as File != null) ? true : false;
        }

        private static bool IsIFolder(Node node)
        {
            return (node as IFolder != null) ? true : false;
        }

        /// <summary>
        /// Expects a node that implements IFolder; the folder branch of SetGridDataSource checks
        /// this before calling. The returned document has an Items root even when there are no
        /// children.
        /// </summary>
        private static XmlDocument GetNodesByParent(Node folder)
        {
            if (folder == null)
                throw new ArgumentNullException("folder");

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement xmlEl = xmlDoc.CreateElement("Items");

            xmlDoc.AppendChild(xmlEl);

            if (folder != null)
            {
                NodeList<Node> children = (folder as IFolder).Children;
                AddListToXml(children, xmlDoc, xmlEl);
            }

            return xmlDoc;
        }

        /// <summary>
        /// Formats the binary size with the invariant culture and parses it back as a long, using 0
        /// if parsing fails; a size of 2048 comes back as "2048". The cast to File throws
        /// InvalidCastException for any other node, and AddListToXml only calls this for File
        /// nodes.
        /// </summary>
        private static string GetSizeFromNode(Node item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            long nodeSize = 0;
            if (!long.TryParse(((File)item).Binary.Size.ToString(System.Globalization.CultureInfo.InvariantCulture), out nodeSize))
            {
                nodeSize = 0;
            }

            return nodeSize.ToString();
        }

        /// <summary>
        /// When the node belongs to a site that serves the current request URL, that site's path is
        /// cut off the front. For example, site path /Root/Sites/Default and item
        /// /Root/Sites/Default/a.txt give /a.txt. Otherwise the full repository path is returned.
        /// </summary>
        private static string GetShortUrlPath(Node item)
        {
            if (item == null)
                throw new ArgumentNullException("item");

            Site site = Site.GetSiteByNode(item);

            if (site == null || !site.IsRequested(HttpContext.Current.Request.Url))
                return item.Path;

            return item.Path.Substring(site.Path.Length);
        }

        /// <summary>
        /// Finds the unit's children with a query on ParentId equal to the unit's id, instead of
        /// through a Children collection.
        /// </summary>
        private static NodeList<Node> GetOUChildren(OrganizationalUnit ou)
        {
            NodeQuery query = new NodeQuery();
            query.Add(new IntExpression(IntAttribute.ParentId, ValueOperator.Equal, ou.Id));

            return query.Execute();
        }

        /// <summary>
        /// A null unit gives an empty Items document rather than an error.
        /// </summary>
        private static XmlDocument GetOUNodesByParent(OrganizationalUnit ou)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement xmlEl = xmlDoc.CreateElement("Items");

            xmlDoc.AppendChild(xmlEl);

            if (ou != null)
            {
                AddListToXml(GetOUChildren(ou), xmlDoc, xmlEl);
            }

            return xmlDoc;
        }

        /// <summary>
        /// Returns an empty string when no node loads for the id.
        /// </summary>
        public static string GetPathById(int nodeId)
        {
            string path = string.Empty;
            Node node = Node.LoadNode(nodeId);
            if (node != null)
                path = node.Path;
            return path;
        }
    }
}
