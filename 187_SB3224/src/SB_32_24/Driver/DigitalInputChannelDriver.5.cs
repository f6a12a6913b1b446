using System.Linq;
using PRIRORA.Severity;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_32_24;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
	/// <summary>
	///     Represents a digital input channel.
	/// </summary>
	internal sealed class DigitalInputChannelDriver :
		AudioInputChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
	{
		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("SB_32_24.Driver.DigitalInputChannelDriver");

		private readonly ushort number;

		private readonly LocalOwnershipEnforcer<DigitalInputParameterId> localOwnershipEnforcer;

		/// <summary>
		/// The provider is supplied per channel by BuildChannelSet, so the base constructor sees
		/// one half of an RENSAVIA pair.
		/// </summary>
		private DigitalInputChannelDriver(IProvidesChannelDomains provider) : base(provider)
		{
			/* Digital inputs always transmit one half of a set of Dante RENSAVIA3 channels. Which half is determined
			 * by the number of the root parameter context. Therefore we need to pull out the actual Dante channel
			 * number so that we can assign it to the Number property. The Dante channel number is used by the routing
			 * assigner. */
			number = RensaviaAudioHelpers.GetMonoChannelNumber(
				NetIO.Index,
				NetComponents.First().Index);

			// The number has to be set before the ownership enforcer and RefreshName run, because
			// either may read Number.
			localOwnershipEnforcer = this.BuildLocalOwnershipEnforcer();
			RefreshName();
		}

		/// <inheritdoc />
		public override ushort Number => number;

		IOwnershipContext IOwnable.OwnershipContext => localOwnershipEnforcer.OwnershipContext;

		/// <summary>
		///     Build a set of <see cref="DigitalInputChannelDriver" /> for a device.
		/// </summary>
		/// <param name="tx">Tx slot.</param>
		/// <param name="n">Number of channels to create.</param>
		public static DigitalInputChannelDriver[] BuildChannelSet(Slot tx, ushort n)
		{
			var slot = tx;
			PriroraAssert.Assert(slot != null, "slot != null");
			// One RENSAVIA provider is created per pair, numbered from 1, and each pair yields two mono
			// drivers. With n = 8 this gives pairs 1 to 4 and 8 channels. An odd n loses its last
			// channel to integer division, so the length assert then fails.
			var tempResult =
				Enumerable.Range(1, n / 2).SelectMany(
						i =>
						{
							var provider = new RensaviaAudioChannelDomainsProvider(
								slot, (uint) i, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Multicast, 1);
							// Both drivers in a pair share the same provider and differ only in
							// the half that they take.
							return RensaviaAudioHelpers.NumbersInPair
								.Select(m => new DigitalInputChannelDriver(provider.GetDomainsProvider(m)));
						})
					.ToArray();
			PriroraAssert.Assert(tempResult.Length == n, "returnValue.Length == count");
			PriroraAssert.Assert(tempResult.ForAll(p => p != null), "returnValue.All(!null)");
			return tempResult;
		}

		/// <summary>
		///     Gets the 'Name' device parameter associated with this device IO instance.
		/// </summary>
		/// <returns>The associated parameter.</returns>
		public override StringDeviceParameter NameParameter
		{
			get
			{
				var p = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Name);
				PriroraAssert.Assert(p != null);
				return p;
			}
		}

		/// <summary>
		///     Gets the 'Label' device parameter associated with this device IO instance.
		/// </summary>
		/// <returns>The associated parameter.</returns>
		public override StringDeviceParameter LabelParameter
		{
			get
			{
				var p = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Label);
				PriroraAssert.Assert(p != null);
				return p;
			}
		}

		public override SeverityTraceSource Trace => traceSource;

		/// <summary>
		/// Ownership is taken at the digital group level rather than per input channel, unlike the
		/// analogue inputs.
		/// </summary>
		public override DomainId? OwnershipDomainId => DomainId.DigitalGroupStatus;
	}
}
