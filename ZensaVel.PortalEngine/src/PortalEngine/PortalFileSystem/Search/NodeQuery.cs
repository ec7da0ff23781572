using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;

namespace ZensaVel.PortalEngine.PortalFileSystem.Search
{
    public enum StringAttribute { Name, Path }
    public enum StringOperator { Equal, StartsWith, Contains }
    public enum IntAttribute { ParentId }
    public enum ValueOperator { Equal }
    public enum ChainOperator { And, Or }
    public enum OrderDirection { Asc, Desc }

    /// <summary>
    /// Finds the current versions of the nodes matching every added expression, in the order of
    /// Orders (else by id), paged by StartIndex (1-based) and PageSize (0: all).
    /// </summary>
    public class NodeQuery
    {
        private readonly List<Expression> _expressions = new List<Expression>();
        private readonly List<SearchOrder> _orders = new List<SearchOrder>();

        public int PageSize { get; set; }
        public int StartIndex { get; set; }
        public List<SearchOrder> Orders { get { return _orders; } }

        public void Add(Expression expression)
        {
            _expressions.Add(expression);
        }

        public NodeList<Node> Execute()
        {
            // Every stored node is loaded and filtered in memory; the list fixes the set before
            // sorting and paging.
            IEnumerable<Node> nodes = Repository.All().Select(r => Node.Instantiate(r, r.Current))
                .Where(n => _expressions.All(e => e.Matches(n))).ToList();
            IOrderedEnumerable<Node> ordered = null;
            // The first order is the primary key, each later one only breaks its ties; all compare
            // ignoring case.
            foreach (var order in _orders)
            {
                Func<Node, string> key = order.Attribute == StringAttribute.Name ? (Func<Node, string>)(n => n.Name) : n => n.Path;
                ordered = ordered == null
                    ? (order.Direction == OrderDirection.Asc ? nodes.OrderBy(key, StringComparer.OrdinalIgnoreCase) : nodes.OrderByDescending(key, StringComparer.OrdinalIgnoreCase))
                    : (order.Direction == OrderDirection.Asc ? ordered.ThenBy(key, StringComparer.OrdinalIgnoreCase) : ordered.ThenByDescending(key, StringComparer.OrdinalIgnoreCase));
            }
            // StartIndex is 1-based: 0 or 1 skip nothing, and StartIndex 11 with PageSize 10 gives
            // items 11 to 20.
            nodes = (ordered ?? nodes).Skip(Math.Max(StartIndex - 1, 0));
            // A PageSize of 0 or less returns everything after the start.
            return new NodeList<Node>(PageSize > 0 ? nodes.Take(PageSize) : nodes);
        }

        /// <summary>
        /// The query as XML; a full-text expression comes out as a FullText element.
        /// </summary>
        public string ToXml()
        {
            var sb = new StringBuilder();
            // No declaration, so the string starts with the element; the writer is disposed before
            // the builder is read, flushing all output.
            using (var writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("NodeQuery");
                writer.WriteAttributeString("StartIndex", StartIndex.ToString());
                writer.WriteAttributeString("PageSize", PageSize.ToString());
                // Top-level expressions stand side by side and must all match, as in Execute.
                foreach (var expression in _expressions)
                    expression.WriteXml(writer);
                writer.WriteEndElement();
            }
            return sb.ToString();
        }
    }

    public class SearchOrder
    {
        public SearchOrder(StringAttribute attribute, OrderDirection direction)
        {
            Attribute = attribute;
            Direction = direction;
        }

        public StringAttribute Attribute { get; private set; }
        public OrderDirection Direction { get; private set; }
    }

    public abstract class Expression
    {
        internal abstract bool Matches(Node node);
        internal abstract void WriteXml(XmlWriter writer);

        internal static void WriteComparison(XmlWriter writer, string element, object property, object op, string value)
        {
            writer.WriteStartElement(element);
            writer.WriteAttributeString("property", property.ToString());
            writer.WriteAttributeString("op", op.ToString());
            writer.WriteString(value);
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Compares the node's name or path with the value, ignoring case.
    /// </summary>
    public class StringExpression : Expression
    {
        private readonly StringAttribute _attribute;
        private readonly StringOperator _operator;
        private readonly string _value;

        public StringExpression(StringAttribute attribute, StringOperator op, string value)
        {
            _attribute = attribute;
            _operator = op;
            // A null value counts as empty: Equal then matches only an empty text, StartsWith and
            // Contains match every node.
            _value = value ?? string.Empty;
        }

        internal override bool Matches(Node node)
        {
            var text = _attribute == StringAttribute.Name ? node.Name : node.Path;
            switch (_operator)
            {
                case StringOperator.Equal: return string.Equals(text, _value, StringComparison.OrdinalIgnoreCase);
                case StringOperator.StartsWith: return text.StartsWith(_value, StringComparison.OrdinalIgnoreCase);
                // Contains and any other value fall here.
                default: return text.IndexOf(_value, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        internal override void WriteXml(XmlWriter writer)
        {
            WriteComparison(writer, "String", _attribute, _operator, _value);
        }
    }

    public class IntExpression : Expression
    {
        private readonly IntAttribute _attribute;
        private readonly ValueOperator _operator;
        private readonly int _value;

        public IntExpression(IntAttribute attribute, ValueOperator op, int value)
        {
            _attribute = attribute;
            _operator = op;
            _value = value;
        }

        internal override bool Matches(Node node)
        {
            // The direct children of the node with that id; a node never counts as its own child.
            // Attribute and operator have one value each and are not read.
            return node.ParentId == _value && node.Id != _value;
        }

        internal override void WriteXml(XmlWriter writer)
        {
            WriteComparison(writer, "Int", _attribute, _operator, _value.ToString());
        }
    }

    /// <summary>
    /// Nodes of the type, and of its subtypes unless exactMatch is set.
    /// </summary>
    public class TypeExpression : Expression
    {
        private readonly NodeType _nodeType;
        private readonly bool _exactMatch;

        public TypeExpression(NodeType nodeType) : this(nodeType, false)
        {
        }

        public TypeExpression(NodeType nodeType, bool exactMatch)
        {
            if (nodeType == null)
                throw new ArgumentNullException("nodeType");
            _nodeType = nodeType;
            _exactMatch = exactMatch;
        }

        internal override bool Matches(Node node)
        {
            // An exact match needs the very same NodeType object.
            return _exactMatch ? node.NodeType == _nodeType : node.NodeType.IsInstanceOf(_nodeType);
        }

        internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Type");
            writer.WriteAttributeString("name", _nodeType.Name);
            writer.WriteAttributeString("exact", _exactMatch.ToString());
            writer.WriteEndElement();
        }
    }

    /// <summary>
    /// Full-text search: every word (quotes and * wildcards dropped) must occur in the node's
    /// name or in one of its text properties, ignoring case. No words match every node.
    /// </summary>
    public class SearchExpression : Expression
    {
        private readonly string _text;

        public SearchExpression(string text)
        {
            _text = text ?? string.Empty;
        }

        internal override bool Matches(Node node)
        {
            // Only string-valued properties are searched, besides the name.
            var texts = node.Data.Properties.Values.OfType<string>().Concat(new[] { node.Name }).ToList();
            // Quotes and '*' become spaces, so "annual report*" gives the words annual and report,
            // which may match in different texts. Empty text gives no words and matches every
            // node.
            return _text.Replace("\"", " ").Replace("*", " ").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .All(word => texts.Any(t => t.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0));
        }

        internal override void WriteXml(XmlWriter writer)
        {
            // Written as text, so the query keeps its quotes and wildcards.
            writer.WriteElementString("FullText", _text);
        }
    }

    public class ExpressionList : Expression
    {
        private readonly ChainOperator _operator;
        private readonly Expression[] _expressions;

        /// <summary>
        /// With no expressions, And matches every node and Or matches none.
        /// </summary>
        public ExpressionList(ChainOperator op, params Expression[] expressions)
        {
            _operator = op;
            _expressions = expressions;
        }

        internal override bool Matches(Node node)
        {
            return _operator == ChainOperator.Or ? _expressions.Any(e => e.Matches(node)) : _expressions.All(e => e.Matches(node));
        }

        internal override void WriteXml(XmlWriter writer)
        {
            // The element is named And or Or.
            writer.WriteStartElement(_operator.ToString());
            foreach (var expression in _expressions)
                expression.WriteXml(writer);
            writer.WriteEndElement();
        }
    }

    public class NotExpression : Expression
    {
        private readonly Expression _expression;

        public NotExpression(Expression expression)
        {
            _expression = expression;
        }

        internal override bool Matches(Node node)
        {
            return !_expression.Matches(node);
        }

        internal override void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement("Not");
            _expression.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}
