/*
 * Renders a nested HTML list menu of pages under the current page's site. OnInit finds the site
 * and records its depth. RenderContents then picks a navigator root by trimming the current page
 * path to a set depth below the site, and queries every Page whose path starts with that root. It
 * builds an XML tree of those pages down to A_StartLevelEnd levels below the site, marks the
 * current page or its nearest listed ancestor as Active, and walks that tree to write li, a and
 * nested ul elements. Levels are counts of '/' characters in a path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ZensaVel.PortalEngine;
using ZensaVel.PortalEngine.PortalFileSystem;
using ZensaVel.PortalEngine.PortalFileSystem.Search;
using System.Xml;
using System.Web.UI.WebControls.WebParts;

namespace ZensaVel.PortalEngine.Portlets.Navigator
{
    public class NavigatorPortlet: Portlet
    {
        #region Private members
        /// <summary>
        /// Rebuilt on every render, it holds Page elements nested as the paths are; SetActiveMenu
        /// and the rendering methods query it with XPath.
        /// </summary>
        XmlDocument _sitemapXMLDoc;
        Site _site;
        /// <summary>
        /// Depth of the navigator root below the site, in path segments.
        /// </summary>
        int _a_startLevel = 3;
        /// <summary>
        /// Deepest level, counted below the site, that XMLFromPageNodes still adds to the tree.
        /// </summary>
        int _a_startLevelEnd = 4;
        bool _a_showHiddenPages = true;
        /// <summary>
        /// Slash count of the site path, e.g. 3 for "/Root/Sites/Demo"; the level settings are
        /// offsets from it.
        /// </summary>
        int _siteLevel = 0;
        int _navigatorRootLevel = 0;
        string _navigatorRootPath = "";
        string _currentPagePath = "";
        /// <summary>
        /// Used only by NodeLevel to split paths into segments.
        /// </summary>
        char[] _separator = new char[] { '/' };
        #endregion
        #region Properties
        [WebBrowsable(true)]
        [Personalizable(true)]
        [WebDisplayName("Show hidden pages in navigator")]
        [WebDescription("Set if the navigator should show hidden pages or not.")]        
        public bool A_ShowHiddenPages
        {
            get { return _a_showHiddenPages; }
            set { _a_showHiddenPages = value; }
        }
        [WebDescription("Set the start level of navigator.")]
        [Personalizable(true)]
        [WebDisplayName("Navigator start level")]
        [WebBrowsable(true)]
        public int A_StartLevel
        {
            // Values of zero or below read back as 1, while the field keeps the stored value.
            get { return (_a_startLevel <= 0) ? 1 : _a_startLevel; }
            set { _a_startLevel = value; }
        }
        [WebDescription("Set the end level of navigator.")]
        [WebBrowsable(true)]
        [Personalizable(true)]
        [WebDisplayName("Navigator end level")]
        public int A_StartLevelEnd
        {
            get { return _a_startLevelEnd; }
            set { _a_startLevelEnd = value; }
        }
        #endregion
        public NavigatorPortlet()
        {
            Name = "Navigator";
            Description = "A complex navigation portlet, such as multi level support.";
        }

        protected override void OnInit(EventArgs e)
        {
            // Set here in OnInit so that RenderContents can stop early when the current page
            // belongs to no site.
            _site = ZensaVel.PortalEngine.Site.GetSiteByNode(ZensaVel.PortalEngine.Page.Current);

            // Without a site, _siteLevel stays 0 and the navigator renders no menu.
            if (_site != null)
                _siteLevel = NumberOfLevels(_site.Path);
            
            base.OnInit(e);
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            if (_site == null)
                return;

            _sitemapXMLDoc = new XmlDocument();

            // The trimmed copy of this path becomes the navigator root; the untrimmed value is
            // kept for SetActiveMenu.
            _currentPagePath = ZensaVel.PortalEngine.Page.Current.Path;

            //get the parent node path, which is the root of the navigator
            _navigatorRootPath = _currentPagePath;
            int levelOfCurrentNode = NumberOfLevels(_navigatorRootPath);
            // Number of trailing segments to drop. With site level 3, start level 3 and current
            // path "/Root/Sites/Demo/a/b/c/d" (7 slashes), cutOf is 7 - 6 = 1, giving root
            // "/Root/Sites/Demo/a/b/c"; zero or a negative value leaves the path unchanged.
            int cutOf = levelOfCurrentNode - (_siteLevel + _a_startLevel);
            _navigatorRootPath = CutPath(cutOf, _navigatorRootPath);

            //get all the pagenodes using a query
            NodeQuery q = new NodeQuery();
            // StartsWith also matches the root page itself, which becomes the top element of the
            // tree.
            q.Add(new StringExpression(StringAttribute.Path, StringOperator.StartsWith, _navigatorRootPath));
            q.Add(new TypeExpression(ActiveSchema.NodeTypes["Page"]));
            NodeList<Node> result = q.Execute();
            
            List<Page> pageNodes = new List<Page>();
            foreach (Node node in result)
            {
                pageNodes.Add(node as Page);
            }            
            //sort the nodelist by the path
            NodeComparer<Page> nodeComparer = new NodeComparer<Page>();
            // XMLFromPageNodes keeps this list's order for siblings, so it sets the menu order.
            pageNodes.Sort(nodeComparer);
            //create the xml structure
            XmlElement xmlDocRoot = _sitemapXMLDoc.CreateElement("Root");

            _navigatorRootLevel = NumberOfLevels(_navigatorRootPath);

            // Tree building starts at the root's own depth, so the first elements added are pages
            // at exactly that slash count.
            XMLFromPageNodes(pageNodes, _navigatorRootLevel, xmlDocRoot);
           
            //then set the active menu
            _sitemapXMLDoc.AppendChild(xmlDocRoot);
            // Must come after AppendChild: the "//Page" queries search from the document node, so
            // an unattached tree would match nothing.
            SetActiveMenu();

            writer.AddAttribute(HtmlTextWriterAttribute.Class, "snMenu");
            writer.RenderBeginTag(HtmlTextWriterTag.Ul);
            RenderItemsFromSitemap(writer, _navigatorRootPath);
            writer.RenderEndTag();
                        
            base.RenderContents(writer);
        }

        private string CutPath(int level, string path)
        {
            for (int i = 1; i <= level; i++)
            {
                // Drops the last "/" and everything after it; a path with no "/" makes Substring
                // get -1 and throw.
                path = path.Substring(0, path.LastIndexOf("/"));
            }
            return path;
        }

        private void SetActiveMenu()
        {
            // Looks for the element whose Path equals the current page path exactly.
            XmlElement pn = _sitemapXMLDoc.SelectSingleNode("//Page[@Path=" + XPathLiteral(_currentPagePath) + "]") as XmlElement;

            XmlAttribute activeAtt = _sitemapXMLDoc.CreateAttribute("Active");
            activeAtt.Value = "true";

            if (pn == null)
            {
                // Used when the current page is not in the tree, e.g. it lies deeper than the end
                // level; the nearest ancestor that is in the tree is marked instead.
                string parentPathOfCurrentNode = ActiveParentOfNodePath(_currentPagePath);
                pn = _sitemapXMLDoc.SelectSingleNode("//Page[@Path=" + XPathLiteral(parentPathOfCurrentNode) + "]") as XmlElement;
            }
            if (pn != null)
                pn.Attributes.Append(activeAtt);
        }

        private string ActiveParentOfNodePath(string path)
        {
            //shorten the path by the name
            //if not found then try and cut again
            string tryPath = CutPath(1, path);
            
            // Each call removes one segment and tests it; "/a/b/c" tries "/a/b", then "/a", then
            // "".
            XmlNode pn = _sitemapXMLDoc.SelectSingleNode("//Page[@Path=" + XPathLiteral(tryPath) + "]");
            // Stops at the empty path, which is returned as the result when no ancestor was found.
            if (pn == null && tryPath != string.Empty)
            {
                tryPath = ActiveParentOfNodePath(tryPath);
            }
            return tryPath;
        }

        private void RenderItemsFromSitemap(HtmlTextWriter writer, string parentNodePath)
        {
            //select an XMLElement
            XmlNode startingXMLNode = _sitemapXMLDoc.SelectSingleNode("//Page[@Path=" + XPathLiteral(parentNodePath) + "]");
            // The root item is classed as first at position 1. If the root path has no Page
            // element (e.g. the start level lies below the end level), nothing is rendered.
            if (startingXMLNode != null)
                RenderPageNode(writer, startingXMLNode, "snPos1 snFirst");
        }

        /// <summary>
        /// The path as an XPath string literal: in apostrophes, else in quotes, else joined with
        /// concat(), since a literal cannot hold its own quote character.
        /// </summary>
        private static string XPathLiteral(string path)
        {
            if (!path.Contains("'"))
                return "'" + path + "'";
            if (!path.Contains("\""))
                return "\"" + path + "\"";
            // For a'b"c the replace gives a', "'", 'b"c, so the result is concat('a', "'", 'b"c').
            return "concat('" + path.Replace("'", "', \"'\", '") + "')";
        }

        private void RenderPageNode(HtmlTextWriter writer, XmlNode pageNode, string nodeClass)
        {
            string pageNodeDisplayName = pageNode.Attributes["PageNameInMenu"].Value;
            string pageNodePath = pageNode.Attributes["Path"].Value;
            // Link is site-relative: with site "/Root/Sites/Demo", path "/Root/Sites/Demo/a/b"
            // gives "/a/b".
            string href = pageNodePath.Substring(_site.Path.Length);
            // Parses the "True"/"False" text written by bool.ToString in XMLFromPageNodes.
            bool hidden = Convert.ToBoolean(pageNode.Attributes["Hidden"].Value);
            //get the navigation properties from the pagenode
            int isExternal = Convert.ToInt16(pageNode.Attributes["IsExternal"].Value);
            string outerUrl = pageNode.Attributes["OuterUrl"].Value;

            if (isExternal == 1)
                href = outerUrl; 

            // A hidden page is skipped, together with its whole subtree, only when hidden pages
            // are turned off; the navigator root is drawn even if hidden.
            if (!(!_a_showHiddenPages && hidden != false && pageNodePath != _navigatorRootPath))
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Class, nodeClass);
                writer.RenderBeginTag(HtmlTextWriterTag.Li);

                writer.AddAttribute(HtmlTextWriterAttribute.Href, href);
                string hClass = "snMenuLink";
                // The Active attribute is set only by SetActiveMenu, on at most one element.
                if (pageNode.Attributes["Active"] != null)
                    hClass += " snActiveMenu";
                writer.AddAttribute(HtmlTextWriterAttribute.Class, hClass);
                if (isExternal == 1)
                    writer.AddAttribute(HtmlTextWriterAttribute.Target, "_blank");

                writer.RenderBeginTag(HtmlTextWriterTag.A);

                writer.RenderBeginTag(HtmlTextWriterTag.Span);
                // The display name is HTML-encoded; the href is written through AddAttribute.
                writer.WriteEncodedText(pageNodeDisplayName);
                writer.RenderEndTag();

                writer.RenderEndTag();

                //render the chidren
                XmlNodeList pageChildContainer = pageNode.SelectNodes("Page");
                // The nested ul opens whenever child elements exist, even if each of them is then
                // skipped as hidden.
                if (pageChildContainer.Count != 0)
                {
                    writer.RenderBeginTag(HtmlTextWriterTag.Ul);
                    int posCounter = 1;
                    foreach (XmlNode page in pageChildContainer)
                    {
                        string style = "";
                        //calc the class of the li
                        //possible positioning: first, position1, position2, lats
                        if (pageChildContainer.Item(0) == page)
                            style = "snFirst ";
                        else
                            if (pageChildContainer.Item(pageChildContainer.Count - 1) == page)
                                style = "snLast ";

                        // The counter covers every child element, hidden ones included, e.g.
                        // "snFirst snPos1", "snPos2", "snLast snPos3".
                        style = style + "snPos" + (posCounter).ToString();

                        RenderPageNode(writer, page, style);
                        posCounter++;
                    }
                    writer.RenderEndTag();
                }

                writer.RenderEndTag();
            }
        }

        private void XMLFromPageNodes(List<Page> pageNodes, int level, XmlElement xmlParent)
        {        
            
            // Depth limit is absolute: with end level 4 and site level 3, pages with more than 7
            // slashes are never added.
            if (pageNodes.Count != 0 && level <= _a_startLevelEnd + _siteLevel)
            {
                foreach (Page page in pageNodes)
                {
                    int currentNodeLevel = NumberOfLevels(page.Path);
                    // Only pages at exactly this depth become elements here; deeper ones are
                    // reached through the recursion below.
                    if (currentNodeLevel == level)
                    {
                        XmlElement xmlPage = _sitemapXMLDoc.CreateElement("Page");
                        XmlAttribute aId = _sitemapXMLDoc.CreateAttribute("Id");
                        aId.Value = page.Id.ToString();
                        xmlPage.Attributes.Append(aId);
                        XmlAttribute aName = _sitemapXMLDoc.CreateAttribute("Name");
                        aName.Value = page.Name;
                        xmlPage.Attributes.Append(aName);
                        XmlAttribute aPath = _sitemapXMLDoc.CreateAttribute("Path");
                        aPath.Value = page.Path;
                        xmlPage.Attributes.Append(aPath);
                        XmlAttribute aPageNameInMenu = _sitemapXMLDoc.CreateAttribute("PageNameInMenu");
                        aPageNameInMenu.Value = page.PageNameInMenu;
                        xmlPage.Attributes.Append(aPageNameInMenu);
                        XmlAttribute aHidden = _sitemapXMLDoc.CreateAttribute("Hidden");
                        aHidden.Value = page.Hidden.ToString();
                        xmlPage.Attributes.Append(aHidden);
                        XmlAttribute aIsExternal = _sitemapXMLDoc.CreateAttribute("IsExternal");
                        aIsExternal.Value = page.Properties["IsExternal"].Value.ToString();
                        xmlPage.Attributes.Append(aIsExternal);
                        XmlAttribute aOuterUrl = _sitemapXMLDoc.CreateAttribute("OuterUrl");
                        aOuterUrl.Value = page.Properties["OuterUrl"].Value.ToString();
                        xmlPage.Attributes.Append(aOuterUrl);
                        XmlAttribute aLevel = _sitemapXMLDoc.CreateAttribute("Level");
                        // Level attribute is relative to the site, e.g. 7 slashes under a 3-slash
                        // site gives 4.
                        int xmlLevel = currentNodeLevel - _siteLevel;
                        aLevel.Value = xmlLevel.ToString();
                        xmlPage.Attributes.Append(aLevel);

                        //append attributes, subnodes and register parent
                        xmlParent.AppendChild(xmlPage);

                        //recursive call

                        int nextLevelNumber = level + 1;

                        List<Page> nextLevelPageNodes = new List<Page>();
                        //select the descendants of the node
                        foreach (Page p in pageNodes)
                        {
                            // Appending "/" stops a sibling such as "/a/bc" from counting as a
                            // descendant of "/a/b".
                            if (p.Path.StartsWith(page.Path + "/") && page.Path != p.Path)                            
                                nextLevelPageNodes.Add(p);                            
                        }

                        if (nextLevelPageNodes.Count != 0)
                        {
                            // Each recursion gets only the descendants of one page, so every page
                            // is attached under its own parent.
                            XMLFromPageNodes(nextLevelPageNodes, nextLevelNumber, xmlPage);
                        }
                    }
                }
            }

        }

        private int NumberOfLevels(string path)
        {
            return NumberOfLevels(path, 0, 0);
        }

        /// <summary>
        /// Counts '/' characters by recursing past each one found, e.g. "/Root/Sites/Demo" gives 3
        /// and a path without '/' gives 0.
        /// </summary>
        private int NumberOfLevels(string path, int startIndex, int level)               
        {
            int levelPos = path.IndexOf("/", startIndex);
            if (levelPos != -1)
            {
                startIndex = levelPos + 1;
                level++;
                level = NumberOfLevels(path, startIndex, level);
            }
            return level;
        }

        /// <summary>
        /// Returns the index of the last path segment equal to the node's name, counting the empty
        /// segment before the leading '/'; "/Root/Sites/Demo" with name "Demo" gives 3, and no
        /// match gives 0.
        /// </summary>
        private int NodeLevel(Node rootNode)
        {
            int rootNodeLevel = 0;
            int tempLevel = 0;            
            string rootNodeName = rootNode.Name;
            string rootNodePath = rootNode.Path;
            string[] splittedRootNodePath = rootNodePath.Split(_separator);
            
            foreach (string pathPart in splittedRootNodePath)
            {
                if (pathPart == rootNodeName)
                    rootNodeLevel = tempLevel;
                tempLevel++;
            }
            return rootNodeLevel;
        }

        /// <summary>
        /// Depth-first search by name through IFolder children, returning the first match in
        /// pre-order or null; a node that is not an IFolder is never returned, even if its name
        /// matches.
        /// </summary>
        private Node NodeByName(Node startNode, string nodeName)
        {
            Node result = null;
            IFolder container = startNode as IFolder;
            if (container != null)
            {
                if (startNode.Name == nodeName)
                    result = startNode;
                else
                    if (container.Children.Count != 0)
                    {
                        foreach (Node child in container.Children)
                        {
                            // After a match the remaining children are still iterated but no
                            // longer searched.
                            if (result == null)
                            {
                                result = NodeByName(child, nodeName);
                            }
                        }
                    }
            }
            return result;
        }
    }
}
