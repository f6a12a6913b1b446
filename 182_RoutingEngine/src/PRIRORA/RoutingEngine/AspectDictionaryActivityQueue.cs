/*
 * Collects routes that cannot be set up yet because a host they touch is on an offline domain,
 * then reports them all as status-bar warnings. BuildAssistant is called once per route and fills
 * two maps. The first maps each offline domain name to the source/destination pairs that depend on
 * it. The second maps each pair to a name obtained from ImageActivityQueue. FreeCondition then
 * walks both maps, posts the warnings and clears them, so the object can gather the next batch.
 */
#nullable enable

namespace PRIRORA.RoutingEngine;

using System;
using System.Collections.Generic;
using System.Linq;
using SolraLor;
using SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

internal class AspectDictionaryActivityQueue {
    /// <summary>
    /// Maps an offline domain name to the address pairs of routes that involve a host in that
    /// domain; a pair sits under two names when its two ends are on different offline domains.
    /// </summary>
    private readonly Dictionary<string, HashSet<ConfigEventArgsActivityQueue>> queryHeader;
    /// <summary>
    /// Maps an address pair to the name ProcessTemplate returned for it; entries still here after
    /// the per-domain pass are reported at the end of FreeCondition.
    /// </summary>
    private readonly Dictionary<ConfigEventArgsActivityQueue, string> currentKeywords;

    public AspectDictionaryActivityQueue()
    {
        queryHeader = new Dictionary<string, HashSet<ConfigEventArgsActivityQueue>>();
        currentKeywords = new Dictionary<ConfigEventArgsActivityQueue, string>();
    }

    internal void BuildAssistant([NotNull] Route queryHeader, SymbolTableActivityQueue currentKeywords) {
        var sourceAddress = currentKeywords.AddressedRoutesSpecifier.Sources.FirstOrDefault();
        var destinationAddress = currentKeywords.AddressedRoutesSpecifier.Destinations.FirstOrDefault();
        // Only the first source and first destination are considered, and a specifier lacking
        // either is ignored.
        if (sourceAddress == default || destinationAddress == default) return;

        if (RouteDatabase.Instance.GetRoute(sourceAddress, destinationAddress) != null) {
            if (!RouteHelpers.IsExternalRoute(queryHeader)) return;

            switch (queryHeader.ActivityStatus) {
                case Route.Activity.Uninitialised: {
                    // JoinCommand yields names only for non-local hosts whose domain is missing or
                    // not Online, so a route between online domains adds nothing to the first map.
                    foreach (var sourceName in JoinCommand(sourceAddress, destinationAddress).WhereNotNull()) {
                        if (!this.queryHeader.ContainsKey(sourceName)) {
                            this.queryHeader[sourceName] = new HashSet<ConfigEventArgsActivityQueue>();
                        }
                        this.queryHeader[sourceName]
                            .Add(new ConfigEventArgsActivityQueue(sourceAddress, destinationAddress));
                    }

                    if (Singleton<ImageActivityQueue>.Instance
                     .ProcessTemplate(currentKeywords.AddressedRoutesSpecifier, out string? destinationName)
                     )
                    {
                        this.currentKeywords[new(sourceAddress, destinationAddress)] = destinationName;
                    }

                    break;
                }
                case Route.Activity.Active: {
                    // Active routes are only checked for ownership: a route owned elsewhere raises
                    // a long warning and nothing is queued.
                    if (!RouteHelpers.IsLocallyOwned(queryHeader)) {
                        StatusBar.SendMessage(new WarningMsgEventArgs("Route " + queryHeader.ToDecoratedString(DecoratedStringFlags.Default) + " is not owned by this console", MsgAssignerArgs.StatusMessageDuration.Long));
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Each queued pair is reported under its domain, with its recorded name (which is then
    /// removed) or without one. For example, a pair whose two ends are on different offline
    /// domains, with a recorded name, is reported with that name under whichever domain is visited
    /// first, and as plain "Route offline" under the other.
    /// </summary>
    public void FreeCondition() {
        foreach (var keyValue in queryHeader) {
            foreach (var sourceDestName in queryHeader[keyValue.Key]) {
                if (currentKeywords.TryGetValue(sourceDestName, out string? destinationName)) {
                    ConnectEmulator(sourceDestName, destinationName);
                    currentKeywords.Remove(sourceDestName);
                }
                else {
                    StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Route offline: {0}", sourceDestName), MsgAssignerArgs.StatusMessageDuration.Long));
                }
            }
            StatusBar.SendMessage(new WarningMsgEventArgs("Some routes were not initialised because " + keyValue.Key + " is offline", MsgAssignerArgs.StatusMessageDuration.Long));
        }

        // Entries left here are pairs not filed under any offline domain; reporting them here
        // means no recorded name is dropped.
        foreach (KeyValuePair<ConfigEventArgsActivityQueue, string> sourceDestDestName in currentKeywords) {
            ConnectEmulator(sourceDestDestName.Key, sourceDestDestName.Value);
        }

        queryHeader.Clear();
        currentKeywords.Clear();
    }

    private static void ConnectEmulator(ConfigEventArgsActivityQueue queryHeader, string currentKeywords)
        => StatusBar.SendMessage(new WarningMsgEventArgs(string.Format("Route offline ({0}): {1}", currentKeywords, queryHeader), MsgAssignerArgs.StatusMessageDuration.Long));

    private static IEnumerable<string?> JoinCommand(params Address[] queryHeader) {
        foreach (var currentKeywords in queryHeader) {
            if (currentKeywords.HostID.Equals(RouteHelpers.GetLocalHostId())) continue;

            if (ChangeVector(currentKeywords.HostID, out string? firstUserData)) continue;

            yield return firstUserData;
        }
    }

    /// <summary>
    /// Returns true only when the host's domain exists and is Online; the out name is set from the
    /// domain lookup in either case.
    /// </summary>
    private static bool ChangeVector(HostID queryHeader, out string? currentKeywords) {
        var address = new Address(queryHeader);
        var domainName = NetManager.Instance.Domains.Lookup(address);
        currentKeywords = domainName.ToString();
        var domain = NetManager.Instance.Domains.GetDomain(address);
        return domain != null && domain.NetStatus == NetworkStatus.Online;
    }
}
