using System;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using Xunit;

namespace PortalEngine.Tests.Web
{
    /// <summary>
    /// The Portal Explorer page's browsing jobs, through the running web application.
    /// </summary>
    [Collection("web")]
    public class ExplorerTests
    {
        private const string Page = "/Default.aspx";

        internal static int IdOf(Browser browser, string path)
        {
            // The search uses only the last path segment, and several items may share that name.
            var xml = browser.Get(Page + "?ctl=grid&searchQuery=" + HttpUtility.UrlEncode("<q><FullText>name:" + path.Substring(path.LastIndexOf('/') + 1) + "</FullText></q>"));
            // The full UrlPath picks the right one. The tempered token keeps ID and UrlPath in the
            // same item, and Regex.Escape keeps path characters literal.
            var match = Regex.Match(xml, "<ID>(\\d+)</ID>(?:(?!</Item>).)*<UrlPath>" + Regex.Escape(path) + "</UrlPath>");
            Assert.True(match.Success, "no item at " + path);
            return int.Parse(match.Groups[1].Value);
        }

        [Fact]
        public void OpensForAdminWithToolbarAndRefusesTheVisitor()
        {
            var admin = new Browser("Admin");
            var html = admin.Get(Page);
            Assert.Equal(HttpStatusCode.OK, admin.Status);
            Assert.Contains("You are logged in as Admin", html);
            Assert.Contains("text: 'New Folder'", html);
            Assert.Contains("text: 'New ContentType'", html);
            Assert.DoesNotContain("New GenericContent", html);
            Assert.Contains("set_baseUrl('Default.aspx/it\\u0027s/')", admin.Get(Page + "/it%27s/x"));

            var visitor = new Browser(null);
            // The visitor gets exactly this body together with a 401.
            Assert.Equal("Access denied (%NODE%) {0}", visitor.Get(Page));
            Assert.Equal(HttpStatusCode.Unauthorized, visitor.Status);
        }

        [Fact]
        public void TreeDataGivesTheRootThenFolderLikeChildren()
        {
            var admin = new Browser("Admin");
            // The "root" request gives only the Root node, with id 1.
            Assert.Equal("[{\"id\":\"1\",\"text\":\"Root\",\"iconCls\":\"treeFolder treeNode\",\"cls\":\"Cls\"}]", admin.Get(Page + "?ctl=tree&node=root"));
            var children = admin.Get(Page + "?ctl=tree&node=1");
            // Each child's icon class follows its type: Folder, Domain and OrgUnit.
            Assert.Contains("\"text\":\"Sites\",\"iconCls\":\"treeNode snIconSmall_Folder\"", children);
            Assert.Contains("\"text\":\"BuiltIn\",\"iconCls\":\"treeNode snIconSmall_Domain\"", admin.Get(Page + "?ctl=tree&node=" + IdOf(admin, "/Root/IMS")));
            var members = admin.Get(Page + "?ctl=tree&node=" + IdOf(admin, "/Root/IMS/BuiltIn"));
            Assert.Contains("\"text\":\"Portal\",\"iconCls\":\"treeNode snIconSmall_OrgUnit\"", members);
        }

        [Fact]
        public void GridDataListsAFolderOrUnitAndFailsOnANonNumericNode()
        {
            var admin = new Browser("Admin");
            var items = admin.Get(Page + "?ctl=grid&node=" + IdOf(admin, "/Root/IMS/BuiltIn/Portal"));
            Assert.Contains("<Name>Admin</Name>", items);
            Assert.Contains("<NodeType>2</NodeType>", items);
            Assert.Contains("<Name>Editors</Name>", items);

            // The null parent's ArgumentNullException is thrown: no Items come.
            Assert.DoesNotContain("<Items>", admin.Get(Page + "?ctl=grid&node=abc"));
        }

        [Fact]
        public void SelectingShowsDataSheetVersionsAndSecurityAndDoubleClickOpensAFolder()
        {
            var admin = new Browser("Admin");
            var sites = IdOf(admin, "/Root/Sites");
            var site = IdOf(admin, "/Root/Sites/Default_Site");
            var readme = FilesAndPreviewTests.ItemId(admin, IdOf(admin, "/Root/Sites/Default_Site/Documents"), "readme.txt");
            admin.Get(Page);
            admin.PostBack("SNTreeMain", "select:" + sites, "ScriptManager1");
            Assert.Contains("ContentView_Edit_" + sites, admin.Panel("DataSheetUpdatePanel"));
            Assert.Contains("This content has no earlier versions.", admin.Panel("VersionUpdatePanel"));
            Assert.Contains("SecurityEntryList", admin.Panel("SecurityUpdatePanel"));
            // A tree selection fills the sheet, versions and security panels and reloads the grid
            // for that node.
            Assert.Contains("SN.Controls.Grid.load('NodeGridView1_SNGridMain2','node=" + sites + "')", admin.Html);

            admin.PostBack("NodeGridView1$SNGridMain2", "select:" + site, "ScriptManager1");
            Assert.Contains("ContentView_Edit_" + site, admin.Panel("DataSheetUpdatePanel"));
            // A double click on a file only opens its data sheet.
            admin.PostBack("NodeGridView1$SNGridMain2", "dblclick:" + readme, "ScriptManager1");
            Assert.Contains("ContentView_Edit_" + readme, admin.Panel("DataSheetUpdatePanel"));

            // The grid's script posts a double click alone: the folder becomes the selection as in the tree.
            admin.PostBack("NodeGridView1$SNGridMain2", "dblclick:" + site, "ScriptManager1");
            Assert.Contains("node=" + site, admin.Html);
            // The tree path is built from ids, starting at Root's 1.
            Assert.Contains("/1/" + sites + "/" + site, admin.Html);
            Assert.Contains("ContentView_Edit_" + site, admin.Panel("DataSheetUpdatePanel"));
            Assert.Equal(site.ToString(), admin.Fields["SelectedTreeNodeIdHidden"]);
            Assert.Equal("/Root/Sites/Default_Site", admin.Fields["TxtPath"]);
        }

        [Fact]
        public void GoToPathSelectsTheFolderOrShowsTheWrongPathLabel()
        {
            var admin = new Browser("Admin");
            var documents = IdOf(admin, "/Root/Sites/Default_Site/Documents");
            // Loaded again so the path field starts fresh for each Go.
            admin.Get(Page);
            admin.Fields["TxtPath"] = "/Root/Sites/Default_Site/Documents/readme.txt";
            // A path to a file selects its containing folder.
            admin.PostBack(null, null, "UppToolbar", "BtnGo", "Go");
            Assert.Contains("node=" + documents, admin.Html);

            admin.Get(Page);
            admin.Fields["TxtPath"] = "/Root/Nowhere";
            admin.PostBack(null, null, "UppToolbar", "BtnGo", "Go");
            Assert.Contains("Wrong path", admin.Panel("UppToolbar"));
        }

        [Fact]
        public void SearchListsMatchesFilteredByTypeAndName()
        {
            var admin = new Browser("Admin");
            admin.Get(Page);
            admin.Fields["txtFullTextSearch"] = "readme";
            admin.PostBack(null, null, "UpdatePanel1", "btnSearch", "Search");
            // The search button's query is read from the script's searchQuery parameter, which
            // ends at a backslash or apostrophe, and is then decoded and re-encoded for the grid
            // request.
            var query = HttpUtility.UrlDecode(Regex.Match(admin.Html, "searchQuery=([^\\\\']+)").Groups[1].Value);
            Assert.Contains("<Name>readme.txt</Name>", admin.Get(Page + "?ctl=grid&searchQuery=" + HttpUtility.UrlEncode(query)));

            Func<string, string> search = text => admin.Get(Page + "?ctl=grid&searchQuery=" + HttpUtility.UrlEncode("<q><FullText>" + text + "</FullText></q>"));
            var pages = search("type:Page");
            Assert.Contains("<Name>About</Name>", pages);
            Assert.DoesNotContain("<Name>readme.txt</Name>", pages);
            // "-type:Page" excludes pages, so About drops out although "Abo" alone finds it.
            Assert.DoesNotContain("<Name>About</Name>", search("Abo -type:Page"));
            Assert.Contains("<Name>About</Name>", search("Abo"));
            Assert.DoesNotContain("<Name>Archive</Name>", search("name:Abo"));
            // A name: match ignores case, as "archive" finds Archive.
            Assert.Contains("<Name>Archive</Name>", search("name:archive"));
        }

        [Fact]
        public void DeepLinkSelectsTheNodeInTheTreeAsThePagesSelection()
        {
            var admin = new Browser("Admin");
            var sites = IdOf(admin, "/Root/Sites");
            var site = IdOf(admin, "/Root/Sites/Default_Site");
            // NodeId in the query string selects the node as if it were picked in the tree.
            var html = admin.Get(Page + "?NodeId=" + site);
            Assert.Contains("SN.Controls.Tree.selectPath('SNTreeMain','/1/" + sites + "/" + site + "')", html);
            Assert.Contains("SN.Controls.Grid.load('NodeGridView1_SNGridMain2','node=" + site + "')", html);
            Assert.Contains("ContentView_Edit_" + site, html);
            Assert.Equal(site.ToString(), admin.Fields["SelectedNodeIdHidden"]);
        }
    }
}
