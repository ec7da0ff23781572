using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace PortalEngine.Tests.Web
{
    /// <summary>
    /// The data sheet's actions, the version list and the security settings of the selected node.
    /// </summary>
    [Collection("web")]
    public class DataSheetTests
    {
        private const string Sheet = "DataSheetUpdatePanel";
        private const string Security = "SecurityUpdatePanel";

        /// <summary>
        /// Clicks the named button of the node's edit content view and returns the data sheet panel
        /// that the postback sends back.
        /// </summary>
        private static string Act(Browser browser, int id, string button)
        {
            browser.PostBack(null, null, Sheet, "ContentView_Edit_" + id + "$" + button, "x");
            return browser.Panel(Sheet);
        }

        private static string LockedBy(Browser admin, int parentId, int id)
        {
            // The tempered token stops at "</Item>", so LockedBy comes from the same item as the
            // ID. An empty result means either not locked or no such item.
            return Regex.Match(admin.Get("/Default.aspx?ctl=grid&node=" + parentId), "<ID>" + id + "</ID>(?:(?!</Item>).)*<LockedBy>([^<]*)").Groups[1].Value;
        }

        /// <summary>
        /// A new security entry for the user found by the filter, with the settings (type, value,
        /// ...); gives the panel the search showed.
        /// </summary>
        private static string AddEntry(Browser browser, string filter, int userId, params string[] settings)
        {
            // Every field of the new-entry form carries this prefix.
            const string add = "SecuritySettingsControl$NewSecuritySettingsUC$";
            browser.PostBack("SecuritySettingsControl$NewSecurityEntryButton", string.Empty, Security);
            // The form must be open before the search fields exist to be filled.
            Assert.Contains("RunApplication_settings", browser.Panel(Security));
            browser.Fields[add + "Security_SearchType"] = "User";
            browser.Fields[add + "Security_SearchTypeFilter"] = filter;
            browser.PostBack(null, null, Security, add + "BtnSecurity_Search", "Search");
            // Kept from before the add, so callers can check what the search offered.
            var found = browser.Panel(Security);
            browser.Fields[add + "Security_SearchResult"] = userId.ToString();
            browser.PostBack(null, null, Security, add + "BtnAddSelections", ">>");
            // Dropped so the add posts only the moved selection and not the search list's pick.
            browser.Fields.Remove(add + "Security_SearchResult");
            browser.Fields[add + "Security_SelectedSecurityResult"] = userId.ToString();
            // Settings come in name and value pairs. An odd count throws at settings[i + 1].
            for (var i = 0; i < settings.Length; i += 2)
                browser.Fields[add + settings[i] + "_settings"] = settings[i + 1];
            browser.PostBack(null, null, Security, add + "BtnAddSecuritySettings", "Add");
            return found;
        }

        /// <summary>
        /// A user given Save on the folder creates "own", and then the user is deleted. The grid
        /// must still list the item.
        /// </summary>
        [Fact]
        public void GridListsContentWhoseCreatorIsDeleted()
        {
            var admin = new Browser("Admin");
            string folder, user;
            var folderId = ExplorerEditTests.Unique(admin, "/Root/Sites/Default_Site/Documents", out folder);
            var userId = ExplorerEditTests.Unique(admin, "/Root/IMS/BuiltIn/Portal", out user, "User");
            AddEntry(ExplorerEditTests.Open("Admin", folderId), user, userId, "Save", "Allow");
            ExplorerEditTests.NewContent(ExplorerEditTests.Open(user, folderId), "own");

            var browser = ExplorerEditTests.Open("Admin", userId);
            // The toolbar only opens the confirm dialog. The second post does the delete.
            browser.PostBack("Toolbar1", "x:tbDelete:toolbar", "ScriptManager1");
            browser.PostBack(null, null, "SNDialog1$upDialog", "SNDialog1$ConfirmDeleteButton", "Delete Node(s)");
            Assert.Contains("<Name>own</Name>", admin.Get("/Default.aspx?ctl=grid&node=" + folderId));
        }

        [Fact]
        public void ActionsFollowTheLockAndTheRights()
        {
            var admin = new Browser("Admin");
            string name;
            var site = ExplorerTests.IdOf(admin, "/Root/Sites/Default_Site");
            var id = ExplorerEditTests.Unique(admin, "/Root/Sites/Default_Site", out name, "Page");
            var browser = ExplorerEditTests.Open("Admin", id);
            var editor = ExplorerEditTests.Open("Editor", id);

            // An undo on a checked-in page is refused. The text must match the page's message
            // exactly.
            Assert.Contains("This content is cheked in.", Act(browser, id, "btnUndoCheckOut"));
            browser.Fields["ContentView_Edit_" + id + "$IsExternal"] = "x";
            // A non-number in IsExternal fails validation. The value is reset to "0" so later
            // saves pass.
            Assert.Contains("IsExternal must be a whole number.", Act(browser, id, "btnSave"));
            browser.Fields["ContentView_Edit_" + id + "$IsExternal"] = "0";

            Act(browser, id, "btnCheckOut");
            Assert.Equal("Admin", LockedBy(admin, site, id));
            // While Admin holds the lock, the Editor's save and undo are refused, and check-in and
            // force check-in leave the lock in place.
            Assert.Contains("checked out by another user", Act(editor, id, "btnSave"));
            Assert.Contains("checked out by another user", Act(editor, id, "btnUndoCheckOut"));
            Act(editor, id, "btnCheckIn");
            Act(editor, id, "btnForceCheckIn");
            Assert.Equal("Admin", LockedBy(admin, site, id));
            Act(browser, id, "btnCheckIn");
            Assert.Equal(string.Empty, LockedBy(admin, site, id));

            Act(editor, id, "btnCheckOut");
            // Admin's force check-in releases a lock held by the Editor.
            Act(browser, id, "btnForceCheckIn");
            Assert.Equal(string.Empty, LockedBy(admin, site, id));

            Act(browser, id, "btnPublish");
            Act(browser, id, "btnApprove");
            Assert.Contains("btnView_V2_0_Approved", browser.Panel("VersionUpdatePanel"));
            // Reject applies only to a version waiting for approval, so the approved 2.0 gets no
            // Rejected entry.
            Assert.Contains("Only a version waiting for approval", Act(browser, id, "btnReject"));
            Assert.DoesNotContain("Rejected", browser.Panel("VersionUpdatePanel"));
        }

        [Fact]
        public void VersionsAreListedRestoredAndViewed()
        {
            var admin = new Browser("Admin");
            string name;
            var id = ExplorerEditTests.Unique(admin, "/Root/Sites/Default_Site/Documents", out name);
            var browser = ExplorerEditTests.Open("Admin", id);
            Assert.Contains("This content has no earlier versions.", browser.Panel("VersionUpdatePanel"));

            // The rename makes draft 1.1. Restoring 1.0 then makes draft 1.2 with the old name.
            browser.Fields["ContentView_Edit_" + id + "$Name"] = name + "x";
            Act(browser, id, "btnSave");
            browser.PostBack("VersionList1$btnRestore_V1_0_Approved", string.Empty, "VersionUpdatePanel");
            var versions = browser.Panel("VersionUpdatePanel");
            Assert.Contains("btnView_V1_2_Draft", versions);
            // The newest version offers no restore button.
            Assert.DoesNotContain("btnRestore_V1_2_Draft", versions);
            Assert.Contains("<Name>" + name + "</Name>", admin.Get("/Default.aspx?ctl=grid&node=" + ExplorerTests.IdOf(admin, "/Root/Sites/Default_Site/Documents")));

            browser.PostBack("VersionList1$btnView_V1_1_Draft", string.Empty, "VersionUpdatePanel");
            // The "\\n" in C# source is a literal backslash-n inside the script string.
            Assert.Contains("Ext.Msg.alert('Version 1.1', 'Name: " + name + "x\\n", browser.Html);
        }

        [Fact]
        public void ASaveThatChangesNothingKeepsAMultiLineField()
        {
            var admin = new Browser("Admin");
            string name;
            var id = ExplorerEditTests.Unique(admin, "/Root/Sites/Default_Site/Documents", out name);
            var browser = ExplorerEditTests.Open("Admin", id);
            browser.Fields["ContentView_Edit_" + id + "$Description"] = "a";
            Act(browser, id, "btnSave");
            // The second save changes nothing, yet the multi-line field must keep its value.
            Act(browser, id, "btnSave");
            Assert.Equal("a", browser.Fields["ContentView_Edit_" + id + "$Description"]);
        }

        [Fact]
        public void SecurityEntriesAreShownEditedAddedAndBrokenAndADeniedOpenIs403()
        {
            var admin = new Browser("Admin");
            string name;
            var site = ExplorerTests.IdOf(admin, "/Root/Sites/Default_Site");
            var id = ExplorerEditTests.Unique(admin, "/Root/Sites/Default_Site", out name, "Page");
            var editorId = ExplorerTests.IdOf(admin, "/Root/IMS/BuiltIn/Portal/Editor");
            var browser = ExplorerEditTests.Open("Admin", id);
            // The inherited site entry's id. Its trailing number is reused below to find the same
            // entry after the post on the site id.
            var editors = Regex.Match(browser.Panel(Security), "SecuritySettingsControl\\$(\\d+_View_" + site + "_\\d+)").Groups[1].Value;
            // A new page starts with no entries of its own.
            Assert.Empty(Regex.Matches(browser.Panel(Security), "_Edit_"));

            browser.PostBack("SecuritySettingsControl$" + editors, string.Empty, Security);
            Assert.Contains("Publish - Allow", browser.Panel(Security));

            // Filter "edit" must offer the Editor. The entry allows Delete and denies Open, and
            // the Open deny drives the 403 below.
            Assert.Contains("<option value=\"" + editorId + "\">Editor</option>", AddEntry(browser, "edit", editorId, "Delete", "Allow", "Open", "Deny"));
            var own = Regex.Match(browser.Panel(Security), "SecuritySettingsControl\\$(\\d+_Edit_" + id + "_" + editorId + ")").Groups[1].Value;

            browser.PostBack("SecuritySettingsControl$" + own, string.Empty, Security);
            // Radio index 0 is Allow and index 1 is Deny, as the two asserts show.
            Assert.Matches("Delete_settings_0\" type=\"radio\" name=\"[^\"]*\" value=\"Allow\" checked", browser.Panel(Security));
            browser.Fields["SecuritySettingsControl$Delete_settings"] = "Deny";
            browser.PostBack(null, null, Security, "SecuritySettingsControl$BtnSecuritySave", "Save");
            browser.PostBack("SecuritySettingsControl$" + own, string.Empty, Security);
            Assert.Matches("Delete_settings_1\" type=\"radio\" name=\"[^\"]*\" value=\"Deny\" checked", browser.Panel(Security));

            browser.PostBack("SecuritySettingsControl$" + site, string.Empty, Security);
            browser.PostBack("SNTreeMain", "select:" + id, "ScriptManager1");
            // Once the page is selected again, the inherited entry's number shows up under an
            // _Edit_ id. The panel encodes apostrophes, hence the Replace.
            Assert.Matches("_Edit_" + id + "_" + editors.Substring(editors.LastIndexOf('_') + 1) + "'", browser.Panel(Security).Replace("&#39;", "'"));

            // With Open denied, the Editor gets no entry list and a 403 on the page, while Admin
            // still gets 200.
            Assert.DoesNotContain("SecurityEntryList", ExplorerEditTests.Open("Editor", id).Panel(Security));
            var editor = new Browser("Editor");
            editor.Get("/" + name);
            Assert.Equal(HttpStatusCode.Forbidden, editor.Status);
            admin.Get("/" + name);
            Assert.Equal(HttpStatusCode.OK, admin.Status);
        }
    }
}
