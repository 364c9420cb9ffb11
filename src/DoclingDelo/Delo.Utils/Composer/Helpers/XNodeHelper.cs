/*
 * Treats text nodes and childless elements alike as holders of text, and walks XML trees down to a
 * fixed depth. ResolveDepth and CheckAny are curried so that OdtProcessor can build node
 * predicates that look a given number of levels down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Briraria.Delo.Utils.Composer.Helpers
{
    public static class XNodeHelper
    {
        public static string Value(this XNode node)
        {
            if (node is XText)
            {
                return ((XText)node).Value;
            }
            // An element with child elements yields an empty string rather than its concatenated
            // text.
            if (node is XElement && !((XElement)node).HasElements)
            {
                return ((XElement)node).Value;
            }

            return string.Empty;
        }

        public static string  Value(this XNode node, string val)
        {
            if (node is XText)
            {
                ((XText)node).Value = val;
            }
            // Nodes of any other kind are left unchanged, but val is still returned.
            if (node is XElement && !((XElement)node).HasElements)
            {
                ((XElement)node).Value = val;
            }

            return val;
        }

        public static string Name(this XNode node)
        {
            return node is XElement 
                ? ((XElement)node).Name.LocalName 
                : string.Empty; //Это спасёт от мусора в XText
        }

        public static IEnumerable<XNode> Descendants(this XNode node)
        {
            return node is XElement
                ? ((XElement)node).DescendantNodesAndSelf()
                : new[] { node };
        }

        /// <summary>
        /// Descends depth levels through child nodes, and a non-element stops early and stands for
        /// itself. For &lt;p&gt;a&lt;s/&gt;&lt;/p&gt;, depth 0 gives the p, while depth 1 gives "a"
        /// and s.
        /// </summary>
        public static Func<int, Func<XNode, IEnumerable<XNode>>> ResolveDepth =
            depth => node =>
                depth == 0 || !(node is XElement)
                ? new[] { node }
                : ((XElement)node)
                    .Nodes()
                    .SelectMany(ResolveDepth(depth - 1));
        
        /// <summary>
        /// True when any node reached at that depth satisfies the predicate.
        /// </summary>
        public static Func<Func<XNode, bool>, Func<int, Func<XNode, bool>>> CheckAny =
            predicate => depth => node =>
            ResolveDepth(depth)(node).Any(predicate);
    }
}
