/*
 * A user control that turns a button click into a ClickEvent carrying the clicked button's command
 * name and the current text of TbContentType.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using ZensaVel.PortalEngine.PortalFileSystem;

namespace ZensaVel.PortalEngine.PortalEngineWeb.Controls
{
	public class NewContentType : UserControl
	{
		protected TextBox TbContentType;
		protected Button BtnSave;

		public event EventHandler<ContentTypeEventArgs> ClickEvent;	

		/// <summary>
		/// Nothing happens when no handler is attached; if the sender is not an IButtonControl, the
		/// action name stays an empty string rather than null.
		/// </summary>
		protected void OnClickEvent(object sender, EventArgs e)
		{
			if (ClickEvent != null)
			{
				string name = "";
				IButtonControl button = sender as IButtonControl;
				if (button != null)
					name = button.CommandName;

				// The original sender is passed on unchanged.
				ClickEvent(sender, new ContentTypeEventArgs(name, TbContentType.Text));
			}
		}
	}
}
