/*
 * User control that keeps an attached presenter and republishes selection changes as
 * OnSelectionChangeEvent, with itself as sender, through the overridable OnSelectionChange method.
 */
namespace ZensaVel.PortalEngine.PortalEngineWeb.Views
{
    using System;
    using System.Web.UI.WebControls;
    using PortalExplorer.Presenters;
    using PortalExplorer.Presenters.ViewInterfaces;
    
	public class PreviewBrowser : System.Web.UI.UserControl, IView
    {
        private Presenter _presenter;

        public void AttachPresenter(Presenter presenter)
        {
            _presenter = presenter;
        }
        
        public event EventHandler OnSelectionChangeEvent;

        protected virtual void OnSelectionChange(Object sender, EventArgs e)
        {
            if (OnSelectionChangeEvent != null)
               OnSelectionChangeEvent(this, e);
        }
    }
}
