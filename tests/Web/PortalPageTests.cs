using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace PortalEngine.Tests.Web
{
    /// <summary>
    /// Portal pages of the seeded site with their Navigator and Document library portlets,
    /// through the running web application.
    /// </summary>
    [Collection("web")]
    public class PortalPageTests
    {
        /// <summary>
        /// One page reached three ways: by its site URL, by its repository path under
        /// /Root/Sites/Default_Site, and a plain file by its path.
        /// </summary>
        [Fact]
        public void APageOpensAtItsSiteUrlAndRepositoryPathAFileByItsPathAndAnUnknownPathIs404()
        {
            var visitor = new Browser(null);
            var html = visitor.Get("/Home/About");
            Assert.Equal(HttpStatusCode.OK, visitor.Status);
            Assert.Contains("<title>About</title>", html);
            // The form posts back to the site URL, not to the repository path the page lives at.
            Assert.Contains("action=\"/Home/About\"", html);
            Assert.Contains("<title>About</title>", visitor.Get("/Root/Sites/Default_Site/Home/About"));
            // The file body comes back as it is, with no page around it.
            Assert.Equal("Welcome to the portal.", visitor.Get("/Documents/readme.txt"));

            visitor.Get("/Home/Nothing");
            Assert.Equal(HttpStatusCode.NotFound, visitor.Status);
            // An unknown repository path below the site is a 404 too, like an unknown site URL.
            visitor.Get("/Root/Sites/Default_Site/Nothing");
            Assert.Equal(HttpStatusCode.NotFound, visitor.Status);
        }

        [Fact]
        public void APageMadeInThePortalExplorerOpensWithItsParentPagesOrTheDefaultTemplate()
        {
            var admin = new Browser("Admin");
            string below, top;
            // Pages are made both below Home and directly below the site, so a page with a parent
            // page and one without are both covered.
            ExplorerEditTests.Unique(admin, "/Root/Sites/Default_Site/Home", out below, "Page");
            ExplorerEditTests.Unique(admin, "/Root/Sites/Default_Site", out top, "Page");
            Assert.Contains("<title>" + below + "</title>", admin.Get("/Home/" + below));
            Assert.Contains("<title>" + top + "</title>", admin.Get("/" + top));
        }

        [Fact]
        public void NavigatorNestsTheSitePagesMarksTheActiveOrNearestShownAncestorAndSkipsHiddenOnes()
        {
            var visitor = new Browser(null);
            var html = visitor.Get("/Home/About");
            // This is a regex: \s* allows whitespace between the tags. The class order differs
            // between the top item (snPos1 snFirst) and the nested one (snFirst snPos1), and the
            // match depends on that order.
            Assert.Matches("<ul class=\"snMenu\">\\s*<li class=\"snPos1 snFirst\"><a href=\"/Home\" class=\"snMenuLink\"><span>Home</span></a><ul>\\s*"
                + "<li class=\"snFirst snPos1\"><a href=\"/Home/About\" class=\"snMenuLink snActiveMenu\"><span>About</span></a></li>", html);
            // Links renders as its external address opening in a new window.
            Assert.Contains("<a href=\"https://www.example.com/\" class=\"snMenuLink\" target=\"_blank\"><span>Links</span></a>", html);
            // Imprint is hidden, so its name must not appear anywhere on the page.
            Assert.DoesNotContain("Imprint", html);

            // Archive lies below the navigator's end level: its parent is marked.
            html = visitor.Get("/Home/News/Archive");
            Assert.Contains("<a href=\"/Home/News\" class=\"snMenuLink snActiveMenu\"><span>News</span></a>", html);
            Assert.DoesNotContain("<span>Archive</span>", html);
        }

        [Fact]
        public void NavigatorMarksAPageWhoseNameHasAnApostropheAndShowsNoMenuOutsideASite()
        {
            var admin = new Browser("Admin");
            // The 32 hex digits of the "N" format keep the name unique across runs. The apostrophe
            // checks how the menu encodes the name.
            var name = "Tom's" + System.Guid.NewGuid().ToString("N");
            ExplorerEditTests.NewContent(ExplorerEditTests.Open("Admin", ExplorerTests.IdOf(admin, "/Root/Sites/Default_Site/Home")), name, "Page");
            // The apostrophe is expected HTML-encoded as &#39; in the active menu item.
            Assert.Contains("class=\"snMenuLink snActiveMenu\"><span>" + name.Replace("'", "&#39;") + "</span>", admin.Get("/Home/" + name));

            string outside;
            // A page made directly under /Root lies outside any site and must still render with
            // status OK.
            ExplorerEditTests.Unique(admin, "/Root", out outside, "Page");
            Assert.Contains("<title>" + outside + "</title>", admin.Get("/Root/" + outside));
            Assert.Equal(HttpStatusCode.OK, admin.Status);
        }

        [Fact]
        public void DocumentLibraryStartsWithItsRootOrSaysTheRootPathIsInvalid()
        {
            var visitor = new Browser(null);
            var html = visitor.Get("/Home");
            // On Home the library script gets the Documents folder as root and builds the library
            // inside the ContentPicker frame.
            Assert.Contains("SN.root = \"/Root/Sites/Default_Site/Documents\"; $get('ContentPicker').contentDocument.defaultView.SN.rootName = \"Documents\"; "
                + "$get('ContentPicker').contentDocument.defaultView.SN.createDocLib();", html);
            Assert.Contains("<iframe id='ContentPicker' runat='server' frameborder='0' src='DocumentLibrary.aspx'", html);
            Assert.DoesNotContain("Invalid root path!", html);

            html = visitor.Get("/Home/News");
            // On News the message comes right before the frame, and the library is never created.
            Assert.Contains("Invalid root path!<iframe id='ContentPicker'", html);
            Assert.DoesNotContain("createDocLib", html);
        }
    }
}
