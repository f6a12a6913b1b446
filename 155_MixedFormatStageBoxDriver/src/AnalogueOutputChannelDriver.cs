/*
 * Represents one analogue output channel of the stage box as a snapshottable audio output channel.
 * Create checks the slot, numbers a run of channels from 1, registers each channel as a routing
 * sink through the base class, and asserts the result before returning it. Snapshot calls from the
 * non-generic interface go through the typed interface over the enumerated parameter collection.
 * Unlike the input drivers, this type has no ownership enforcer or flag parameters and does not
 * override disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.MixedFormatStageBox;

namespace PRIRORA.MixedFormatStageBox.Driver
{
	internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel, ISnapshottable<AnalogueOutputParameterId>, ISnapshottable
	{
		private IBuildsRenraTroDeviceParameters parametersBuilder;
		private EnumeratedParametersCollection<AnalogueOutputParameterId> snapshotParameters;
		private StringDeviceParameter defaultNameParameter;
		private StringDeviceParameter nameParameter;

		private static readonly SeverityTraceSource ChannelTraceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueOutputChannelDriver");

		public static AnalogueOutputChannelDriver[] Create(
			Slot slot,
			ushort count)
		{
			// The slot is asserted before any channel is built, because every channel receives
			// this one slot.
			PriroraAssert.Assert(slot != null, "slot != null");

			// No start number is taken, so outputs are always numbered 1 to count, for example 1
			// to 8 for count 8. A count of 0 gives an empty array.
			var returnValue = Enumerable.Range(1, count)
			                            .Select(number => new AnalogueOutputChannelDriver(slot, number))
			                            .ToArray();
			// These checks confirm that one non-null channel was built for each requested number.
			PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
			PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");
			return returnValue;
		}

		private AnalogueOutputChannelDriver(
			Slot slot,
			int number
		)
			: base(new AudioChannelDomainsBuilder(slot, number, 1, RoutingAssignerArgs.IoStyle.Sink))
		{
		}

		protected override string ParameterNamePrefix
		{
			get { return "MixedFormatStageBox.AnalogueOutput."; }
		}

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return parametersBuilder;
		}

		EnumeratedParametersCollection<AnalogueOutputParameterId> ISnapshottable<AnalogueOutputParameterId>.SnapshotParameters => snapshotParameters;

		Dictionary<object, object> ISnapshottable.TakeSnapshot()
		{
			// Casting to the typed interface makes the snapshot use SnapshotParameters.
			// ApplySnapshot below uses the same set.
			return TempestDanteIoDeviceSnapshottingExtensions.TakeSnapshot((ISnapshottable<AnalogueOutputParameterId>) this);
		}

		bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
		{
			return TempestDanteIoDeviceSnapshottingExtensions.ApplySnapshot((ISnapshottable<AnalogueOutputParameterId>) this, snapshot);
		}

		public override StringDeviceParameter DefaultNameParameter
		{
			get { return defaultNameParameter; }
		}

		public override StringDeviceParameter NameParameter
		{
			get { return nameParameter; }
		}

		public override SeverityTraceSource Trace
		{
			get { return ChannelTraceSource; }
		}
	}
}
