using System;
using ZensaVel.PortalEngine.Content.Approving;
using ZensaVel.PortalEngine.PortalFileSystem;

namespace ZensaVel.PortalEngine
{
    public enum VersioningType
    {
        None,
        MajorOnly,
        MajorAndMinor
    }

    /// <summary>
    /// Content with versions and check-out. Checking out adds a Locked working version; checking
    /// in keeps it (as Draft with major and minor versions, else as the next approved version);
    /// undoing the check-out drops it. Publishing asks for approval, and approving raises the
    /// next major version.
    /// </summary>
    public class GenericContent : Node
    {
        public GenericContent(Node parent) : base(parent)
        {
        }

        public VersioningType VersioningMode
        {
            get
            {
                var mode = GetProperty("VersioningMode");
                // With neither a stored value nor a field default, content keeps drafts and minor
                // versions.
                return mode == null ? VersioningType.MajorAndMinor : (VersioningType)Convert.ToInt32(mode);
            }
            set { SetProperty("VersioningMode", (int)value); }
        }

        internal override VersioningType Versioning { get { return VersioningMode; } }

        public void CheckOut()
        {
            if (Lock.Locked)
                throw new InvalidOperationException("The content is checked out already.");
            Lock.Lock();
            // Without versioning the lock just overwrites the current version; otherwise the
            // working copy is a new minor version, e.g. 1.0 becomes 1.1 Locked.
            Save(VersioningMode == VersioningType.None ? VersionRaising.None : VersionRaising.NextMinor, VersionStatus.Locked);
        }

        public void CheckIn()
        {
            RequireOwnLock();
            // The working version is overwritten in place: with both version kinds 1.1 Locked
            // becomes 1.1 Draft; with major only it becomes 2.0 Approved.
            if (VersioningMode == VersioningType.MajorAndMinor)
                Save(VersionRaising.None, VersionStatus.Draft);
            else if (VersioningMode == VersioningType.MajorOnly)
                ReplaceWorkingVersion(new VersionNumber(Version.Major + 1, 0, VersionStatus.Approved));
            else
                Save(VersionRaising.None, VersionStatus.Approved);
            Lock.Unlock();
        }

        public void UndoCheckOut()
        {
            if (!Lock.Locked)
                throw new InvalidOperationException("The content is not checked out.");
            // Either right is enough to drop the check-out.
            if (!ContentStateMachine.HasUndoCheckOut(this) && !ContentStateMachine.HasForceChekInRight(this))
                throw new InvalidOperationException("The content is checked out by another user.");
            lock (Repository.Sync)
            {
                // Only a working version added by CheckOut is removed; otherwise the current
                // version is marked Approved again and keeps its content.
                if (Record.Versions.Count > 1 && Record.Current.Version.Status == VersionStatus.Locked && VersioningMode != VersioningType.None)
                    Record.Versions.RemoveAt(Record.Versions.Count - 1);
                else
                    Record.Current.Version = new VersionNumber(Version.Major, Version.Minor, VersionStatus.Approved);
                Lock.Unlock();
                // Reloads from the now current stored version, dropping this node's unsaved
                // changes.
                Data = Record.Current.Clone();
            }
        }

        public void Publish()
        {
            if (!ContentStateMachine.HasPublish(this))
                throw new InvalidOperationException("The content cannot be published now.");
            // A checked-out item is checked in first, so its working version is the one sent for
            // approval.
            if (Lock.Locked)
                CheckIn();
            Save(VersionRaising.None, VersionStatus.Approving);
        }

        public void Approve()
        {
            RequireApproving();
            // E.g. 1.2 Approving becomes 2.0 Approved in place, with no new entry.
            ReplaceWorkingVersion(new VersionNumber(Version.Major + 1, 0, VersionStatus.Approved));
        }

        public void Reject()
        {
            RequireApproving();
            Save(VersionRaising.None, VersionStatus.Rejected);
        }

        private void RequireOwnLock()
        {
            if (!Lock.IsLockedByCurrentUser)
                throw new InvalidOperationException("The content is not checked out by the current user.");
        }

        private void RequireApproving()
        {
            if (Version.Status != VersionStatus.Approving)
                throw new InvalidOperationException("Only a version waiting for approval can be approved or rejected.");
        }

        private void ReplaceWorkingVersion(VersionNumber number)
        {
            lock (Repository.Sync)
            {
                // Save can only keep or raise the stored number, so it stores the status first and
                // both copies are then renumbered, e.g. 1.1 to 2.0; the lock keeps the step in
                // between unseen.
                Save(VersionRaising.None, number.Status);
                Record.Current.Version = number;
                Data.Version = number;
            }
        }
    }
}
