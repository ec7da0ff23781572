/*
 * Declares a delegate with the standard sender and EventArgs event-handler signature.
 */
using System;

namespace ZensaVel.PortalEngine.PortalEngineWeb.Controls
{
    public delegate void VersionRestored(object sender, EventArgs e);
}
