/*
 * Inherits all request handling from TinyMCEGzipHandler, adding no members.
 */
using ZensaVel.PortalEngine.Handlers;

namespace ZensaVel.PortalEngine.PortalEngineWeb
{
    public class tinyproxy : TinyMCEGzipHandler
    {
    }
}
