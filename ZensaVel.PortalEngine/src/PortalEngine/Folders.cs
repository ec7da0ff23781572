using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZensaVel.PortalEngine.PortalFileSystem;
using ZensaVel.PortalEngine.PortalFileSystem.Search;
using ZensaVel.PortalEngine.PortalFileSystem.Security;
using ZensaVel.PortalEngine.Virtualization;

namespace ZensaVel.PortalEngine
{
    public class Folder : GenericContent, IFolder
    {
        public Folder(Node parent) : base(parent)
        {
        }

        public NodeList<Node> Children { get { return GetChildren(); } }
    }

    /// <summary>
    /// A web site: a folder whose pages answer at the hosts (host[:port]) of its UrlList.
    /// </summary>
    public class Site : Folder
    {
        public Site(Node parent) : base(parent)
        {
        }

        /// <summary>
        /// Stored as text, one "host[:port]" or "host[:port]=authentication" a line; the
        /// authentication defaults to Forms.
        /// </summary>
        public IDictionary<string, string> UrlList
        {
            get
            {
                // Lines, commas and semicolons all separate entries. For example, "a.com:8080,
                // b.com=Windows" gives a.com:8080 → Forms and b.com → Windows. Keys ignore case. A
                // host listed twice makes ToDictionary throw.
                return Convert.ToString(GetProperty("UrlList")).Split(new[] { '\r', '\n', ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Trim().Split('='))
                    .ToDictionary(parts => parts[0].Trim(), parts => parts.Length > 1 ? parts[1].Trim() : "Forms", StringComparer.OrdinalIgnoreCase);
            }
            // Every entry is written with an explicit "=authentication", one per line.
            set { SetProperty("UrlList", string.Join(Environment.NewLine, value.Select(e => e.Key + "=" + e.Value))); }
        }

        public bool IsRequested(Uri uri)
        {
            var urls = UrlList;
            return urls.ContainsKey(uri.Host + ":" + uri.Port) || (uri.IsDefaultPort && urls.ContainsKey(uri.Host));
        }

        /// <summary>
        /// Returns the node itself or its nearest ancestor that is a Site, or null if there is
        /// none.
        /// </summary>
        public static Site GetSiteByNode(Node node)
        {
            for (var current = node; current != null; current = current.Parent)
                if (current is Site)
                    return (Site)current;
            return null;
        }
    }

    public class Page : GenericContent, IFolder
    {
        public Page(Node parent) : base(parent)
        {
        }

        /// <summary>
        /// The page the current request shows.
        /// </summary>
        public static Page Current
        {
            get { return PortalContext.Current != null ? PortalContext.Current.Page : null; }
        }

        public string PageNameInMenu
        {
            get
            {
                var name = GetProperty("PageNameInMenu") as string;
                return string.IsNullOrEmpty(name) ? Name : name;
            }
        }

        public bool Hidden { get { return Convert.ToBoolean(GetProperty("Hidden")); } }

        /// <summary>
        /// The stored template; a page stored without one (e.g. made in the Portal Explorer) has
        /// its parent page's, else the default one.
        /// </summary>
        public PageTemplate PageTemplateNode
        {
            get
            {
                // Falls back through parent pages recursively, and uses the default template once
                // the parent is not a Page.
                return LoadNode(Convert.ToInt32(GetProperty("PageTemplate"))) as PageTemplate
                    ?? (Parent is Page ? ((Page)Parent).PageTemplateNode : LoadNode("/Root/System/PageTemplates/Default.aspx") as PageTemplate);
            }
            // No template is stored as id 0.
            set { SetProperty("PageTemplate", value != null ? value.Id : 0); }
        }

        public NodeList<Node> Children { get { return GetChildren(); } }
    }

    /// <summary>
    /// The layout a page is shown with: its path is that of the .aspx in the web root.
    /// </summary>
    public class PageTemplate : GenericContent
    {
        public PageTemplate(Node parent) : base(parent)
        {
        }
    }

    public interface IFile
    {
        BinaryData Binary { get; }
    }

    public class File : GenericContent, IFile
    {
        public File(Node parent) : base(parent)
        {
        }

        public BinaryData Binary
        {
            // With nothing stored, this returns a fresh empty BinaryData each time, and that value
            // is not saved.
            get { return GetProperty("Binary") as BinaryData ?? new BinaryData(string.Empty, new byte[0]); }
            set { SetProperty("Binary", value); }
        }
    }

    /// <summary>
    /// A file's stored bytes and name.
    /// </summary>
    public class BinaryData
    {
        private readonly byte[] _bytes;

        public BinaryData(string fileName, byte[] bytes)
        {
            FileName = new BinaryFileName(fileName);
            _bytes = bytes;
        }

        public BinaryFileName FileName { get; private set; }
        public long Size { get { return _bytes.LongLength; } }

        public Stream GetStream()
        {
            // The stream is read-only over the stored array.
            return new MemoryStream(_bytes, false);
        }
    }

    public class BinaryFileName
    {
        public BinaryFileName(string fullFileName)
        {
            FullFileName = fullFileName ?? string.Empty;
        }

        public string FullFileName { get; private set; }

        /// <summary>
        /// The extension without its dot, as written.
        /// </summary>
        public string Extension { get { return System.IO.Path.GetExtension(FullFileName).TrimStart('.'); } }
    }

    public class User : GenericContent, IUser
    {
        public const string NodeTypeName = "User";

        public User(Node parent) : base(parent)
        {
        }

        public string FullName
        {
            get { return GetProperty("FullName") as string; }
            set { SetProperty("FullName", value); }
        }

        /// <summary>
        /// The user named by the authenticated identity of the request (or thread), else the
        /// Visitor.
        /// </summary>
        public static User Current
        {
            get
            {
                var context = System.Web.HttpContext.Current;
                // The request's user takes precedence, and the thread principal is used only
                // without one.
                var principal = context != null && context.User != null ? context.User : System.Threading.Thread.CurrentPrincipal;
                // Each access runs a query, and an anonymous request gets the Visitor.
                var user = principal != null && principal.Identity.IsAuthenticated ? FindByName(principal.Identity.Name) : null;
                return user ?? Visitor;
            }
        }

        public static User Visitor { get { return FindByName("Visitor"); } }

        internal static User FindByName(string name)
        {
            // Without a User node type in the schema, this returns null, and then Current returns
            // null as well.
            if (ActiveSchema.NodeTypes[NodeTypeName] == null)
                return null;
            var query = new NodeQuery();
            query.Add(new TypeExpression(ActiveSchema.NodeTypes[NodeTypeName]));
            query.Add(new StringExpression(StringAttribute.Name, StringOperator.Equal, name));
            // Only the first user with that name is returned.
            return query.Execute().FirstOrDefault() as User;
        }
    }

    public class Group : GenericContent, IGroup
    {
        public const string NodeTypeName = "Group";

        public Group(Node parent) : base(parent)
        {
        }

        private IEnumerable<string> MemberIds
        {
            // Members are stored as comma-separated user ids. Empty or missing means no members.
            get { return Convert.ToString(GetProperty("Members")).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries); }
        }

        public bool HasMember(IUser user)
        {
            return MemberIds.Contains(user.Id.ToString());
        }

        public void AddMember(IUser user)
        {
            // The id is appended even when it is already there, so a user can be listed twice.
            SetProperty("Members", string.Join(",", MemberIds.Concat(new[] { user.Id.ToString() })));
        }
    }

    public class OrganizationalUnit : GenericContent
    {
        public const string NodeTypeName = "OrganizationalUnit";

        public OrganizationalUnit(Node parent) : base(parent)
        {
        }
    }

    public class Domain : OrganizationalUnit
    {
        public Domain(Node parent) : base(parent)
        {
        }
    }
}
