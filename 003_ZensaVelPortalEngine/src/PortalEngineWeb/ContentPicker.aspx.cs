using System.Web.UI.HtmlControls;
namespace ZensaVel.PortalEngine.PortalEngineWeb
{
    using System;
    using System.Web;
    using ZensaVel.PortalEngine.PortalFileSystem;
    
	/// <summary>
	/// Content Picker for picking dynamic contents for the content 
	/// selector control of the companion page builder. 
	/// </summary>
	public class ContentPicker : System.Web.UI.Page
	{
		/// <summary>
		/// These fields bind by name to server controls in the markup. Page_Load does nothing on
		/// the server.
		/// </summary>
		protected HtmlForm form1;
		protected HtmlInputHidden SelectedValues;
	    protected void Page_Load(object sender, EventArgs e)
	    {
	    }
	}
}
