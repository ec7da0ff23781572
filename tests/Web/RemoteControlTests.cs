using System;
using System.Text.RegularExpressions;
using Xunit;

namespace PortalEngine.Tests.Web
{
    /// <summary>
    /// The Portal Remote Control on the portal pages, driven as its links and dialogs post back.
    /// </summary>
    [Collection("web")]
    public class RemoteControlTests
    {
        /// <summary>
        /// Posted names use $ as separator. Rendered ids use _ instead, as in
        /// ctl00_PortalRemoteControl1_sndlgPRC.
        /// </summary>
        private const string Prc = "ctl00$PortalRemoteControl1$";
        private const string Panel = Prc + "UpdatePortlet";
        private const string Dialog = Prc + "sndlgPRC$snupDlgPRC";

        /// <summary>
        /// Redirects after postbacks show up as "pageRedirect||url" entries in the response HTML,
        /// not as HTTP redirects.
        /// </summary>
        private static Browser Open(string path, string user = "Admin")
        {
            var browser = new Browser(user) { ScriptManager = "ctl00$ScriptManager1" };
            browser.Get(path);
            return browser;
        }

        /// <summary>
        /// New subpage under the page, as the dialog saves it; gives the new page's path.
        /// </summary>
        private static string NewPage(string parent)
        {
            // A "p" then 32 hex digits. EditDatasheetRenamesThePageOrCancels relies on this
            // single-letter prefix.
            var name = "p" + Guid.NewGuid().ToString("N");
            var browser = Open(parent);
            // The link first opens the dialog in the panel. Name is then filled in and Save is
            // posted through the dialog's own update panel.
            browser.PostBack(Prc + "lbNewSubpage", string.Empty, Panel);
            browser.Fields[Prc + "sndlgPRC$cvNewPage$Name"] = name;
            browser.PostBack(null, null, Dialog, Prc + "sndlgPRC$cvNewPage$btnSave", "Save");
            Assert.Contains("pageRedirect||http://localhost:" + Server.Port + parent + "/" + name, browser.Html);
            return parent + "/" + name;
        }

        private static string Version(Browser browser)
        {
            // The text up to the next tag; an empty string when no version is shown.
            return Regex.Match(browser.Html, "Version: ([^<]*)").Groups[1].Value;
        }

        [Fact]
        public void PanelShowsThePageOnlyToWhoMaySaveIt()
        {
            var html = Open("/Home/News").Html;
            Assert.Contains("Page name: News<br />Version: 1.0 Public<br />Page template: Default.aspx<br />Mode: Preview", html);
            Assert.Contains("PortalRemoteControl.PRCInitialize('PortalRemoteControl','PortalRemoteControlHeader')", html);
            Assert.Contains("/Root/System/PRC/js/prc.js", html);
            // An anonymous visitor gets no panel at all.
            Assert.DoesNotContain("PortalRemoteControlHeader", Open("/Home/News", null).Html);
        }

        [Fact]
        public void NewSubpageIsCreatedUnderThePage()
        {
            var path = NewPage("/Home/News");
            Assert.Contains("Page name: " + path.Substring(path.LastIndexOf('/') + 1), Open(path).Html);
        }

        [Fact]
        public void CheckOutCheckInUndoAndPublishChangeTheVersion()
        {
            var path = NewPage("/Home/News");
            var browser = Open(path);
            // Checking out raises 1.0 to 1.1. Checking in redirects and leaves 1.1 as a draft.
            browser.PostBack(Prc + "lbCheck", string.Empty, Panel);
            Assert.Equal("1.1 Checked out by Admin", Version(browser));
            Assert.Contains(">Check-in</a>", browser.Html);
            browser.PostBack(Prc + "lbCheck", string.Empty, Panel);
            Assert.Contains("pageRedirect", browser.Html);
            Assert.Equal("1.1 Draft", Version(Open(path)));

            browser = Open(path);
            browser.PostBack(Prc + "lbCheck", string.Empty, Panel);
            // The page is fetched again before the undo, which is posted as a full postback rather
            // than through the panel.
            browser.Get(path);
            browser.PostBack(Prc + "lbUndoChekOut", string.Empty);
            // Undo returns to the draft state it had before this check-out.
            Assert.Equal("1.1 Draft", Version(Open(path)));

            browser.Get(path);
            browser.PostBack(Prc + "lbPublish", string.Empty);
            // Publishing the draft leaves it waiting for approval, not public.
            Assert.Equal("1.1 Waiting for approval", Version(browser));
        }

        [Fact]
        public void EditDatasheetRenamesThePageOrCancels()
        {
            var path = NewPage("/Home/News");
            var browser = Open(path);
            browser.PostBack(Prc + "lbEditPage", string.Empty, Panel);
            Assert.Contains("SN.Dialog.show('ctl00_PortalRemoteControl1_sndlgPRC','Edit page datasheet'", browser.Html);
            browser.PostBack(null, null, Dialog, Prc + "sndlgPRC$cvEditPage$btnCancel", "Cancel");
            Assert.Contains("SN.Dialog.hide('ctl00_PortalRemoteControl1_sndlgPRC')", browser.Html);

            browser.PostBack(Prc + "lbEditPage", string.Empty, Panel);
            // Skips "/" and the "p" prefix: "/Home/News/p1a2b…" becomes "Renamed1a2b…".
            browser.Fields[Prc + "sndlgPRC$cvEditPage$Name"] = "Renamed" + path.Substring(path.LastIndexOf('/') + 2);
            browser.PostBack(null, null, Dialog, Prc + "sndlgPRC$cvEditPage$btnSave", "Save");
            // Only the prefix is compared, because the hex digits follow it.
            Assert.Contains("pageRedirect||http://localhost:" + Server.Port + "/Home/News/Renamed", browser.Html);
        }

        [Fact]
        public void DeleteIsRefusedWhileSubpagesExistElseGoesToTheParent()
        {
            var parent = NewPage("/Home/News");
            var child = NewPage(parent);
            var browser = Open(parent);
            browser.PostBack(Prc + "lbDeletePage", string.Empty, Panel);
            Assert.Contains("You can\\u0027t delete this page until it has any subitems.", browser.Html.Replace("'", "\\u0027"));

            browser = Open(child);
            browser.PostBack(Prc + "lbDeletePage", string.Empty, Panel);
            browser.PostBack(null, null, Dialog, Prc + "sndlgPRC$btnDeletePageOk", "Yes");
            // The trailing | ends the URL, so the redirect must go exactly to the parent's
            // repository path.
            Assert.Contains("pageRedirect||/Root/Sites/Default_Site" + parent + "|", browser.Html);
            Assert.Equal(System.Net.HttpStatusCode.NotFound, Open(child).Status);
        }

        /// <summary>
        /// Add portlet with the catalog's item of the type, into the Main zone.
        /// </summary>
        private static string AddPortlet(Browser browser, string type)
        {
            // Returns the dialog HTML as it was before adding, so callers can check the catalog.
            browser.PostBack(Prc + "lbAddPortlet", string.Empty, Panel);
            var add = browser.Html;
            Assert.Contains("<option value=\"MainZone\">Main</option>", add);
            // Finds the indexed checkbox whose value is exactly the type name and takes its posted
            // name.
            var item = Regex.Match(add, "name=\"(" + Regex.Escape(Prc) + "sndlgPRC\\$cblWebParts\\$\\d+)\" value=\"(" + Regex.Escape(type) + ")\"");
            browser.Fields[item.Groups[1].Value] = item.Groups[2].Value;
            browser.Fields[Prc + "sndlgPRC$_ddlWebPartZones"] = "MainZone";
            browser.PostBack(null, null, Dialog, Prc + "sndlgPRC$btnAddWebPart", "Add");
            Assert.Equal(System.Net.HttpStatusCode.OK, browser.Status);
            Assert.Contains("Mode: Edit", browser.Html);
            return add;
        }

        [Fact]
        public void AddedPortletGoesIntoTheZoneAndStaysThere()
        {
            var path = NewPage("/Home/News");
            var browser = Open(path);
            Assert.Contains("<strong>Navigator</strong>", AddPortlet(browser, "ZensaVel.PortalEngine.Portlets.Navigator.NavigatorPortlet"));
            // Both the postback response and a fresh load are checked, so the part must have been
            // stored, not just rendered.
            foreach (var html in new[] { browser.Html, Open(path).Html })
                Assert.Matches("(?s)ctl00_Content_MainZone\"((?!<div id).)*<div id=\"ctl00_Content_wp\\d+\">\\s*<ul class=\"snMenu\">", html);
        }

        [Fact]
        public void ThePlainPortletIsAddedAndStaysThere()
        {
            var path = NewPage("/Home/News");
            var browser = Open(path);
            AddPortlet(browser, "ZensaVel.PortalEngine.Portlets.Portlet");
            // The regex allows no other part div between the zone and wp1, so the plain portlet
            // must be the zone's first part.
            foreach (var html in new[] { browser.Html, Open(path).Html })
                Assert.Matches("(?s)ctl00_Content_MainZone\"((?!<div id).)*<div id=\"ctl00_Content_wp1\">", html);
        }

        [Fact]
        public void EditedPropertiesAreStoredAndAValueThatDoesNotConvertIsNot()
        {
            const string Grid = "ctl00$EditorZone1$PropertyGridEditorPart1$";
            var path = NewPage("/Home/News");
            var browser = Open(path);
            AddPortlet(browser, "ZensaVel.PortalEngine.Portlets.DocumentLibrary.DocumentLibraryPortlet");
            // Opens the part's property editor through the zone's "edit:" verb.
            browser.PostBack("ctl00$Content$MainZone", "edit:wp1");
            Assert.Contains("<label for=\"ctl00_EditorZone1_PropertyGridEditorPart1_RootPath\">RootPath</label>", browser.Html);
            browser.Fields[Grid + "RootPath"] = "/Root/Sites/Default_Site/Documents";
            browser.PostBack(null, null, null, "ctl00$EditorZone1$OK", "OK");
            Assert.Contains("SN.root = \"/Root/Sites/Default_Site/Documents\"", Open(path).Html);

            browser.PostBack("ctl00$Content$LeftZone", "edit:Navigator");
            Assert.Contains(">Navigator end level</label>", browser.Html);
            Assert.Matches("<input id=\"ctl00_EditorZone1_PropertyGridEditorPart1_A_ShowHiddenPages\" type=\"checkbox\"", browser.Html);
            // "abc" does not convert to a number. Saving must still succeed, and the stored 2 must
            // stay.
            browser.Fields[Grid + "A_StartLevelEnd"] = "abc";
            browser.PostBack(null, null, null, "ctl00$EditorZone1$OK", "OK");
            Assert.Equal(System.Net.HttpStatusCode.OK, browser.Status);
            browser.PostBack("ctl00$Content$LeftZone", "edit:Navigator");
            Assert.Equal("2", browser.Fields[Grid + "A_StartLevelEnd"]);
            browser.Fields[Grid + "A_StartLevelEnd"] = "3";
            browser.PostBack(null, null, null, "ctl00$EditorZone1$OK", "OK");
            browser.Get(path);
            // After reloading, Edit mode has to be entered again before the editor can be opened.
            browser.PostBack(Prc + "lbEditPortlets", string.Empty);
            browser.PostBack("ctl00$Content$LeftZone", "edit:Navigator");
            Assert.Equal("3", browser.Fields[Grid + "A_StartLevelEnd"]);
        }

        [Fact]
        public void EditModeOpensThePartsPropertiesAndPreviewModeLeavesIt()
        {
            var browser = Open("/Home");
            browser.PostBack(Prc + "lbEditPortlets", string.Empty);
            Assert.Contains("Mode: Edit", browser.Html);
            browser.PostBack("ctl00$Content$MainZone", "edit:wp1");
            Assert.Contains("new Ext.BasicDialog('ctl00_sndlgToolPanel'", browser.Html);
            browser.PostBack(Prc + "lbBrowsePage", string.Empty);
            Assert.Contains("Mode: Preview", browser.Html);
        }

        [Fact]
        public void EditModeLeavesWhenAnotherUserHoldsThePage()
        {
            var path = NewPage("/Home/News");
            var browser = Open(path);
            browser.PostBack(Prc + "lbEditPortlets", string.Empty);
            // Admin checks the page out from a second browser, then Editor tries the same. The
            // first browser must still get back to Preview.
            Open(path).PostBack(Prc + "lbCheck", string.Empty, Panel);
            Open(path, "Editor").PostBack(Prc + "lbCheck", string.Empty, Panel);
            browser.PostBack(Prc + "lbBrowsePage", string.Empty);
            Assert.Contains("Mode: Preview", browser.Html);
        }

        [Fact]
        public void OpenPortalExplorerGoesToItsRepositoryPath()
        {
            var browser = Open("/Home");
            browser.PostBack(Prc + "lbOpenPE", string.Empty, Panel);
            Assert.Contains("pageRedirect||http://localhost:" + Server.Port + "/Root/PE/default.aspx|", browser.Html);
            // The redirect keeps the session, so the explorer shows the same user.
            Assert.Contains("You are logged in as Admin", browser.Get("/Root/PE/default.aspx"));
        }
    }
}
