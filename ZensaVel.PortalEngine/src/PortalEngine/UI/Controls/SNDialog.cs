using System;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ZensaVel.PortalEngine.UI.Controls
{
    /// <summary>
    /// A dialog holding the child controls given in markup or added in code. It renders as a
    /// hidden, absolutely positioned div with a header; Show and Hide register client script, so
    /// they also work in async postbacks (the content itself is refreshed by the UpdatePanels it
    /// holds). It is a naming container, so the UniqueIDs of its children name the dialog.
    /// </summary>
    public class SNDialog : Panel, INamingContainer
    {
        public string HeaderText { get; set; }

        /// <summary>
        /// Added to the dialog element as the css class "snDialog_&lt;type&gt;" when shown.
        /// </summary>
        public string DialogType { get; set; }

        public bool Modal { get; set; }

        public void Show()
        {
            RegisterScript(String.Format(CultureInfo.InvariantCulture, "SN.Dialog.show('{0}','{1}','{2}',{3},{4},{5});",
                ClientID, HttpUtility.JavaScriptStringEncode(HeaderText), HttpUtility.JavaScriptStringEncode(DialogType),
                Modal ? "true" : "false", (int)Width.Value, (int)Height.Value));
        }

        public void Hide()
        {
            RegisterScript("SN.Dialog.hide('" + ClientID + "');");
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Postbacks forced on the dialog itself (SN.PortalExplorer.forcePostBack) stay async.
            ScriptManager.GetCurrent(Page).RegisterAsyncPostBackControl(this);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            writer.AddAttribute(HtmlTextWriterAttribute.Id, ClientID);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "snDialog");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
            if (!Width.IsEmpty)
                writer.AddStyleAttribute(HtmlTextWriterStyle.Width, Width.ToString(CultureInfo.InvariantCulture));
            if (!Height.IsEmpty)
                writer.AddStyleAttribute(HtmlTextWriterStyle.Height, Height.ToString(CultureInfo.InvariantCulture));
            writer.RenderBeginTag(HtmlTextWriterTag.Div);
            writer.Write("<div class=\"snDialogHeader\"><a href=\"#\" class=\"snDialogClose\" onclick=\"SN.Dialog.hide('{0}');return false;\">&#215;</a><span class=\"snDialogTitle\">{1}</span></div><div class=\"snDialogBody\">",
                ClientID, HttpUtility.HtmlEncode(HeaderText));
            RenderChildren(writer);
            writer.Write("</div>");
            writer.RenderEndTag();
        }

        // The script is its own key: a repeated call is registered once, different calls run in
        // the order they were made.
        private void RegisterScript(string script)
        {
            Tools.RegisterStartupScript(ClientID + script, script, Page);
        }
    }
}
