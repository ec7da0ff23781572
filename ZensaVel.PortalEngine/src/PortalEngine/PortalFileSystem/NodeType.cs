using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ZensaVel.PortalEngine.Schema;

namespace ZensaVel.PortalEngine.PortalFileSystem
{
    /// <summary>
    /// A node type as a content type definition installs it: its parent type, the class that
    /// handles its nodes, its icon and its own fields.
    /// </summary>
    public class NodeType
    {
        internal NodeType(string name, NodeType parent, Type handlerType, string icon, List<FieldSetting> ownFields)
        {
            Name = name;
            Parent = parent;
            HandlerType = handlerType;
            Icon = icon;
            OwnFields = ownFields;
        }

        public string Name { get; private set; }
        public NodeType Parent { get; private set; }
        internal Type HandlerType { get; private set; }
        internal string Icon { get; private set; }
        internal List<FieldSetting> OwnFields { get; private set; }

        /// <summary>
        /// The inherited fields first, then the type's own.
        /// </summary>
        internal IEnumerable<FieldSetting> Fields
        {
            get { return Parent == null ? OwnFields : Parent.Fields.Concat(OwnFields); }
        }

        public bool IsInstanceOf(NodeType nodeType)
        {
            for (var type = this; type != null; type = type.Parent)
                if (type == nodeType)
                    return true;
            return false;
        }
    }

    public class NodeTypeCollection : IEnumerable<NodeType>
    {
        private readonly List<NodeType> _types = new List<NodeType>();

        /// <summary>
        /// The type of that name, or null when no such type is installed.
        /// </summary>
        public NodeType this[string name]
        {
            get
            {
                lock (_types)
                    return _types.FirstOrDefault(t => t.Name == name);
            }
        }

        public int Count { get { return _types.Count; } }

        internal void Add(NodeType type)
        {
            lock (_types)
                _types.Add(type);
        }

        public IEnumerator<NodeType> GetEnumerator()
        {
            lock (_types)
                return _types.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class ActiveSchema
    {
        private static readonly NodeTypeCollection _nodeTypes = new NodeTypeCollection();

        public static NodeTypeCollection NodeTypes { get { return _nodeTypes; } }
    }
}
