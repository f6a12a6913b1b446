/*
 * Extension methods on DspSignalRouter that turn I/O Net addresses into routable legs, then
 * connect or disconnect DSP routes. Each connect overload resolves whichever ends are given as
 * addresses through the router's source and dest registries. It returns a not-registered Result as
 * soon as one end fails to resolve, and otherwise passes both legs to ConnectPane. Disconnection
 * resolves only the dest and hands it to ProcessDrive.
 */
using System.Diagnostics;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DspIO
{
	/// <summary>
	/// Primary user interface for routing DSP audio I/O to / from I/O Net.
	/// </summary>
	internal static class DspAudio
	{
		internal static Result ConnectDspRoute(this DspSignalRouter self,
											   Address sourceAddress, RoutableLeg<IDspDest> dest)
		{
			var source = self.ResolveSource(sourceAddress);
			if (source == null)
				return Result.RoutableSrcsNotRegistered;

			return self.ConnectPane(source, dest);
		}

		internal static Result ConnectDspRoute(this DspSignalRouter self,
											   RoutableLeg<IDspSource> source, Address destAddress)
		{
			var dest = self.ResolveDest(destAddress);
			if (dest == null)
				return Result.RoutableDestsNotRegistered;

			return self.ConnectPane(source, dest);
		}

		/// <summary>
		/// The source is resolved first. When both addresses are bad, the caller gets
		/// RoutableSrcsNotRegistered and the dest is never looked up or traced.
		/// </summary>
		internal static Result ConnectDspRoute(this DspSignalRouter self,
											   Address sourceAddress, Address destAddress)
		{
			var source = self.ResolveSource(sourceAddress);
			if (source == null)
				return Result.RoutableSrcsNotRegistered;

			var dest = self.ResolveDest(destAddress);
			if (dest == null)
				return Result.RoutableDestsNotRegistered;

			return self.ConnectPane(source, dest);
		}

		internal static Result DisconnectDspRouteDest(this DspSignalRouter self, Address address)
		{
			var dest = self.ResolveDest(address);
			if (dest == null)
				return Result.RoutableDestsNotRegistered;

			return self.ProcessDrive(dest);
		}

		private static RoutableLeg<IDspSource> ResolveSource(this DspSignalRouter self, Address address)
		{
			int leg;
			// GetByAddress reports through the out parameter which leg of the routable the address
			// names. That routable and leg pair becomes the returned RoutableLeg.
			var source = self.Registries.Sources.GetByAddress(address, out leg);
			if (source == null)
			{
				// Failures are traced here, so callers only have to map null to a Result code.
				Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0,
										 "Failed to resolve DSP source from '{0}'.", address);
				return null;
			}

			return new RoutableLeg<IDspSource>(source, leg);
		}

		private static RoutableLeg<IDspDest> ResolveDest(this DspSignalRouter self, Address address)
		{
			int leg;
			var dest = self.Registries.Dests.GetByAddress(address, out leg);
			if (dest == null)
			{
				Tracing.TraceSource.TraceEvent(TraceEventType.Error, 0,
									"Failed to resolve DSP dest from '{0}'.", address);
				return null;
			}

			return new RoutableLeg<IDspDest>(dest, leg);
		}
	}
}
