using System;
using Xunit;

namespace PortalEngine.Tests.Web
{
    /// <summary>
    /// The Portal Explorer's jobs that change the repository: new content, new content type,
    /// move, copy and delete, as the page's script posts them.
    /// </summary>
    [Collection("web")]
    public class ExplorerEditTests
    {
        private const string Page = "/Default.aspx";
        private const string Dialog = "SNDialog1$upDialog";

        /// <summary>
        /// The page is loaded first so the postback has its form fields to send.
        /// </summary>
        internal static Browser Open(string user, int treeNodeId)
        {
            var browser = new Browser(user);
            browser.Get(Page);
            browser.PostBack("SNTreeMain", "select:" + treeNodeId, "ScriptManager1");
            return browser;
        }

        /// <summary>
        /// New content under the selected tree node, as the toolbar and the dialog's Save do it.
        /// </summary>
        internal static string NewContent(Browser browser, string name, string type = "Folder")
        {
            // The toolbar opens the dialog for the type. Its content view is always index 0 here.
            browser.PostBack("Toolbar1", "x:tbNew" + type + ":toolbar", "ScriptManager1");
            browser.Fields["SNDialog1$ContentView_New_0$Name"] = name;
            return browser.PostBack(null, null, Dialog, "SNDialog1$ContentView_New_0$btnSave", "Save");
        }

        /// <summary>
        /// The GUID makes the name unique per call. The id is found by path, so IdOf's assert fails
        /// here if the save did not create the item.
        /// </summary>
        internal static int Unique(Browser admin, string parentPath, out string name, string type = "Folder")
        {
            name = "f" + Guid.NewGuid().ToString("N");
            var browser = Open("Admin", ExplorerTests.IdOf(admin, parentPath));
            NewContent(browser, name, type);
            return ExplorerTests.IdOf(admin, parentPath + "/" + name);
        }

        [Fact]
        public void NewContentNeedsASelectionAndAValidNameThenAppearsUnderTheTreeNode()
        {
            var admin = new Browser("Admin");
            var documents = ExplorerTests.IdOf(admin, "/Root/Sites/Default_Site/Documents");
            admin.Get(Page);
            admin.PostBack("Toolbar1", "x:tbNewFolder:toolbar", "ScriptManager1");
            // With nothing selected, the toolbar shows an alert instead of a dialog.
            Assert.Contains("Ext.Msg.alert('Information', 'An item must be selected", admin.Html);

            admin.PostBack("SNTreeMain", "select:" + documents, "ScriptManager1");
            // An empty name fails validation and the dialog stays open with its content view.
            Assert.Contains("Name is required.", NewContent(admin, string.Empty));
            Assert.Contains("ContentView_New_0", admin.Panel("SNDialog1_upDialog"));

            var name = "f" + Guid.NewGuid().ToString("N");
            admin.Fields["SNDialog1$ContentView_New_0$Name"] = name;
            // A valid save hides the dialog, and the folder then shows in the grid.
            Assert.Contains("SN.Dialog.hide('SNDialog1')", admin.PostBack(null, null, Dialog, "SNDialog1$ContentView_New_0$btnSave", "Save"));
            Assert.Contains("<Name>" + name + "</Name>", admin.Get(Page + "?ctl=grid&node=" + documents));
        }

        [Fact]
        public void NewContentDialogsOfTwoUsersKeepTheirOwnTypes()
        {
            var admin = new Browser("Admin");
            var documents = ExplorerTests.IdOf(admin, "/Root/Sites/Default_Site/Documents");
            var browser = Open("Admin", documents);
            browser.PostBack("Toolbar1", "x:tbNewFolder:toolbar", "ScriptManager1");
            // The Editor opens a Page dialog between Admin's opening and saving. Admin's save must
            // still create a Folder, so the item's NodeType must stay 0.
            Open("Editor", documents).PostBack("Toolbar1", "x:tbNewPage:toolbar", "ScriptManager1");
            var name = "f" + Guid.NewGuid().ToString("N");
            browser.Fields["SNDialog1$ContentView_New_0$Name"] = name;
            browser.PostBack(null, null, Dialog, "SNDialog1$ContentView_New_0$btnSave", "Save");
            Assert.Matches("<Name>" + name + "</Name>((?!</Item>).)*<NodeType>0</NodeType>", admin.Get(Page + "?ctl=grid&node=" + documents));
        }

        [Fact]
        public void NewContentTypeIsInstalledAndOfferedOrItsErrorShown()
        {
            // Node 1 is the tree's Root.
            var admin = Open("Admin", 1);
            var name = "T" + Guid.NewGuid().ToString("N");
            admin.PostBack("Toolbar1", "x:tbNewContentType:toolbar", "ScriptManager1");
            admin.Fields["SNDialog1$NewContentTypeUserControl$TbContentType"] = "<ContentType name='" + name + "' parentType='Folder' />";
            admin.PostBack(null, null, Dialog, "SNDialog1$NewContentTypeUserControl$BtnSave", "Save");
            // A type whose parent type is Folder is offered as "New <name>" in the actions menu.
            Assert.Contains("text: 'New " + name + "'", admin.PostBack("Toolbar1", "x:tbActions:toolbar", "ScriptManager1"));

            // Root is selected again before the second install, which has the same name and must
            // be refused with the error shown.
            admin.PostBack("SNTreeMain", "select:1", "ScriptManager1");
            admin.PostBack("Toolbar1", "x:tbNewContentType:toolbar", "ScriptManager1");
            admin.Fields["SNDialog1$NewContentTypeUserControl$TbContentType"] = "<ContentType name='" + name + "' />";
            admin.PostBack(null, null, Dialog, "SNDialog1$NewContentTypeUserControl$BtnSave", "Save");
            Assert.Contains("The following error has occured during installing your contenttype: The content type '" + name + "' is installed already.", admin.Panel("SNDialog1_upDialog"));
        }

        [Fact]
        public void MoveAndCopyPutTheSelectedNodeUnderTheDialogTreesTarget()
        {
            var admin = new Browser("Admin");
            string source, target;
            var sourceId = Unique(admin, "/Root/Sites/Default_Site/Documents", out source);
            var targetId = Unique(admin, "/Root/Sites/Default_Site/Documents", out target);

            var browser = Open("Admin", sourceId);
            // The copy lands inside target, as target/source.
            browser.PostBack("Toolbar1", "x:tbCopy:toolbar", "ScriptManager1");
            browser.PostBack("SNDialogCMD$SNTreeCMD", "select:" + targetId, "ScriptManager1");
            Assert.Contains("/Root/Sites/Default_Site/Documents/" + target, browser.Panel("SNDialogCMD_CMDDialogHeaderUpdatePanel"));
            browser.PostBack(null, null, "SNDialogCMD$UpDialogCMD", "SNDialogCMD$BtnCopyCMD", "Copy");
            Assert.Contains("<UrlPath>/Root/Sites/Default_Site/Documents/" + target + "/" + source + "</UrlPath>", admin.Get(Page + "?ctl=grid&node=" + targetId));

            browser = Open("Admin", targetId);
            // Moving target into source takes the copy along, which gives source/target/source.
            // That item is found by a name search, and the full path tells it apart from the
            // original source.
            browser.PostBack("Toolbar1", "x:tbMove:toolbar", "ScriptManager1");
            browser.PostBack("SNDialogCMD$SNTreeCMD", "select:" + sourceId, "ScriptManager1");
            browser.PostBack(null, null, "SNDialogCMD$UpDialogCMD", "SNDialogCMD$BtnMoveCMD", "Move");
            Assert.Contains("<UrlPath>/Root/Sites/Default_Site/Documents/" + source + "/" + target + "/" + source + "</UrlPath>",
                admin.Get(Page + "?ctl=grid&searchQuery=" + Uri.EscapeDataString("<q><FullText>name:" + source + "</FullText></q>")));
        }

        [Fact]
        public void DeleteConfirmsThePathAndRefusesAUserWithoutTheRight()
        {
            var admin = new Browser("Admin");
            string name;
            var id = Unique(admin, "/Root/Sites/Default_Site/Documents", out name);
            var documents = ExplorerTests.IdOf(admin, "/Root/Sites/Default_Site/Documents");

            var editor = Open("Editor", id);
            // The Editor sees the confirm with the path but lacks the right. Ok only hides the
            // dialog.
            editor.PostBack("Toolbar1", "x:tbDelete:toolbar", "ScriptManager1");
            Assert.Contains("Deleting... /Root/Sites/Default_Site/Documents/" + name, editor.Panel("SNDialog1_upDialog"));
            editor.PostBack(null, null, Dialog, "SNDialog1$ConfirmDeleteButton", "Delete Node(s)");
            Assert.Contains("You have no permission to delete", editor.Panel("SNDialog1_upDialog"));
            Assert.Contains("SN.Dialog.hide('SNDialog1')", editor.PostBack(null, null, Dialog, "SNDialog1$BtnAlertOk", "Ok"));

            var browser = Open("Admin", id);
            browser.PostBack("Toolbar1", "x:tbDelete:toolbar", "ScriptManager1");
            browser.PostBack(null, null, Dialog, "SNDialog1$ConfirmDeleteButton", "Delete Node(s)");
            // After Admin's delete, the selection moves to the parent folder.
            Assert.Equal(documents.ToString(), browser.Fields["SelectedTreeNodeIdHidden"]);
            Assert.DoesNotContain("<Name>" + name + "</Name>", admin.Get(Page + "?ctl=grid&node=" + documents));
        }
    }
}
