using System.Web.UI;
using System.Web.UI.WebControls.WebParts;

namespace ZensaVel.PortalEngine.Portlets.SingleContent
{
    /// <summary>
    /// Example host of SingeContentPortletEditors: a portlet with a UsedContentTypeName that hands
    /// out that editor part and shows the stored value.
    /// </summary>
    public class SingleContentExamplePortlet : Portlet, IWebEditable
    {
        public SingleContentExamplePortlet()
        {
            Title = "Single content example";
        }

        [Personalizable, WebDisplayName("Content type")]
        public string UsedContentTypeName { get; set; }

        protected override void Initialize()
        {
            Controls.Add(new LiteralControl("Used content type: " + System.Web.HttpUtility.HtmlEncode(UsedContentTypeName)));
        }

        public EditorPartCollection CreateEditorParts()
        {
            return new EditorPartCollection(new[] { new SingeContentPortletEditors(new[] { "UsedContentTypeName" }) });
        }

        public object WebBrowsableObject { get { return this; } }
    }
}
