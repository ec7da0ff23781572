using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Web;

namespace ZensaVel.PortalEngine.Handlers
{
    /// <summary>
    /// Serves the TinyMCE editor script in one response: the core, then the themes, plugins and
    /// languages named by the comma-separated query values "themes", "plugins" and "languages",
    /// gzip-compressed when the client accepts it. The editor files come from the tinymce npm
    /// package under TinyMCEFolder (a virtual path, appSetting "TinyMCEFolder").
    /// </summary>
    public class TinyMCEGzipHandler : IHttpHandler
    {
        public bool IsReusable { get { return true; } }

        private static string TinyMCEFolder
        {
            get { return System.Configuration.ConfigurationManager.AppSettings["TinyMCEFolder"] ?? "/node_modules/tinymce"; }
        }

        public virtual void ProcessRequest(HttpContext context)
        {
            var request = context.Request;
            var baseUrl = VirtualPathUtility.ToAbsolute("~" + TinyMCEFolder);
            var script = new StringBuilder();
            script.AppendFormat("window.tinyMCEPreInit = {{ base: '{0}', suffix: '.min' }};\n", baseUrl);
            Append(context, script, "tinymce.min.js");
            foreach (var theme in Values(request["themes"]))
                Append(context, script, "themes/" + theme + "/theme.min.js");
            foreach (var plugin in Values(request["plugins"]))
                Append(context, script, "plugins/" + plugin + "/plugin.min.js");
            foreach (var language in Values(request["languages"]))
                Append(context, script, "langs/" + language + ".js");

            var response = context.Response;
            response.ContentType = "text/javascript";
            response.Cache.SetExpires(DateTime.Now.AddDays(10));
            var bytes = Encoding.UTF8.GetBytes(script.ToString());
            if ((request.Headers["Accept-Encoding"] ?? string.Empty).Contains("gzip"))
            {
                response.AppendHeader("Content-Encoding", "gzip");
                using (var buffer = new MemoryStream())
                {
                    using (var gzip = new GZipStream(buffer, CompressionMode.Compress))
                        gzip.Write(bytes, 0, bytes.Length);
                    bytes = buffer.ToArray();
                }
            }
            response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        private static string[] Values(string list)
        {
            return (list ?? string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Adds the file's script; names outside the editor folder and missing files are skipped.
        /// </summary>
        private static void Append(HttpContext context, StringBuilder script, string relativePath)
        {
            if (relativePath.Contains(".."))
                return;
            var path = context.Server.MapPath("~" + TinyMCEFolder + "/" + relativePath);
            if (System.IO.File.Exists(path))
                script.Append(System.IO.File.ReadAllText(path)).Append('\n');
        }
    }
}
