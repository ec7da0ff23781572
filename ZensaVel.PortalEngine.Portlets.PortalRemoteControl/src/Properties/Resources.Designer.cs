namespace PortalRemoteControl.Properties {
    using System;

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings.
    /// </summary>
    internal class Resources {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("PortalRemoteControl.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Waiting for approval.
        /// </summary>
        internal static string Approving {
            get {
                return ResourceManager.GetString("Approving", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Checked out by.
        /// </summary>
        internal static string CheckedOutBy {
            get {
                return ResourceManager.GetString("CheckedOutBy", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Draft.
        /// </summary>
        internal static string Draft {
            get {
                return ResourceManager.GetString("Draft", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Public.
        /// </summary>
        internal static string Public {
            get {
                return ResourceManager.GetString("Public", resourceCulture);
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to Rejected.
        /// </summary>
        internal static string Reject {
            get {
                return ResourceManager.GetString("Reject", resourceCulture);
            }
        }
    }
}
