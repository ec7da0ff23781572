using System;
using System.Web.UI;

namespace ZensaVel.PortalEngine.UI.Controls
{
    /// <summary>
    /// A toolbar drawn by SN.Controls.Toolbar from a script array of items. On the client it is
    /// also the component $find(ID), whose _onClick handler posts back asynchronously from this
    /// control with "x:&lt;item name&gt;:toolbar"; the Click event gets the item name.
    /// </summary>
    public class Toolbar : Control, IPostBackEventHandler
    {
        public event EventHandler<ToolBarEventArgs> Click;

        /// <summary>
        /// Sets the items: a script array literal of separators (new Ext.Toolbar.Separator()) and
        /// {id, iconCls, text, handler, menu, enableToggle, toggleGroup, toggleHandler, pressed}.
        /// </summary>
        public void Reconfigure(string items)
        {
            // The component must exist before the items, which refer to $find(ID), are evaluated.
            RegisterScript(InitScript + String.Format("SN.Controls.Toolbar.configure('{0}',{1});", ClientID, items));
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            string[] parts = eventArgument.Split(':');
            if (parts.Length > 1 && Click != null)
                Click(this, new ToolBarEventArgs(parts[1]));
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            ScriptManager.GetCurrent(Page).RegisterAsyncPostBackControl(this);
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            Page.ClientScript.GetPostBackEventReference(this, string.Empty);
            RegisterScript(InitScript);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.Write("<div id=\"{0}\" class=\"snToolbar\"></div>", ClientID);
        }

        private string InitScript
        {
            get { return String.Format("SN.Controls.Toolbar.init('{0}','{1}','{2}');", ClientID, UniqueID, ID); }
        }

        private void RegisterScript(string script)
        {
            Tools.RegisterStartupScript(ClientID + script, script, Page);
        }
    }
}
