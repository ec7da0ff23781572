using System;
using System.Collections.Generic;
using System.Linq;
using ZensaVel.PortalEngine.PortalFileSystem.Schema;
using ZensaVel.PortalEngine.PortalFileSystem.Security;

namespace ZensaVel.PortalEngine.PortalFileSystem
{
    /// <summary>
    /// A repository item. A loaded node is a copy of one stored version: changes reach the
    /// repository only through Save.
    /// </summary>
    public abstract class Node
    {
        /// <summary>
        /// Record is the stored item shared by every loaded copy; Data is this node's own copy of
        /// one version. A null Record means the node is unsaved.
        /// </summary>
        internal NodeRecord Record;
        internal NodeData Data = new NodeData();
        private int _parentId;
        private string _typeName;

        protected Node(Node parent)
        {
            // Used only until the first save; after that ParentId follows the record, so a Move
            // shows in every loaded copy.
            _parentId = parent != null ? parent.Id : 0;
            _typeName = GetType().Name;
        }

        #region Properties

        public int Id { get { return Record != null ? Record.Id : 0; } }

        public string Name
        {
            get { return Data.Name; }
            set { Data.Name = value; }
        }

        public int Index
        {
            get { return Data.Index; }
            set { Data.Index = value; }
        }

        internal int ParentId { get { return Record != null ? Record.ParentId : _parentId; } }

        public Node Parent { get { return ParentId == 0 ? null : LoadNode(ParentId); } }

        public string Path
        {
            get
            {
                // An unsaved node has no record, so its path is built from the parent's, e.g.
                // "/Root/Docs" + "/" + "a.txt".
                if (Record != null)
                    return Repository.PathOf(Record);
                var parent = Repository.Get(_parentId);
                return (parent != null ? Repository.PathOf(parent) : string.Empty) + "/" + Name;
            }
        }

        public NodeType NodeType { get { return ActiveSchema.NodeTypes[_typeName]; } }

        public DateTime CreationDate { get { return Record != null ? Record.CreationDate : DateTime.Now; } }
        public int CreatedById { get { return Record != null ? Record.CreatedById : 0; } }
        public Node CreatedBy { get { return LoadNode(CreatedById); } }
        public DateTime ModificationDate { get { return Data.ModificationDate; } }
        public int ModifiedById { get { return Data.ModifiedById; } }
        public Node ModifiedBy { get { return LoadNode(ModifiedById); } }

        public VersionNumber Version { get { return Data.Version; } }

        /// <summary>
        /// Handlers are built on each access and read the shared record, so the lock state is read
        /// live.
        /// </summary>
        public LockHandler Lock { get { return new LockHandler(this); } }

        public SecurityHandler Security { get { return new SecurityHandler(this); } }

        public PropertyCollection Properties { get { return new PropertyCollection(this); } }

        /// <summary>
        /// How saving raises versions; only GenericContent keeps more than one.
        /// </summary>
        internal virtual VersioningType Versioning { get { return VersioningType.None; } }

        #endregion

        #region Properties by name

        /// <summary>
        /// A stored value, else the default of the node type's field of that name.
        /// </summary>
        internal object GetProperty(string name)
        {
            if (name == "Name")
                return Name;
            object value;
            if (Data.Properties.TryGetValue(name, out value))
                return value;
            // A null NodeType gives no default.
            var field = NodeType == null ? null : NodeType.Fields.FirstOrDefault(f => f.Name == name);
            return field != null ? field.DefaultValue : null;
        }

        internal void SetProperty(string name, object value)
        {
            if (name == "Name")
                Name = Convert.ToString(value);
            else
                Data.Properties[name] = value;
        }

        protected NodeList<Node> GetChildren()
        {
            if (Record == null)
                return new NodeList<Node>();
            return new NodeList<Node>(Repository.ChildrenOf(Id).Select(r => Instantiate(r, r.Current))
                .OrderBy(n => n.Index).ThenBy(n => n.Name, StringComparer.OrdinalIgnoreCase));
        }

        #endregion

        #region Saving

        /// <summary>
        /// Stores the node. A new node gets version 1.0; a checked-out node or one without
        /// versioning overwrites its current version; otherwise a new version is added.
        /// </summary>
        public virtual void Save()
        {
            lock (Repository.Sync)
            {
                // A node checked out by anyone overwrites its current version, and RequireSave
                // then refuses all but the lock holder. Otherwise 1.0 becomes 2.0 Approved with
                // major only, else 1.1 Draft.
                if (Record == null)
                    Create();
                else if (Record.LockedById != 0 || Versioning == VersioningType.None)
                    Save(VersionRaising.None, Record.Current.Version.Status);
                else if (Versioning == VersioningType.MajorOnly)
                    Save(VersionRaising.NextMajor, VersionStatus.Approved);
                else
                    Save(VersionRaising.NextMinor, VersionStatus.Draft);
            }
        }

        /// <summary>
        /// Stores the node as the current version, numbered from the stored current version:
        /// None overwrites it, the others add a new version.
        /// </summary>
        public void Save(VersionRaising raising, VersionStatus status)
        {
            lock (Repository.Sync)
            {
                // A new node is first stored as 1.0 Approved and the raise below works from that,
                // so NextMinor leaves 1.0 and 1.1.
                if (Record == null)
                    Create();
                else
                    RequireSave();
                CheckName(ParentId);
                var last = Record.Current.Version;
                // Stamped on a clone and copied again below, so the stored version and this node
                // never share one NodeData.
                var data = Stamp(Data.Clone());
                // From a stored 1.2: None keeps 1.2, NextMinor gives 1.3, NextMajor gives 2.0.
                data.Version = raising == VersionRaising.None ? new VersionNumber(last.Major, last.Minor, status)
                    : raising == VersionRaising.NextMinor ? new VersionNumber(last.Major, last.Minor + 1, status)
                    : new VersionNumber(last.Major + 1, 0, status);
                if (raising == VersionRaising.None)
                    Record.Versions[Record.Versions.Count - 1] = data;
                else
                    Record.Versions.Add(data);
                Data = data.Clone();
            }
        }

        private void Create()
        {
            // The parent must already be stored, and only one node may be parentless: the root.
            if (_parentId != 0 && Repository.Get(_parentId) == null)
                throw new InvalidOperationException("The parent of the new node does not exist.");
            if (_parentId == 0 && Repository.All().Any(r => r.ParentId == 0))
                throw new InvalidOperationException("The repository has a root already.");
            // All checks run before anything is stored, so a failure leaves the repository
            // unchanged.
            RequireSave();
            CheckName(_parentId);
            // Data itself is stamped so this node shows the new dates; the stored version gets a
            // clone.
            Data = Stamp(Data);
            Data.Version = new VersionNumber(1, 0, VersionStatus.Approved);
            // The record's creation date and creator equal the first version's modification stamp.
            Record = Repository.Add(new NodeRecord
            {
                ParentId = _parentId,
                TypeName = _typeName,
                CreationDate = Data.ModificationDate,
                CreatedById = Data.ModifiedById
            });
            Record.Versions.Add(Data.Clone());
        }

        /// <summary>
        /// Saving needs the Save permission, and a node checked out by another user is theirs alone.
        /// </summary>
        private void RequireSave()
        {
            Security.RequirePermission(PermissionType.Save);
            // An unlocked node, or one locked by the current user, passes.
            if (Lock.Locked && !Lock.IsLockedByCurrentUser)
                throw new InvalidOperationException("The content is checked out by another user.");
        }

        private static NodeData Stamp(NodeData data)
        {
            data.ModificationDate = DateTime.Now;
            data.ModifiedById = CurrentUserId;
            return data;
        }

        internal static int CurrentUserId
        {
            get
            {
                var user = User.Current;
                // Without a current user this is 0, the value that marks a node as not locked, so
                // a lock taken then leaves the node unlocked.
                return user != null ? user.Id : 0;
            }
        }

        private void CheckName(int parentId)
        {
            CheckName(Name, parentId, Id);
        }

        private static void CheckName(string name, int parentId, int ownId)
        {
            if (string.IsNullOrEmpty(name) || name.Contains("/"))
                throw new InvalidOperationException("The name must not be empty or contain '/'.");
            // The node itself is skipped, so resaving under its own name passes; names clash
            // ignoring case, so "Readme" and "README" cannot be siblings.
            if (Repository.ChildrenOf(parentId).Any(r => r.Id != ownId && string.Equals(r.Current.Name, name, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException(string.Format("An item named '{0}' exists there already.", name));
        }

        #endregion

        #region Loading

        public static Node LoadNode(int id)
        {
            var record = Repository.Get(id);
            return record == null ? null : Instantiate(record, record.Current);
        }

        public static Node LoadNode(string path)
        {
            var record = Repository.Find(path);
            return record == null ? null : Instantiate(record, record.Current);
        }

        public static Node LoadNode(int id, VersionNumber version)
        {
            var record = Repository.Get(id);
            // Null when the node or that version number is missing.
            var data = record == null ? null : record.Versions.FirstOrDefault(v => v.Version.IsSameNumber(version));
            return data == null ? null : Instantiate(record, data);
        }

        public static List<VersionNumber> GetVersionNumbers(int id)
        {
            var record = Repository.Get(id);
            return record == null ? new List<VersionNumber>() : record.Versions.Select(v => v.Version).ToList();
        }

        internal static Node Instantiate(NodeRecord record, NodeData data)
        {
            // Built without a parent; the record set next supplies ParentId.
            var node = CreateInstance(ActiveSchema.NodeTypes[record.TypeName], null);
            node.Record = record;
            // A clone, so edits reach the stored version only through Save.
            node.Data = data.Clone();
            return node;
        }

        /// <summary>
        /// A new, unsaved node of the given type under parent.
        /// </summary>
        internal static Node CreateInstance(NodeType type, Node parent)
        {
            // The handler type needs a public constructor taking one Node.
            var node = (Node)Activator.CreateInstance(type.HandlerType, parent);
            // The schema's type name replaces the class name set by the constructor, so several
            // node types can share one handler class.
            node._typeName = type.Name;
            return node;
        }

        #endregion

        #region Copy, move and delete

        /// <summary>
        /// Copies the node at sourcePath with its subtree under the node at targetPath. The copies
        /// start with version 1.0 of the source's current data and keep its permission entries.
        /// </summary>
        public static void Copy(string sourcePath, string targetPath)
        {
            lock (Repository.Sync)
            {
                // Lookups and checks happen under the lock, so the tree cannot change between
                // them.
                var source = FindForTreeOperation(sourcePath, targetPath);
                CopyTree(source, Repository.Find(targetPath).Id);
            }
        }

        private static void CopyTree(NodeRecord source, int parentId)
        {
            var data = Stamp(source.Current.Clone());
            // Id 0 matches no node, so any same-named child of the target clashes, including the
            // source itself when copied into its own parent.
            CheckName(data.Name, parentId, 0);
            data.Version = new VersionNumber(1, 0, VersionStatus.Approved);
            var copy = Repository.Add(new NodeRecord
            {
                ParentId = parentId,
                TypeName = source.TypeName,
                CreationDate = data.ModificationDate,
                CreatedById = data.ModifiedById,
                Acl = source.Acl.ToDictionary(e => e.Key, e => (PermissionValue[])e.Value.Clone()),
                BrokenFrom = new List<int>(source.BrokenFrom)
            });
            copy.Versions.Add(data);
            // Children are copied after the new record exists, to take its id; the target is never
            // inside the source, so new copies never join this walk.
            foreach (var child in Repository.ChildrenOf(source.Id))
                CopyTree(child, copy.Id);
        }

        /// <summary>
        /// Moves the node at sourcePath with its subtree under the node at targetPath.
        /// </summary>
        public static void Move(string sourcePath, string targetPath)
        {
            lock (Repository.Sync)
            {
                var source = FindForTreeOperation(sourcePath, targetPath);
                var target = Repository.Find(targetPath);
                CheckName(source.Current.Name, target.Id, source.Id);
                // Only the parent id changes; descendants keep theirs, so the subtree moves along,
                // and versions and lock stay as they are.
                source.ParentId = target.Id;
            }
        }

        private static NodeRecord FindForTreeOperation(string sourcePath, string targetPath)
        {
            var source = Repository.Find(sourcePath);
            var target = Repository.Find(targetPath);
            if (source == null)
                throw new ApplicationException("Source node is not available: " + sourcePath);
            if (target == null)
                throw new ApplicationException("Target node is not available: " + targetPath);
            if (source.ParentId == 0)
                throw new InvalidOperationException("The root cannot be copied or moved.");
            var sourceFullPath = Repository.PathOf(source);
            var targetFullPath = Repository.PathOf(target);
            // The trailing '/' keeps "/Root/A" from blocking "/Root/AB" while refusing
            // "/Root/A/B".
            if (targetFullPath.Equals(sourceFullPath, StringComparison.OrdinalIgnoreCase) ||
                targetFullPath.StartsWith(sourceFullPath + "/", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("A node cannot be copied or moved into itself.");
            return source;
        }

        /// <summary>
        /// Deletes the node at path with its whole subtree; the current user needs the Delete
        /// permission on it.
        /// </summary>
        public static void DeletePhysical(string path)
        {
            var record = Repository.Find(path);
            if (record == null)
                throw new ApplicationException("Node is not available: " + path);
            if (record.ParentId == 0)
                throw new InvalidOperationException("The root cannot be deleted.");
            // Delete is checked on this node only; its whole subtree goes with it.
            if (!Instantiate(record, record.Current).Security.HasPermission(User.Current, PermissionType.Delete))
                throw new UnauthorizedAccessException("You have no permission to delete " + path + ".");
            Repository.RemoveTree(record);
        }

        public void DeletePhysical()
        {
            DeletePhysical(Path);
        }

        #endregion
    }

    /// <summary>
    /// Access to a node's properties by name: Properties["OuterUrl"].Value.
    /// </summary>
    public class PropertyCollection
    {
        private readonly Node _node;

        internal PropertyCollection(Node node)
        {
            _node = node;
        }

        /// <summary>
        /// A new NodeProperty per access, reading through to the node, so Value always shows its
        /// current data.
        /// </summary>
        public NodeProperty this[string name] { get { return new NodeProperty(_node, name); } }
    }

    public class NodeProperty
    {
        private readonly Node _node;
        private readonly string _name;

        internal NodeProperty(Node node, string name)
        {
            _node = node;
            _name = name;
        }

        public object Value
        {
            get { return _node.GetProperty(_name); }
            set { _node.SetProperty(_name, value); }
        }
    }

    /// <summary>
    /// The node's lock: who has it checked out.
    /// </summary>
    public class LockHandler
    {
        private readonly Node _node;

        internal LockHandler(Node node)
        {
            _node = node;
        }

        private int LockedById { get { return _node.Record != null ? _node.Record.LockedById : 0; } }

        public bool Locked { get { return LockedById != 0; } }

        public User LockedBy { get { return Node.LoadNode(LockedById) as User; } }

        /// <summary>
        /// Locks the node for the current user; a node locked by another user stays theirs.
        /// </summary>
        public void Lock()
        {
            if (_node.Record == null)
                throw new InvalidOperationException("An unsaved node cannot be locked.");
            _node.Security.RequirePermission(PermissionType.Save);
            // Relocking by the lock holder is allowed.
            if (Locked && LockedById != Node.CurrentUserId)
                throw new InvalidOperationException("The content is checked out by another user.");
            _node.Record.LockedById = Node.CurrentUserId;
        }

        internal void Unlock()
        {
            // No owner check here; callers check first.
            _node.Record.LockedById = 0;
        }

        internal bool IsLockedByCurrentUser { get { return Locked && LockedById == Node.CurrentUserId; } }
    }
}
