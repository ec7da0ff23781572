using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web;
using ZensaVel.PortalEngine.PortalFileSystem;
using ZensaVel.PortalEngine.PortalFileSystem.Schema;

namespace ZensaVel.PortalEngine.Handlers
{
    /// <summary>
    /// Stores a posted file as a File under the node ParentId (Action=NewFile); a file of the
    /// same name there gets the new binary as its next version. Files above the UploadFileSize
    /// appSetting (in KB, 8192 by default) are refused.
    /// </summary>
    public class UploadHandler : IHttpHandler
    {
        public enum UploadActions
        {
            NewFile
        }

        /// <summary>
        /// No per-request state is kept in fields, so one instance may serve many requests.
        /// </summary>
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            var request = context.Request;
            // A missing ParentId converts to 0; a non-numeric one throws a FormatException.
            var parent = Node.LoadNode(Convert.ToInt32(request["ParentId"]));
            var posted = request.Files.Count > 0 ? request.Files[0] : null;
            int limit;
            if (!int.TryParse(ConfigurationManager.AppSettings["UploadFileSize"], out limit))
                limit = 8192;

            if (request["Action"] != UploadActions.NewFile.ToString() || parent == null || posted == null || posted.FileName.Length == 0)
                Refuse(context, 400, "A file, an existing ParentId and Action=NewFile are needed.");
            else if (!parent.Security.HasPermission(User.Current, PermissionType.Save))
                Refuse(context, 403, "Access denied.");
            else if (posted.ContentLength > limit * 1024L)
                Refuse(context, 413, string.Format("The file is larger than {0} KB.", limit));
            else
            {
                // Only the last segment is kept, so no folder part of the posted name reaches the
                // node name, which must not contain '/'.
                var name = Path.GetFileName(posted.FileName);
                var bytes = new byte[posted.ContentLength];
                posted.InputStream.Read(bytes, 0, bytes.Length);
                // Matched ignoring case, like the name check, so a re-upload updates the file; a
                // same-named child that is not a File yields a new File whose save fails that
                // check.
                var file = ((IFolder)parent).Children.FirstOrDefault(n => string.Equals(n.Name, name, StringComparison.OrdinalIgnoreCase)) as File
                    ?? (File)Node.CreateInstance(ActiveSchema.NodeTypes["File"], parent);
                file.Name = name;
                file.Binary = new BinaryData(name, bytes);
                file.Save();
                context.Response.Write(file.Path);
            }
        }

        private static void Refuse(HttpContext context, int status, string message)
        {
            context.Response.StatusCode = status;
            context.Response.Write(message);
        }
    }
}
