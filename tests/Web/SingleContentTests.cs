using System;
using System.Text.RegularExpressions;
using Xunit;

namespace PortalEngine.Tests.Web
{
    /// <summary>
    /// The single content editor part in the editor zone, reached through the Portal Remote Control's
    /// Edit mode on the About page, whose example portlets store Folder (wp1) and Article (wp2).
    /// </summary>
    [Collection("web")]
    public class SingleContentTests
    {
        private const string Page = "/Home/About";
        /// <summary>
        /// Posted name of the content type dropdown.
        /// </summary>
        private const string List = "ctl00$EditorZone1$UsedContentTypeName_EditorPart$ctl00";

        /// <summary>
        /// Enters Edit mode, then opens the given part's editor through the zone's "edit:" verb.
        /// </summary>
        private static Browser EditPart(string part)
        {
            var admin = new Browser("Admin");
            admin.Get(Page);
            admin.PostBack("ctl00$PortalRemoteControl1$lbEditPortlets", string.Empty);
            admin.PostBack("ctl00$Content$MainZone", "edit:" + part);
            return admin;
        }

        [Fact]
        public void TheEditorListsTheContentTypesWithTheStoredOneSelectedAndStoresTheChosenOne()
        {
            var admin = EditPart("wp1");
            Assert.Contains("Content type<br /><select name=\"" + List + "\">", admin.Html);
            Assert.Contains("<option selected=\"selected\" value=\"Folder\">Folder</option>", admin.Html);
            Assert.Contains("<option value=\"PageTemplate\">PageTemplate</option>", admin.Html);
            // The abstract base type is not offered.
            Assert.DoesNotContain("GenericContent", admin.Html);

            admin.Fields[List] = "PageTemplate";
            admin.PostBack(null, null, null, "ctl00$EditorZone1$OK", "OK");
            // After OK the editor part closes, so its list is no longer rendered.
            Assert.DoesNotContain(List, admin.Html);
            // A fresh browser proves the choice was stored, not just kept in this session.
            Assert.Contains("Used content type: PageTemplate", new Browser("Admin").Get(Page));
        }

        [Fact]
        public void AStoredNameThatIsNoContentTypeLeavesNothingSelected()
        {
            var admin = EditPart("wp2");
            Assert.Contains("<option value=\"Folder\">Folder</option>", admin.Html);
            // Singleline lets .*? span lines. The lazy match covers only the first select, so only
            // that list must have nothing selected.
            Assert.DoesNotContain("selected=", Regex.Match(admin.Html, "<select.*?</select>", RegexOptions.Singleline).Value);
        }
    }
}
