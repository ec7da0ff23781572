using System;

namespace ZensaVel.PortalEngine.UI.Controls
{
    /// <summary>
    /// Carries the id of the grid row (node) the user selected or double clicked.
    /// </summary>
    public class SNGridEventArgs : EventArgs
    {
        public SNGridEventArgs(string id)
        {
            Id = id;
        }

        public string Id { get; private set; }
    }
}
