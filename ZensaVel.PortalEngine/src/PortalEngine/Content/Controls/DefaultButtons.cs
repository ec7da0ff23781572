using System.Web.UI.WebControls;
using ZensaVel.PortalEngine.UI;

namespace ZensaVel.PortalEngine.Content.Controls
{
    /// <summary>
    /// The action buttons of a content view; a click comes out as Command with the button as
    /// sender and its action as CommandName. A new content offers Save and Cancel only. Not a
    /// naming container, so the buttons are found from the view by their IDs.
    /// </summary>
    public class DefaultButtons : Panel
    {
        /// <summary>
        /// Each entry is ID, CommandName and Text. The order here is the order the buttons render
        /// in.
        /// </summary>
        private static readonly string[][] EditButtons =
        {
            new[] { "btnSave", "save", "Save" }, new[] { "btnCancel", "cancel", "Cancel" },
            new[] { "btnCheckOut", "checkout", "Check out" }, new[] { "btnCheckIn", "checkin", "Check in" },
            new[] { "btnUndoCheckOut", "undocheckout", "Undo check out" }, new[] { "btnForceCheckIn", "forcecheckin", "Force check in" },
            new[] { "btnPublish", "publish", "Publish" }, new[] { "btnApprove", "approve", "Approve" },
            new[] { "btnReject", "reject", "Reject" }
        };

        public DefaultButtons()
        {
            // Every button starts visible. Force check in has no flag of its own.
            VisibleCancel = VisibleSave = VisibleCheckIn = VisibleCheckOut = VisibleUndoCheckOut = VisiblePublish = VisibleApprove = VisibleReject = true;
        }

        public ViewMode ViewMode { get; set; }
        public bool VisibleCancel { get; set; }
        public bool VisibleSave { get; set; }
        public bool VisibleCheckIn { get; set; }
        public bool VisibleCheckOut { get; set; }
        public bool VisibleUndoCheckOut { get; set; }
        public bool VisiblePublish { get; set; }
        public bool VisibleApprove { get; set; }
        public bool VisibleReject { get; set; }

        public event CommandEventHandler Command;

        /// <summary>
        /// ViewMode must be set before Init, because the buttons are built then. In New mode only
        /// save and cancel are created.
        /// </summary>
        protected override void CreateChildControls()
        {
            foreach (var definition in EditButtons)
            {
                if (ViewMode == ViewMode.New && definition[1] != "save" && definition[1] != "cancel")
                    continue;
                var button = new Button { ID = definition[0], CommandName = definition[1], Text = definition[2] };
                // Command is read at click time, so handlers attached after the buttons exist
                // still get the click.
                button.Command += (sender, e) =>
                {
                    if (Command != null)
                        Command(sender, e);
                };
                Controls.Add(button);
            }
        }

        protected override void OnInit(System.EventArgs e)
        {
            // The buttons are built in Init so they exist before view state loads and before
            // postback events are raised. If they were built later, their clicks would be lost.
            EnsureChildControls();
            base.OnInit(e);
        }

        protected override void OnPreRender(System.EventArgs e)
        {
            foreach (var control in Controls)
            {
                // Only buttons are ever added to Controls, so this cast holds.
                var button = (Button)control;
                switch (button.CommandName)
                {
                    case "save": button.Visible = VisibleSave; break;
                    case "cancel": button.Visible = VisibleCancel; break;
                    case "checkout": button.Visible = VisibleCheckOut; break;
                    // Force check in follows VisibleCheckIn.
                    case "checkin": case "forcecheckin": button.Visible = VisibleCheckIn; break;
                    case "undocheckout": button.Visible = VisibleUndoCheckOut; break;
                    case "publish": button.Visible = VisiblePublish; break;
                    case "approve": button.Visible = VisibleApprove; break;
                    case "reject": button.Visible = VisibleReject; break;
                }
            }
            base.OnPreRender(e);
        }
    }
}
