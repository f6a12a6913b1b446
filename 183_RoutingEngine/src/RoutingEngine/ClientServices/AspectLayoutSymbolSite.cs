/*
 * Builds a RoutingQueryResult that describes one domain for a routing query, combining the
 * domain's own fields with host, local-ID, allowed-devices and route state read from the
 * NetManager and RouteDatabase singletons. ChangeMemory is the entry point: it uses RebuildPath to
 * decide collapsibility, IsRecorderHost to flag recorder hosts and IsContentComplete to flag
 * completeness. IsContentComplete reads the IsComplete flags of the nested results passed in, so
 * those results must be built before their parent. ConnectNode compares how many addresses are
 * routed to a domain with its summing count. The static activeSession flag is shared state, and
 * while it is true no result is marked collapsible.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Routing;
using PRIRORA.UtilsLib;
using System.Collections.Concurrent;
using PRIRORA.RoutingEngine.ClientServices.Subjects;

namespace RoutingEngine.ClientServices
{
   internal static class AspectLayoutSymbolSite
   {                
      /// <summary>
      /// activeSession is public, static and mutable, so any caller changes collapsibility for
      /// every later ChangeMemory call. collapsibleDomainNames is read only by RebuildPath.
      /// ChangeMemory takes the already-built results for the domain's sub-domains as nested and
      /// stores that list unchanged in the result.
      /// </summary>
      public static bool activeSession = false;                                                     private static readonly HashSet<string> collapsibleDomainNames = new HashSet<string>{ "Audio", "Gpi", "Input", "Output" }; internal static RoutingQueryResult ChangeMemory(this Domain domain, List<RoutingQueryResult> nested)
      {
         PriroraAssert.Assert( domain != null, "domain != null" );
          
         // Classification is set only for Host domains and FormatName only for Io domains; for any
         // other domain type both stay null.
         var classification = (domain as Host)?.Classification.Name;
         var formatName = (domain as Io)?.GetFormatName();
         var hasSubDomains = domain as IHasSubDomains;
         var netManager = NetManager.Instance;
         var result = new RoutingQueryResult
         {
            Address = domain.Address,
            Classification = classification,
            FormatName = formatName,
            IoStyle = domain.Address.IOStyle,
            DisplayName = domain.Name,
            IsOnline = domain.NetStatus == NetworkStatus.Online
         };

         // With activeSession false, an Io-qualified domain or one named "Gpi" is collapsible;
         // with activeSession true, no domain is.
         result.IsCollapsible = !activeSession && domain.RebuildPath();
         result.IsHidden = !domain.IsConnected;
         // A domain that does not implement IHasSubDomains reports Arrangement.Ignored.
         result.ArrangementOfNested = hasSubDomains?.ArrangementOfSubDomains ?? IODevice.Arrangement.Ignored;
         result.Nested = nested;
         result.IsRecorder = IsRecorderHost( domain.Address.HostID );
         result.IsWithinLocalHost = domain.Address.HostID == netManager.LocalId;

         result.IsComplete = domain.IsContentComplete( nested );
         result.IsRestricted = netManager.AllowedDevicesDatabase.IsAddressRestricted( domain.Address );

         result.TogglePlugin();

         return result;
      }
      /// <summary>
      /// Returns true when the address is qualified to the Io field, or when the name is exactly
      /// one of the four set entries; the set uses the default case-sensitive comparer, so "Audio"
      /// matches but "audio" does not.
      /// </summary>
      internal static bool RebuildPath(this Domain domain)
      {
         PriroraAssert.Assert( domain != null, "domain != null" );

         return domain.Address.QualifiedTo == DomainField.Io ||
                collapsibleDomainNames.Contains( domain.Name );

      } private static bool IsRecorderHost(HostID hostId)
      {
         // Matching is a case-sensitive substring test on the host's classification name, so any
         // classification name containing "Recorder" counts.
         return NetManager.Instance.Hosts.GetHostById( hostId ).Classification.Name.Contains( "Recorder" );
      }
      /// <summary>
      /// A domain on any host other than the logical ID is always complete. On the logical host, a
      /// non-empty nested list decides through SaveStream over the nested IsComplete flags; a null
      /// or empty list leaves completeness to whether any aliasing is configured.
      /// </summary>
      private static bool IsContentComplete( this Domain domain, List<RoutingQueryResult> nested )
      {
         PriroraAssert.Assert( domain != null, "domain != null" );

         if( domain.Address.HostID != NetManager.Instance.LogicalId )
            return true;

         if( nested?.Count > 0 )
            return NetworkInfoSymbolSite.SaveStream( nested, item => item.IsComplete );

         return domain.Aliasing != AliasingConfiguration.NoAlias;
      }
      internal static bool ConnectNode(this Domain domain)
      {
         uint useSumming = 0;

         if( domain is ISumsSignals s )
         {
            useSumming = s.SummingCount;
         }

         // A domain that is not ISumsSignals keeps a required count of 0 and always passes. For a
         // summing domain with SummingCount 2 and one routed address, 1 >= 2 fails; a null address
         // array counts as 0.
         return (RouteDatabase.Instance.GetRoutedAddresses( domain.Address )?.Length ?? 0) >= useSumming;
      }
   }
}
