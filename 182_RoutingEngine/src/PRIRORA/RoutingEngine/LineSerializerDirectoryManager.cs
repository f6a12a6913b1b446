/*
 * Extension helpers on NetManager for display text and for looking up what an address leads to.
 * AttachComponent fills a caller-owned text cache once. ReplaceDomain asks the net manager's
 * domain redirector for an address's redirected domain. SortStore combines the components that
 * ConnectToolbox reports for IO addresses with that redirected domain.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine
{
    internal static partial class LineSerializerDirectoryManager
    {
        /// <summary>
        /// The cache is filled only while null, so later calls return the stored text without
        /// recomputing it; a null netManager selects plain ToString text, and any other value
        /// selects the decorated text.
        /// </summary>
        public static String AttachComponent(this NetManager netManager, INetDecoratable item, ref String cachedText) =>
            cachedText ?? (cachedText = netManager is null ? item.ToString() : item.ToDecoratedString());
        public static Domain ReplaceDomain(this NetManager netManager, Address address) =>
            netManager.Domains.Redirector.GetRedirectedDomain(address);

        /// <summary>
        /// Lazy iterator: nothing runs until enumeration. An IO address can yield its
        /// ConnectToolbox components and then also the redirected domain when that domain is a
        /// Component.
        /// </summary>
        public static IEnumerable<Component> SortStore(this NetManager netManager, Address address)
        {
            if (address.IsIO)
            {
                foreach (var component in ConnectToolbox(netManager, address))
                    yield return component;
            }
            if (netManager.ReplaceDomain(address) is Component redirectedComponent)
                yield return redirectedComponent;
        }
    }
}
