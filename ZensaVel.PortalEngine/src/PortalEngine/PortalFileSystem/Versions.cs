using System;

namespace ZensaVel.PortalEngine.PortalFileSystem
{
    public enum VersionStatus
    {
        Approved,
        Locked,
        Draft,
        Approving,
        Rejected
    }

    public enum VersionRaising
    {
        None,
        NextMinor,
        NextMajor
    }

    /// <summary>
    /// Major.minor number and status of a stored version. ToString gives "V1_0_Approved", which
    /// is usable inside control IDs, and Parse reads it back.
    /// </summary>
    public class VersionNumber
    {
        public int Major { get; private set; }
        public int Minor { get; private set; }
        public VersionStatus Status { get; private set; }

        public VersionNumber(int major, int minor, VersionStatus status)
        {
            Major = major;
            Minor = minor;
            Status = status;
        }

        public string VersionString
        {
            get { return Major + "." + Minor; }
        }

        public override string ToString()
        {
            return "V" + Major + "_" + Minor + "_" + Status;
        }

        public static VersionNumber Parse(string version)
        {
            // Leading 'V's are trimmed and the rest is split on '_', so "V1_0_Approved" gives 1, 0
            // and Approved. A null version counts as empty, gives one part and throws
            // FormatException.
            var parts = (version ?? string.Empty).TrimStart('V').Split('_');
            if (parts.Length != 3)
                throw new FormatException("Invalid version number: " + version);
            return new VersionNumber(int.Parse(parts[0]), int.Parse(parts[1]),
                (VersionStatus)Enum.Parse(typeof(VersionStatus), parts[2]));
        }

        /// <summary>
        /// Only major and minor are compared; the status is ignored, so 1.0 Draft and 1.0 Approved
        /// count as the same number.
        /// </summary>
        internal bool IsSameNumber(VersionNumber other)
        {
            return other != null && other.Major == Major && other.Minor == Minor;
        }
    }
}
