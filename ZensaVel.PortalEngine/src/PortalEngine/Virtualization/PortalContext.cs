using System;
using System.Web;

namespace ZensaVel.PortalEngine.Virtualization
{
    /// <summary>
    /// What the current request asked for: its original URI and the page it maps to. The
    /// virtualization module fills it per request.
    /// </summary>
    public class PortalContext
    {
        private const string ContextKey = "ZensaVel.PortalContext";

        public Uri OriginalUri { get; internal set; }
        public Page Page { get; internal set; }

        public static PortalContext Current
        {
            get { return HttpContext.Current != null ? HttpContext.Current.Items[ContextKey] as PortalContext : null; }
            internal set { HttpContext.Current.Items[ContextKey] = value; }
        }
    }
}
