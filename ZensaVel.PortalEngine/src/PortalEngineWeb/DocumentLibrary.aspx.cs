/*
 * A page class that only declares its form, a hidden input for selected values, an upload dialog
 * and an update panel; Page_Load is empty, so the class adds no logic of its own.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using ZensaVel.PortalEngine.PortalFileSystem;
using ZensaVel.PortalEngine.UI.Controls;

namespace ZensaVel.PortalEngine.PortalEngineWeb
{
    public class DocumentLibrary : System.Web.UI.Page
    {
        protected HtmlForm form1;
        protected HtmlInputHidden SelectedValues;
        protected SNDialog DocumentLibraryUpload;
        protected UpdatePanel upDialog;

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
