/*
 * Forwards a boolean event status to assigner functions. Update clears the old controls and, for a
 * function id with both regularity and location set, creates one EventAssignerControl for each
 * regular value. That is the configured value alone, or every value of the regularity when
 * ignoreRegular is set. Each control is assigned through Assigner.TheAssigner and kept in
 * assignerControls keyed by its function id. Fire turns the status into On, Off or a press
 * sequence sent to every stored control. Both configure paths call UpdateIfAllowed after copying
 * settings, and Destroy prepares the controls and empties the dictionary.
 */
using PRIRORA.AssignerLib;
using static PRIRORA.EventManagement.EventModuleHost;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using System.Collections.Generic;
using System;
using PRIRORA.Severity;
using PRIRORA.EventManagement;

namespace EventManagement
{
	internal class MemoryFactoryOutlineAttribute: EventDestinationHost
	{
		private const string TypeName = "FunctionEventDestinationHost";

		#region Constructors
		public MemoryFactoryOutlineAttribute(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
				: base(eventRoutingId, parentRoutingId, traceSource)
		{
			destinationOption = FunctionDestinationOption.Follow;
		}
		#endregion

		protected override string DebugTracableTypeName
		{
			get
			{
				return TypeName;
			}
		}

		protected override void Update()
		{
			// Clearing first matters because Dictionary.Add below throws if a function id from the
			// previous Update is still present.
			Destroy();

			base.Update();

			// Without a function id that has both regularity and location set, no control is
			// created, and Fire then has nothing to send to.
			if (destinationFunctionId != null && destinationFunctionId.Regularity != AssignerRegularity.None && destinationFunctionId.Location != AssignerFunctionLocation.None)
			{
				int regularValue = destinationFunctionId.Regular;

				IEnumerable<int> regularValues;
				if (!ignoreRegular)
				{
					regularValues = new[] {regularValue};
				}
				else
				{
					// With ignoreRegular, each value the regularity yields gets its own function
					// id, which differs from the configured one only in the regular value.
					regularValues = destinationFunctionId.Regularity.AllRegulars();
				}

				foreach (int regular_value in regularValues)
				{
					NetworkFunctionId functionId = ignoreRegular ? new NetworkFunctionId(destinationFunctionId.Name, destinationFunctionId.Regularity, regular_value,
							destinationFunctionId.Index, destinationFunctionId.Location) : destinationFunctionId;

					// The control name joins the type name and the regular value; for example,
					// regular 3 gives FunctionEventDestinationHost3.
					var control = new EventAssignerControl(new ControlId(TypeName + regular_value.ToString(), AssignerId.DefaultEventHostContainerId, m_eventRoutingId, m_parentRoutingId));

					Assigner.TheAssigner.AssignById(control, functionId, destinationFunctionId.Location);

					assignerControls.Add(functionId, control);
				}
			}
		}

		public override void Destroy()
		{
			// Every control gets PrepareForDestroy before the dictionary is cleared and base
			// teardown runs.
			foreach (var control in assignerControls.Values)
			{
				control.PrepareForDestroy();
			}
			assignerControls.Clear();

			base.Destroy();
		}

		protected override void Fire(EventArgs forceStatusArgs = null)
		{
			if (((forceStatusArgs ?? CurrentStatus) is BoolValueEventArgs boolValueArgs))
			{
				bool value = boolValueArgs.BoolValue;

				// Follow and FollowInverted act on both values, while Press, On and Off act only
				// on true. None or any other option sends nothing.
				switch (destinationOption)
				{
					case FunctionDestinationOption.Follow:
						SendState(value);
						break;
					case FunctionDestinationOption.FollowInverted:
						SendState(! value);
						break;

					case FunctionDestinationOption.Press:
						if (value)
						{
							SendPress();
						}
						break;

					case FunctionDestinationOption.On:
						if (value)
						{
							SendOn();
						}
						break;

					case FunctionDestinationOption.Off:
						if (value)
						{
							SendOff();
						}
						break;
				}
			}
		}

		private void SendPress()
		{
			// Each control receives the whole PrePress, Press, Release sequence before the next
			// control gets anything.
			foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> kvp in assignerControls)
			{
				kvp.Value.Send(SwitchValueEventArgs.PrePress);
				kvp.Value.Send(SwitchValueEventArgs.Press);
				kvp.Value.Send(SwitchValueEventArgs.Release);
			}
		}

		private void SendOn()
		{
			foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> kvp in assignerControls)
			{
				kvp.Value.Send(SwitchValueEventArgs.On);
			}
		}

		private void SendOff()
		{
			foreach (KeyValuePair<NetworkFunctionId, EventAssignerControl> kvp in assignerControls)
			{
				kvp.Value.Send(SwitchValueEventArgs.Off);
			}
		}

		private void SendState(bool data)
		{
			if (data)
			{
				SendOn();
			}
			else
			{
				SendOff();
			}
		}

		#region Configuration / Settings

		/// <summary>
		/// All four settings are copied before UpdateIfAllowed runs, so any rebuild sees them
		/// together. A memento of another type changes nothing.
		/// </summary>
		public override void ConfigureFromMemento(EventModuleHostMemento memento, Event owner)
		{
			if (memento is ActivatorListOutlineAttribute functionDestinationHostMemento)
			{
				destinationFunctionId = functionDestinationHostMemento.SortForm;
				destinationName = functionDestinationHostMemento.ToggleOptions;
				destinationOption = functionDestinationHostMemento.AttachAction;
				ignoreRegular = functionDestinationHostMemento.ConnectReference;

				UpdateIfAllowed();
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			base.ConfigureFromEventArgs(args, owner);
			if (args is FunctionEventDestinationSettingsValueEventArgs functionDestinationSettingsArgs)
			{
				destinationFunctionId = functionDestinationSettingsArgs.FunctionId;
				destinationName = functionDestinationSettingsArgs.DisplayName;
				destinationOption = functionDestinationSettingsArgs.Option;
				ignoreRegular = functionDestinationSettingsArgs.IgnoreRegular;

				UpdateIfAllowed();
			}
		}

		public override EventModuleHostMemento CreateMemento()
		{
			return new ActivatorListOutlineAttribute(m_eventRoutingId, m_parentRoutingId, destinationFunctionId, destinationName, destinationOption, ignoreRegular);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new FunctionEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, IsEnabled, CurrentStatusBool, destinationFunctionId,
					destinationName, destinationOption, ignoreRegular);
		}

		public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
		{
			// An option saved as None at version 1.1 or earlier becomes Press, and all other
			// options are kept.
			if (oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1))
			{
				if (destinationOption == FunctionDestinationOption.None)
				{
					destinationOption = FunctionDestinationOption.Press;
				}
			}
		}

		#endregion

		[ProtoBuf.ProtoContract]
		public class ActivatorListOutlineAttribute: EventDestinationHostMemento
		{
			#region Data
			[ProtoBuf.ProtoMember(1)]
			private readonly string functionName;

			[ProtoBuf.ProtoMember(2)]
			private readonly AssignerRegularity regularity;

			[ProtoBuf.ProtoMember(3)]
			private readonly int regular;

			[ProtoBuf.ProtoMember(4)]
			private readonly int index;

			[ProtoBuf.ProtoMember(5)]
			private readonly AssignerFunctionLocation location;

			[ProtoBuf.ProtoMember(6)]
			private readonly string displayName;

			[ProtoBuf.ProtoMember(7)]
			private readonly FunctionDestinationOption option;

			[ProtoBuf.ProtoMember(8)]
			private readonly bool ignoreRegular;
			#endregion Data

			public ActivatorListOutlineAttribute()
			{
			}

			public ActivatorListOutlineAttribute(int eventRoutingId, int parentRoutingId, NetworkFunctionId functionId, string functionDisplayName, FunctionDestinationOption destinationOption, bool ignoreRegularValue)
					: base (eventRoutingId, parentRoutingId)
			{
				// A null function id is flattened to a null name, None regularity and location,
				// and zeros.
				functionName = functionId == null ? null : functionId.Name;
				regularity = functionId == null ? AssignerRegularity.None : functionId.Regularity;
				regular = functionId == null ? 0 : functionId.Regular;
				index = functionId == null ? 0 : functionId.Index;
				location = functionId == null ? AssignerFunctionLocation.None : functionId.Location;
				displayName = functionDisplayName;
				option = destinationOption;
				ignoreRegular = ignoreRegularValue;
			}

			#region Accessors

			public NetworkFunctionId SortForm
			{
				get
				{
					// A null name gives null, so a null function id comes back as null after a
					// save and load; so does a stored id whose name was null.
					if (functionName == null)
					{
						return null;
					}

					return new NetworkFunctionId(functionName, regularity, regular, index, location);
				}
			}

			public string ToggleOptions
			{
				get
				{
					return displayName;
				}
			}

			public FunctionDestinationOption AttachAction
			{
				get
				{
					return option;
				}
			}

			public bool ConnectReference
			{
				get
				{
					return ignoreRegular;
				}
			}

			#endregion Accessors
		}

		#region Variables
		protected NetworkFunctionId destinationFunctionId;

		protected string destinationName;

		protected FunctionDestinationOption destinationOption;

		protected bool ignoreRegular;

		/// <summary>
		/// Holds exactly the controls made by the last Update, and is emptied by Destroy.
		/// </summary>
		protected Dictionary<NetworkFunctionId, EventAssignerControl> assignerControls = new Dictionary<NetworkFunctionId, EventAssignerControl>();
		#endregion
	}
}
