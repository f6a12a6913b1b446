/*
 * Abstract XmlFileStack base that passes null to the base constructor and ignores items given to
 * SortPlugin.
 */
using System.Collections.Generic;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine
{
    abstract class DomainLayout : XmlFileStack
    {
        protected DomainLayout()
            : base(null)
        {
        }

        public override void SortPlugin(IEnumerable<object> items)
        {
        }
    }
}
