using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace PortalEngine.Tests.Web
{
    /// <summary>
    /// Preview view, file upload, document library and content picker pages, TinyMCE proxy,
    /// through the running web application.
    /// </summary>
    [Collection("web")]
    public class FilesAndPreviewTests
    {
        private const string Page = "/Default.aspx";
        private const string Documents = "/Root/Sites/Default_Site/Documents";

        private static HttpClient SignedInClient()
        {
            // The cookie container keeps the sign-in cookie, so the later upload posts as Admin.
            var client = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });
            client.GetAsync(Server.BaseUrl + "/signin.ashx?user=Admin").Wait();
            return client;
        }

        internal static int ItemId(Browser browser, int folderId, string name)
        {
            // Name must follow ID directly in the item. When nothing matches, int.Parse throws on
            // the empty group.
            return int.Parse(Regex.Match(browser.Get(Page + "?ctl=grid&node=" + folderId), "<ID>(\\d+)</ID><Name>" + Regex.Escape(name) + "</Name>").Groups[1].Value);
        }

        private static HttpResponseMessage Upload(HttpClient client, int parentId, string name, byte[] bytes)
        {
            var form = new MultipartFormDataContent();
            // The same fields the upload dialog's data gives: ParentId plus Action NewFile, with
            // the file under "Filedata".
            form.Add(new StringContent(parentId.ToString()), "ParentId");
            form.Add(new StringContent("NewFile"), "Action");
            form.Add(new ByteArrayContent(bytes), "Filedata", name);
            return client.PostAsync(Server.BaseUrl + "/Upload/UploadProxy.ashx", form).Result;
        }

        [Fact]
        public async Task UploadDialogStoresTheFileUnderTheSelectedFolderAndCloseReloadsTheGrid()
        {
            var admin = new Browser("Admin");
            var documents = ExplorerTests.IdOf(admin, Documents);
            admin.Get(Page);
            admin.PostBack("SNTreeMain", "select:" + documents, "ScriptManager1");
            admin.PostBack("Toolbar1", "x:tbUploadNewItem:toolbar", "ScriptManager1");
            var dialog = admin.Panel("SNDialog1_upDialog");
            Assert.Contains("data-url=\"/Upload/UploadProxy.ashx\"", dialog);
            Assert.Contains("{&quot;ParentId&quot;:&quot;" + documents + "&quot;,&quot;Action&quot;:&quot;NewFile&quot;}", dialog);
            Assert.Contains("SN.Dialog.show('SNDialog1','New File','file'", admin.Html);

            var response = Upload(SignedInClient(), documents, "upload-test.txt", Encoding.ASCII.GetBytes("uploaded text"));
            // The body of the upload response is the new file's path.
            Assert.Equal(Documents + "/upload-test.txt", await response.Content.ReadAsStringAsync());

            admin.PostBack("SNDialog1", "ReloadGrid", "ScriptManager1");
            Assert.Contains("SN.Controls.Grid.load('NodeGridView1_SNGridMain2','node=" + documents + "')", admin.Html);
            // 13 is the ASCII length of "uploaded text".
            Assert.Contains("<Name>upload-test.txt</Name><Size>13</Size>", admin.Get(Page + "?ctl=grid&node=" + documents));
        }

        [Fact]
        public void UploadRefusesAFileAboveTheUploadFileSizeSetting()
        {
            var admin = new Browser("Admin");
            var documents = ExplorerTests.IdOf(admin, Documents);
            // 8192 * 1024 + 1 = 8,388,609 bytes, one byte past 8,388,608, which the test expects
            // to exceed the setting.
            var response = Upload(SignedInClient(), documents, "big.bin", new byte[8192 * 1024 + 1]);
            Assert.Equal(HttpStatusCode.RequestEntityTooLarge, response.StatusCode);
            Assert.DoesNotContain("big.bin", admin.Get(Page + "?ctl=grid&node=" + documents));
        }

        [Fact]
        public void PreviewShowsPicturesAndIconsAndSelectsTheClickedItem()
        {
            var admin = new Browser("Admin");
            var documents = ExplorerTests.IdOf(admin, Documents);
            var readme = ItemId(admin, documents, "readme.txt");
            Upload(SignedInClient(), documents, "picture.png", new byte[] { 137, 80, 78, 71 });
            var picture = ItemId(admin, documents, "picture.png");
            // The upper-case extension must still be listed as a picture.
            Upload(SignedInClient(), documents, "photo.JPG", new byte[] { 255, 216 });

            var pictures = admin.Get("/GetPreviewContents.aspx?node=" + documents);
            Assert.Contains("<pic url=\"" + Documents + "/picture.png\" objid=\"" + picture + "\" name=\"picture.png\" />", pictures);
            Assert.Contains("<pic url=\"" + Documents + "/photo.JPG\"", pictures);
            // A non-picture gets the generic preview icon, and that icon must be served.
            Assert.Contains("<pic url=\"/img/icon/preview/file.png\" objid=\"" + readme + "\" name=\"readme.txt\" />", pictures);
            // With no node given, the list is empty.
            Assert.Equal("<Pictures />", admin.Get("/GetPreviewContents.aspx"));
            Assert.Contains("objid=\"" + readme + "\"", admin.Get("/Root/PE/GetPreviewContents.aspx?node=" + documents));
            // A non-numeric node gives this message with a 500.
            Assert.Contains("Invalid querystring parameter for node.", admin.Get("/GetPreviewContents.aspx?node=abc"));
            Assert.Equal(HttpStatusCode.InternalServerError, admin.Status);
            admin.Get("/img/icon/preview/file.png");
            Assert.Equal(HttpStatusCode.OK, admin.Status);

            Assert.Contains("data-postback=\"PreviewBrowser$PreviewBrowserPanel\"", admin.Get(Page));
            admin.PostBack("SNTreeMain", "select:" + documents, "ScriptManager1");
            admin.PostBack("Toolbar1", "x:tbPreview:toolbar", "ScriptManager1");
            Assert.Contains("SN.PortalExplorer.PreviewObject.switchListPaneViews('preview'," + documents + ")", admin.Html);
            // A click in the preview sets the data sheet and the selected node just as the grid
            // does.
            admin.PostBack("PreviewBrowser$PreviewBrowserPanel", "select:" + readme, "PreviewBrowser$PreviewBrowserPanel");
            Assert.Contains("ContentView_Edit_" + readme, admin.Panel("DataSheetUpdatePanel"));
            Assert.Equal(readme.ToString(), admin.Fields["SelectedNodeIdHidden"]);
            admin.PostBack("Toolbar1", "x:tbList:toolbar", "ScriptManager1");
            Assert.Contains("SN.PortalExplorer.PreviewObject.switchListPaneViews('NodeGridView1_SNGridMain2', 0)", admin.Html);
        }

        [Fact]
        public void DocumentLibraryAndContentPickerPagesOpen()
        {
            var admin = new Browser("Admin");
            var library = admin.Get("/DocumentLibrary.aspx");
            Assert.Equal(HttpStatusCode.OK, admin.Status);
            Assert.Contains("SN.createDocLib = function", library);
            Assert.Contains("'/Default.aspx?ctl=grid&'", library);
            Assert.Contains("id=\"DocumentLibraryUpload\"", library);
            Assert.Contains("name=\"SelectedValues\"", admin.Get("/ContentPicker.aspx"));
            Assert.Equal(HttpStatusCode.OK, admin.Status);
        }

        [Fact]
        public void DocumentLibraryWalksDownItsRootPathSoAFolderNamedWithSpacesIsFound()
        {
            var admin = new Browser("Admin");
            // Both sides get a trailing slash, so a folder ".../Shared" is not taken as a prefix
            // of the root ".../Shared Documents x/". The name with spaces exercises this.
            Assert.Contains("(SN.root + '/').indexOf(row.UrlPath + '/') === 0", admin.Get("/DocumentLibrary.aspx"));
            var name = "Shared Documents " + Guid.NewGuid().ToString("N");
            ExplorerEditTests.NewContent(ExplorerEditTests.Open("Admin", ExplorerTests.IdOf(admin, "/Root/Sites/Default_Site")), name);
            // The script's walk: the root's items, then those of each folder down the path.
            Assert.Contains("<UrlPath>/Root/Sites/Default_Site/" + name + "</UrlPath>", admin.Get(Page + "?ctl=grid&node=" + ItemId(admin, ItemId(admin, 1, "Sites"), "Default_Site")));
        }

        [Fact]
        public void ContentPickerListsAFolderOpensFoldersAndPutsThePickedPathsIntoSelectedValues()
        {
            const string Grid = "NodeGridView1$SNGridMain2";
            var admin = new Browser("Admin");
            var documents = ExplorerTests.IdOf(admin, Documents);
            var readme = ItemId(admin, documents, "readme.txt");
            Assert.Contains("<Name>readme.txt</Name>", admin.Get("/ContentPicker.aspx?ctl=grid&node=" + documents));
            var site = ExplorerTests.IdOf(admin, "/Root/Sites/Default_Site");
            Assert.Contains("SN.Controls.Grid.load('NodeGridView1_SNGridMain2','node=" + site + "')", admin.Get("/ContentPicker.aspx?path=/Root/Sites/Default_Site"));
            admin.PostBack(Grid, "dblclick:" + documents, "ScriptManager1");
            Assert.Contains("SN.Controls.Grid.load('NodeGridView1_SNGridMain2','node=" + documents + "')", admin.Html);

            admin.PostBack(Grid, "select:" + readme, "ScriptManager1");
            admin.PostBack(Grid, "select:" + documents, "ScriptManager1");
            // Picks toggle. The paths are joined by "\n" in pick order, and a second pick of
            // readme removes it.
            Assert.Equal(Documents + "/readme.txt\n" + Documents, admin.Fields["SelectedValues"]);
            admin.PostBack(Grid, "select:" + readme, "ScriptManager1");
            Assert.Equal(Documents, admin.Fields["SelectedValues"]);
        }

        [Fact]
        public async Task TinyMCEProxyJoinsTheNamedFilesAndGzipsThemWhenAccepted()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries to the folder that holds run.sh. If run.sh is never
            // found, root ends as null and Path.Combine throws.
            while (!System.IO.File.Exists(Path.Combine(root, "run.sh")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            var tinymce = Path.Combine(root, "ZensaVel.PortalEngine/src/PortalEngineWeb/node_modules/tinymce/");
            var url = Server.BaseUrl + "/tinyproxy.ashx?js=true&themes=modern&plugins=table&languages=en";
            var client = new HttpClient();

            var request = new HttpRequestMessage(HttpMethod.Get, url);
            // Only with gzip accepted must the script come back compressed.
            request.Headers.Add("Accept-Encoding", "gzip");
            var response = await client.SendAsync(request);
            Assert.Contains("gzip", response.Content.Headers.ContentEncoding);
            string script;
            using (var gzip = new GZipStream(await response.Content.ReadAsStreamAsync(), CompressionMode.Decompress))
                script = new StreamReader(gzip).ReadToEnd();
            Assert.StartsWith("window.tinyMCEPreInit = { base: '/node_modules/tinymce', suffix: '.min' };", script);
            Assert.Contains(System.IO.File.ReadAllText(tinymce + "tinymce.min.js"), script);
            Assert.Contains(System.IO.File.ReadAllText(tinymce + "themes/modern/theme.min.js"), script);
            Assert.Contains(System.IO.File.ReadAllText(tinymce + "plugins/table/plugin.min.js"), script);

            response = await client.GetAsync(url);
            // Without Accept-Encoding the same script comes back uncompressed.
            Assert.Empty(response.Content.Headers.ContentEncoding);
            Assert.Equal(script, await response.Content.ReadAsStringAsync());
        }
    }
}
