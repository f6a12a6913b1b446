/*
 * Turns a boolean event status into switch messages sent to assigner functions. Build first tears
 * down any existing controls, then creates one hidden EventAssignerControl per regular it listens
 * to, assigns it by function id and keeps it in the controls dictionary. It listens to the
 * configured regular only, or to every regular of the function's regularity when ignoreRegular is
 * set. Fire maps the status through the chosen option to On, Off or a press sequence sent to every
 * stored control. Settings arrive from a memento or from settings args, and either path rebuilds;
 * CreateMemento and CollateEventArgs export the same values.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.EventManagement.Display;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.AssignerLib;
using PRIRORA.ConsoleIO;
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.MidiIO;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace EventManagement
{
	class FunctionEventDestinationHost : EventDestinationHost
	{
		private const string ControlNamePrefix = "FunctionEventDestinationHost";

		protected NetworkFunctionId functionId;
		protected string displayName;
		protected FunctionDestinationOption option = FunctionDestinationOption.Move;
		protected bool ignoreRegular;

		/// <summary>
		/// Keyed by the id each control was assigned with; Add throws ArgumentException if two ids
		/// produced in one Build compare equal.
		/// </summary>
		protected readonly Dictionary<NetworkFunctionId, EventAssignerControl> controls = new Dictionary<NetworkFunctionId, EventAssignerControl>();

		public FunctionEventDestinationHost(int eventRoutingId, int parentRoutingId, SeverityTraceSource traceSource)
			: base(eventRoutingId, parentRoutingId, traceSource)
		{
		}

		public override void Build()
		{
			// Releasing every control from a previous Build and emptying the dictionary first
			// means a rebuild neither throws on a repeated key nor leaves earlier controls
			// assigned.
			Destroy(); //Building should ensure nothing else is stuffing things up
			base.Build();
			//if function is real and defined
			if (functionId != null && functionId.Regularity != AssignerRegularity.None && functionId.Location != AssignerFunctionLocation.None)
			{
				//the regular to filter on
				int targetRegular = functionId.Regular;
				//these are the regulars we need to listen to
				var regularsToListenTo = ignoreRegular ? AssignerRegularityHelper.AllRegulars(functionId.Regularity) : new [] { targetRegular };
				//for anything we need to listen to
				foreach (int regular in regularsToListenTo)
				{
					int messageRegular = regular;

					// When ignoring the regular, each listened regular gets its own copy of the
					// function id with only the regular replaced; otherwise the configured id is
					// used unchanged.
					var id = ignoreRegular
						? new NetworkFunctionId(functionId.Name, functionId.Regularity, messageRegular, functionId.Index, functionId.Location)
						: functionId;
					// The control name ends with the regular, so regular 3 gives
					// "FunctionEventDestinationHost3", and every control uses the
					// SuperHiddenEvents regularity with this host's routing ids.
					var control = new EventAssignerControl(
						new ControlId(ControlNamePrefix + messageRegular, AssignerRegularity.SuperHiddenEvents, m_eventRoutingId, m_parentRoutingId));
					Assigner.TheAssigner.AssignById(control, id, functionId.Location);

					controls.Add(id, control);
				}
			}
		}

		public override void Destroy()
		{
			foreach (var control in controls.Values)
			{
				control.PrepareForDestroy();
			}
			controls.Clear();
			base.Destroy();
		}

		protected override void Fire()
		{
			// Statuses that are not BoolValueEventArgs, including null, send nothing.
			var args = CurrentStatus as BoolValueEventArgs;
			if (args != null)
			{
				switch (option)
				{
					case FunctionDestinationOption.Move:
						SendState(args.BoolValue);
						break;
					case FunctionDestinationOption.MoveInvert:
						SendState(!args.BoolValue);
						break;
					// OnPtoP, OnLatch and OnLatchInverted react only to a true status, while false
					// is ignored; options not listed here, such as Pulse, send nothing at all.
					case FunctionDestinationOption.OnPtoP:
						if (args.BoolValue)
						{
							SendPress();
						}
						break;
					case FunctionDestinationOption.OnLatch:
						if (args.BoolValue)
						{
							SendOn();
						}
						break;
					case FunctionDestinationOption.OnLatchInverted:
						if (args.BoolValue)
						{
							SendOff();
						}
						break;
				}
			}
		}

		public override void ConfigureFromMemento(EventModuleHost.EventModuleHostMemento memento, Event owner)
		{
			// A memento of another type leaves the current settings and controls untouched, and no
			// rebuild happens.
			FunctionEventDestinationHost.FunctionEventDestinationHostMemento mem = memento as FunctionEventDestinationHost.FunctionEventDestinationHostMemento;
			if (mem != null)
			{
				functionId = mem.FunctionId;
				displayName = mem.DisplayName;
				option = mem.Option;
				ignoreRegular = mem.IgnoreRegular;
				Build();
			}
		}

		public override void ConfigureFromEventArgs(EventModuleSettingsValueEventArgs args, Event owner)
		{
			var settings = args as FunctionEventDestinationSettingsValueEventArgs;
			if (settings != null)
			{
				functionId = settings.FunctionId;
				displayName = settings.DisplayName;
				option = settings.Option;
				ignoreRegular = settings.IgnoreRegular;
				Build();
			}
		}

		public override EventModuleHost.EventModuleHostMemento CreateMemento()
		{
			// The memento flattens functionId into its separate parts, while the settings args
			// below carry the id object itself.
			return new FunctionEventDestinationHost.FunctionEventDestinationHostMemento(m_eventRoutingId, m_parentRoutingId, functionId, displayName, option, ignoreRegular);
		}

		public override EventModuleSettingsValueEventArgs CollateEventArgs()
		{
			return new FunctionEventDestinationSettingsValueEventArgs(m_eventRoutingId, m_parentRoutingId, functionId, displayName, option, ignoreRegular);
		}

		private void SendPress()
		{
			// With no controls, for example when the function id was null or had None regularity
			// or location, nothing is sent.
			foreach (var control in controls)
			{
				(control.Value).Send(SwitchValueEventArgs.PrePress);
				(control.Value).Send(SwitchValueEventArgs.Press);
				(control.Value).Send(SwitchValueEventArgs.Release);
			}
		}

		private void SendOn()
		{
			foreach (var control in controls)
			{
				(control.Value).Send(SwitchValueEventArgs.On);
			}
		}

		private void SendOff()
		{
			foreach (var control in controls)
			{
				(control.Value).Send(SwitchValueEventArgs.Off);
			}
		}

		private void SendState(bool on)
		{
			if (on)
			{
				SendOn();
			}
			else
			{
				SendOff();
			}
		}

		public override void UpdateData(int oldMajorVersion, int oldMinorVersion)
		{
			//older versions stored a pulse, which is now a press
			if ((oldMajorVersion < 1 || (oldMajorVersion == 1 && oldMinorVersion <= 1)) && option == FunctionDestinationOption.Pulse)
			{
				option = FunctionDestinationOption.OnPtoP;
			}
		}

		[ProtoBuf.ProtoContract]
		public class FunctionEventDestinationHostMemento : EventDestinationHostMemento
		{
			public FunctionEventDestinationHostMemento() { } //Empty Constructor used by ProtoBuf

			[ProtoBuf.ProtoMember(1)]
			private readonly string functionName;
			[ProtoBuf.ProtoMember(2)]
			private readonly AssignerRegularity functionRegularity;
			[ProtoBuf.ProtoMember(3)]
			private readonly int functionRegular;
			[ProtoBuf.ProtoMember(4)]
			private readonly int functionIndex;
			[ProtoBuf.ProtoMember(5)]
			private readonly AssignerFunctionLocation functionLocation;

			[ProtoBuf.ProtoMember(6)]
			private readonly string displayName;

			[ProtoBuf.ProtoMember(7)]
			private readonly FunctionDestinationOption option;

			[ProtoBuf.ProtoMember(8)]
			private readonly bool ignoreRegular;

			public FunctionEventDestinationHostMemento(int eventRoutingId, int parentRoutingId, NetworkFunctionId function, string name, FunctionDestinationOption destinationOption, bool ignoreRegulars) : base(eventRoutingId, parentRoutingId)
			{
				// A null function is stored as a null name with None and zero parts, and
				// FunctionId returns null whenever the name is null, so a null id survives the
				// round trip.
				functionName = function == null ? null : function.Name;
				functionRegularity = function == null ? AssignerRegularity.None : function.Regularity;
				functionRegular = function == null ? 0 : function.Regular;
				functionIndex = function == null ? 0 : function.Index;
				functionLocation = function == null ? AssignerFunctionLocation.None : function.Location;
				displayName = name;
				option = destinationOption;
				ignoreRegular = ignoreRegulars;
			}

			public NetworkFunctionId FunctionId
			{
				get
				{
					// A new NetworkFunctionId is built on each read from the stored parts.
					return (functionName == null) ? null : new NetworkFunctionId(functionName, functionRegularity, functionRegular, functionIndex, functionLocation);
				}
			}

			public string DisplayName
			{
				get
				{
					return displayName;
				}
			}

			public FunctionDestinationOption Option
			{
				get
				{
					return option;
				}
			}

			public bool IgnoreRegular
			{
				get
				{
					return ignoreRegular;
				}
			}
		}
	}

}
