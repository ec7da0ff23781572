/*
 * Relays grid selection and double-click actions as events: each public method wraps the given
 * node id in NodeGridEventArgs and invokes the matching handler field when one is attached.
 */
using System;
using PortalExplorer.Presenters.ViewInterfaces;  

namespace PortalExplorer.Presenters
{
    public class NodeGridPresenter
    {
        private INodeGridView _view;  

        public NodeGridPresenter(INodeGridView view)
        {
            if (view == null)
            {
                throw new ArgumentNullException("view");
            }
            _view = view;
        }

        #region SelectionChange
        public void SelectionChange(string id)
        {
            NodeGridEventArgs args = new NodeGridEventArgs(id);

            // With no handler attached, the call is skipped and the action is dropped without
            // error.
            if (SelectionChangeEvent != null)
            {
                SelectionChangeEvent(this, args);
            }  
        }

        /// <summary>
        /// This is a public delegate field rather than an event, so outside code may also reassign
        /// or invoke it.
        /// </summary>
        public EventHandler<NodeGridEventArgs> SelectionChangeEvent;

        #endregion

        #region DoubleClick

        public void DoubleClick(string id)
        {
            NodeGridEventArgs args = new NodeGridEventArgs(id);

            if (DoubleClickEvent != null)
            {
                DoubleClickEvent(this, args);
            }
        }

        public EventHandler<NodeGridEventArgs> DoubleClickEvent;

        #endregion
    }

     
}
