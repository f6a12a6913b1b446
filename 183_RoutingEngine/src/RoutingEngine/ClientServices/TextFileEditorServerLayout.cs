/*
 * Extension methods that pick a route endpoint according to an IoStyle.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace RoutingEngine.ClientServices {
    internal static class TextFileEditorServerLayout {
        /// <summary>
        /// The style comes from the layout's Subjects; Manual yields FullyMasked, which
        /// GetTargetResults treats as having no target, and any unlisted style throws.
        /// </summary>
        public static Address EnablePane(this Route route, NodeServerLayout layout)
        {
            var style = layout.Subjects.EnableMemory;

            switch ( style ) {
            case IoStyle.Manual: {
                return Address.FullyMasked;
            }
            case IoStyle.ManualEmbed: {
                return route.Destination.Address;
            }
            case IoStyle.ManualEvent: {
                return route.Source.Address;
            }
            default:
                throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The mapping is the reverse of EnablePane: a ManualEmbed address is tested against the
        /// route source and a ManualEvent address against its destination.
        /// </summary>
        public static bool LoadPage(this Route route, Domain domain)
        {
            var aliasing = domain.Aliasing;
            // A domain that aliases another is judged by the aliased address, including its
            // IOStyle.
            var address = aliasing != Domain.NoAlias ? aliasing : domain.Address;

            Address target;
            switch ( address.IOStyle ) {
            case IoStyle.Manual: {
                return false;
            }
            case IoStyle.ManualEmbed: {
                target = route.Source.Address;
                break;
            }
            case IoStyle.ManualEvent: {
                target = route.Destination.Address;
                break;
            }
            default:
                throw new ArgumentOutOfRangeException();
            }

            // True when the address equals the chosen endpoint or nests it.
            return address.EqualsOrNests(target);
        }
    }
}
