using System.Configuration;
using ZensaVel.PortalEngine.PortalFileSystem;

namespace ZensaVel.PortalEngine
{
    /// <summary>
    /// Portal-wide settings, read from appSettings with defaults, and the repository root.
    /// </summary>
    public static class Portal
    {
        public static string ScriptMode { get { return Setting("ScriptMode", "Release"); } }
        public static string TinyMCEPath { get { return Setting("TinyMCEPath", "/tinyproxy.ashx?js=true&themes=modern&languages=en"); } }
        public static string ExtJSPath { get { return Setting("ExtJSPath", "/Root/System/Common/js/ext-stub.js"); } }
        public static string SNScriptPath { get { return Setting("SNScriptPath", "/Root/System/Common/js/sn.js"); } }
        public static string ContentViewsFolderPath { get { return Setting("ContentViewsFolderPath", "/Root/System/ContentViews"); } }

        /// <summary>
        /// Loaded on each access, so every call returns a new copy.
        /// </summary>
        public static Node Root { get { return Node.LoadNode("/Root"); } }

        private static string Setting(string key, string defaultValue)
        {
            var value = ConfigurationManager.AppSettings[key];
            // An empty value counts as missing, so an empty appSetting cannot blank out a default
            // path.
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
