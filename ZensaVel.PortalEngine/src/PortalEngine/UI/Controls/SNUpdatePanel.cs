using System.Web.UI;

namespace ZensaVel.PortalEngine.UI.Controls
{
    /// <summary>
    /// The UpdatePanel the portal controls build their dialogs and panes from.
    /// </summary>
    public class SNUpdatePanel : UpdatePanel
    {
    }
}
