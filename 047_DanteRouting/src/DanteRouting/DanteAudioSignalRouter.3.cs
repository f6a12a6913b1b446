/*
 * Routes and unroutes audio between addresses and Dante destinations by turning each request into
 * a subscription change through SubscriptionSetter. Public overloads accept either addresses or
 * already resolved objects. A source address is resolved in the Dante I/O registry first and in
 * the RENSAVIA67 registry second, while a destination address is resolved only among the Dante
 * registry's dests. The source is always resolved before the destination, so a call where both
 * addresses are unknown reports FailSrcInvalid. Each resolution failure is traced at Verbose level
 * before its result is returned.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using PRIRORA.DanteRouting;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;

namespace PRIRORA.DanteRouting
{
	internal static class DanteAudioSignalRouter
	{
		/// <summary>
		/// Dante sources are looked up before RENSAVIA67 sources, so an address known to both registries
		/// routes as Dante.
		/// </summary>
		public static Result RouteSourceToDest(Address sourceAddress, Address destAddress)
		{
			IDanteAudioSource danteAudioSource = GetDanteAudioSource(sourceAddress);
			if (danteAudioSource != null)
			{
				// The destination is resolved inside the chosen overload, so FailDestInvalid can
				// only come back after a source was found.
				return RouteSourceToDest(danteAudioSource, destAddress);
			}
			Rensavia67AudioSource rensavia67AudioSource = GetRensavia67AudioSource(sourceAddress);
			if (rensavia67AudioSource != null)
			{
				return RouteSourceToDest(rensavia67AudioSource, destAddress);
			}
			// Reached only when neither registry knows the source address.
			TraceFailure(sourceAddress, Result.FailSrcInvalid, "RouteSourceToDest");
			return Result.FailSrcInvalid;
		}

		/// <summary>
		/// The destination is passed through unchecked here. A null dest reaches
		/// SubscriptionSetter.SetSubscription, which logs and returns Fail once the source's
		/// subscription has been built.
		/// </summary>
		public static Result RouteSourceToDest(Address sourceAddress, IDanteAudioDest dest)
		{
			IDanteAudioSource danteAudioSource = GetDanteAudioSource(sourceAddress);
			if (danteAudioSource != null)
			{
				return RouteSourceToDest(danteAudioSource, dest);
			}
			Rensavia67AudioSource rensavia67AudioSource = GetRensavia67AudioSource(sourceAddress);
			if (rensavia67AudioSource != null)
			{
				return RouteSourceToDest(rensavia67AudioSource, dest);
			}
			TraceFailure(sourceAddress, Result.FailSrcInvalid, "RouteSourceToDest");
			return Result.FailSrcInvalid;
		}

		/// <summary>
		/// This is the entry point for callers that already hold a Dante source. The destination
		/// address is looked up only among the Dante registry's dests, so a destination is always a
		/// Dante dest.
		/// </summary>
		public static Result RouteSourceToDest(IDanteAudioSource source, Address destAddress)
		{
			IDanteAudioDest danteAudioDest = GetDanteAudioDest(destAddress);
			if (danteAudioDest == null)
			{
				TraceFailure(destAddress, Result.FailDestInvalid, "RouteSourceToDest");
				return Result.FailDestInvalid;
			}
			return RouteSourceToDest(source, danteAudioDest);
		}

		/// <summary>
		/// This private counterpart for RENSAVIA67 sources is reachable only from the address-based
		/// overloads in this class.
		/// </summary>
		private static Result RouteSourceToDest(Rensavia67AudioSource source, Address destAddress)
		{
			IDanteAudioDest danteAudioDest = GetDanteAudioDest(destAddress);
			if (danteAudioDest == null)
			{
				TraceFailure(destAddress, Result.FailDestInvalid, "RouteSourceToDest");
				return Result.FailDestInvalid;
			}
			return RouteSourceToDest(source, danteAudioDest);
		}

		/// <summary>
		/// Every routing path ends here, and its result is whatever SubscriptionSetter returns:
		/// WorkScheduled, FailSrcInvalid or Fail.
		/// </summary>
		private static Result RouteSourceToDest(IDanteAudioSource source, IDanteAudioDest dest)
		{
			return SubscriptionSetter.MakeSubscription(source, dest);
		}

		private static Result RouteSourceToDest(Rensavia67AudioSource source, IDanteAudioDest dest)
		{
			return SubscriptionSetter.MakeSubscription(source, dest);
		}

		/// <summary>
		/// Unrouting resolves the source the same way as routing: Dante first, then RENSAVIA67, else
		/// FailSrcInvalid.
		/// </summary>
		public static Result UnrouteSourceFromDest(Address sourceAddress, Address destAddress)
		{
			IDanteAudioSource danteAudioSource = GetDanteAudioSource(sourceAddress);
			if (danteAudioSource != null)
			{
				return UnrouteSourceFromDest(danteAudioSource, destAddress);
			}
			Rensavia67AudioSource rensavia67AudioSource = GetRensavia67AudioSource(sourceAddress);
			if (rensavia67AudioSource != null)
			{
				return UnrouteSourceFromDest(rensavia67AudioSource, destAddress);
			}
			TraceFailure(sourceAddress, Result.FailSrcInvalid, "UnrouteSourceFromDest");
			return Result.FailSrcInvalid;
		}

		/// <summary>
		/// Uses the same Dante-then-RENSAVIA67 source lookup as the address pair overload, with the
		/// dest already resolved by the caller.
		/// </summary>
		public static Result UnrouteSourceFromDest(Address sourceAddress, IDanteAudioDest dest)
		{
			IDanteAudioSource danteAudioSource = GetDanteAudioSource(sourceAddress);
			if (danteAudioSource != null)
			{
				return UnrouteSourceFromDest(danteAudioSource, dest);
			}
			Rensavia67AudioSource rensavia67AudioSource = GetRensavia67AudioSource(sourceAddress);
			if (rensavia67AudioSource != null)
			{
				return UnrouteSourceFromDest(rensavia67AudioSource, dest);
			}
			TraceFailure(sourceAddress, Result.FailSrcInvalid, "UnrouteSourceFromDest");
			return Result.FailSrcInvalid;
		}

		/// <summary>
		/// The destination is resolved the same way as in routing, so an address outside the Dante
		/// dests gives FailDestInvalid.
		/// </summary>
		public static Result UnrouteSourceFromDest(IDanteAudioSource source, Address destAddress)
		{
			IDanteAudioDest danteAudioDest = GetDanteAudioDest(destAddress);
			if (danteAudioDest == null)
			{
				TraceFailure(destAddress, Result.FailDestInvalid, "UnrouteSourceFromDest");
				return Result.FailDestInvalid;
			}
			return UnrouteSourceFromDest(source, danteAudioDest);
		}

		private static Result UnrouteSourceFromDest(Rensavia67AudioSource source, Address destAddress)
		{
			IDanteAudioDest danteAudioDest = GetDanteAudioDest(destAddress);
			if (danteAudioDest == null)
			{
				TraceFailure(destAddress, Result.FailDestInvalid, "UnrouteSourceFromDest");
				return Result.FailDestInvalid;
			}
			return UnrouteSourceFromDest(source, danteAudioDest);
		}

		/// <summary>
		/// A dest that is not subscribed to this source is left alone, so unrouting never blanks a
		/// subscription that belongs to another source. WorkScheduled is returned even though
		/// nothing was queued, which makes the result look the same as a queued clear.
		/// </summary>
		private static Result UnrouteSourceFromDest(IDanteAudioSource source, IDanteAudioDest dest)
		{
			if (!dest.IsSubscribedToSource(source))
			{
				return Result.WorkScheduled;
			}
			// Clearing writes DanteSubscription.Blank, whichever kind of source the dest had.
			return SubscriptionSetter.ClearSubscription(dest);
		}

		private static Result UnrouteSourceFromDest(Rensavia67AudioSource source, IDanteAudioDest dest)
		{
			if (!dest.IsSubscribedToSource(source))
			{
				return Result.WorkScheduled;
			}
			// The blank Dante subscription clears a RENSAVIA67 route as well; there is no separate
			// RENSAVIA67 clear.
			return SubscriptionSetter.ClearSubscription(dest);
		}

		private static IDanteAudioSource GetDanteAudioSource(Address address)
		{
			int index;
			// The matched index is discarded; only the source, or null on a miss, is needed.
			return DanteIoRegistry.Instance.Sources.GetByAddress(address, out index);
		}

		private static Rensavia67AudioSource GetRensavia67AudioSource(Address address)
		{
			Rensavia67AudioSource result;
			// The boolean from TryGet is ignored, so callers detect a miss from the out value
			// alone.
			Rensavia67IORegistry.TryGetRensavia67AudioSource(address, out result);
			return result;
		}

		private static IDanteAudioDest GetDanteAudioDest(Address address)
		{
			int index;
			return DanteIoRegistry.Instance.Dests.GetByAddress(address, out index);
		}

		/// <summary>
		/// The message has the form "operation failed: result (address)", for example
		/// "UnrouteSourceFromDest failed: FailDestInvalid (...)", where the address appears through
		/// its ToString.
		/// </summary>
		private static void TraceFailure(Address address, Result result, [CallerMemberName] string operation = null)
		{
			Log.TraceEvent(TraceEventType.Verbose, 0, string.Format("{0} failed: {1} ({2})", operation, result, address));
		}

		/// <summary>
		/// Every trace from this router goes through this one source, created with
		/// SourceLevels.Information.
		/// </summary>
		private static readonly SeverityTraceSource Log = new SeverityTraceSource("DanteAudioSignalRouter", SourceLevels.Information);
	}
}
