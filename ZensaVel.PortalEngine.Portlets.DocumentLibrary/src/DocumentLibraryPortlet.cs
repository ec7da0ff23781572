/*
 * Shows a document library inside an iframe, rooted at the node given by the personalizable
 * RootPath. Initialize loads that node. If it exists, a startup script is registered that waits
 * for the ContentPicker frame to load, then hands the node's path and name to the frame's SN
 * object and calls createDocLib. Otherwise an error text is shown instead. The iframe is added in
 * both cases.
 */
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using ZensaVel.PortalEngine.UI;
using ZensaVel.PortalEngine.PortalFileSystem;

namespace ZensaVel.PortalEngine.Portlets.DocumentLibrary
{
    public class DocumentLibraryPortlet : Portlet
    {
        private string _rootPath = string.Empty;

        [System.Web.UI.WebControls.WebParts.Personalizable(true)]
        [WebBrowsable(true)]
        public string RootPath
        {
            get
            {
                return this._rootPath;
            }
            set
            {
                this._rootPath = value;
            }
        }

        protected override void Initialize()
        {
            var root = Node.LoadNode(this.RootPath);

            // A null node is treated as an invalid root path, so no script is registered.
            if (root != null)
            {
                var script = new StringBuilder();
                // The frame's script exists only once the frame has loaded.
                script.Append("$get('ContentPicker').onload = function () { ");

                // JavaScriptStringEncode escapes quotes and backslashes, so a path or name
                // containing a double quote cannot end the script string early.
                script.Append("$get('ContentPicker').contentDocument.defaultView.SN.root = \"").Append(HttpUtility.JavaScriptStringEncode(root.Path)).Append("\"; ");
                script.Append("$get('ContentPicker').contentDocument.defaultView.SN.rootName = \"").Append(HttpUtility.JavaScriptStringEncode(root.Name)).Append("\"; ");
                script.Append("$get('ContentPicker').contentDocument.defaultView.SN.createDocLib();");
                script.Append(" };");

                Tools.RegisterStartupScript("DocLibStart", script.ToString(), this.Page);
            }
            else
            {
                this.Controls.Add(new LiteralControl("Invalid root path!"));
            }

            // The id must match the 'ContentPicker' lookups in the script. The frame is added
            // after the error text, so that text appears above it.
            this.Controls.Add(new LiteralControl("<iframe id='ContentPicker' runat='server' frameborder='0' src='DocumentLibrary.aspx' width='970' height='580'></iframe>"));
        }
    }
}
