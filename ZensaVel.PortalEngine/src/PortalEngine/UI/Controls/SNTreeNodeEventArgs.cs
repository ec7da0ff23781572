using System;

namespace ZensaVel.PortalEngine.UI.Controls
{
    /// <summary>
    /// Carries the id of the tree node the user selected.
    /// </summary>
    public class SNTreeNodeEventArgs : EventArgs
    {
        public SNTreeNodeEventArgs(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }
}
