/*
 * Groups a named array of Route objects, usable as EventArgs, and converts the group to and from
 * XML. ToXml wraps the escaped Name and the concatenated XML of every route in decoded markup.
 * Parse turns each root node into a Route and reads Name from an attribute of the root element.
 */
using System;
using System.Linq;
using System.Security;

namespace Configuration
{
    internal sealed class RouteGroup : EventArgs
    {
        public Route[] Routes;
        public string Name;

        public RouteGroup() { }

        public RouteGroup(Route[] a) {
            this.Routes = a;
        }

        public string ToXml() {
            // Routes must be non-null; the null separator means the route XML strings are
            // concatenated with nothing between them.
            return StringDecoder.dna(7092) + SecurityElement.Escape(this.Name) + StringDecoder.dna(7015) + string.Join(null, this.Routes.Select(route => route.ToXml())) + StringDecoder.dna(7034);
        }

        public static RouteGroup Parse(string a) {
            var nodes_c = SafeXmlDocument.FromXml(a).RootNodes;
            // The text is parsed a second time here to read the name attribute, and each route is
            // rebuilt from its node's OuterXml.
            return new RouteGroup(nodes_c.Select(node => Route.Parse(node.OuterXml)).ToArray()) { Name = SafeXmlDocument.FromXml(a).RootElement.GetAttribute(StringDecoder.dna(536)) };
        }
    }
}
