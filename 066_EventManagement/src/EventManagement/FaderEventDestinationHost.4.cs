/*
 * Turns a true boolean event status into a fixed gain value sent to fader gain functions.
 * Configuration arrives either from a saved memento or from settings event args; both paths copy
 * the same fields and call Build. Build discards the existing controls and creates one
 * EventAssignerControl per selected regular, assigns each to a FaderGain function id and stores it
 * by that id. Fire then walks that dictionary and sends the configured gain to each control.
 * CreateMemento and CollateEventArgs export the same fields, so a saved memento restores the same
 * configuration.
 */
using System.Collections.Generic;

using ProtoBuf;

using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Project;
using PRIRORA.Severity;

namespace EventManagement
{
	internal class FaderEventDestinationHost : EventDestinationHost
	{
		private const string HostTypeName = "FaderEventDestinationHost";

		protected AssignerRegularity m_regularity;

		protected int m_regular;

		/// <summary>
		/// When true, Build targets every regular the regularity defines instead of only m_regular.
		/// </summary>
		protected bool m_ignoreRegular;

		protected int m_faderIndex;

		protected FaderDestinationOption m_option;

		/// <summary>
		/// Gain sent by Fire; -85 applies until a memento or settings args replace it.
		/// </summary>
		private double m_gainValue = -85;

		/// <summary>
		/// Controls created by Build, keyed by the function id each one is assigned to; Destroy
		/// empties it.
		/// </summary>
		protected Dictionary<NetworkFunctionId, EventAssignerControl> m_destinations = new Dictionary<NetworkFunctionId, EventAssignerControl>();

		public FaderEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
			: base(eventRoutingId, parentRoutingId, traceSource)
		{
			m_option = FaderDestinationOption.OneFader;
		}

		protected override string DebugTracableTypeName => HostTypeName;

		public override void Build()
		{
			// Destroy first releases and clears earlier controls; without it a rebuild would call
			// Dictionary.Add with keys already present and throw.
			Destroy();
			base.Build();

			// Either a one-element sequence holding m_regular or every regular of the regularity,
			// chosen by m_ignoreRegular.
			foreach (int valueId in !m_ignoreRegular ? (IEnumerable<int>)new int[] { m_regular } :
				AssignerRegularityHelper.AllRegulars(m_regularity))
			{
				// Nothing is built when the regularity is None, and regulars below the
				// regularity's minimum are skipped.
				if (m_regularity != AssignerRegularity.None &&
					valueId >= AssignerRegularityHelper.Min(m_regularity))
				{
					// create a new id and control
					NetworkFunctionId networkFunctionId = new NetworkFunctionId("FaderGain" + (
						m_faderIndex == 0 ? "" : (m_faderIndex + 1).ToString()), m_regularity,
						valueId, 0, AssignerFunctionLocation.Project);
					// The function name above gets a suffix only for faders after the first: fader
					// index 0 gives FaderGain, index 1 gives FaderGain2. The control name appends
					// the regular, so regular 3 gives FaderEventDestinationHost3.
					EventAssignerControl eventAssignerControl =
						new EventAssignerControl(new ControlId(HostTypeName + valueId, AssignerRegularity.Button, m_eventRoutingId, m_parentRoutingId));

					Assigner.TheAssigner.AssignById(eventAssignerControl, networkFunctionId,
						AssignerFunctionLocation.Project);

					// Dictionary.Add throws on a repeated id, so the regulars visited in one pass
					// must be distinct.
					m_destinations.Add(networkFunctionId, eventAssignerControl);
				}
			}
		}

		public override void Destroy()
		{

			// Each control is prepared for destruction before the dictionary drops its reference.
			foreach (EventAssignerControl eventAssignerControl in m_destinations.Values)
			{
				eventAssignerControl.PrepareForDestroy();
			}

			m_destinations.Clear();
			base.Destroy();
		}

		protected override void Fire()
		{
			// Only a true boolean status sends; false or any other status type does nothing, so a
			// release emits no value.
			if (CurrentStatus is BoolValueEventArgs
				&& (CurrentStatus as BoolValueEventArgs).BoolValue)
			{
				// send fader absolute values to all destinations
				foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> keyValuePair in m_destinations)
				{
					keyValuePair.Value.Send(new RealValueEventArgs(m_gainValue));
				}
			}
		}

		public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
		{
			// A memento of another type leaves the host unchanged and does not rebuild it.
			if (memento is FaderEventDestinationHostMemento faderEventDestinationHostMemento)
			{
				m_regularity = faderEventDestinationHostMemento.Regularity;
				m_regular = faderEventDestinationHostMemento.Regular;
				m_ignoreRegular = faderEventDestinationHostMemento.IgnoreRegular;
				m_faderIndex = faderEventDestinationHostMemento.FaderIndex;
				m_gainValue = faderEventDestinationHostMemento.GainValue;
				m_option = faderEventDestinationHostMemento.Option;

				// Build runs after every field is copied, so the new controls use the new
				// regularity, regular and fader index.
				Build();
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			// Base settings are applied before this host's own fields and the rebuild.
			base.ConfigureFromEventArgs(args, owner);

			if (args is FaderEventDestinationSettingsValueEventArgs)
			{
				FaderEventDestinationSettingsValueEventArgs faderEventDestinationSettingsValueEventArgs = args as FaderEventDestinationSettingsValueEventArgs;

				m_regularity = faderEventDestinationSettingsValueEventArgs.Regularity;
				m_regular = faderEventDestinationSettingsValueEventArgs.Regular;
				m_ignoreRegular = faderEventDestinationSettingsValueEventArgs.IgnoreRegular;
				m_faderIndex = faderEventDestinationSettingsValueEventArgs.FaderIndex;
				m_gainValue = faderEventDestinationSettingsValueEventArgs.GainValue;
				m_option = faderEventDestinationSettingsValueEventArgs.Option;

				Build();
			}
		}

		public override EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			// Argument order must match the memento constructor's parameter order.
			return new FaderEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, m_regularity, m_regular, m_ignoreRegular, m_faderIndex, m_gainValue, m_option);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new FaderEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled,
				CurrentStatusBool, m_regularity, m_regular, m_ignoreRegular, m_faderIndex, m_gainValue, m_option);
		}

		/// <summary>
		/// The ProtoMember numbers identify fields in stored data, so changing them stops earlier
		/// saves from reading back correctly.
		/// </summary>
		[ProtoContract]
		public class FaderEventDestinationHostMemento : EventDestinationHostMemento
		{
			[ProtoMember(1)]
			private readonly AssignerRegularity m_regularity;

			[ProtoMember(2)]
			private readonly int m_regular;

			[ProtoMember(3)]
			private readonly bool m_ignoreRegular;

			[ProtoMember(4)]
			private readonly int m_faderIndex;

			[ProtoMember(5)]
			private readonly double m_gainValue;

			[ProtoMember(6)]
			private readonly FaderDestinationOption m_option;

			/// <summary>
			/// Parameterless constructor lets protobuf-net create an instance before filling the
			/// tagged fields.
			/// </summary>
			public FaderEventDestinationHostMemento() : base()
			{
			}

			public FaderEventDestinationHostMemento(int eventRoutingId, int parentRoutingId,
				AssignerRegularity regularity, int regular, bool ignoreRegular, int faderIndex,
				double gainValue, FaderDestinationOption option) : base(eventRoutingId, parentRoutingId)
			{
				m_regularity = regularity;
				m_regular = regular;
				m_ignoreRegular = ignoreRegular;
				m_faderIndex = faderIndex;
				m_gainValue = gainValue;
				m_option = option;
			}

			public AssignerRegularity Regularity => m_regularity;

			public int Regular => m_regular;

			public bool IgnoreRegular => m_ignoreRegular;

			public int FaderIndex => m_faderIndex;

			public double GainValue => m_gainValue;

			public FaderDestinationOption Option => m_option;
		}
	}
}
