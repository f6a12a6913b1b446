/*
 * Models one mono analogue output channel of a slot, built only through the static CreateChannels
 * factory, which makes one driver per consecutive channel number. Parameter names use the
 * "SB_32_24.AnalogueOutput." prefix. Name, default name, snapshot collection and the RenraTro
 * parameter builder are read from private fields. Snapshot calls made through ISnapshottable are
 * passed on to the instance's TakeSnapshot and ApplySnapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Domains;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.HardwareSpecific.Notifications;
using PRIRORA.IODevice.Parameter;
using PRIRORA.IODevice.Routing;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_32_24;
using PRIRORA.SB_32_24.Driver;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Snapshotting;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
	internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel, ISnapshottable<AnalogueOutputParameterId>
	{
		#region Instance Management

		/// <summary>
		/// The constructor is private, so instances come only from CreateChannels; each one is
		/// bound to its slot and number as a mono output.
		/// </summary>
		private AnalogueOutputChannelDriver(Slot slot, int number)
			: base(new AudioChannelDomainsBuilder(slot, number, 1,IoStyle.MonoOutput))
		{
		}
		
		/// <summary>
		/// Channels are numbered firstNumber through firstNumber + count - 1; for example,
		/// firstNumber 0 and count 4 give channels 0 to 3, and count 0 returns an empty array.
		/// </summary>
		public static AnalogueOutputChannelDriver[] CreateChannels(Slot slot, ushort firstNumber, ushort count)
		{
			PriroraAssert.Assert(slot != null, "slot != null");
			var result = Enumerable.Range(firstNumber, count)
			                       .Select(i => new AnalogueOutputChannelDriver(slot, i))
			                       .ToArray();

			// Range and Select always yield exactly count non-null drivers, so these asserts state
			// guarantees rather than filter anything.
			PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");
			PriroraAssert.Assert(PriroraAssert.ForAll(result, s => s != null), "returnValue.All(!null)");
			
			return result;
		}

		#endregion
	
		#region Public Members

		protected override string ParameterNamePrefix
		{
			get {return "SB_32_24.AnalogueOutput.";}
		}

		public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
		{
			return conMonParametersBuilder;
		}

		#region ISnapshottable Members

		EnumeratedParametersCollection<AnalogueOutputParameterId> ISnapshottable<AnalogueOutputParameterId>.SnapshotParameters
		{
			get {return snapshotParameters;}
		}

		/// <summary>
		/// These explicit members keep the untyped ISnapshottable calls routed to the instance's
		/// own snapshot methods.
		/// </summary>
		Dictionary<object,object> ISnapshottable.TakeSnapshot()
		{
			return this.TakeSnapshot();
		}

		bool ISnapshottable.ApplySnapshot(Snapshot snapshot)
		{
			return this.ApplySnapshot(snapshot);
		}

		#endregion

		#region Parameters

		public override StringDeviceParameter DefaultNameParameter
		{
			get {return defaultNameParameter;}
		}

		public override StringDeviceParameter NameParameter
		{
			get {return nameParameter;}
		}

		#endregion

		#endregion
		
		#region Instance State

		public override SeverityTraceSource Trace
		{
			get {return traceSource;}
		}

		#endregion
	
		#region Static Resources

		// Defining/initialising the trace as shown ensures that it will appear under that name in the trace files.
		private static readonly SeverityTraceSource traceSource =
			new SeverityTraceSource("SB_32_24.Driver.AnalogueOutputChannelDriver");

		#endregion
		
		#region Components

		#region Internal Components

		private IBuildsRenraTroDeviceParameters conMonParametersBuilder;
		private EnumeratedParametersCollection<AnalogueOutputParameterId> snapshotParameters;
		private StringDeviceParameter defaultNameParameter;
		private StringDeviceParameter nameParameter;
		
		#endregion
		
		#endregion
	}
}
