using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using ZensaVel.PortalEngine.PortalFileSystem;
using ZensaVel.PortalEngine.PortalFileSystem.Search;

namespace ZensaVel.PortalEngine.Schema
{
    /// <summary>
    /// A field of a content type: ShortText, LongText, Number or Boolean, maybe required.
    /// </summary>
    public class FieldSetting
    {
        internal static readonly string[] Types = { "ShortText", "LongText", "Number", "Boolean" };

        internal FieldSetting(string name, string type, bool required)
        {
            Name = name;
            Type = type;
            Required = required;
        }

        public string Name { get; private set; }
        public string Type { get; private set; }
        public bool Required { get; private set; }

        internal object DefaultValue
        {
            get { return Type == "Number" ? (object)0 : Type == "Boolean" ? (object)false : string.Empty; }
        }
    }

    /// <summary>
    /// The repository item of an installed content type; the items of subtypes lie under it.
    /// </summary>
    public class ContentType : Node, IFolder
    {
        public const string NodeTypeName = "ContentType";

        public ContentType(Node parent) : base(parent)
        {
        }

        public string Icon
        {
            get
            {
                // Empty when no schema type carries this item's name.
                var type = ActiveSchema.NodeTypes[Name];
                return type != null ? type.Icon : string.Empty;
            }
        }

        public NodeList<Node> Children { get { return GetChildren(); } }

        public static ContentType GetByName(string name)
        {
            var query = new NodeQuery();
            query.Add(new TypeExpression(ActiveSchema.NodeTypes[NodeTypeName]));
            query.Add(new StringExpression(StringAttribute.Name, StringOperator.Equal, name));
            return query.Execute().FirstOrDefault() as ContentType;
        }
    }

    /// <summary>
    /// Installs a content type from its definition:
    /// &lt;ContentType name="Car" parentType="GenericContent" handler="ZensaVel.PortalEngine.GenericContent" icon="Car"&gt;
    ///   &lt;Fields&gt;&lt;Field name="Make" type="ShortText" required="true" /&gt;&lt;/Fields&gt;
    /// &lt;/ContentType&gt;
    /// The handler defaults to the parent type's, the icon to the parent type's or the name.
    /// </summary>
    public static class ContentTypeInstaller
    {
        public const string ContentTypesPath = "/Root/System/Schema/ContentTypes";

        public static void InstallContentType(string ctdXml)
        {
            XElement root;
            try
            {
                // A null definition counts as empty, which fails to parse and is reported like any
                // other malformed XML.
                root = XDocument.Parse(ctdXml ?? string.Empty).Root;
            }
            catch (XmlException ex)
            {
                throw new ApplicationException("The content type definition is not well-formed XML: " + ex.Message, ex);
            }
            if (root.Name != "ContentType")
                throw new ApplicationException("The root element of a content type definition must be ContentType.");

            var name = (string)root.Attribute("name");
            if (name == null || !Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*$"))
                throw new ApplicationException("The content type needs a name of letters, digits and '_'.");
            if (ActiveSchema.NodeTypes[name] != null)
                throw new ApplicationException(string.Format("The content type '{0}' is installed already.", name));

            var parentName = (string)root.Attribute("parentType");
            var parent = parentName == null ? null : ActiveSchema.NodeTypes[parentName];
            if (parentName != null && parent == null)
                throw new ApplicationException(string.Format("Unknown parent type '{0}'.", parentName));

            var handlerName = (string)root.Attribute("handler");
            // The handler name is looked up only in the assembly that holds Node. Without a
            // handler attribute the parent type's handler is taken, and with no parent either it
            // stays null and is rejected.
            var handler = handlerName != null ? typeof(Node).Assembly.GetType(handlerName) : parent != null ? parent.HandlerType : null;
            // The handler must be a concrete Node subclass and either the parent's handler or
            // derived from it.
            if (handler == null || handler.IsAbstract || !handler.IsSubclassOf(typeof(Node)) || (parent != null && !handler.IsSubclassOf(parent.HandlerType) && handler != parent.HandlerType))
                throw new ApplicationException(string.Format("Unknown or unfitting handler '{0}'.", handlerName));

            var fields = new List<FieldSetting>();
            foreach (var field in root.Elements("Fields").Elements("Field"))
            {
                var fieldName = (string)field.Attribute("name");
                // The type defaults to ShortText when absent, and required defaults to false.
                var fieldType = (string)field.Attribute("type") ?? "ShortText";
                if (string.IsNullOrEmpty(fieldName) || !FieldSetting.Types.Contains(fieldType))
                    throw new ApplicationException(string.Format("Field '{0}' needs a name and one of the types {1}.", fieldName, string.Join(", ", FieldSetting.Types)));
                fields.Add(new FieldSetting(fieldName, fieldType, (bool?)field.Attribute("required") ?? false));
            }

            // The icon falls back first to the parent type's icon, then to the type's own name.
            var icon = (string)root.Attribute("icon") ?? (parent != null ? parent.Icon : name);
            ActiveSchema.NodeTypes.Add(new NodeType(name, parent, handler, icon, fields));
            // The type is added to the schema first, so the pass over all types also creates this
            // type's item.
            CreateContentTypeNodes();
        }

        /// <summary>
        /// Creates the missing items of the installed types, once the Folder and ContentType
        /// types are there to hold them.
        /// </summary>
        private static void CreateContentTypeNodes()
        {
            var folderType = ActiveSchema.NodeTypes["Folder"];
            var contentTypeType = ActiveSchema.NodeTypes[ContentType.NodeTypeName];
            // Before the Folder and ContentType types are installed this returns without creating
            // anything. A later install fills in every type still lacking an item.
            if (folderType == null || contentTypeType == null)
                return;

            Node folder = null;
            // Skip(1) drops the empty piece before the leading '/'. The loop walks Root, System,
            // Schema and ContentTypes, building "/Root", then "/Root/System" and so on, and
            // creates each missing folder under the one before.
            foreach (var name in ContentTypesPath.Split('/').Skip(1))
            {
                var next = Node.LoadNode((folder != null ? folder.Path : string.Empty) + "/" + name);
                if (next == null)
                {
                    next = Node.CreateInstance(folderType, folder);
                    next.Name = name;
                    next.Save();
                }
                folder = next;
            }

            // Where is lazy, so each type is checked just before its item would be created, and a
            // parent created earlier in this loop is found.
            foreach (var type in ActiveSchema.NodeTypes.Where(t => ContentType.GetByName(t.Name) == null))
            {
                // A subtype's item goes under its parent type's item, and a root type's item goes
                // straight into the ContentTypes folder.
                var parent = type.Parent != null ? ContentType.GetByName(type.Parent.Name) : folder;
                var node = Node.CreateInstance(contentTypeType, parent);
                node.Name = type.Name;
                node.Save();
            }
        }
    }
}
