/*
 * Represents a stagebox analogue output channel as an AudioOutputChannel whose domains are built
 * for output-style routing on one slot, one channel per index. The static factory creates a
 * numbered set of channels for a slot. The parameter objects held in fields are handed out through
 * overridden properties, and the snapshot interface members forward to this object's TakeSnapshot
 * and ApplySnapshot.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
	/// <summary>
	/// Stagebox analogue audio output channel
	/// </summary>
	internal sealed class OutputChannelDriver : AudioOutputChannel,
			  ISnapshottable<AnalogueOutputParameterId>
	{
		#region Constants

		/// <summary>
		/// A single static trace source is shared by every channel instance and returned by Trace.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("DanteStageBox.Driver.OutputChannelDriver");

		#endregion

		#region Fields

		private IBuildsRenraTroDeviceParameters parametersBuilder;
		private SwitchDeviceParameter switchParameter;
		private EnumeratedParametersCollection<AnalogueOutputParameterId> snapshotParameters;
		private StringDeviceParameter defaultNameParameter;
		private StringDeviceParameter nameParameter;

		#endregion

		#region Constructors & Destructor

		/// <summary>
		///     AudioOutputChannel that is connected to a specific audio output slot.
		/// </summary>
		private OutputChannelDriver(Slot slot, int channelIndex)
			: base(new AudioChannelDomainsBuilder(slot, channelIndex, 1, RoutingAssignerArgs.IoStyle.Output))
		{
		}

		#endregion

		#region Public Methods and Operators

		public static OutputChannelDriver[] Create(Slot slot, ushort count)
		{
			// The slot is a precondition, because every channel is built against it.
			PriroraAssert.Assert(slot != null, "slot != null");

			// Channel indices start at 1, not 0; for example, count 3 gives channels 1, 2 and 3,
			// and count 0 gives an empty array.
			var returnValue = Enumerable.Range(1, count).Select((int index) => new OutputChannelDriver(slot, index)).ToArray();
			PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
			PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");
			return returnValue;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Serves as the prefix for this channel's parameter names.
		/// </summary>
		protected override string ParameterNamePrefix => "DanteStageBox.AnalogueOutput.";

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder() => parametersBuilder;

		EnumeratedParametersCollection<AnalogueOutputParameterId> ISnapshottable<AnalogueOutputParameterId>.SnapshotParameters => snapshotParameters;

		/// <summary>
		/// The explicit implementation makes this member reachable only through the ISnapshottable
		/// interface.
		/// </summary>
		Dictionary<object, object> ISnapshottable.TakeSnapshot() => this.TakeSnapshot();

		bool ISnapshottable.ApplySnapshot(Snapshot snapshot) => this.ApplySnapshot(snapshot);

		public override StringDeviceParameter DefaultNameParameter => defaultNameParameter;

		public override StringDeviceParameter NameParameter => nameParameter;

		/// <summary>
		/// The property type is BoolDeviceParameter&lt;bool&gt;, so the SwitchDeviceParameter field
		/// must be assignable to it.
		/// </summary>
		public BoolDeviceParameter<bool> SwitchParameter => switchParameter;

		public override SeverityTraceSource Trace => traceSource;

		#endregion
	}
}
