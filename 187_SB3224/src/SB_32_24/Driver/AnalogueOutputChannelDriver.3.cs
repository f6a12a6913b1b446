/*
 * Models one analogue transmitting audio channel on a slot, and instances are built only in
 * consecutive runs by CreateChannels. The parameter builder, snapshot parameter set and name and
 * label parameters are kept in fields and returned through overrides. The two non-generic snapshot
 * interface members forward to TakeSnapshot and ApplySnapshot resolved on the class itself, so
 * they do not recurse. Unlike the input driver, this class holds no gain, flag or ownership state
 * and adds no disposal.
 */
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace SB_32_24.Driver
{
	internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel, ISnapshottable<AnalogueOutputParameterId>, ISnapshottable
	{
		static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_32_24.Driver.AnalogueOutputChannelDriver");

		IBuildsRenraTroDeviceParameters renraTroDeviceParametersBuilder;
		EnumeratedParametersCollection<AnalogueOutputParameterId> snapshotParameters;
		StringDeviceParameter nameParameter;
		StringDeviceParameter labelParameter;

		public static AnalogueOutputChannelDriver[] CreateChannels(Slot slot, ushort firstChannel, ushort count)
		{
			PriroraAssert.Assert(slot != null, "slot != null");
			// Creates one driver per channel from firstChannel to firstChannel + count - 1, so
			// firstChannel 0 with count 2 gives channels 0 and 1, and count 0 gives an empty
			// array.
			AnalogueOutputChannelDriver[] result = Enumerable.Range(firstChannel, count).Select(channel => new AnalogueOutputChannelDriver(slot, channel)).ToArray();
			PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");
			PriroraAssert.Assert(PriroraAssert.ForAll(result, driver => driver != null), "returnValue.All(!null)");
			return result;
		}

		/// <summary>
		/// The Transmitter style marks this channel as a sending endpoint, in contrast to the
		/// Receiver style used by both input drivers.
		/// </summary>
		AnalogueOutputChannelDriver(Slot slot, int channel)
			: base(new AudioChannelDomainsBuilder(slot, channel, 1, RoutingAssignerArgs.IoStyle.Transmitter))
		{
		}

		protected override string ParameterNamePrefix => "SB_32_24.AnalogueOutput.";

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return renraTroDeviceParametersBuilder;
		}

		EnumeratedParametersCollection<AnalogueOutputParameterId> ISnapshottable<AnalogueOutputParameterId>.SnapshotParameters
		{
			get { return snapshotParameters; }
		}

		Dictionary<object, object> ISnapshottable.TakeSnapshot()
		{
			return this.TakeSnapshot();
		}

		bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
		{
			return this.ApplySnapshot(snapshot);
		}

		public override StringDeviceParameter NameParameter => nameParameter;

		public override StringDeviceParameter LabelParameter => labelParameter;

		public override SeverityTraceSource Trace => traceSource;
	}
}
