// ReSharper disable MemberCanBeMadeStatic.Local

using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib;
using SubHost = PRIRORA.SolraLor.Domains.SubHost;

namespace DualDomainRouting
{
	/// <summary>
	/// Marks the Io's of the host's Dante slots that take part in multi-domain routing
	/// </summary>
	internal sealed class DanteIoMarker : DisposableObject
	{
		/// <summary>
		/// The Dante sub-host found under the given host; its IsConnected flag is recomputed after
		/// each device is applied.
		/// </summary>
		readonly SubHost danteSubHost;
		/// <summary>
		/// Snapshot of the sub-host's slots taken at construction; slots added later are not seen
		/// by marking or connection updates.
		/// </summary>
		readonly Slot[] slots;

		/// <summary>
		/// Throws ArgumentException unless the host has a SubHost named after SubHostId.TdmDevice;
		/// Cast throws if that sub-host holds a non-Slot sub-domain.
		/// </summary>
		public DanteIoMarker(Host danteDeviceHostDomain)
		{
			PriroraAssert.Assert(danteDeviceHostDomain != null);
			danteSubHost = FindDanteSubHost(danteDeviceHostDomain);
			if (danteSubHost == null)
				throw new ArgumentException("Provided host has no Dante audio sub-host", nameof(danteDeviceHostDomain));
			slots = danteSubHost.SubDomains.Cast<Slot>().ToArray();
		}

		static readonly string DanteSubHostName = SubHostId.TdmDevice.ToString();

		static SubHost FindDanteSubHost(Host host)
		{
			PriroraAssert.Assert(host != null);
			// A domain with the right name that is not a SubHost still yields null here, because
			// of the as cast.
			return host.SubDomains.FirstOrDefault(domain => string.Equals(domain.Name, DanteSubHostName)) as SubHost;
		}

		/// <summary>
		/// Unmarking runs after marking, so an Io selected by both configurations ends up unmarked;
		/// connection state is refreshed last so it reflects the final marks.
		/// </summary>
		public void ApplyDevice(ISpecifiesDualDomainDevice device)
		{
			PriroraAssert.Assert(device != null);
			MarkChannels(device);
			UnmarkChannels(device);
			UpdateConnectedState();
		}

		/// <summary>
		/// Applies the shared configuration, whose ChannelCount and StartingChannelOffset are both
		/// zero, to outputs and then inputs.
		/// </summary>
		public void MarkDefaultChannels()
		{
			MarkChannels(EmptyChannelsConfiguration.Instance, RoutingAssignerArgs.IoStyle.OUTPUT);
			MarkChannels(EmptyChannelsConfiguration.Instance, RoutingAssignerArgs.IoStyle.INPUT);
		}

		void MarkChannels(ISpecifiesDualDomainDevice device)
		{
			PriroraAssert.Assert(device != null);
			MarkChannels(device.DualDomainChannelsInputConfiguration, RoutingAssignerArgs.IoStyle.INPUT);
			MarkChannels(device.DualDomainChannelsOutputConfiguration, RoutingAssignerArgs.IoStyle.OUTPUT);
		}

		void UnmarkChannels(ISpecifiesDualDomainDevice device)
		{
			PriroraAssert.Assert(device != null);
			UnmarkChannels(device.DualDomainChannelsInputConfiguration, RoutingAssignerArgs.IoStyle.INPUT);
			UnmarkChannels(device.DualDomainChannelsOutputConfiguration, RoutingAssignerArgs.IoStyle.OUTPUT);
		}

		void MarkChannels(
			ISpecifiesDualDomainChannelsConfiguration configuration,
			RoutingAssignerArgs.IoStyle ioStyle)
		{
			// Ios are filtered by direction and sorted by Index within each slot before selection,
			// so the configuration applies to each slot separately; the results from all slots are
			// then concatenated.
			foreach (var io in slots.SelectMany(
				         slot => slot.SubDomains.Cast<Io>()
				                     .Where(candidate => candidate.IOStyle == ioStyle)
				                     .OrderBy(candidate => candidate.Index)
				                     .SelectVirtualTieLinesChannels(configuration)))
			{
				// Only the Io and its direct sub-domains are flagged.
				io.MarkAsMultiDomain();
				foreach (var subDomain in io.SubDomains)
				{
					subDomain.MarkAsMultiDomain();
				}
			}
		}

		void UnmarkChannels(
			ISpecifiesDualDomainChannelsConfiguration configuration,
			RoutingAssignerArgs.IoStyle ioStyle)
		{
			PriroraAssert.Assert(configuration != null);
			foreach (var io in slots.SelectMany(
				         slot => slot.SubDomains.Cast<Io>()
				                     .Where(candidate => candidate.IOStyle == ioStyle)
				                     .OrderBy(candidate => candidate.Index)
				                     .SelectDualDomainRoutingChannels(configuration)))
			{
				io.UnmarkAsMultiDomain();
				foreach (var subDomain in io.SubDomains)
				{
					subDomain.UnmarkAsMultiDomain();
				}
			}
		}

		void UpdateConnectedState()
		{
			// A slot is connected when any direct child Io carries the flag, and the sub-host is
			// connected when any slot is; with no slots, it ends up disconnected.
			foreach (var slot in slots)
				slot.IsConnected = slot.SubDomains.Any(domain => domain.IsMarkedAsMultiDomain());
			danteSubHost.IsConnected = slots.Any(slot => slot.IsConnected);
		}
	}

	internal class EmptyChannelsConfiguration : ISpecifiesDualDomainChannelsConfiguration
	{
		/// <summary>
		/// Created on first Instance access; the default Lazy mode makes that creation thread-safe.
		/// </summary>
		static readonly Lazy<EmptyChannelsConfiguration> instance = new Lazy<EmptyChannelsConfiguration>();

		/// <summary>
		/// Never assigned, so ChannelCount and StartingChannelOffset always report zero.
		/// </summary>
		readonly ushort channelCount;

		readonly ushort startingChannelOffset;

		public EmptyChannelsConfiguration()
		{
		}

		public static EmptyChannelsConfiguration Instance => instance.Value;

		public ushort ChannelCount => channelCount;

		public ushort StartingChannelOffset => startingChannelOffset;
	}

	/// <summary>
	/// Extensions for marking domains as controlled by multi-domain routing.
	/// </summary>
	internal static class MultiDomainLayerExtensions
	{
		public static void MarkAsMultiDomain(this Domain domain)
		{
			PriroraAssert.Assert(domain != null, "domain != null");
			// Bitwise OR adds only the multi-domain bit and leaves the other layers intact;
			// repeating it changes nothing.
			domain.Layers |= Layers.MULTI_DOMAIN_APPLICATION;
		}

		public static void UnmarkAsMultiDomain(this Domain domain)
		{
			PriroraAssert.Assert(domain != null, "domain != null");
			// ANDing with the complement clears only that bit; unmarking an unmarked domain has no
			// effect.
			domain.Layers &= ~Layers.MULTI_DOMAIN_APPLICATION;
		}


		public static bool IsMarkedAsMultiDomain(this Domain domain)
		{
			PriroraAssert.Assert(domain != null, "domain != null");
			return domain.Layers.HasBitFlag(Layers.MULTI_DOMAIN_APPLICATION);
		}

		public static bool IsNotMarkedAsMultiDomain(this Domain domain)
		{
			PriroraAssert.Assert(domain != null, "domain != null");
			return !domain.Layers.HasBitFlag(Layers.MULTI_DOMAIN_APPLICATION);
		}

		/// <summary>
		/// Splits a tuple into its two parts.
		/// </summary>
		/// <typeparam name="T">The type of the value inside the tuple.</typeparam>
		/// <param name="tuple">The tuple to split.</param>
		/// <returns>An IEnumerable of the values in this tuple.</returns>
		public static IEnumerable<T> Split<T>(this Tuple<T, T> tuple)
		{
			// Because this is an iterator, the assertion runs only when enumeration begins, not
			// when Split is called; Item1 is yielded before Item2.
			PriroraAssert.Assert(tuple != null, "tuple != null");
			yield return tuple.Item1;
			yield return tuple.Item2;
		}
	}
}
