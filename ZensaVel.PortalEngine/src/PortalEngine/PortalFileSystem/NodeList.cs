using System;
using System.Collections.Generic;

namespace ZensaVel.PortalEngine.PortalFileSystem
{
    public class NodeList<T> : List<T> where T : Node
    {
        public NodeList()
        {
        }

        public NodeList(IEnumerable<T> nodes) : base(nodes)
        {
        }
    }

    /// <summary>
    /// Orders nodes by path, so parents come before their children.
    /// </summary>
    public class NodeComparer<T> : IComparer<T> where T : Node
    {
        public int Compare(T x, T y)
        {
            // A path sorts before any longer path it prefixes, so parents precede descendants; the
            // compare is case-sensitive.
            return string.CompareOrdinal(x.Path, y.Path);
        }
    }

    public interface IFolder
    {
        NodeList<Node> Children { get; }
    }

    public static class PfsPath
    {
        public static string Combine(string path1, string path2)
        {
            // Exactly one '/' joins the parts and null counts as empty: ("/Root/", "/a") gives
            // "/Root/a".
            return (path1 ?? string.Empty).TrimEnd('/') + "/" + (path2 ?? string.Empty).TrimStart('/');
        }
    }
}
