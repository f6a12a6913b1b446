/*
 * Marks channels of one Dante device's audio sub-host as inside or outside the virtual tie-lines
 * layer, then derives connected flags from those marks. The constructor finds the sub-host by name
 * and takes a snapshot of its slots. ApplyDualDomainConfiguration adds the layer flag to the
 * channels the device's configuration selects for virtual tie-lines, clears it from the channels
 * selected for dual-domain routing, and only then recomputes IsConnected for each slot and for the
 * sub-host. Input configurations act on destination channels and output configurations on source
 * channels. ResetToVirtualTieLines applies the shared empty configuration to both channel styles
 * and only adds flags.
 */
namespace DualDomainRouting
{
	internal sealed class DualDomainLayersUpdater : PRIRORA.UtilsLib.DisposableObject
	{
		/// <summary>
		/// The sub-host name is the text of the enum member, computed once for the type.
		/// </summary>
		private static readonly string DanteAudioSubHostName = PRIRORA.TempestDante.IODevice.SubHostId.Audio.ToString();

		private readonly PRIRORA.SolraLor.Domains.SubHost danteSubHost;

		private readonly PRIRORA.SolraLor.Domains.Slot[] slots;

		public DualDomainLayersUpdater(PRIRORA.SolraLor.Domains.Host danteDeviceHostDomain)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert(danteDeviceHostDomain != null);
			this.danteSubHost = FindDanteAudioSubHost(danteDeviceHostDomain);
			if (this.danteSubHost == null)
			{
				// A host without a sub-host of that name cannot be updated, so construction fails
				// here rather than leaving danteSubHost null.
				throw new System.ArgumentException("Provided host has no Dante audio sub-host", "danteDeviceHostDomain");
			}

			// Every sub-domain of the sub-host is cast to Slot, and Enumerable.Cast throws
			// InvalidCastException on any that is not one. The array is a snapshot, so slots added
			// later are not visited.
			this.slots = System.Linq.Enumerable.ToArray<PRIRORA.SolraLor.Domains.Slot>(System.Linq.Enumerable.Cast<PRIRORA.SolraLor.Domains.Slot>(this.danteSubHost.SubDomains));
		}

		private static PRIRORA.SolraLor.Domains.SubHost FindDanteAudioSubHost(PRIRORA.SolraLor.Domains.Host hostDomain)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert(hostDomain != null);
			// Names are matched exactly and case-sensitively. If the first match is not a SubHost,
			// the "as" cast returns null even when a later sub-domain would fit.
			return System.Linq.Enumerable.FirstOrDefault<PRIRORA.SolraLor.Domains.Domain>(hostDomain.SubDomains, subDomain => string.Equals(subDomain.Name, DualDomainRouting.DualDomainLayersUpdater.DanteAudioSubHostName)) as PRIRORA.SolraLor.Domains.SubHost;
		}

		public void ApplyDualDomainConfiguration(PRIRORA.DualDomainRouting.ISpecifiesDualDomainDevice device)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert(device != null);
			this.AddVirtualTieLinesChannels(device);
			this.RemoveDualDomainRoutingChannels(device);
			// This call must run after the add and remove passes, because the connected flags are
			// read from the layer flags those passes set.
			this.UpdateConnectedStates();
		}

		public void ResetToVirtualTieLines()
		{
			this.AddVirtualTieLinesChannels(EmptyDualDomainChannelsConfiguration.Instance, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Source);
			this.AddVirtualTieLinesChannels(EmptyDualDomainChannelsConfiguration.Instance, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Destination);
		}

		private void AddVirtualTieLinesChannels(PRIRORA.DualDomainRouting.ISpecifiesDualDomainDevice device)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert(device != null);
			AddVirtualTieLinesChannels(device.DualDomainChannelsInputConfiguration, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Destination);
			AddVirtualTieLinesChannels(device.DualDomainChannelsOutputConfiguration, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Source);
		}

		private void RemoveDualDomainRoutingChannels(PRIRORA.DualDomainRouting.ISpecifiesDualDomainDevice device)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert(device != null);
			RemoveDualDomainRoutingChannels(device.DualDomainChannelsInputConfiguration, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Destination);
			RemoveDualDomainRoutingChannels(device.DualDomainChannelsOutputConfiguration, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Source);
		}

		private void AddVirtualTieLinesChannels(PRIRORA.DualDomainRouting.ISpecifiesDualDomainChannelsConfiguration configuration, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle)
		{
			// For each slot, keeps only the Io sub-domains of the requested style and orders them
			// by Index, so the selector sees channels in channel order and the configuration picks
			// which ones to mark.
			foreach (PRIRORA.SolraLor.Domains.Io io in System.Linq.Enumerable.SelectMany<PRIRORA.SolraLor.Domains.Slot, PRIRORA.SolraLor.Domains.Io>(this.slots, slot => PRIRORA.DualDomainRouting.DualDomainChannelsConfigurationExtensions.SelectVirtualTieLinesChannels<PRIRORA.SolraLor.Domains.Io>(System.Linq.Enumerable.OrderBy<PRIRORA.SolraLor.Domains.Io, ushort>(System.Linq.Enumerable.Where<PRIRORA.SolraLor.Domains.Io>(System.Linq.Enumerable.Cast<PRIRORA.SolraLor.Domains.Io>(slot.SubDomains), x => x.IOStyle == ioStyle), x => x.Index), configuration)))
			{
				io.AddToVirtualTieLinesLayer();
				// The flag is pushed one level down, to each Io's direct sub-domains and no
				// further.
				foreach (PRIRORA.SolraLor.Domains.Domain subDomain in io.SubDomains)
				{
					subDomain.AddToVirtualTieLinesLayer();
				}
			}

		}

		private void RemoveDualDomainRoutingChannels(PRIRORA.DualDomainRouting.ISpecifiesDualDomainChannelsConfiguration configuration, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle ioStyle)
		{
			PRIRORA.UtilsLib.PriroraAssert.Assert(configuration != null);
			foreach (PRIRORA.SolraLor.Domains.Io io in System.Linq.Enumerable.SelectMany<PRIRORA.SolraLor.Domains.Slot, PRIRORA.SolraLor.Domains.Io>(this.slots, slot => PRIRORA.DualDomainRouting.DualDomainChannelsConfigurationExtensions.SelectDualDomainRoutingChannels<PRIRORA.SolraLor.Domains.Io>(System.Linq.Enumerable.OrderBy<PRIRORA.SolraLor.Domains.Io, ushort>(System.Linq.Enumerable.Where<PRIRORA.SolraLor.Domains.Io>(System.Linq.Enumerable.Cast<PRIRORA.SolraLor.Domains.Io>(slot.SubDomains), x => x.IOStyle == ioStyle), x => x.Index), configuration)))
			{
				io.RemoveFromVirtualTieLinesLayer();
				foreach (PRIRORA.SolraLor.Domains.Domain subDomain in io.SubDomains)
				{
					subDomain.RemoveFromVirtualTieLinesLayer();
				}
			}

		}

		private void UpdateConnectedStates()
		{
			foreach (PRIRORA.SolraLor.Domains.Slot slot in this.slots)
			{
				// A slot counts as connected when any of its direct sub-domains carries the layer
				// flag, so a slot with no sub-domains is not connected.
				slot.IsConnected = System.Linq.Enumerable.Any<PRIRORA.SolraLor.Domains.Domain>(slot.SubDomains, subDomain => subDomain.IsInVirtualTieLinesLayer());
			}

			// The sub-host is connected when at least one slot is connected; with no slots it is
			// not connected.
			this.danteSubHost.IsConnected = System.Linq.Enumerable.Any<PRIRORA.SolraLor.Domains.Slot>(this.slots, slot => slot.IsConnected);
		}
	}
}
