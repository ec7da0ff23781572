using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace ZensaVel.PortalEngine.Portlets
{
    /// <summary>
    /// A web part of the portal: Initialize builds its content when its child controls are made.
    /// </summary>
    public class Portlet : WebPart
    {
        public Portlet()
        {
        }

        /// <summary>
        /// The name the Portal Remote Control offers the portlet by.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Mono's WebPart.Direction throws NotImplementedException, and rendering reads it.
        /// </summary>
        public override ContentDirection Direction
        {
            get { return ContentDirection.NotSet; }
            set { }
        }

        protected override void CreateChildControls()
        {
            Controls.Clear();
            Initialize();
        }

        protected virtual void Initialize()
        {
        }

        /// <summary>
        /// Called when the page holding the portlet is published: the portlet builds its content
        /// anew from the published page.
        /// </summary>
        public virtual void NotifyCheckin()
        {
            ChildControlsCreated = false;
        }
    }
}
