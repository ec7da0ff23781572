using System;
using System.Linq;
using System.Web;
using ZensaVel.PortalEngine.PortalFileSystem;
using ZensaVel.PortalEngine.PortalFileSystem.Schema;
using ZensaVel.PortalEngine.PortalFileSystem.Search;

namespace ZensaVel.PortalEngine.Virtualization
{
    /// <summary>
    /// Maps a request to a repository node: a path starting with /Root is a repository path,
    /// else the path lies below the site whose UrlList holds the request's host:port. A Page is
    /// shown by its template's .aspx with PortalContext.Current set; a File's binary is sent.
    /// A user without Open on the page or file gets 403.
    /// Anything else goes on to the web root as usual (an unknown path answers 404 there).
    /// </summary>
    public class PortalContextModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            // After Global.asax's rewrites of BeginRequest.
            application.PostAuthenticateRequest += (sender, e) => MapRequest(((HttpApplication)sender).Context);
        }

        public void Dispose()
        {
        }

        private static void MapRequest(HttpContext context)
        {
            var request = context.Request;
            var node = Node.LoadNode(RepositoryPath(request.Url, request.Path));
            var page = node as Page;
            var file = node as File;
            if ((page != null || file != null) && !node.Security.HasPermission(User.Current, PermissionType.Open))
            {
                context.Response.StatusCode = 403;
                context.ApplicationInstance.CompleteRequest();
            }
            else if (page != null)
            {
                PortalContext.Current = new PortalContext { OriginalUri = request.Url, Page = page };
                context.RewritePath(page.PageTemplateNode.Path, string.Empty, request.QueryString.ToString(), false);
            }
            else if (file != null)
            {
                context.Response.ContentType = MimeMapping.GetMimeMapping(file.Binary.FileName.FullFileName);
                using (var stream = file.Binary.GetStream())
                    stream.CopyTo(context.Response.OutputStream);
                context.ApplicationInstance.CompleteRequest();
            }
        }

        private static string RepositoryPath(Uri url, string path)
        {
            if (path == "/Root" || path.StartsWith("/Root/", StringComparison.OrdinalIgnoreCase))
                return path;
            var query = new NodeQuery();
            query.Add(new TypeExpression(ActiveSchema.NodeTypes["Site"]));
            var site = query.Execute().OfType<Site>().FirstOrDefault(s => s.IsRequested(url));
            return site != null ? site.Path + path : null;
        }
    }
}
