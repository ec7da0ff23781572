using System;

namespace ZensaVel.PortalEngine.UI.Controls
{
    /// <summary>
    /// Carries the name of the clicked toolbar item: its id without the "$toolbarId" suffix.
    /// </summary>
    public class ToolBarEventArgs : EventArgs
    {
        public ToolBarEventArgs(string toolBarItemName)
        {
            ToolBarItemName = toolBarItemName;
        }

        public string ToolBarItemName { get; private set; }
    }
}
