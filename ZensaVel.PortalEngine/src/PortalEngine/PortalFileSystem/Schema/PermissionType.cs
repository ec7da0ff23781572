using System.Linq;

namespace ZensaVel.PortalEngine.PortalFileSystem.Schema
{
    /// <summary>
    /// The permission types; ids start at 1, and id i is at index i - 1 of an entry's values.
    /// </summary>
    public class PermissionType
    {
        /// <summary>
        /// Ids run 1 to 9 without gaps, matching value indexes 0 to 8; a new type takes the next
        /// id.
        /// </summary>
        public static readonly PermissionType See = new PermissionType(1, "See");
        public static readonly PermissionType Open = new PermissionType(2, "Open");
        public static readonly PermissionType Save = new PermissionType(3, "Save");
        public static readonly PermissionType Publish = new PermissionType(4, "Publish");
        public static readonly PermissionType ForceCheckin = new PermissionType(5, "ForceCheckin");
        public static readonly PermissionType Delete = new PermissionType(6, "Delete");
        public static readonly PermissionType SeePermissions = new PermissionType(7, "SeePermissions");
        public static readonly PermissionType SetPermissions = new PermissionType(8, "SetPermissions");
        public static readonly PermissionType RunApplication = new PermissionType(9, "RunApplication");

        /// <summary>
        /// NumberOfPermissionTypes counts this array, so each type must be listed here too.
        /// </summary>
        private static readonly PermissionType[] _all = { See, Open, Save, Publish, ForceCheckin, Delete, SeePermissions, SetPermissions, RunApplication };

        /// <summary>
        /// Private, so only the types above exist.
        /// </summary>
        private PermissionType(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }

        public static int NumberOfPermissionTypes { get { return _all.Length; } }

        /// <summary>
        /// The type with that id, or null.
        /// </summary>
        public static PermissionType GetById(int id)
        {
            // An unknown id, such as 0, gives null.
            return _all.FirstOrDefault(t => t.Id == id);
        }
    }
}
