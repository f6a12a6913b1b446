/*
 * Represents one analogue input channel with mic gain, pad and input mode as an audio input
 * channel that is also transmitted, ownable and snapshottable. Create numbers a run of channels on
 * one slot and registers each channel as a routing source through the base class. A gain
 * adjustment handler takes an external range modifier, and a separate gain range subscription is
 * held until disposal. Snapshot calls from the non-generic interface go through the typed
 * interface. Disposal ends the subscription, then the ownership enforcer, then the base class.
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
	internal sealed class AnalogueInputWithMicChannelDriver : AudioInputChannel, ITransmittedChannel, IOwnable, ISnapshottable<AnalogueInputWithMicParameterId>, ISnapshottable
	{
		private IBuildsRenraTroDeviceParameters parametersBuilder;
		private AnalogueInputModeDeviceParameter inputModeParameter;
		private SignalOverloadFlagDeviceParameter signalOverloadFlag;
		private LatchingFlagDeviceParameter latchingFlag;
		private GainAdjustmentHandler gainAdjustmentHandler;
		private IDisposable gainRangeSubscription;
		private LocalOwnershipEnforcer ownershipEnforcer;
		private EnumeratedParametersCollection<AnalogueInputWithMicParameterId> snapshotParameters;
		private StringDeviceParameter defaultNameParameter;
		private StringDeviceParameter nameParameter;

		/// <summary>
		/// Readable from inside the assembly but assignable only by this class.
		/// </summary>
		internal GainDeviceParameter MicGainParameter { get; private set; }
		/// <summary>
		/// The pad switch is private in both get and set, so no code outside this class can reach
		/// it.
		/// </summary>
		private SwitchDeviceParameter PadParameter { get; set; }
		private static readonly SeverityTraceSource ChannelTraceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputWithMicChannelDriver");

		public static AnalogueInputWithMicChannelDriver[] Create(
			Slot slot,
			ushort count,
			ushort firstNumber = 1)
		{
			// Channel numbers are firstNumber through firstNumber + count - 1. With firstNumber 9
			// and count 2 they are 9 and 10, and a count of 0 gives an empty array.
			var returnValue = Enumerable.Range(firstNumber, count)
			                            .Select(number => new AnalogueInputWithMicChannelDriver(slot, number))
			                            .ToArray();
			return returnValue;
		}

		private AnalogueInputWithMicChannelDriver(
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
			// This prefix marks parameter names of mic-capable channels and differs from the other
			// channel drivers' prefixes.
			get { return "MixedFormatStageBox.AnalogueInputWithMic."; }
		}

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return parametersBuilder;
		}

		EnumeratedParametersCollection<AnalogueInputWithMicParameterId> ISnapshottable<AnalogueInputWithMicParameterId>.SnapshotParameters => snapshotParameters;

		Dictionary<object, object> ISnapshottable.TakeSnapshot()
		{
			// The cast routes the call to the typed extension, so the snapshot is built from
			// SnapshotParameters. ApplySnapshot below does the same.
			return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot((ISnapshottable<AnalogueInputWithMicParameterId>) this);
		}

		bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
		{
			return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot((ISnapshottable<AnalogueInputWithMicParameterId>) this, snapshot);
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
			// Passes the caller's modifier as the second argument and null as the first. The mic
			// gain range therefore takes one external modifier through this method.
			gainAdjustmentHandler.ConfigureDeviceGainRangeModifiers(null, rangeModifier);
		}

		public IEnumerable<BoolDeviceParameter<bool>> FlagParameters
		{
			get
			{
				// Every read returns a new array, overload flag first and latching flag second.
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
			try
			{
				// The subscription is ended before the ownership enforcer. If disposing it throws,
				// the enforcer line is not reached, but the finally block still disposes the base
				// class.
				if(disposing)
				{
					gainRangeSubscription.Dispose();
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
