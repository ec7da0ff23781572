using System;
using System.Web;
using System.Web.UI;
using System.Xml;

namespace ZensaVel.PortalEngine.UI.Controls
{
    /// <summary>
    /// A list of nodes drawn by SN.Controls.Grid. The client asks the page for the rows with
    /// "?ctl=grid&amp;node=&lt;id&gt;" or "?ctl=grid&amp;searchQuery=&lt;query xml&gt;"; the page then
    /// sets DataSource and this control answers with the Items XML and ends the response. A row
    /// click posts back asynchronously from this control with "select:&lt;id&gt;", a double click
    /// with "dblclick:&lt;id&gt;".
    /// </summary>
    public class SNGrid : Control, IPostBackEventHandler
    {
        /// <summary>
        /// The columns as a script array literal: {header, width, dataIndex, hidden, renderer}.
        /// </summary>
        public string ColumnModel { get; set; }

        /// <summary>
        /// The dataIndex the rows are sorted by on the client; empty keeps the given order.
        /// </summary>
        public string DefaultSortColumn { get; set; }

        /// <summary>
        /// "DESC" sorts descending, anything else ascending.
        /// </summary>
        public string DefaultSortColumnDirection { get; set; }

        public string ParentNodeId { get; set; }
        public string SelectedNode { get; set; }
        public XmlDocument DataSource { get; set; }

        public event EventHandler<SNGridEventArgs> SelectionChange;
        public event EventHandler<SNGridEventArgs> RowDblClick;

        public void Show()
        {
            RegisterScript("SN.Controls.Grid.show('" + ClientID + "',true);");
        }

        public void Hide()
        {
            RegisterScript("SN.Controls.Grid.show('" + ClientID + "',false);");
        }

        public void LoadItemsInAFolder(string nodeId)
        {
            ParentNodeId = nodeId;
            LoadItems("node=" + HttpUtility.UrlEncode(nodeId));
        }

        public void LoadItemsByQuery(string queryXml)
        {
            LoadItems("searchQuery=" + HttpUtility.UrlEncode(queryXml));
        }

        /// <summary>
        /// Highlights the row of the node; 0 clears the selection.
        /// </summary>
        public void SetSelectedRow(int id)
        {
            SelectedNode = id.ToString();
            RegisterScript(String.Format("SN.Controls.Grid.selectRow('{0}',{1});", ClientID, id));
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            string[] parts = eventArgument.Split(':');
            if (parts.Length < 2)
                return;
            EventHandler<SNGridEventArgs> handler = parts[0] == "dblclick" ? RowDblClick : SelectionChange;
            if (handler != null)
                handler(this, new SNGridEventArgs(parts[1]));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (DataSource != null && Page.Request["ctl"] == "grid")
            {
                HttpResponse response = Page.Response;
                response.Clear();
                response.ContentType = "text/xml";
                response.Cache.SetCacheability(HttpCacheability.NoCache);
                response.Write(DataSource.OuterXml);
                response.End();
            }
            ScriptManager.GetCurrent(Page).RegisterAsyncPostBackControl(this);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.GetPostBackEventReference(this, string.Empty);
            RegisterScript(String.Format("SN.Controls.Grid.init('{0}','{1}',{2},'{3}','{4}');", ClientID, UniqueID,
                String.IsNullOrEmpty(ColumnModel) ? "[]" : ColumnModel,
                HttpUtility.JavaScriptStringEncode(DefaultSortColumn), HttpUtility.JavaScriptStringEncode(DefaultSortColumnDirection)));
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"{0}\" class=\"snGrid\"></div>", ClientID);
        }

        private void LoadItems(string query)
        {
            RegisterScript(String.Format("SN.Controls.Grid.load('{0}','{1}');", ClientID, query));
        }

        private void RegisterScript(string script)
        {
            Tools.RegisterStartupScript(ClientID + script, script, Page);
        }
    }
}
