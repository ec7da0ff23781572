using System;
using System.Collections.Generic;
using System.Linq;
using ZensaVel.PortalEngine.PortalFileSystem.Security;

namespace ZensaVel.PortalEngine.PortalFileSystem
{
    /// <summary>
    /// One stored version of a node: what a save writes and a load copies.
    /// </summary>
    internal class NodeData
    {
        public string Name = string.Empty;
        public int Index;
        public DateTime ModificationDate;
        public int ModifiedById;
        public VersionNumber Version = new VersionNumber(1, 0, VersionStatus.Approved);
        public Dictionary<string, object> Properties = new Dictionary<string, object>();

        public NodeData Clone()
        {
            var clone = (NodeData)MemberwiseClone();
            clone.Properties = new Dictionary<string, object>(Properties);
            return clone;
        }
    }

    /// <summary>
    /// A node as the repository keeps it: its place in the tree, its versions (the last one is
    /// current), its lock and its own permission entries.
    /// </summary>
    internal class NodeRecord
    {
        public int Id;
        public int ParentId;
        public string TypeName;
        public DateTime CreationDate;
        public int CreatedById;
        public int LockedById;
        public List<NodeData> Versions = new List<NodeData>();
        public Dictionary<int, PermissionValue[]> Acl = new Dictionary<int, PermissionValue[]>();
        /// <summary>Ancestors whose entries this node and its subtree no longer inherit.</summary>
        public List<int> BrokenFrom = new List<int>();

        public NodeData Current { get { return Versions[Versions.Count - 1]; } }
    }

    /// <summary>
    /// The in-memory content repository. Every access goes through Sync, since requests run in
    /// parallel.
    /// </summary>
    internal static class Repository
    {
        internal static readonly object Sync = new object();
        private static readonly SortedDictionary<int, NodeRecord> _records = new SortedDictionary<int, NodeRecord>();
        private static int _lastId;

        internal static NodeRecord Get(int id)
        {
            lock (Sync)
            {
                NodeRecord record;
                _records.TryGetValue(id, out record);
                return record;
            }
        }

        internal static List<NodeRecord> All()
        {
            lock (Sync)
                return _records.Values.ToList();
        }

        internal static List<NodeRecord> ChildrenOf(int parentId)
        {
            lock (Sync)
                return _records.Values.Where(r => r.ParentId == parentId && r.Id != parentId).ToList();
        }

        internal static NodeRecord Add(NodeRecord record)
        {
            lock (Sync)
            {
                record.Id = ++_lastId;
                _records.Add(record.Id, record);
                return record;
            }
        }

        internal static void RemoveTree(NodeRecord record)
        {
            lock (Sync)
            {
                foreach (var child in ChildrenOf(record.Id))
                    RemoveTree(child);
                _records.Remove(record.Id);
            }
        }

        internal static string PathOf(NodeRecord record)
        {
            lock (Sync)
            {
                var parent = record.ParentId == 0 ? null : Get(record.ParentId);
                return (parent == null ? string.Empty : PathOf(parent)) + "/" + record.Current.Name;
            }
        }

        /// <summary>
        /// Finds a node by its path ("/Root/A/B"); names compare case-insensitively.
        /// </summary>
        internal static NodeRecord Find(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            lock (Sync)
            {
                NodeRecord current = null;
                foreach (var name in path.Trim().TrimEnd('/').Split('/').Skip(1))
                {
                    current = (current == null ? _records.Values.Where(r => r.ParentId == 0) : ChildrenOf(current.Id))
                        .FirstOrDefault(r => string.Equals(r.Current.Name, name, StringComparison.OrdinalIgnoreCase));
                    if (current == null)
                        return null;
                }
                return current;
            }
        }
    }
}
