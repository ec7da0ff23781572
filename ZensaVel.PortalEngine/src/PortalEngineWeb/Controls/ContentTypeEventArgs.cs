/*
 * Event data that pairs an action name with a content type definition as XML text; the constructor
 * stores both arguments as given, and either can be replaced later through its property.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace ZensaVel.PortalEngine.PortalEngineWeb.Controls
{
	public class ContentTypeEventArgs : EventArgs
	{
		private string _actionName;
		public string ActionName { get { return _actionName; } set { _actionName = value; } }
		private string _contentTypeDefinitionXml;
		public string ContentTypeDefinitionXml { get { return _contentTypeDefinitionXml; } set { _contentTypeDefinitionXml = value; } }

		/// <summary>
		/// Neither argument is checked, so null or empty values are kept exactly as passed.
		/// </summary>
		public ContentTypeEventArgs(string actionName, string ctdXml)
		{
			_actionName = actionName;
			_contentTypeDefinitionXml = ctdXml;
		}
    }
}
