/*
 * Declares a three-value enumeration that tells a security search whether it is looking for users,
 * groups or organizational units.
 */
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using ZensaVel.PortalEngine.PortalFileSystem;
using ZensaVel.PortalEngine.PortalFileSystem.Search;
using ZensaVel.PortalEngine.PortalFileSystem.Schema;

namespace ZensaVel.PortalEngine.PortalEngineWeb.Security
{
    public enum SecuritySearchType
    {
        User,
        Group,
        OrganizationalUnit
    }
}
