/*
 * Holds helpers for dual-domain routing. ProjectSet sets or clears the Peer layer flag on Io
 * channels under a host's Dante sub-host, using the FunctionSerializer extensions. It then
 * rebuilds slot and sub-host connection flags from those bits. SymbolOptions is a value-equal pair
 * of a TDM item and a Dante item. HostTdmSampleRateChangeHandler subscribes to the host's
 * sample-rate-changing event and drops every reported dual-domain route before a TDM rate change.
 */
using PRIRORA.DualDomainRouting.Reporting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Composition;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.DualDomainRouting
{
	/// <summary>
	/// Immutable pair compared by value: two instances are equal only when both components match
	/// under their types' default comparers, and null components are allowed.
	/// </summary>
	internal sealed class SymbolOptions<T0, T1>
	{
		public SymbolOptions(T0 tdm, T1 dante)
		{
			this.tdm = tdm;
			this.dante = dante;
		}

		public T0 tdm { get; }
		public T1 dante { get; }

		public override Boolean Equals(object value)
		{
			return value is SymbolOptions<T0, T1> other
				&& EqualityComparer<T0>.Default.Equals(tdm, other.tdm)
				&& EqualityComparer<T1>.Default.Equals(dante, other.dante);
		}

		public override int GetHashCode()
		{
			// Combines tdm's hash and then dante's hash with a fixed multiplier, so equal pairs
			// always produce equal hashes.
			return (unchecked(167596957 * -1521134295)
				+ EqualityComparer<T0>.Default.GetHashCode(tdm)) * -1521134295
				+ EqualityComparer<T1>.Default.GetHashCode(dante);
		}

		public override string ToString()
		{
			// A null component formats as empty text, for example "{ tdm = , dante = x }".
			return string.Format
			(
				null,
				"{{ tdm = {0}, dante = {1} }}",
				tdm?.ToString()!,
				dante?.ToString()!
			);
		}
	}

	internal sealed class ProjectSet : PRIRORA.UtilsLib.Composition.EphemeralObject
	{
		private static readonly String danteSubHostName = SubHostId.Dante.ToString();

		private readonly Domains.SubHost danteSubHost;
		private readonly Slot[] slots;

		/// <summary>
		/// Throws ArgumentException if no sub-domain has the Dante name or if that domain is not a
		/// SubHost. Every sub-domain of the sub-host must be a Slot, or the Cast throws.
		/// </summary>
		public ProjectSet(Domains.Host host)
		{
			this.danteSubHost = FindDanteSubHost(host);

			if (this.danteSubHost == null)
			{
				throw new ArgumentException
				(
					"Provided host has no Dante audio sub-host",
					"danteDeviceHostDomain"
				);
			}

			this.slots = this.danteSubHost.SubDomains.Cast<Slot>().ToArray();
		}

		private static Domains.SubHost FindDanteSubHost(Domains.Host host)
		{
			Domains.Domain subHost = host.SubDomains.FirstOrDefault(domain => String.Equals(domain.Name, danteSubHostName));
			return subHost as Domains.SubHost;
		}

		/// <summary>
		/// Order matters: marking runs first and unmarking second, so a channel picked by both
		/// selections ends up without Peer. UpdateConnectionStates must come last because it reads
		/// the flags just written.
		/// </summary>
		public void ConnectPluginAndDisconnectNetwork(ISpecifiesDualDomainChannelsConfiguration configuration)
		{
			this.MarkVirtualTieLinesChannels(configuration);
			this.UnmarkDualDomainRoutingChannels(configuration);
			this.UpdateConnectionStates();
		}

		private void MarkVirtualTieLinesChannels(ISpecifiesDualDomainChannelsConfiguration configuration)
		{
			// Each slot's channels are sorted by Index before selection. Peer is set on each
			// selected Io and on its direct sub-domains only, not on deeper ones.
			foreach (Domains.Io io in this.slots.SelectMany(slot => slot.SubDomains.Cast<Domains.Io>().OrderBy(channel => channel.Index).SelectVirtualTieLinesChannels(configuration)))
			{
				io.ProcessPlugin();

				foreach (Domains.Domain subDomain in io.SubDomains)
					subDomain.ProcessPlugin();
			}
		}

		private void UnmarkDualDomainRoutingChannels(ISpecifiesDualDomainChannelsConfiguration configuration)
		{
			foreach (Domains.Io io in this.slots.SelectMany(slot => slot.SubDomains.Cast<Domains.Io>().OrderBy(channel => channel.Index).SelectDualDomainRoutingChannels(configuration)))
			{
				io.DisconnectNetwork();

				foreach (Domains.Domain subDomain in io.SubDomains)
					subDomain.DisconnectNetwork();
			}
		}

		private void UpdateConnectionStates()
		{
			// A slot counts as connected when any direct sub-domain still has Peer set. A slot
			// with no sub-domains is never connected.
			foreach (Domains.Slot slot in this.slots)
				slot.IsConnected = slot.SubDomains.Any(domain => domain.ReplaceControl());

			// The sub-host is connected when at least one slot is, which is false when there are
			// no slots.
			this.danteSubHost.IsConnected = this.slots.Any(slot => slot.IsConnected);
		}
	}

	/// <summary>
	/// ProcessPlugin sets, DisconnectNetwork clears and ReplaceControl tests the Peer bit of
	/// Layers; LoadCondition is its negation. Other layer bits are left untouched.
	/// </summary>
	internal static class FunctionSerializer
	{
		public static void ProcessPlugin(this Domains.Domain domain)
		{
			domain.Layers |= Layers.Peer;
		}

		public static void DisconnectNetwork(this Domains.Domain domain)
		{
			domain.Layers &= ~Layers.Peer;
		}

		public static Boolean ReplaceControl(this Domains.Domain domain)
		{
			return domain.Layers.HasBitFlag(Layers.Peer);
		}

		public static Boolean LoadCondition(this Domains.Domain domain)
		{
			return !domain.Layers.HasBitFlag(Layers.Peer);
		}

		/// <summary>
		/// Lazily yields Item1 and then Item2, so a pair can be treated as a two-element sequence.
		/// </summary>
		public static IEnumerable<T> FormatLine<T>(this Tuple<T, T> pair)
		{
			yield return pair.Item1;
			yield return pair.Item2;
		}
	}

	[Export(typeof(IServerBootstrapComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	internal sealed class HostTdmSampleRateChangeHandler : IServerBootstrapComponent
	{
		private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("DualDomainRouting.HostTdmSampleRateChangeHandler", SourceLevels.Information);

		private readonly RoutingEngine.IRoutingContext routingContext;
		private readonly AggregatedDualDomainRoutesReporter routesReporter;

		/// <summary>
		/// Subscribes during construction, so the handler is active as soon as MEF creates this
		/// shared part.
		/// </summary>
		[ImportingConstructor]
		private HostTdmSampleRateChangeHandler(IODevice.ISpecifiesLocalHostEnvironment hostEnvironment, RoutingEngine.IRoutingContext routingContext, AggregatedDualDomainRoutesReporter routesReporter)
		{
			this.routesReporter = routesReporter;
			this.routingContext = routingContext;
			hostEnvironment.SampleRateStatus.SampleRateChanging += this.OnSampleRateChanging;
		}

		private void HandleTdmSampleRateChanging(NetworkTypes.SampleRate? currentSampleRate, NetworkTypes.SampleRate newSampleRate)
		{
			// A null current rate means there is no previous rate, so no routes are dropped.
			if (currentSampleRate == null)
				return;

			var routes = this.routesReporter.Routes;
			// Captured once before dropping; both log messages report this number, not how many
			// drops succeeded.
			var count = routes.Count;

			if (count == 0)
				return;

			trace.TraceEventAlways
			(
				TraceEventType.Warning,
				0,
				"Automatically unmaking {0} dual-domain route(s) in advance of TDM sample rate changing from {1} to {2}.",
				count,
				currentSampleRate,
				newSampleRate
			);

			foreach (var route in routes)
			{
				var result = this.routingContext.RoutingServer.DropRoute(route, "HandleTdmSampleRateChanging");

				// A failed drop is only logged, and the loop goes on with the remaining routes.
				if (result != RoutingEngine.Result.Success)
				{
					trace.TraceEvent
					(
						TraceEventType.Warning,
						0,
						"HandleTdmSampleRateChanging: Failed to unmake route {0}: {1}.",
						route.ToDecoratedString(this.routingContext.NetManager, DecoratedStringFlags.NameQualified),
						result
					);
				}
			}

			trace.TraceEventAlways
			(
				TraceEventType.Warning,
				0,
				"Finished automatically unmaking {0} dual-domain route(s) in advance of TDM sample rate changing from {1} to {2}.",
				count,
				currentSampleRate,
				newSampleRate
			);
		}

		private void OnSampleRateChanging(Object sender, IODevice.SampleRateEventArgs e)
		{
			// The current rate comes from the sender, which must be a SampleRateStatus or the cast
			// throws; the new rate comes from the event args.
			this.HandleTdmSampleRateChanging(((IODevice.SampleRateStatus)sender).SampleRate, e.SampleRate);
		}
	}
}
