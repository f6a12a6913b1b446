/*
 * Extension helpers that derive an invoker's source direction and shared signals, and the single
 * IO style of a set of domains. DetachBookmark flips the destination style, JoinAspect succeeds
 * only when all domains carry one signals value, and UnregisterEditor combines both into a new
 * AssemblyRegistryTree.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace RoutingEngine.ClientServices
{
    using SolraLor;
    using SolraLor.Domains;
    using NetworkTypes;

    public static class MenuItemInfoRegistryTree
    {
        /// <summary>
        /// Only Routing and Salvo are mapped; any other value, Unknown included, throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static RoutingAssignerArgs.IoStyle DetachBookmark(this DomainInvokerRegistryTree urlList)
        {
            // Source is opposite of destination
            switch (urlList.DisconnectGroupAndTestStream)
            {
                case RoutingAssignerArgs.IoStyle.Routing:
                    return RoutingAssignerArgs.IoStyle.Salvo;
                case RoutingAssignerArgs.IoStyle.Salvo:
                    return RoutingAssignerArgs.IoStyle.Routing;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Fails when any domain lacks ICarriesSignals or when the carried values differ. An empty
        /// Domains array also fails, since it yields zero distinct values. On failure the ref
        /// argument is left unchanged.
        /// </summary>
        public static Boolean JoinAspect(this DomainInvokerRegistryTree urlList, ref Signals cancelInitialized)
        {
            var toArray2 = urlList.Domains.OfType<ICarriesSignals>().ToArray();
            if (toArray2.Length != urlList.Domains.Length)
            {
                return false;
            }

            var selectSignalsAspect = toArray2.Select(LoadControl).Distinct();
            var selectSignalsAspectAsSignals = selectSignalsAspect.ToArray();
            if (selectSignalsAspectAsSignals.Length != 1)
            {
                return false;
            }

            {
                cancelInitialized = selectSignalsAspectAsSignals[0];
                return true;
            }
        }

        public static AssemblyRegistryTree UnregisterEditor(this DomainInvokerRegistryTree urlList)
        {
            var matchMode = urlList.DetachBookmark();

            if (matchMode == RoutingAssignerArgs.IoStyle.Unknown)
            {
                return null;
            }

            Signals signalsAspect = default(Signals);
            // The result is ignored, so CarriedSignals stays default(Signals) when the domains
            // disagree.
            urlList.JoinAspect(ref signalsAspect);

            return new AssemblyRegistryTree(matchMode)
            {
                CarriedSignals = signalsAspect
            };
        }

        /// <summary>
        /// Two Routing domains give Routing; Routing plus Salvo, or an empty sequence, give
        /// Unknown.
        /// </summary>
        public static RoutingAssignerArgs.IoStyle InsertPane(this IEnumerable<Domain> urlList)
        {
            var toArray = urlList.Select(QuoteOptions).Distinct().ToArray();

            if (toArray.Length != 1)
                return RoutingAssignerArgs.IoStyle.Unknown;

            return toArray[0];
        }

        private static Signals LoadControl(ICarriesSignals urlList)
        {
            return urlList.CarriedSignals;
        }

        private static RoutingAssignerArgs.IoStyle QuoteOptions(Domain urlList)
        {
            return urlList.Address.IOStyle;
        }
    }
}
