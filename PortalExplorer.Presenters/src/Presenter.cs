using System;
using PortalExplorer.Presenters.ViewInterfaces;  

namespace PortalExplorer.Presenters
{
    /// <summary>
    /// Holds the view only; the constructor is the sole place it is checked for null.
    /// </summary>
    public class Presenter
    {
        private IView _view;

        public Presenter(IView view)
        {
            // Check the constructor arguments...
            if (view == null) throw new ArgumentNullException("view");
            // Initialize the private state...
            _view = view;
        }
    }
}
