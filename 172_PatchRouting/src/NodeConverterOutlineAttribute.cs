/*
 * Exports the current routing as patch instructions. Each domain from
 * EditorListOutlineAttribute.CopyBuilder is paired with its first route in RouteDatabase, or with
 * null, and the dictionary is passed to the translator's OpenCondition.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;

namespace PatchRouting
{
    internal class NodeConverterOutlineAttribute
    {
        private readonly ControlCollectionOutlineAttribute translator;

        public NodeConverterOutlineAttribute(ControlCollectionOutlineAttribute translator)
        {
            this.translator = translator;
        }

        public const string lastLog = "Patching.csv";
        
        public IEnumerable<ComponentDictionaryOutlineAttribute> ShowNetwork()
        {
            Dictionary<PRIRORA.SolraLor.Domains.Domain, Route> patchRoutes = EditorListOutlineAttribute.CopyBuilder().ToDictionary(d => d, GetRoute);
            return translator.OpenCondition(patchRoutes);
        }

        private Route GetRoute(PRIRORA.SolraLor.Domains.Domain domain)
        {
            // Null when no route goes to or from the address. OpenCondition then exports the
            // destination with no source.
            return RouteDatabase.Instance.GetRoutesToOrFrom(domain.Address).FirstOrDefault();
        }
    }
}
