using System.Web.UI;

namespace ZensaVel.PortalEngine.UI.Controls
{
    /// <summary>
    /// Renders the style sheet and script tags of the UI controls' client side: the Ext stand-in
    /// (Portal.ExtJSPath) and sn.js (Portal.SNScriptPath). It is a plain control: the page's own
    /// ScriptManager serves ASP.NET AJAX.
    /// </summary>
    public class SNScriptManager : Control
    {
        private const string CssPath = "/Root/System/Common/css/system.css";

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\"{0}\" />", ResolveUrl("~" + CssPath));
            writer.Write("<script type=\"text/javascript\" src=\"{0}\"></script>", ResolveUrl("~" + Portal.ExtJSPath));
            writer.Write("<script type=\"text/javascript\" src=\"{0}\"></script>", ResolveUrl("~" + Portal.SNScriptPath));
        }
    }
}
