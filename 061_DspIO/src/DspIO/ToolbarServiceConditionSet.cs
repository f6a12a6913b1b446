/*
 * Extension methods that let callers route the DSP signal router by address instead of by leg.
 * Each address is looked up in the router's source or dest registry, and the match is wrapped in a
 * leg that carries the index the lookup reports. The legs are then passed to the router's
 * ResolveSymbol or AddXmlFile. A failed lookup is traced as an error and returned as
 * FindSourceFailed or FindDestFailed, without calling the router.
 */
using System.Diagnostics;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;

namespace DspIO
{
     internal static class ToolbarServiceConditionSet
     {
          /// <summary>
          /// Only the source is resolved here; the dest leg supplied by the caller is passed
          /// through unchanged.
          /// </summary>
          internal static Result HideEmulator(this PRIRORA.DspIO.DspSignalRouter router, Address sourceAddress, RoutableLeg<IDspDest> destLeg)
          {
               var source = FindSource(router, sourceAddress);
               return source == null ? Result.FindSourceFailed : router.ResolveSymbol(source, destLeg);
          }
          
          /// <summary>
          /// Only the dest is resolved here; the source leg supplied by the caller is passed
          /// through unchanged.
          /// </summary>
          internal static Result HideEmulator(this PRIRORA.DspIO.DspSignalRouter router, RoutableLeg<IDspSource> sourceLeg, Address destAddress)
          {
               var dest = FindDest(router, destAddress);
               return dest == null ? Result.FindDestFailed : router.ResolveSymbol(sourceLeg, dest);
          }
          
          internal static Result HideEmulator(this PRIRORA.DspIO.DspSignalRouter router, Address sourceAddress, Address destAddress)
          {
               var source = FindSource(router, sourceAddress);
               // The source is resolved first, so if it fails the dest lookup is skipped and only
               // the source failure is traced and returned.
               if (source == null) return Result.FindSourceFailed;
               
               var dest = FindDest(router, destAddress);
               return dest == null ? Result.FindDestFailed : router.ResolveSymbol(source, dest);
          }
          
          internal static Result PublishAssistant(this PRIRORA.DspIO.DspSignalRouter router, Address destAddress)
          {
               var dest = FindDest(router, destAddress);
               // This dest-only form calls AddXmlFile rather than ResolveSymbol.
               return dest == null ? Result.FindDestFailed : router.AddXmlFile(dest);
          }

          /// Seeks router source to route to the specified address.
          private static RoutableLeg<IDspSource> FindSource(PRIRORA.DspIO.DspSignalRouter router, Address address)
          {
               int index;
               // GetByAddress fills index through the out parameter, and the new leg stores it
               // alongside the source.
               var source = router.Registries.Sources.GetByAddress(address, out index);
               if (source != null) return new RoutableLeg<IDspSource>(source, index);
               Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP source from '{0}'.", address);
               // A null result tells the overloads above to return FindSourceFailed.
               return null;
          }
          
          /// Seeks router dest to route from the specified address.
          private static RoutableLeg<IDspDest> FindDest(PRIRORA.DspIO.DspSignalRouter router, Address address)
          {
               int index;
               var dest = router.Registries.Dests.GetByAddress(address, out index);
               if (dest != null) return new RoutableLeg<IDspDest>(dest, index);
               Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP dest from '{0}'.", address);
               // A null result tells the overloads above to return FindDestFailed.
               return null;
          }
     }
}
