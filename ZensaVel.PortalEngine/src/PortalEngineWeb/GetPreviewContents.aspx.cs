/*
 * Returns an XML list of a node's children for previewing. OnPreInit reads the "node" request
 * value and loads that node into _node. Page_Load then writes the XML from GetPictures with
 * no-cache headers and ends the response. Each child becomes a pic element with url, objid and
 * name attributes. A picture file's url is its own path, and every other child gets an icon chosen
 * by its type in GetDefaultPreviewIcon.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;
using System.Text.RegularExpressions;
using ZensaVel.PortalEngine.PortalFileSystem;

namespace ZensaVel.PortalEngine.PortalEngineWeb
{	
	public class GetPreviewContents : System.Web.UI.Page
	{
		
		private int _nodeId;
		private Node _node;

		protected HtmlForm form1;

		protected override void OnPreInit(EventArgs e)
		{
			base.OnPreInit(e);

			// A missing or empty value leaves _node null, and the response is then an empty
			// Pictures element.
			string q = HttpContext.Current.Request["node"];
			if (!string.IsNullOrEmpty(q))
			{
				int nodeId = 0;
				try
				{
					// Non-numeric text is rethrown as a FormatException with a clearer message; an
					// OverflowException from Convert is not caught here.
					nodeId = Convert.ToInt32(q);
				}
				catch (FormatException ex)
				{
					throw new FormatException("Invalid querystring parameter for node.", ex);
				}

				_node = Node.LoadNode(nodeId);
			}
			else
				q = string.Empty;
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			Response.Clear();
			Response.ContentType = "application/xml";
			Response.Cache.AppendCacheExtension("post-check=0,pre-check=0");
			Response.AddHeader("Cache-Control", "no-cache, must-revalidate");
			Response.AddHeader("Pragma", "no-cache");

			Response.Write(GetPictures(_node));

			Response.Flush();
			// Response.End stops any further page processing once the XML has been flushed.
			Response.End();
		}

		internal static bool IsPicture(Node node)
		{
			if (node == null)
				throw new ArgumentNullException("Node parameter is null.");

			// The cast assumes the node is a File; GetPictures calls this only after its own "is
			// File" check.
			File thisFile = node as File;
			// Extension is compared without a dot and in any case, so "JPG" counts as a picture.
			string extension = thisFile.Binary.FileName.Extension.ToLowerInvariant();

			if (extension == "jpg" || extension == "png" || extension == "gif" || extension == "jpeg")
				return true;

			return false;
		}

		private static string GetPictures(Node node)
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);

			XmlElement xResult = xmlDoc.CreateElement("Pictures");
			xmlDoc.AppendChild(xResult);

			if (node != null)
			{
				XmlElement elem;
				XmlAttribute urlAttrib;
				XmlAttribute objAttrib;
				XmlAttribute nameAttrib;
				// The node is cast to IFolder, and its children are written in the order Children
				// returns them.
				foreach (Node item in (node as IFolder).Children)
				{
					if (item is File && IsPicture(item))
					{
						// add picture element
						elem = xmlDoc.CreateElement("pic");
						urlAttrib = xmlDoc.CreateAttribute("url");

						string appPath = HttpContext.Current.Request.ApplicationPath;
                        // A root application path "/" is dropped to avoid a double slash; with
                        // application path /portal and item path /Root/a.jpg, the url is
                        // /portal/Root/a.jpg.
                        urlAttrib.Value = (appPath == "/" ? string.Empty : appPath) + item.Path;

						elem.Attributes.Append(urlAttrib);

						objAttrib = xmlDoc.CreateAttribute("objid");
						objAttrib.Value = item.Id.ToString();
						elem.Attributes.Append(objAttrib);

						nameAttrib = xmlDoc.CreateAttribute("name");
						nameAttrib.Value = item.Name;
						elem.Attributes.Append(nameAttrib);
						xResult.AppendChild(elem);
					}
					else
					{
						// use its default icon image
						elem = xmlDoc.CreateElement("pic");
						urlAttrib = xmlDoc.CreateAttribute("url");

						string appPath = HttpContext.Current.Request.ApplicationPath;
                        urlAttrib.Value = (appPath == "/" ? string.Empty : appPath) + GetDefaultPreviewIcon(item);

						elem.Attributes.Append(urlAttrib);

						objAttrib = xmlDoc.CreateAttribute("objid");
						objAttrib.Value = item.Id.ToString();
						elem.Attributes.Append(objAttrib);

						nameAttrib = xmlDoc.CreateAttribute("name");
						nameAttrib.Value = item.Name;
						elem.Attributes.Append(nameAttrib);
						xResult.AppendChild(elem);
					}
				}
			}

			return xmlDoc.OuterXml;
		}

		/// <summary>
		/// Checks run in order and the first match wins, so a type that matches more than one check
		/// gets the earliest icon; anything unmatched falls back to the generic file icon.
		/// </summary>
		private static string GetDefaultPreviewIcon(Node item)
		{
			if (item is Site)
				return @"/img/icon/preview/site.png";

			if (item is OrganizationalUnit)
				return @"/img/icon/preview/orgunit.png";

			if (item is User)
				return @"/img/icon/preview/user.png";

			if (item is Domain)
				return @"/img/icon/preview/domain.png";

			if (item is Group)
				return @"/img/icon/preview/group.png";

			if (item is Page)
				return @"/img/icon/preview/page.png";

			if (item is PageTemplate)
				return @"/img/icon/preview/pagetemplate.png";

			if (item is Folder)
				return @"/img/icon/preview/folder.png";

			// no specific icon
			return @"/img/icon/preview/file.png";
		}
	}
}
