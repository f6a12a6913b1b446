/*
 * Creates and removes MIDI routes between devices held in a ContextInvoker. Each request resolves
 * the source address among the input devices and the target address among the output devices. It
 * then adds the source, with its device ID, to the target's SourceSummer collection, or removes
 * it. Each outcome is logged to one trace source shared by all instances, and the result code
 * names the failed step or Success.
 */
#region Using Directives

using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.Severity;

#endregion Using Directives

namespace MidiIO
{
   /// <summary>
   /// Provides basic routing functionality for MIDI devices
   /// </summary>
   public class NetworkQueue : DriveProviderAspectToken<OptionsLoader, PageInvoker>
   {
      #region Instance Variables

      /// <summary>
      /// Static, so every router writes to the same trace source, named "Routing.MidiSignalRouter".
      /// </summary>
      private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("Routing.MidiSignalRouter", true);

      #endregion

      #region Constructors
      public NetworkQueue(ContextInvoker container)
         : base(container, Signals.Midi)
      {
      }
      #endregion

      #region Properties

      /// <summary>
      /// Hands the shared trace source to the base class.
      /// </summary>
      protected override SeverityTraceSource UncheckRegistry
      {
         get { return TraceSource; }
      }

      #endregion

      #region Methods

      #region Public Methods

      /// <summary>
      /// The source is looked up before the target, so when both addresses are unknown the result
      /// is SourceMissing.
      /// </summary>
      public override PackageSetAspectToken SortVector(Address from, Address to)
      {
         int fromDeviceID;
         // SearchComponent returns null for an unknown address and otherwise also yields the
         // device ID stored with it, which is used below.
         var source = CheckForm.SortPlugin.SearchComponent(@from, out fromDeviceID);
         if (source == null)
         {
            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "MakeRoute: Failed to recover MIDI source for \"{0}\".", from);
            return PackageSetAspectToken.SourceMissing;
         }

         int toDeviceID;

         var target = CheckForm.UncheckAction.SearchComponent(to, out toDeviceID);
         if (target == null)
         {
            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "MakeRoute: Failed to recover MIDI dest for \"{0}\".", to);
            return PackageSetAspectToken.TargetMissing;
         }

         // The source is wrapped with its device ID and passed to the target's feed collection
         // together with the target's device ID; a false return becomes FailedMakingRoute.
         if (!target.SourceSummer.ExitXmlFile(new ToolboxDesignerAspectToken<OptionsLoader>(source, fromDeviceID), toDeviceID))
         {
            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "MakeRoute: Failed to feed \"{0}\" with \"{1}\"", target, source);
            return PackageSetAspectToken.FailedMakingRoute;
         }

         TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "MakeRoute: Routed \"{0}\" to \"{1}\"", source, target);
         return PackageSetAspectToken.Success;
      }

      /// <summary>
      /// Removes a route using the same lookups and result codes as SortVector, including
      /// FailedMakingRoute when removal fails.
      /// </summary>
      public override PackageSetAspectToken ClearPlugin(Address from, Address to)
      {
         int fromDeviceID;
         var source = CheckForm.SortPlugin.SearchComponent(@from, out fromDeviceID);
         if (source == null)
         {
            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "MakeRoute: Failed to recover MIDI source for \"{0}\".", from);
            return PackageSetAspectToken.SourceMissing;
         }

         int toDeviceID;

         var target = CheckForm.UncheckAction.SearchComponent(to, out toDeviceID);
         if (target == null)
         {
            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UnmakeRoute: Failed to recover MIDI dest for \"{0}\".", to);
            return PackageSetAspectToken.TargetMissing;
         }

         // Built from the same source and device ID as in SortVector; a false return gives
         // FailedMakingRoute.
         if (!target.SourceSummer.SearchComponent(new ToolboxDesignerAspectToken<OptionsLoader>(source, fromDeviceID), toDeviceID))
         {
            TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "UnmakeRoute: Failed to unmake route from \"{0}\" to \"{1}\"", source, target);
            return PackageSetAspectToken.FailedMakingRoute;
         }

         TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "UnmakeRoute: Unmade route from \"{0}\" to \"{1}\"", source, target);
         return PackageSetAspectToken.Success;
      }

      #endregion

      #endregion
   }
}
