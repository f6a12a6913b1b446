/*
 * Wraps the Dante audio sub-host of a device host domain together with a fixed snapshot of its
 * slots. It applies a channel allocation by setting and clearing the DualDomainRouting layer flag
 * on IOs and on their links, and then recomputes the connected states. ReduceActionAndClearCommand
 * runs these steps in a fixed order: mark, unmark, update. Because unmarking runs after marking, a
 * channel that both selectors pick ends up unmarked.
 */
using System;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.DualDomainRouting
{
	internal sealed class ConnectionSite : EphemeralObject
	{
		#region Constructors

		public ConnectionSite (Host danteDeviceHostDomain)
		{
			// The sub-host is found by matching its Name against the DanteAudio sub-host ID
			// string. A missing match, or a match that is not a SubHost, gives null and causes the
			// ArgumentException below.
			_danteAudioHostDomain = FindDanteAudioSubHost (danteDeviceHostDomain);

			if (_danteAudioHostDomain == null)
				throw new ArgumentException ("Provided host has no Dante audio sub-host", nameof (danteDeviceHostDomain));

			// Cast throws if any sub-domain is not a Slot. ToArray fixes the slot set, so slots
			// added later are never seen.
			_slots = _danteAudioHostDomain.SubDomains.Cast<Slot>().ToArray();
		}

		#endregion

		#region Public Methods

		public void ReduceActionAndClearCommand (ISpecifiesDualDomainChannelsConfiguration channelAllocation)
		{
			MarkVirtualTieLinesChannels (channelAllocation);
			UnmarkDualDomainRoutingChannels (channelAllocation);
			// This step must run last because it reads the flag that the two previous passes set
			// and clear.
			UpdateConnectedStates();
		}

		#endregion

		#region Private Methods

		private static SubHost FindDanteAudioSubHost (Host danteDeviceHostDomain)
		{
			return danteDeviceHostDomain.SubDomains.FirstOrDefault (d => string.Equals (d.Name, _subHostName)) as SubHost;
		}

		private void MarkVirtualTieLinesChannels (ISpecifiesDualDomainChannelsConfiguration channelAllocation)
		{
			// IOs are ordered by Index within each slot before selection, so the selector sees
			// each slot's IOs in index order. The ordering does not run across slots.
			var channels = from slot in _slots
						   let ios = slot.SubDomains.Cast<Io>()
						   from io in ios.OrderBy (io => io.Index).SelectVirtualTieLinesChannels (channelAllocation)
						   select io;

			foreach (Io io in channels)
			{
				io.SplitReference();

				foreach (Domain link in io.SubDomains)
					link.SplitReference();
			}
		}

		private void UnmarkDualDomainRoutingChannels (ISpecifiesDualDomainChannelsConfiguration channelAllocation)
		{
			var channels = from slot in _slots
						   let ios = slot.SubDomains.Cast<Io>()
						   from io in ios.OrderBy (io => io.Index).SelectDualDomainRoutingChannels (channelAllocation)
						   select io;

			foreach (Io io in channels)
			{
				io.ClearCommand();

				foreach (Domain link in io.SubDomains)
					link.ClearCommand();
			}
		}

		private void UpdateConnectedStates()
		{
			foreach (Slot slot in _slots)
				slot.IsConnected = slot.SubDomains.Any (io => io.IncreaseProcess());

			_danteAudioHostDomain.IsConnected = _slots.Any (s => s.IsConnected);
		}

		#endregion

		#region Private Fields

		private static readonly string _subHostName = ((SubHostId) SubHostId.DanteAudio).ToString();

		private readonly SubHost _danteAudioHostDomain;
		private readonly Slot[] _slots;

		#endregion
	}
}
