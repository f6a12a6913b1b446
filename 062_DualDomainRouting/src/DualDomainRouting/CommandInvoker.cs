using PRIRORA.TempestDante.IODevice;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DualDomainRouting;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace DualDomainRouting
{
	/// <summary>
	/// <para>
	/// A representation of a logical collection comprising all routing channels from a TDM device host of some
	/// implicit categorization.
	/// </para>
	/// </summary>
	///
	internal sealed class CommandInvoker : DisposableObject
	{
		/// <summary>
		/// The name of the <see cref="SubHost"/> representing the section of a host in which
		/// <see cref="Slot"/>s are stored.
		/// </summary>
		/// 
		/// <seealso cref="SubHost"/>
		/// 
		private static readonly string IoHostSoftwareId =
			(SubHostId.DanteAudio).ToString();

		/// <summary>
		/// <para>
		/// The <see cref="SubHost"/> of the host associated with this instance.
		/// </para>
		/// </summary>
		/// 
		/// <seealso cref="SubHost"/>
		/// 
		private readonly SubHost _danteDeviceHostDanteSection;

		/// <summary>
		/// <para>
		/// The list of <see cref="Slot"/>s of the host.
		/// </para>
		/// </summary>
		/// 
		/// <seealso cref="Slot"/>
		/// 
		private readonly Slot[] _danteDeviceHostSlots;

		/// <summary>
		/// <para>
		/// Initializes a new instance of the <see cref="CommandInvoker"/> class.
		/// </para>
		/// </summary>
		/// 
		/// <param name="danteDeviceHostDomain">
		/// <para>
		/// The <see cref="Host"/> representing a TDM device.
		/// </para>
		/// </param>
		/// 
		/// <exception cref="ArgumentException">
		///	<paramref name="danteDeviceHostDomain"/> has no <see cref="SubHost"/> for Dante audio.
		/// </exception>
		/// 
		/// <seealso cref="SubHost"/>
		/// 
		public CommandInvoker(Host danteDeviceHostDomain)
		{
			// A null host would fail in GetDanteSubHost anyway; the assert only makes the
			// precondition explicit.
			PriroraAssert.Assert(danteDeviceHostDomain != null);

			// The Dante section is looked up by name, so a host whose sub-domain carries a
			// different name is rejected below rather than producing an empty slot list.
			_danteDeviceHostDanteSection = GetDanteSubHost(danteDeviceHostDomain);
			if (_danteDeviceHostDanteSection == null)
			{
				throw new ArgumentException(
					"Provided host has no Dante audio sub-host", "danteDeviceHostDomain");
			}

			// The slots are copied once here, so slots added to the section later are never seen
			// by this instance. Cast throws InvalidCastException if any sub-domain of the Dante
			// section is not a Slot.
			_danteDeviceHostSlots =
				_danteDeviceHostDanteSection.SubDomains.Cast<Slot>().ToArray();
		}

		/// <summary>
		/// <para>
		/// Gets the <see cref="SubHost"/> of specified <paramref name="danteDeviceHostDomain"/> containing Dante
		/// channels.
		/// </para>
		/// </summary>
		/// 
		/// <param name="danteDeviceHostDomain">
		/// <para>
		/// The <see cref="Host"/> for which to get the <see cref="SubHost"/> of Dante channels.
		/// </para>
		/// </param>
		/// 
		/// <returns>
		/// <para>
		/// The <see cref="SubHost"/> of <paramref name="danteDeviceHostDomain"/> containing Dante channels, or
		/// <c>null</c> if there is none.
		/// </para>
		/// </returns>
		/// 
		/// <seealso cref="SubHost"/>
		/// <seealso cref="Host"/>
		/// 
		private static SubHost GetDanteSubHost(Host danteDeviceHostDomain)
		{
			PriroraAssert.Assert(danteDeviceHostDomain != null);

			var danteDeviceHostDomainSubDomain =
				danteDeviceHostDomain.SubDomains.FirstOrDefault(
					subDomain => string.Equals(subDomain.Name, IoHostSoftwareId)) as SubHost;

			return danteDeviceHostDomainSubDomain;
		}

		/// <summary>
		/// <para>
		/// Marks the virtual tie-lines channels of this instance, unmarks its dual-domain routing channels and
		/// updates the connection states.
		/// </para>
		/// </summary>
		/// 
		/// <param name="danteDeviceConfiguration">
		/// <para>
		/// A collection of routing channels according to which the channels of this collection are tested.
		/// </para>
		/// </param>
		/// 
		public void TestPackageAndClonePane(ISpecifiesDualDomainDevice danteDeviceConfiguration)
		{
			PriroraAssert.Assert(danteDeviceConfiguration != null);

			// Order matters: tie-line channels are marked first and dual-domain routing channels
			// are unmarked second, so a channel selected by both ends up unmarked.
			SetTieLinesConfigurationOnAllIoChannels(danteDeviceConfiguration);
			SetRoutingConfigurationOnIoChannels(danteDeviceConfiguration);
			// Connection states are recomputed only after both passes, so they reflect the final
			// marks.
			UpdateConnectionStates();
		}

		/// <summary>
		/// <para>
		/// Tests channels subscription related configuration.
		/// </para>
		/// </summary>
		/// 
		/// <param name="danteDeviceConfiguration">
		/// <para>
		/// A collection of routing channels according to which the channels of this collection are tested.
		/// </para>
		/// </param>
		/// 
		private void SetRoutingConfigurationOnIoChannels(ISpecifiesDualDomainDevice danteDeviceConfiguration)
		{
			PriroraAssert.Assert(danteDeviceConfiguration != null);

			SetRoutingConfigurationOnIoChannels(
				danteDeviceConfiguration.DualDomainChannelsInputConfiguration, IoStyle.Input);
			SetRoutingConfigurationOnIoChannels(
				danteDeviceConfiguration.DualDomainChannelsOutputConfiguration, IoStyle.Output);
		}

		/// <summary>
		/// <para>
		/// Tests channels with external transport related configuration.
		/// </para>
		/// </summary>
		/// 
		/// <param name="danteDeviceConfiguration">
		/// <para>
		/// A collection of routing channels according to which the channels of this collection are tested.
		/// </para>
		/// </param>
		/// 
		private void SetTieLinesConfigurationOnAllIoChannels(
			ISpecifiesDualDomainDevice danteDeviceConfiguration)
		{
			PriroraAssert.Assert(danteDeviceConfiguration != null);

			SetTieLinesConfigurationOnIoChannels(
				danteDeviceConfiguration.DualDomainChannelsInputConfiguration, IoStyle.Input);
			SetTieLinesConfigurationOnIoChannels(
				danteDeviceConfiguration.DualDomainChannelsOutputConfiguration, IoStyle.Output);
		}

		/// <summary>
		/// <para>
		/// Marks the virtual tie-lines channels and their sub-domains.
		/// </para>
		/// </summary>
		/// 
		/// <param name="danteDeviceChannelsConfiguration">
		/// <para>
		/// A collection of routing channels according to which the channels of this collection are tested.
		/// </para>
		/// </param>
		/// 
		/// <param name="ioStyle">
		/// <para>
		/// The direction of the <see cref="Io"/> and channels within <paramref name="danteDeviceChannelsConfiguration"/>
		/// and this collection that are tested.
		/// </para>
		/// </param>
		/// 
		/// <seealso cref="Io"/>
		/// <seealso cref="IoStyle"/>
		/// 
		private void SetTieLinesConfigurationOnIoChannels(
			ISpecifiesDualDomainChannelsConfiguration danteDeviceChannelsConfiguration, IoStyle ioStyle)
		{
			// The Ios of each slot are handed to the selector ordered by Index, because the
			// selection may depend on channel position within a slot.
			foreach (var io in _danteDeviceHostSlots.SelectMany(
				slot => GetOrderedIos(slot, ioStyle).SelectVirtualTieLinesChannels(danteDeviceChannelsConfiguration)))
			{
				// Both the Io and each of its channels are marked, so either level can later be
				// tested with LoadActivity.
				EmulatorResolver.BuildMemory(io);

				foreach (var deviceChannel in io.SubDomains)
				{
					EmulatorResolver.BuildMemory(deviceChannel);
				}
			}
		}

		/// <summary>
		/// <para>
		/// Unmarks the dual-domain routing channels and their sub-domains.
		/// </para>
		/// </summary>
		/// 
		/// <param name="danteDeviceChannelsConfiguration">
		/// <para>
		/// A collection of routing channels according to which the channels of this collection are tested.
		/// </para>
		/// </param>
		/// 
		/// <param name="ioStyle">
		/// <para>
		/// The direction of the <see cref="Io"/> and channels within <paramref name="danteDeviceChannelsConfiguration"/>
		/// and this collection that are tested.
		/// </para>
		/// </param>
		/// 
		/// <seealso cref="Io"/>
		/// <seealso cref="IoStyle"/>
		/// 
		private void SetRoutingConfigurationOnIoChannels(
			ISpecifiesDualDomainChannelsConfiguration danteDeviceChannelsConfiguration, IoStyle ioStyle)
		{
			PriroraAssert.Assert(danteDeviceChannelsConfiguration != null);

			foreach (var io in _danteDeviceHostSlots.SelectMany(
				slot => GetOrderedIos(slot, ioStyle).SelectDualDomainRoutingChannels(danteDeviceChannelsConfiguration)))
			{
				// Clearing mirrors the marking pass: the Io and every channel under it lose the
				// flag.
				EmulatorResolver.ClonePane(io);

				foreach (var deviceChannel in io.SubDomains)
				{
					EmulatorResolver.ClonePane(deviceChannel);
				}
			}
		}

		/// <summary>
		/// <para>
		/// Updates the connection state of each slot and of the Dante section from the marks on their channels.
		/// </para>
		/// </summary>
		/// 
		private void UpdateConnectionStates()
		{
			foreach (var slot in _danteDeviceHostSlots)
			{
				// A slot counts as connected when at least one of its direct sub-domains carries
				// the marker flag; a slot with no sub-domains is never connected.
				slot.IsConnected = slot.SubDomains.Any(domain => 
                    domain.LoadActivity());
			}

			// The Dante section is connected only if some slot is, so an empty slot array leaves
			// it disconnected.
			_danteDeviceHostDanteSection.IsConnected = _danteDeviceHostSlots.Any(
                danteDeviceHostSlot => danteDeviceHostSlot.IsConnected);
		}

		/// <summary>
		/// <para>
		/// Gets the indexed collection of <see cref="Io"/> of the specified <see cref="Slot"/> instance.
		/// </para>
		/// </summary>
		/// 
		/// <param name="slot">
		/// <para>
		/// The <see cref="Slot"/> of which to get the indexed <see cref="Io"/> collection.
		/// </para>
		/// </param>
		/// 
		/// <param name="ioStyle">
		/// <para>
		/// The direction of the <see cref="Io"/> and channels within this collection that are tested.
		/// </para>
		/// </param>
		/// 
		/// <returns>
		/// <para>
		/// The indexed collection of <see cref="Io"/> of specified <paramref name="slot"/>.
		/// </para>
		/// </returns>
		/// 
		/// <seealso cref="Io"/>
		/// <seealso cref="Slot"/>
		/// 
		private static IEnumerable<Io> GetOrderedIos(Slot slot, IoStyle ioStyle)
		{
			// Cast throws InvalidCastException if a slot holds a sub-domain that is not an Io.
			return slot.SubDomains.Cast<Io>().Where(io => io.IOStyle == ioStyle).OrderBy(io => io.Index);
		}
	}
}
