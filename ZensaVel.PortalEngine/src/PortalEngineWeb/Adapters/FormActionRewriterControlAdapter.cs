/*
 * Rewrites the action attribute in rendered markup to the raw URL of the current request. The
 * control adapter wraps the page's writer in the rewriting writer and then hands it to the base
 * rendering. As a result, any form it renders posts back to the exact URL the browser asked for.
 */
namespace ZensaVel.PortalEngine.PortalEngineWeb.Adapters
{
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.Adapters;

    public class FormActionRewriterControlAdapter : ControlAdapter
    {
        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(new FormActionRewriterHtmlTextWriter(writer));
        }
    }

    public class FormActionRewriterHtmlTextWriter : HtmlTextWriter
    {
        public FormActionRewriterHtmlTextWriter(System.IO.TextWriter writer)
            : base(writer)
        {
            base.InnerWriter = writer;
        }

        public FormActionRewriterHtmlTextWriter(HtmlTextWriter writer)
            : base(writer)
        {
            base.InnerWriter = writer.InnerWriter;
        }

        public override void WriteAttribute(string name, string value, bool fEncode)
        {
            // Only an attribute named exactly "action" is replaced. Every other attribute passes
            // through unchanged.
            if (name == "action")
                value = HttpContext.Current.Request.RawUrl;

            base.WriteAttribute(name, value, fEncode);
        }
    }
}
