using System;
using System.Collections.Generic;
using System.Linq;
using ZensaVel.PortalEngine.PortalFileSystem.Schema;
using ZensaVel.PortalEngine.PortalFileSystem.Search;

namespace ZensaVel.PortalEngine.PortalFileSystem.Security
{
    public interface IUser
    {
        int Id { get; }
        string Name { get; }
    }

    public interface IGroup
    {
        int Id { get; }
        string Name { get; }
        bool HasMember(IUser user);
    }

    public enum PermissionValue
    {
        NonDefined,
        Allow,
        Deny
    }

    /// <summary>
    /// The permission values one principal has on the node DefinedOnNodeId; index i holds the
    /// value of the permission type with id i + 1.
    /// </summary>
    public class SecurityEntry
    {
        internal SecurityEntry(int principalId, int definedOnNodeId, PermissionValue[] values)
        {
            PrincipalId = principalId;
            DefinedOnNodeId = definedOnNodeId;
            PermissionValues = (PermissionValue[])values.Clone();
        }

        public int PrincipalId { get; private set; }
        public int DefinedOnNodeId { get; private set; }
        public PermissionValue[] PermissionValues { get; private set; }
    }

    /// <summary>
    /// A node's permissions: its own entries and those inherited from its ancestors.
    /// </summary>
    public class SecurityHandler
    {
        private readonly Node _node;

        internal SecurityHandler(Node node)
        {
            _node = node;
        }

        /// <summary>
        /// The user's entries and those of the groups holding the user count; one Deny beats any
        /// Allow, and nothing allowed means no permission.
        /// </summary>
        public bool HasPermission(IUser user, PermissionType permissionType)
        {
            if (user == null || permissionType == null)
                return false;
            var principals = new HashSet<int> { user.Id };
            var groupQuery = new NodeQuery();
            groupQuery.Add(new TypeExpression(ActiveSchema.NodeTypes[Group.NodeTypeName]));
            foreach (var group in groupQuery.Execute().OfType<IGroup>().Where(g => g.HasMember(user)))
                principals.Add(group.Id);

            var allowed = false;
            foreach (var entry in GetEntries().Where(e => principals.Contains(e.PrincipalId)))
            {
                var value = entry.PermissionValues[permissionType.Id - 1];
                if (value == PermissionValue.Deny)
                    return false;
                allowed |= value == PermissionValue.Allow;
            }
            return allowed;
        }

        /// <summary>
        /// Refuses the current user without the permission; the initial content is installed
        /// unchecked.
        /// </summary>
        internal void RequirePermission(PermissionType permissionType)
        {
            if (!InitialContent.Installing && !HasPermission(User.Current, permissionType))
                throw new UnauthorizedAccessException(string.Format("You have no {0} permission on {1}.", permissionType.Name, _node.Path));
        }

        public void SetPermission(IUser user, PermissionType permissionType, PermissionValue value)
        {
            SetPermission(user.Id, permissionType, value);
        }

        public void SetPermission(IGroup group, PermissionType permissionType, PermissionValue value)
        {
            SetPermission(group.Id, permissionType, value);
        }

        private void SetPermission(int principalId, PermissionType permissionType, PermissionValue value)
        {
            RequirePermission(PermissionType.SetPermissions);
            lock (Repository.Sync)
                OwnValues(principalId)[permissionType.Id - 1] = value;
        }

        private PermissionValue[] OwnValues(int principalId)
        {
            PermissionValue[] values;
            if (!_node.Record.Acl.TryGetValue(principalId, out values))
                _node.Record.Acl[principalId] = values = new PermissionValue[PermissionType.NumberOfPermissionTypes];
            return values;
        }

        /// <summary>
        /// The node's own entries, then those of each ancestor up to the root, skipping ancestors
        /// whose inheritance was broken on the way.
        /// </summary>
        public SecurityEntry[] GetEntries()
        {
            var entries = new List<SecurityEntry>();
            var broken = new HashSet<int>();
            lock (Repository.Sync)
            {
                for (var record = _node.Record ?? Repository.Get(_node.ParentId); record != null; record = Repository.Get(record.ParentId))
                {
                    if (!broken.Contains(record.Id))
                        entries.AddRange(record.Acl.Select(e => new SecurityEntry(e.Key, record.Id, e.Value)));
                    broken.UnionWith(record.BrokenFrom);
                    if (record.ParentId == record.Id)
                        break;
                }
            }
            return entries.ToArray();
        }

        /// <summary>
        /// Stops inheriting the entries defined on that ancestor; their values are copied to the
        /// node's own entries (where those leave a value undefined), so nothing changes until they
        /// are edited here.
        /// </summary>
        public void BreakInheritance(int definedOnNodeId)
        {
            RequirePermission(PermissionType.SetPermissions);
            lock (Repository.Sync)
            {
                if (definedOnNodeId == _node.Id || _node.Record.BrokenFrom.Contains(definedOnNodeId))
                    return;
                foreach (var entry in GetEntries().Where(e => e.DefinedOnNodeId == definedOnNodeId))
                {
                    var own = OwnValues(entry.PrincipalId);
                    for (var i = 0; i < own.Length; i++)
                        if (own[i] == PermissionValue.NonDefined)
                            own[i] = entry.PermissionValues[i];
                }
                _node.Record.BrokenFrom.Add(definedOnNodeId);
            }
        }
    }
}
