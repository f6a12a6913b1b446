/*
 * Represents one analogue input channel with a line gain control as an audio input channel that is
 * also transmitted, ownable and snapshottable. Create numbers a run of channels on one slot and
 * registers each channel as a routing source through the base class. The line gain is exposed as a
 * parameter, and a gain adjustment handler receives an external range modifier through
 * ConfigureGainRangeModifiers. Snapshot calls from the non-generic interface go through the typed
 * interface, and disposal frees the ownership enforcer before the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Parameter;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.NetworkTypes;
using PRIRORA.MixedFormatStageBox;

namespace PRIRORA.MixedFormatStageBox.Driver
{
	internal sealed class AnalogueInputWithLineGainChannelDriver : AudioInputChannel, ITransmittedChannel, IOwnable, ISnapshottable<AnalogueInputWithLineGainParameterId>, ISnapshottable
	{
		private IBuildsRenraTroDeviceParameters parametersBuilder;
		private SignalOverloadFlagDeviceParameter signalOverloadFlag;
		private LatchingFlagDeviceParameter latchingFlag;
		private GainAdjustmentHandler gainAdjustmentHandler;
		private LocalOwnershipEnforcer ownershipEnforcer;
		private EnumeratedParametersCollection<AnalogueInputWithLineGainParameterId> snapshotParameters;
		private StringDeviceParameter defaultNameParameter;
		private StringDeviceParameter nameParameter;

		/// <summary>
		/// Only this class can assign the line gain parameter, but other code in the assembly can
		/// read it.
		/// </summary>
		internal GainDeviceParameter LineGainParameter { get; private set; }
		private static readonly SeverityTraceSource ChannelTraceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithLineGainChannelDriver");

		public static AnalogueInputWithLineGainChannelDriver[] Create(
			Slot slot,
			ushort count,
			ushort firstNumber = 1)
		{
			// Gives channels numbered firstNumber up to firstNumber + count - 1, so the default
			// start and count 4 give 1 to 4. A count of 0 gives an empty array.
			var returnValue = Enumerable.Range(firstNumber, count)
			                            .Select(number => new AnalogueInputWithLineGainChannelDriver(slot, number))
			                            .ToArray();
			return returnValue;
		}

		private AnalogueInputWithLineGainChannelDriver(
			Slot slot,
			int number
		)
			: base(new AudioChannelDomainsBuilder(slot, number, 1, RoutingAssignerArgs.IoStyle.Source))
		{
		}

		IOwnershipContext IOwnable.OwnershipContext
		{
			get { return ownershipEnforcer.OwnershipContext; }
		}

		protected override string ParameterNamePrefix
		{
			// Parameter names of this channel type start with this prefix. It differs from the
			// prefixes of the other channel drivers, so names from different channel types stay
			// apart.
			get { return "MixedFormatStageBox.AnalogueInputWithLine."; }
		}

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return parametersBuilder;
		}

		EnumeratedParametersCollection<AnalogueInputWithLineGainParameterId> ISnapshottable<AnalogueInputWithLineGainParameterId>.SnapshotParameters => snapshotParameters;

		Dictionary<object, object> ISnapshottable.TakeSnapshot()
		{
			// Forwarding through the typed interface makes the snapshot cover exactly the
			// parameters enumerated in SnapshotParameters.
			return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot((ISnapshottable<AnalogueInputWithLineGainParameterId>) this);
		}

		bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
		{
			return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot((ISnapshottable<AnalogueInputWithLineGainParameterId>) this, snapshot);
		}

		public override StringDeviceParameter DefaultNameParameter
		{
			get { return defaultNameParameter; }
		}

		public override StringDeviceParameter NameParameter
		{
			get { return nameParameter; }
		}

		public void ConfigureGainRangeModifiers(
			IntDeviceParameter rangeModifier
		)
		{
			// Only the second modifier argument is supplied. The first is always passed as null
			// from this method.
			gainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, rangeModifier);
		}

		public IEnumerable<BoolDeviceParameter<bool>> FlagParameters
		{
			get
			{
				// A fresh two-element array is returned on every read, in the order overload flag,
				// latching flag.
				return new BoolDeviceParameter<bool>[]
				{
					signalOverloadFlag,
					latchingFlag
				};
			}
		}

		public override SeverityTraceSource Trace
		{
			get { return ChannelTraceSource; }
		}

		public override DomainId? OwnershipDomainId
		{
			get { return DomainId.MixedFormatStageBox; }
		}

		protected override void Dispose(bool disposing)
		{
			// The base class is always disposed through the finally block, even if releasing the
			// ownership enforcer throws. Managed members are touched only when disposing is true.
			try
			{
				if(disposing)
				{
					ownershipEnforcer.Dispose();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
	}
}
