/*
 * Extension methods let a DspSignalRouter act on I/O Net addresses. Each address is resolved to a
 * routable leg through the router's source or dest registry, and the legs are then passed to the
 * router's ShowActivator or UpdateBitmap. An unresolved source yields SrcNotOnline and an
 * unresolved dest yields DestNotOnline, and each failed resolution is traced as an error.
 */
using System.Diagnostics;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DspIO
{
	/// Extension methods routing DSP I/O identified by I/O Net addresses.
	internal static class ServerOptionsGroupAttribute
	{
		internal static Result CloseActivator(this DspSignalRouter router, Address sourceAddress, RoutableLeg<IDspDest> dest)
		{
			RoutableLeg<IDspSource> source = ResolveSource(router, sourceAddress);
			return source == null ? Result.SrcNotOnline : router.ShowActivator(source, dest);
		}

		internal static Result CloseActivator(this DspSignalRouter router, RoutableLeg<IDspSource> source, Address destAddress)
		{
			RoutableLeg<IDspDest> dest = ResolveDest(router, destAddress);
			return dest == null ? Result.DestNotOnline : router.ShowActivator(source, dest);
		}

		internal static Result CloseActivator(this DspSignalRouter router, Address sourceAddress, Address destAddress)
		{
			// The source is resolved first and returns early, so when both addresses fail the
			// result is SrcNotOnline and only the source failure is traced.
			RoutableLeg<IDspSource> source = ResolveSource(router, sourceAddress); if (source == null) return Result.SrcNotOnline;
			RoutableLeg<IDspDest> dest = ResolveDest(router, destAddress);
			return dest == null ? Result.DestNotOnline : router.ShowActivator(source, dest);
		}

		internal static Result ClearServer(this DspSignalRouter router, Address destAddress)
		{
			var dest = ResolveDest(router, destAddress);
			// Only a dest is needed here, and its resolved leg goes to UpdateBitmap.
			return dest == null ? Result.DestNotOnline : router.UpdateBitmap(dest);
		}

		private static RoutableLeg<IDspSource> ResolveSource(DspSignalRouter router, Address address)
		{
			int leg;
			// GetByAddress also reports which leg of the routable the address denotes, and that
			// leg is kept in the returned RoutableLeg.
			var source = router.Registries.Sources.GetByAddress(address, out leg);
			if (source != null)
				return new RoutableLeg<IDspSource>(source, leg);
			Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP source from '{0}'.", address);
			return null;
		}

		private static RoutableLeg<IDspDest> ResolveDest(DspSignalRouter router, Address address)
		{
			int leg;
			var dest = router.Registries.Dests.GetByAddress(address, out leg);
			if (dest != null)
				return new RoutableLeg<IDspDest>(dest, leg);
			Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0, "Failed to resolve DSP dest from '{0}'.", address);
			return null;
		}
	}
}
