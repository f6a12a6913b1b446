/*
 * Builds and exposes the parameters of one analogue output channel on a slot, with one driver per
 * channel index. CreateRange makes a driver for each index in a contiguous range, and each base is
 * built from a single-channel domain builder with the Physical IO style. Name, label, trace source
 * and parameter-name prefix come from fields and constants. The explicit snapshot members forward
 * to the instance's own snapshot methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
	/// <summary>
	/// Driver class for Switchblade 32-24 AnalogueOutput channels.
	/// </summary>
	internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel, ISnapshottable<AnalogueOutputParameterId>, ISnapshottable
	{
		private IBuildsRenraTroDeviceParameters m_renraTroDeviceParametersBuilder;
		private EnumeratedParametersCollection<AnalogueOutputParameterId> m_SnapshotParameters;
		private StringDeviceParameter m_name;
		private StringDeviceParameter m_label;

		/// <summary>
		/// The Physical IO style is used here, whereas the input driver passes Analogue.
		/// </summary>
		private AnalogueOutputChannelDriver(Slot slot, int channelIndex) : base(new AudioChannelDomainsBuilder(slot, channelIndex, 1, IoStyle.Physical/*NOT "Analogue"*/))
		{
		}

		private static readonly SeverityTraceSource ms_trace = new SeverityTraceSource("SB_32_24.Driver.AnalogueOutputChannelDriver");

		public static AnalogueOutputChannelDriver[] CreateRange(Slot slot, ushort offset, ushort count)
		{
			var driver = new
			{
				slot //Closures will have to put this in an object...
			};

			PriroraAssert.Assert(driver.slot != null, "slot != null");

			// Indices run from offset to offset + count - 1, for example offset 0 and count 2 give
			// channels 0 and 1.
			var result = Enumerable.Range(offset, count).Select(channelIndex => new AnalogueOutputChannelDriver(driver.slot, channelIndex)).ToArray();

			PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");
			PriroraAssert.Assert(PriroraAssert.ForAll(result, x => x != null), "returnValue.All(!null)");
			return result;
		}

		/// <summary>
		/// Parameter names for this channel begin with this prefix, which keeps them apart from the
		/// "SB_32_24.AnalogueInput." names.
		/// </summary>
		protected override string ParameterNamePrefix => "SB_32_24.AnalogueOutput.";

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() => m_renraTroDeviceParametersBuilder;

		EnumeratedParametersCollection<AnalogueOutputParameterId> ISnapshottable<AnalogueOutputParameterId>.SnapshotParameters => m_SnapshotParameters;

		Dictionary<object, object> ISnapshottable.TakeSnapshot()
		{
			// This binds to an inherited or extension TakeSnapshot, because the explicit interface
			// member cannot be reached through this.
			return this.TakeSnapshot();
		}
		bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
		{
			return this.ApplySnapshot(snapshot);
		}

		/// <summary>
		/// (Nullable) Parameter which controls the user assigned channel name.
		/// </summary>
		public override StringDeviceParameter NameParameter => m_name;

		/// <summary>
		/// (Nullable) Parameter which controls the user assigned channel label.
		/// </summary>
		public override StringDeviceParameter LabelParameter => m_label;

		/// <summary>
		/// Override that returns the derived class of <see cref="SeverityTraceSource"/> as the trace object.
		/// </summary>
		public override SeverityTraceSource Trace => ms_trace;
	}
}
