/*
 * Each instance is one GPIO logic block on the virtual console. The constructor takes the next
 * slot number from a static counter. It then creates a single-GPI destination and a single-GPO
 * source, registers them as a trigger IO range for that slot, and creates an assigner control. GPI
 * High or Low is sent to the control as switch On or Off, and LED changes from the control drive
 * the GPO level. InitialiseRoutes connects serial-to-RENSAVIA ports to the slot's addresses, and
 * ClearFunction undoes the assignment, resets the GPO and removes the routes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.GpiIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.ConsoleIO;
using PRIRORA.RoutingEngine;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.AssignerLib;


namespace AudioServer
{
	internal class ProjectContext
	{
		/// <summary>
		/// All instances share this one trace source.
		/// </summary>
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("GpioLogicBlock");
				
		#region Private Static Members

		/// <summary>
		/// A counter shared by every instance. It starts at 0, so the first instance gets slot 1
		/// and the second gets slot 2. In the default unchecked context, ushort arithmetic wraps
		/// from 65535 to 0.
		/// </summary>
		private static ushort sourceSlot;
		
		#endregion
		
		#region Private Members
		
		private readonly GpiSignalDest gpiSignalDest;
		private readonly GpiSelriFen gpoSelriFen;
		private readonly EventAssignerControl gpioFunctionControl;
		private ushort slotNumber;
						
		#endregion
		
		#region Ctor
		
		public ProjectContext()
		{
			// Slot must be set before the range and the control are built, because both use it.
			ushort slot = ++sourceSlot;
			Slot = slot;

			gpiSignalDest = new GpiSignalDest(1, 1);
			// The handler is attached before the range is registered, so activity reported after
			// registration reaches it.
			gpiSignalDest.DetectedActivity += GpiSignalDest_ActivityDetected;

			gpoSelriFen = new GpiSelriFen(1, 1);

			TriggerSlotIORange range = new TriggerSlotIORange(SubHostID.VirtualConsole, Slot);
			range.Sources = new[] { gpoSelriFen };
			range.Dests = new[] { gpiSignalDest };

			LocalTriggerIORegistry.Instance.RegisterRange(range);
			// The slot number is passed as the control's regular number, which ties the assigner
			// control to the same slot as the IO range.
			gpioFunctionControl = new EventAssignerControl("GpioLogicBlock", AssignerRegularity.Logic, slot, 0);
			gpioFunctionControl.DisplayChanged += GpioFunctionControl_DisplayLegendsChanged;
		}
		#endregion

		#region Properties
		
		public ushort Slot 
		{ 
			get => slotNumber;
			private set => slotNumber = value;
		} 

		#endregion
		
		#region ValueEventArgs Event Handlers
		
		private void GpioFunctionControl_DisplayLegendsChanged(object sender, ValueEventArgs args)
		{
			var switchValueEventArgs = args as LedValueEventArgs;
			// Display changes that are not LED values are ignored.
			if (switchValueEventArgs != null)
			{
				// The mapping is inverted: LedStatus.On drives GPO 1 Low, and any other status
				// drives it High.
				gpoSelriFen.GenerateOutput(new GpoCollection(new List<Gpo> { new Gpo(1, switchValueEventArgs.LedStatus == LedStatus.On ? Gpo.State.Low : Gpo.State.High) }));
			}
		}
		#endregion
		
		#region Gpi Event Handlers
		
		private void GpiSignalDest_ActivityDetected(object sender, GpiInputEventArgs args)
		{
			// production code assumes a single gpi/gpo land
			GpiCollection gpiCollection = ((InputDataEventArgs)args).Data as GpiCollection;
			// The direct cast above throws if args is not an InputDataEventArgs. Data that is not
			// a GpiCollection is ignored quietly.
			if (gpiCollection != null)
			{
				Gpi gpi = gpiCollection.GpiList.FirstOrDefault();
				if ( gpi != null)
				{
					// High sends On and Low sends Off. Any other state, or an empty GPI list,
					// sends nothing.
					if (gpi.Status == Gpi.State.High)
					{
						gpioFunctionControl.Send(SwitchValueEventArgs.On);
					}
					else if (gpi.Status == Gpi.State.Low)
					{
						gpioFunctionControl.Send(SwitchValueEventArgs.Off);
					}
				}
			}
		}
		
		#endregion

		#region Public Methods

		/// <summary>
		/// The GPI address uses the Physical IO style and the GPO address uses Virtual. Both are on
		/// the virtual console sub-host at this slot, and the sub-host is looked up again on every
		/// call.
		/// </summary>
		public Address GetGpiAddress()
		{
			SubHost subHost = SubHostLookup.Instance.GetSubHost(SubHostID.VirtualConsole);
			return new Address(subHost.Address.HostID, subHost.Address.SubHost, this.Slot, RoutingAssignerArgs.IoStyle.Physical, 1, 1);
		}

		public Address GetGpoAddress()
		{
			SubHost subHost = SubHostLookup.Instance.GetSubHost(SubHostID.VirtualConsole);
			return new Address(subHost.Address.HostID, subHost.Address.SubHost, this.Slot, RoutingAssignerArgs.IoStyle.Virtual, 1, 1);
		}


		// Route input to slot
		public void InitialiseRoutes(ushort regularNum)
		{
			SubHost serialToRensaviaSubHost = SubHostLookup.Instance.GetSubHost(SubHostID.SerialToRENSAVIA);

			// Input comes from virtual port 1 of the serial-to-RENSAVIA sub-host, output goes to
			// physical port 2, both at the given regular number.
			Address io1 = new Address(serialToRensaviaSubHost.Address.HostID, serialToRensaviaSubHost.Address.SubHost,
				1, RoutingAssignerArgs.IoStyle.Virtual, 1, regularNum);
			traceSource.TraceEvent(TraceEventType.Information, 0, "Making input route for regular {0} it's {1} to {2}", regularNum, io1, GetGpiAddress());
			// The route results are only traced, and only when the switch allows Information.
			// Nothing here reacts to them.
			Result[] inputRoutingResults = Router.Instance.RoutingServer.MakeRoutes(
				new AddressedRoutesSpecifier (io1, GetGpiAddress()) 
				{
					Behaviour = RoutingBehaviour.DefaultBehaviour
				});
			// Checking the switch first skips the loop entirely when Information tracing is off.
			if(traceSource.Switch.ShouldTrace(TraceEventType.Information))
			{
				foreach(Result res in inputRoutingResults)
					traceSource.TraceEvent(TraceEventType.Information, 0, "{0}", res);
			}
			
			// The output route runs in the opposite direction, from this slot's GPO address to
			// physical port 2.
			Address io2 = new Address(serialToRensaviaSubHost.Address.HostID, serialToRensaviaSubHost.Address.SubHost,
				2, RoutingAssignerArgs.IoStyle.Physical, 1, regularNum);
			traceSource.TraceEvent(TraceEventType.Information, 0, "Making output route for regular {0} it's {1} to {2}", regularNum, GetGpoAddress(), io2);
			Result[] outputRoutingResults = Router.Instance.RoutingServer.MakeRoutes(
				new AddressedRoutesSpecifier (GetGpoAddress(), io2)
				{
					Behaviour = RoutingBehaviour.DefaultBehaviour
				});
			if(traceSource.Switch.ShouldTrace(TraceEventType.Information))
			{
				foreach(Result res in outputRoutingResults)
					traceSource.TraceEvent(TraceEventType.Information, 0, "{0}", res);
			}
		}

		public void RegisterFunction(FunctionId function)
		{
			Assigner.TheAssigner.AssignById(gpioFunctionControl, function);
		}

		public void ClearFunction()
		{
			// The GPO is forced Low after the function is replaced with NoFunction and before
			// routes are removed. Low is the level the display handler produces for LedStatus.On.
			Assigner.TheAssigner.Assign(gpioFunctionControl, Assigner.TheAssigner.NoFunction);
			gpoSelriFen.GenerateOutput(new GpoCollection(new List<Gpo> { new Gpo(1, Gpo.State.Low) }));
			// Both calls use IoStyle.NotApplicable, so every route within each address's domain is
			// removed, not only the routes InitialiseRoutes made.
			Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(GetGpiAddress(), RoutingAssignerArgs.IoStyle.NotApplicable, "RemoveAssignmentAndRoutes");
			Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(GetGpoAddress(), RoutingAssignerArgs.IoStyle.NotApplicable, "RemoveAssignmentAndRoutes");
		}

		#endregion
	}
}
