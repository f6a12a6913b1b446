using PRIRORA.NetworkTypes;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;
using System;
using System.Linq;
using IO = PRIRORA.SolraLor;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Each instance is one mono channel of an RENSAVIA output pair, and is only built by
	/// CreateChannels.
	/// </summary>
	internal sealed class DigitalOutputChannelDriver :
		AudioOutputChannel<
			DigitalOutputParameterId>
	{
		private readonly ushort number;

		private DigitalOutputChannelDriver(
			IProvidesChannelDomains domainsProvider)
			: base(
				  domainsProvider)
		{
			// The mono number is fixed at construction from the IO index and the index of the
			// first net component, so Number never changes.
			this.number = RensaviaAudioHelpers.GetMonoChannelNumber(
				this.NetIO.Index,
				this.NetComponents.First().Index);
		}

		private static readonly SeverityTraceSource trace =
			new SeverityTraceSource(
				"SB_32_24.Driver.DigitalOutputChannelDriver");

		/// <summary>
		/// Create the given number of digital output channels for the slot,
		/// built pair by pair.
		/// </summary>
		public static DigitalOutputChannelDriver[] CreateChannels(
			IO.Domains.Slot slot, ushort count)
		{
			PriroraAssert.Assert(
				slot != null, "slot != null");
			// Only count / 2 pairs are made, each giving one channel per entry of NumbersInPair;
			// an odd count leaves one channel short and fails the length check below.
			var returnValue =
				Enumerable.Range(1, count / 2)
					.SelectMany(pairNumber =>
					{
						// One domains provider is shared by both channels of a pair, with pair
						// numbers starting at 1.
						var pairProvider =
							new RensaviaAudioChannelDomainsProvider(
								slot,
								(uint)pairNumber,
								RoutingAssignerArgs.IoStyle.OutputRensavia,
								1);
						return RensaviaAudioHelpers.NumbersInPair.Select(
							numberInPair => new DigitalOutputChannelDriver(
								pairProvider.GetDomainsProvider(numberInPair)));
					})
					.ToArray();
			// Holds only when count is even and NumbersInPair has two entries, e.g. count 8 gives
			// 4 pairs and 8 channels.
			PriroraAssert.Assert(
				returnValue.Length == count,
				"returnValue.Length == count");
			PriroraAssert.Assert(
				PriroraAssert.ForAll(returnValue, channel => channel != null),
				"returnValue.All(!null)");
			return returnValue;
		}

		/// <summary>
		/// Number of the channel.
		/// </summary>
		public override ushort Number
		{
			get
			{
				return this.number;
			}
		}
		/// <summary>
		/// Access this channel's name device parameter.
		/// </summary>
		public override StringDeviceParameter NameParameter
		{
			get
			{
				// The name parameter must be present; the assertion guards against a channel built
				// without one.
				var returnValue =
					base.GetDeviceParameter<
						StringDeviceParameter>(DigitalOutputParameterId.Name);
				PriroraAssert.Assert(returnValue != null);
				return returnValue;
			}
		}
		/// <summary>
		/// Access this channel's label device parameter.
		/// </summary>
		public override StringDeviceParameter LabelParameter
		{
			get
			{
				var returnValue =
					base.GetDeviceParameter<
						StringDeviceParameter>(DigitalOutputParameterId.Label);
				PriroraAssert.Assert(returnValue != null);
				return returnValue;
			}
		}

		/// <summary>
		/// A trace source for general trace, such as device or
		/// network events.  May be null.
		/// </summary>
		public override SeverityTraceSource Trace
		{
			get
			{
				return trace;
			}
		}
	}
}
