/*
 * This is the contract through which a view is handed its Presenter.
 */
namespace PortalExplorer.Presenters.ViewInterfaces
{
    public interface IView
    {
        void AttachPresenter(Presenter presenter);
    }
}
