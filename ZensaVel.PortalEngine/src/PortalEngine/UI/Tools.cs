using System.Web.UI;

namespace ZensaVel.PortalEngine.UI
{
    /// <summary>
    /// Script helpers shared by the pages and the UI controls.
    /// </summary>
    public static class Tools
    {
        /// <summary>
        /// Registers a startup script through the ScriptManager, so it also runs after an async
        /// postback. A second registration with the same key is ignored. The scripts of a page
        /// are joined into one block, so each ends its own line.
        /// </summary>
        public static void RegisterStartupScript(string key, string script, System.Web.UI.Page page)
        {
            ScriptManager.RegisterStartupScript(page, typeof(Tools), key, script + "\n", true);
        }
    }
}
