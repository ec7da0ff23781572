using System;
using System.Collections.Generic;
using System.Linq;
using ZensaVel.PortalEngine.PortalFileSystem;
using ZensaVel.PortalEngine.Schema;

namespace ZensaVel.PortalEngine.Content
{
    /// <summary>
    /// A node seen through the fields of its content type (Name first), with validation.
    /// </summary>
    public class Content
    {
        private readonly List<Field> _fields;

        private Content(Node contentHandler)
        {
            ContentHandler = contentHandler;
            var settings = new[] { new FieldSetting("Name", "ShortText", true) }.Concat(contentHandler.NodeType.Fields);
            _fields = settings.Select(s => new Field(this, s)).ToList();
        }

        public Node ContentHandler { get; private set; }

        public IList<Field> Fields { get { return _fields; } }

        public static Content Create(Node node)
        {
            if (node == null)
                throw new ArgumentNullException("node");
            return new Content(node);
        }

        public static Content CreateNew(string contentTypeName, Node parent, string name)
        {
            var type = ActiveSchema.NodeTypes[contentTypeName];
            if (type == null)
                throw new ApplicationException(string.Format("Unknown content type '{0}'.", contentTypeName));
            var node = Node.CreateInstance(type, parent);
            node.Name = name;
            return new Content(node);
        }

        public static string[] GetContentTypeNames()
        {
            return ActiveSchema.NodeTypes.Select(t => t.Name).OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        public bool IsValid { get { return Validate(); } }

        /// <summary>
        /// Checks every field and keeps each field's message; true when all are valid.
        /// </summary>
        public bool Validate()
        {
            var valid = true;
            foreach (var field in _fields)
                valid &= field.Validate();
            return valid;
        }

        public void Save()
        {
            if (!Validate())
                throw new InvalidOperationException("The content is not valid: " + string.Join(" ", _fields.Where(f => f.ValidationMessage != null).Select(f => f.ValidationMessage)));
            ContentHandler.Save();
        }

        /// <summary>
        /// Leaves the changes unstored: the node is a loaded copy, so the repository keeps its
        /// version and the invalid values stay only in this content for the view to show.
        /// </summary>
        public void DontSave()
        {
        }

        /// <summary>
        /// Stores the changed fields into the checked-out version, then checks it in.
        /// </summary>
        public void CheckIn()
        {
            SaveChanges();
            Handler.CheckIn();
        }

        public void Publish()
        {
            SaveChanges();
            Handler.Publish();
        }

        private void SaveChanges()
        {
            if (_fields.Any(f => f.Changed))
                Save();
        }

        private GenericContent Handler
        {
            get
            {
                var handler = ContentHandler as GenericContent;
                if (handler == null)
                    throw new InvalidOperationException("Only generic content has versions.");
                return handler;
            }
        }
    }

    /// <summary>
    /// One field of a content: reads and writes the node's property of the same name. Text
    /// given to a Number or Boolean field is converted when it can be, else kept for Validate to
    /// refuse.
    /// </summary>
    public class Field
    {
        private readonly Content _content;

        internal Field(Content content, FieldSetting setting)
        {
            _content = content;
            Setting = setting;
        }

        public FieldSetting Setting { get; private set; }
        public string Name { get { return Setting.Name; } }
        public string ValidationMessage { get; private set; }
        internal bool Changed { get; private set; }

        public object Value
        {
            get { return _content.ContentHandler.GetProperty(Name); }
            set
            {
                var text = value as string;
                int number;
                bool flag;
                if (text != null && Setting.Type == "Number" && int.TryParse(text.Trim(), out number))
                    value = number;
                else if (text != null && Setting.Type == "Boolean" && bool.TryParse(text.Trim(), out flag))
                    value = flag;
                if (!Equals(Value, value))
                {
                    Changed = true;
                    _content.ContentHandler.SetProperty(Name, value);
                }
            }
        }

        internal bool Validate()
        {
            var value = Value;
            if (Setting.Required && (value == null || (value is string && ((string)value).Trim().Length == 0)))
                ValidationMessage = string.Format("{0} is required.", Name);
            else if (Setting.Type == "Number" && !(value is int))
                ValidationMessage = string.Format("{0} must be a whole number.", Name);
            else if (Setting.Type == "Boolean" && !(value is bool))
                ValidationMessage = string.Format("{0} must be true or false.", Name);
            else
                ValidationMessage = null;
            return ValidationMessage == null;
        }
    }
}
