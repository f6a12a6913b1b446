/*
 * Represents one analogue input channel of the stage box as an audio input channel that is also
 * transmitted, ownable and snapshottable. Create builds a run of channels for one slot, and each
 * channel's base class gets that slot and its number as a routing source. Snapshots taken or
 * applied through the non-generic interface are forwarded through the typed interface, so both use
 * the same enumerated parameter collection. Disposal releases the ownership enforcer before the
 * base class is disposed.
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
	internal sealed class AnalogueInputChannelDriver : AudioInputChannel, ITransmittedChannel, IOwnable, ISnapshottable<AnalogueInputParameterId>, ISnapshottable
	{
		private IBuildsRenraTroDeviceParameters parametersBuilder;
		private SignalOverloadFlagDeviceParameter signalOverloadFlag;
		private LatchingFlagDeviceParameter latchingFlag;
		private LocalOwnershipEnforcer ownershipEnforcer;
		private EnumeratedParametersCollection<AnalogueInputParameterId> snapshotParameters;
		private StringDeviceParameter defaultNameParameter;
		private StringDeviceParameter nameParameter;

		/// <summary>
		/// The field is static, so every channel of this class writes to one trace source.
		/// </summary>
		private static readonly SeverityTraceSource ChannelTraceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueInputChannelDriver");

		public static AnalogueInputChannelDriver[] Create(
			Slot slot,
			ushort count,
			ushort firstNumber = 1)
		{
			// Numbers run from firstNumber to firstNumber + count - 1, so firstNumber 5 and count
			// 3 give channels 5, 6 and 7, and a count of 0 gives an empty array. Both arguments
			// are ushort, so the range stays within int limits. ToArray builds every channel at
			// once, all sharing the one slot.
			var returnValue = Enumerable.Range(firstNumber, count)
			                            .Select(number => new AnalogueInputChannelDriver(slot, number))
			                            .ToArray();
			return returnValue;
		}

		private AnalogueInputChannelDriver(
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
			get { return "MixedFormatStageBox.AnalogueInput."; }
		}

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return parametersBuilder;
		}

		EnumeratedParametersCollection<AnalogueInputParameterId> ISnapshottable<AnalogueInputParameterId>.SnapshotParameters => snapshotParameters;

		Dictionary<object, object> ISnapshottable.TakeSnapshot()
		{
			// The cast selects the typed extension, which works over SnapshotParameters.
			// ApplySnapshot below does the same, so taking and applying use one parameter set.
			return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot((ISnapshottable<AnalogueInputParameterId>) this);
		}

		bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
		{
			return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot((ISnapshottable<AnalogueInputParameterId>) this, snapshot);
		}

		public override StringDeviceParameter DefaultNameParameter
		{
			get { return defaultNameParameter; }
		}

		public override StringDeviceParameter NameParameter
		{
			get { return nameParameter; }
		}

		public IEnumerable<BoolDeviceParameter<bool>> FlagParameters
		{
			get
			{
				// Each read builds a new array with the overload flag first and the latching flag
				// second, so callers who change it do not change the driver.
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
			// The finally block makes base disposal run even if releasing the ownership enforcer
			// throws. The enforcer is released only when disposing is true.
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
