using ZensaVel.PortalEngine.PortalFileSystem;
using ZensaVel.PortalEngine.PortalFileSystem.Schema;

namespace ZensaVel.PortalEngine.Content.Approving
{
    /// <summary>
    /// Which version actions the current user may take on a content now.
    /// </summary>
    public static class ContentStateMachine
    {
        /// <summary>
        /// The user needs Save permission on an unlocked content, and whoever checks it out holds
        /// the lock.
        /// </summary>
        public static bool HasCheckOut(GenericContent content)
        {
            return content != null && !content.Lock.Locked && content.Security.HasPermission(User.Current, PermissionType.Save);
        }

        /// <summary>
        /// No permission check here, only that the lock belongs to the current user.
        /// </summary>
        public static bool HasCheckIn(GenericContent content)
        {
            return content != null && content.Lock.IsLockedByCurrentUser;
        }

        /// <summary>
        /// Undo is offered under the same rule as check in.
        /// </summary>
        public static bool HasUndoCheckOut(GenericContent content)
        {
            return HasCheckIn(content);
        }

        /// <summary>
        /// Applies only to major-and-minor versioning. A locked content must be locked by the
        /// current user, and an unlocked one must be a Draft. Publish permission is needed either
        /// way.
        /// </summary>
        public static bool HasPublish(GenericContent content)
        {
            return content != null && content.VersioningMode == VersioningType.MajorAndMinor
                && (content.Lock.Locked ? content.Lock.IsLockedByCurrentUser : content.Version.Status == VersionStatus.Draft)
                && content.Security.HasPermission(User.Current, PermissionType.Publish);
        }

        public static bool HasForceChekInRight(GenericContent content)
        {
            return content != null && content.Lock.Locked && content.Security.HasPermission(User.Current, PermissionType.ForceCheckin);
        }
    }
}
