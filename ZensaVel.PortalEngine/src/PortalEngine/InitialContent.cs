using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using ZensaVel.PortalEngine.PortalFileSystem;
using ZensaVel.PortalEngine.PortalFileSystem.Schema;
using ZensaVel.PortalEngine.PortalFileSystem.Security;
using ZensaVel.PortalEngine.Schema;
using ZensaVel.PortalEngine.UI.Controls;

namespace ZensaVel.PortalEngine
{
    /// <summary>
    /// The content an empty repository starts with.
    /// </summary>
    public static class InitialContent
    {
        private const string DocumentLibraryPortlet = "ZensaVel.PortalEngine.Portlets.DocumentLibrary.DocumentLibraryPortlet, ZensaVel.PortalEngine.Portlets.DocumentLibrary";
        private const string SingleContentExample = "ZensaVel.PortalEngine.Portlets.SingleContent.SingleContentExamplePortlet, ZensaVel.PortalEngine.Portlets.SingleContent";

        private static readonly string[] ContentTypeNames =
            { "ContentType", "GenericContent", "Folder", "Site", "File", "Page", "PageTemplate", "User", "Group", "OrganizationalUnit", "Domain" };

        /// <summary>
        /// True on the thread that installs the initial content: its saves and permissions are
        /// not checked, since no user has any rights before it.
        /// </summary>
        [ThreadStatic]
        internal static bool Installing;

        /// <summary>
        /// Installs the content types, the users Admin, Editor and Visitor with their groups and
        /// permissions, the page template and a site answering at siteUrl (host:port) with its
        /// pages and a document. Does nothing when the repository holds content already.
        /// </summary>
        public static void Install(string siteUrl)
        {
            lock (Repository.Sync)
            {
                if (ActiveSchema.NodeTypes.Count > 0)
                    return;
                var principal = Thread.CurrentPrincipal;
                Thread.CurrentPrincipal = new GenericPrincipal(new GenericIdentity("Admin"), new string[0]);
                Installing = true;
                try
                {
                    Fill(siteUrl);
                }
                finally
                {
                    Thread.CurrentPrincipal = principal;
                    Installing = false;
                }
            }
        }

        private static void Fill(string siteUrl)
        {
            foreach (var name in ContentTypeNames)
                using (var reader = new StreamReader(typeof(InitialContent).Assembly.GetManifestResourceStream("ContentTypes." + name + ".xml")))
                    ContentTypeInstaller.InstallContentType(reader.ReadToEnd());

            var root = Portal.Root;
            var ou = Create<OrganizationalUnit>(Create<Domain>(Create<Folder>(root, "IMS"), "BuiltIn"), "Portal");
            var admin = Create<User>(ou, "Admin", u => u.FullName = "Administrator");
            // What was made before Admin existed is Admin's too.
            foreach (var record in Repository.All())
            {
                record.CreatedById = admin.Id;
                record.Current.ModifiedById = admin.Id;
            }
            var visitor = Create<User>(ou, "Visitor", u => u.FullName = "Visitor");
            var editor = Create<User>(ou, "Editor", u => u.FullName = "Content Editor");
            var administrators = Create<Group>(ou, "Administrators", g => g.AddMember(admin));
            var editors = Create<Group>(ou, "Editors", g => g.AddMember(editor));
            for (var id = 1; id <= PermissionType.NumberOfPermissionTypes; id++)
                root.Security.SetPermission(administrators, PermissionType.GetById(id), PermissionValue.Allow);

            var template = Create<PageTemplate>(Create<Folder>(Node.LoadNode("/Root/System"), "PageTemplates"), "Default.aspx");
            var site = Create<Site>(Create<Folder>(root, "Sites"), "Default_Site",
                s => s.UrlList = new Dictionary<string, string> { { siteUrl, "Forms" } });
            foreach (var type in new[] { PermissionType.See, PermissionType.Open })
                site.Security.SetPermission(visitor, type, PermissionValue.Allow);
            foreach (var type in new[] { PermissionType.See, PermissionType.Open, PermissionType.Save, PermissionType.Publish })
                site.Security.SetPermission(editors, type, PermissionValue.Allow);

            // Home shows the document library of Documents; News one whose root path is not set yet.
            var home = CreatePage(site, "Home", template, p => p.Properties[SNWebPartManager.PortletsProperty].Value = Portlets(DocumentLibraryPortlet, "RootPath", "/Root/Sites/Default_Site/Documents"));
            // About shows two single content examples, the second storing a name that is no content type.
            CreatePage(home, "About", template, p => p.Properties[SNWebPartManager.PortletsProperty].Value = Portlets(SingleContentExample, "UsedContentTypeName", "Folder", "Article"));
            CreatePage(CreatePage(home, "News", template, p => p.Properties[SNWebPartManager.PortletsProperty].Value = Portlets(DocumentLibraryPortlet, "RootPath", string.Empty)),
                "Archive", template, p => p.Properties["Hidden"].Value = true);
            CreatePage(home, "Imprint", template, p => p.Properties["Hidden"].Value = true);
            CreatePage(home, "Links", template, p =>
            {
                p.Properties["IsExternal"].Value = 1;
                p.Properties["OuterUrl"].Value = "https://www.example.com/";
            });
            Create<File>(Create<Folder>(site, "Documents"), "readme.txt",
                f => f.Binary = new BinaryData("readme.txt", Encoding.UTF8.GetBytes("Welcome to the portal.")));
        }

        /// <summary>
        /// A page's stored parts (see SNWebPartManager): a portlet of the type in MainZone for each
        /// value of its property.
        /// </summary>
        private static string Portlets(string type, string property, params string[] values)
        {
            return new XElement("Parts", values.Select((value, i) => new XElement("Part", new XAttribute("Zone", "MainZone"), new XAttribute("ID", "wp" + (i + 1)),
                new XAttribute("Type", type), new XElement("Property", new XAttribute("Name", property), value)))).ToString();
        }

        private static Page CreatePage(Node parent, string name, PageTemplate template, Action<Page> setup)
        {
            return Create<Page>(parent, name, page =>
            {
                page.PageTemplateNode = template;
                if (setup != null)
                    setup(page);
            });
        }

        private static T Create<T>(Node parent, string name, Action<T> setup = null) where T : Node
        {
            var node = (T)Node.CreateInstance(ActiveSchema.NodeTypes[typeof(T).Name], parent);
            node.Name = name;
            if (setup != null)
                setup(node);
            node.Save();
            return node;
        }
    }
}
