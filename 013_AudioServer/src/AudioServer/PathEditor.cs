/*
 * Bridges one GPI input and one GPO output to an assigner function through a GPIO logic block slot
 * that belongs to each instance. The constructor takes the next slot number, registers a trigger
 * range for that slot with one source and one destination, and creates an event control.
 * MakeRoutes then routes a chosen regular's GPI into the block and the block's output back out,
 * and AssignFunction binds the control to a function. Edges on the input become switch On and Off
 * sends, and the LED state shown by the assigned function drives GPO 1. RemoveAssignmentAndRoutes
 * undoes the assignment, the output and the routes.
 */
using System.Linq;
using System.Diagnostics;
using PRIRORA.ConsoleIO;
using PRIRORA.GpiIO;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;

namespace AudioServer
{
   internal class PathEditor
   {
      /// <summary>
      /// Shared by all instances and pre-incremented in the constructor, so the first instance gets
      /// slot 1, the second slot 2, and so on.
      /// </summary>
      private static ushort slotCounter;
      private readonly GpiSignalDest gpiInput;
      private readonly GpiSelriFen gpoOutput;
      private readonly EventAssignerControl eventControl;
      private ushort slot;

      #region Constructor

      public PathEditor()
      {
         Slot = ++slotCounter;

         // Create the Gpio input (ie. dest) and output
         gpiInput = new GpiSignalDest(1, 1);
         // The handler is subscribed before the range is registered, so activity is handled as
         // soon as the destination is reachable.
         gpiInput.DetectedActivity += OnGpiActivity;
         gpoOutput = new GpiSelriFen(1, 1);

         // Register Gpio input/output with local trigger io registry
         LocalTriggerIORegistry.Instance.RegisterRange(
            new TriggerSlotIORange(SubHostID.GpioLogicBlock, Slot)
            {
               Sources = new[] { gpoOutput },
               Dests = new[] { gpiInput }
            });

         eventControl = new EventAssignerControl("GpioLogicBlock", AssignerRegularity.PerConsole, slotCounter, 0);
         eventControl.DisplayChanged += OnDisplayChanged;
      }

      #endregion

      private static readonly SeverityTraceSource trace = new SeverityTraceSource("GpioLogicBlock");

      #region Forwarding input to ouput

      /// <summary>
      /// Display values from the assigned function are mirrored onto GPO 1. An LED status of Off
      /// gives Off, and any other LED status gives On. Values that are not LED values are ignored.
      /// </summary>
      private void OnDisplayChanged(object sender, ValueEventArgs e)
      {
         LedValueEventArgs changed = e as LedValueEventArgs;

         if (changed != null)
         {
            gpoOutput.GenerateOutput(new GpoCollection(
                  new System.Collections.Generic.List<Gpo>()
                  {
                     new Gpo(1, changed.LedStatus == LedStatus.Off ? Gpo.State.Off : Gpo.State.On)
                  }));
         }
      }

      #endregion

      #region RouteMaking

      public ushort Slot
      {
         get => slot;
         private set => slot = value;
      }

      /// <summary>
      /// The direct cast requires the arguments to be InputDataEventArgs. A payload that is not a
      /// GpiCollection, or an empty list, is ignored. Only the first GPI is examined.
      /// </summary>
      private void OnGpiActivity(object sender, GpiInputEventArgs e)
      {
         GpiCollection pressed = ((InputDataEventArgs)e).Data as GpiCollection;

         if (pressed != null)
         {
            Gpi gpi = pressed.GpiList.FirstOrDefault();
            if (gpi != null)
            {
               // Only edges are forwarded: a rising edge sends switch On and a falling edge sends
               // Off. Any other GPI state sends nothing.
               if (gpi.Status == Gpi.State.RisingEdge)
               {
                  eventControl.Send(SwitchValueEventArgs.On);
               }
               else if (gpi.Status == Gpi.State.FallingEdge)
               {
                  eventControl.Send(SwitchValueEventArgs.Off);
               }
            }
         }
      }

      /// <summary>
      /// This is the block's destination at this slot in the GpioLogicBlock sub-host.
      /// GetOutputAddress builds the same address with the source style.
      /// </summary>
      public Address GetInputAddress()
      {
         SubHost snippetsSubHost = SubHostLookup.Instance.GetSubHost(SubHostID.GpioLogicBlock);
         return new Address(snippetsSubHost.Address.HostID, snippetsSubHost.Address.SubHost, Slot, RoutingAssignerArgs.IoStyle.Destination, 1, 1);
      }

      public Address GetOutputAddress()
      {
         SubHost snippetsSubHost = SubHostLookup.Instance.GetSubHost(SubHostID.GpioLogicBlock);
         return new Address(snippetsSubHost.Address.HostID, snippetsSubHost.Address.SubHost, Slot, RoutingAssignerArgs.IoStyle.Source, 1, 1);
      }

      /// <summary>
      /// Make routes from regular to gpio prog and back again
      /// </summary>
      public void MakeRoutes(ushort regular)
      {
         // Both routes use the Gpi sub-host and the regular as the last address part. For regular
         // 5, the GPI source at slot 1, index 5, is routed into this block's input, and this
         // block's output is routed to the GPI destination at slot 2, index 5.
         SubHost regularsSubHost = SubHostLookup.Instance.GetSubHost(SubHostID.Gpi);
         Address regieBlockdataInputAddress = new Address(regularsSubHost.Address.HostID, regularsSubHost.Address.SubHost, 1,
            RoutingAssignerArgs.IoStyle.Source, 1, regular);
         trace.TraceEvent(TraceEventType.Information, 0,
            "Making input route for regular {0} it's {1} to {2}", regular, regieBlockdataInputAddress, GetInputAddress());
         var logicInputRoutes = Router.Instance.RoutingServer.MakeRoutes(
               new AddressedRoutesSpecifier(regieBlockdataInputAddress, GetInputAddress()) { Behaviour = RoutingBehaviour.DefaultBehaviour });
         // The results are enumerated only when Information tracing is enabled, so they are not
         // walked otherwise.
         if (trace.Switch.ShouldTrace(TraceEventType.Information))
         {
            foreach (Result result in logicInputRoutes)
            {
               trace.TraceEvent(TraceEventType.Information, 0, "{0}", result);
            }
         }

         Address regieBlockdataOutputAddress = new Address(regularsSubHost.Address.HostID, regularsSubHost.Address.SubHost, 2,
            RoutingAssignerArgs.IoStyle.Destination, 1, regular);
         trace.TraceEvent(TraceEventType.Information, 0,
            "Making output route for regular {0} it's {1} to {2}", regular, GetOutputAddress(), regieBlockdataOutputAddress);
         var logicOutputRoutes = Router.Instance.RoutingServer.MakeRoutes(
               new AddressedRoutesSpecifier(GetOutputAddress(), regieBlockdataOutputAddress) { Behaviour = RoutingBehaviour.DefaultBehaviour });
         if (trace.Switch.ShouldTrace(TraceEventType.Information))
         {
            foreach (Result result in logicOutputRoutes)
            {
               trace.TraceEvent(TraceEventType.Information, 0, "{0}", result);
            }
         }
      }

      /// <summary>
      /// Once bound, switch values sent from OnGpiActivity reach this function, and its display
      /// updates come back through OnDisplayChanged.
      /// </summary>
      public void AssignFunction(FunctionId functionId)
      {
         Assigner.TheAssigner.AssignById(eventControl, functionId);
      }

      public void RemoveAssignmentAndRoutes()
      {
         // The control is first reassigned to NoFunction. The GPO is then forced Off, and finally
         // every route touching the block's input and output addresses is removed.
         Assigner.TheAssigner.Assign(eventControl, Assigner.TheAssigner.NoFunction);

         // Disable Gpio input & output
         gpoOutput.GenerateOutput(
            new GpoCollection(
               new System.Collections.Generic.List<Gpo>()
               {
                  new Gpo(1, Gpo.State.Off)
               }));

         Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(GetInputAddress(), RoutingAssignerArgs.IoStyle.None, "RemoveAssignmentAndRoutes");
         Router.Instance.RoutingServer.UnmakeAllRoutesWithinDomain(GetOutputAddress(), RoutingAssignerArgs.IoStyle.None, "RemoveAssignmentAndRoutes");
      }
      #endregion
   }
}
