using System;
using System.Collections;
using System.Text;
using System.Web;
using System.Web.UI;

namespace ZensaVel.PortalEngine.UI.Controls
{
    /// <summary>
    /// A lazily loaded tree drawn by SN.Controls.Tree. The client asks the page for the children
    /// of a node with "?ctl=tree&amp;node=root|&lt;id&gt;"; the page then sets DataSource and this
    /// control answers with the JSON array of the nodes and ends the response. Clicking a node
    /// posts back asynchronously from this control with "select:&lt;id&gt;".
    /// </summary>
    public class SNTree : Control, IPostBackEventHandler
    {
        /// <summary>
        /// The child nodes to answer a data request with: an enumerable of objects carrying the
        /// DataValueField, DataTextField and IconCls properties (SNTreeNode).
        /// </summary>
        public object DataSource { get; set; }
        public string DataTextField { get; set; }
        public string DataValueField { get; set; }

        /// <summary>
        /// Css class added to every node element.
        /// </summary>
        public string ItemCls { get; set; }

        /// <summary>
        /// Drag and drop is not offered; the page sets false.
        /// </summary>
        public bool EnableDragAndDrop { get; set; }

        public event EventHandler<SNTreeNodeEventArgs> SelectionChange;

        /// <summary>
        /// Clears the selection shown in the client tree.
        /// </summary>
        public void LoseFocus()
        {
            RegisterScript("SN.Controls.Tree.loseFocus('" + ClientID + "');");
        }

        /// <summary>
        /// Reloads the children of the node, if the client tree has loaded it.
        /// </summary>
        public void RefreshChildNodes(int nodeId)
        {
            RegisterScript(String.Format("SN.Controls.Tree.refreshChildNodes('{0}','{1}');", ClientID, nodeId));
        }

        /// <summary>
        /// Expands the path of node ids, e.g. "/1/5/42", and selects its last node.
        /// </summary>
        public void SetSelectedNodeByPath(string idPath)
        {
            RegisterScript(String.Format("SN.Controls.Tree.selectPath('{0}','{1}');", ClientID, HttpUtility.JavaScriptStringEncode(idPath)));
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            string[] parts = eventArgument.Split(':');
            if (parts.Length > 1 && SelectionChange != null)
                SelectionChange(this, new SNTreeNodeEventArgs(parts[1]));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (DataSource != null && Page.Request["ctl"] == "tree")
                WriteData();
            ScriptManager.GetCurrent(Page).RegisterAsyncPostBackControl(this);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.GetPostBackEventReference(this, string.Empty);
            RegisterScript(String.Format("SN.Controls.Tree.init('{0}','{1}');", ClientID, UniqueID));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"{0}\" class=\"snTree\"></div>", ClientID);
        }

        private void WriteData()
        {
            var sb = new StringBuilder("[");
            foreach (object item in (IEnumerable)DataSource)
            {
                if (sb.Length > 1)
                    sb.Append(",");
                sb.Append("{\"id\":").Append(Json(DataBinder.GetPropertyValue(item, DataValueField)))
                  .Append(",\"text\":").Append(Json(DataBinder.GetPropertyValue(item, DataTextField)))
                  .Append(",\"iconCls\":").Append(Json(DataBinder.GetPropertyValue(item, "IconCls")))
                  .Append(",\"cls\":").Append(Json(ItemCls)).Append("}");
            }
            sb.Append("]");

            HttpResponse response = Page.Response;
            response.Clear();
            response.ContentType = "application/json";
            response.Cache.SetCacheability(HttpCacheability.NoCache);
            response.Write(sb.ToString());
            response.End();
        }

        private static string Json(object value)
        {
            return HttpUtility.JavaScriptStringEncode(Convert.ToString(value), true);
        }

        private void RegisterScript(string script)
        {
            Tools.RegisterStartupScript(ClientID + script, script, Page);
        }
    }
}
