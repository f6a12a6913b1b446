namespace Blacklight {
   using System.Collections.Generic;
   using System.ComponentModel.Composition;
   using PRIRORA.Blacklight;
   using PRIRORA.IODevice;
   using PRIRORA.SolraLor.Connections;
   using PRIRORA.UtilsLib;
   using PRIRORA.DspIO;
   using PRIRORA.RoutingEngine.IO;

   /// <summary> Blacklight port IO device.  </summary>
   [PartCreationPolicy(CreationPolicy.Shared)]
   [Export]
   internal sealed class StreamInvoker {
      /// <summary> Represents the factory for blacklight connections. </summary>
      private readonly LocalHostBlacklightConnectionFactory connectionFactory;

      /// <summary> The blacklight environment. </summary>
      private readonly IBlacklightEnvironment blacklightEnvironment;

      /// <summary> Initializes a new instance of the Blacklight.StreamInvoker class. </summary>
      /// <param name="connectionManager"> The connection manager. </param>
      /// <param name="blacklightEnvironment">Blacklight environment.</param>
      [ImportingConstructor]
      private StreamInvoker(LocalHostBlacklightConnectionFactory connectionManager, IBlacklightEnvironment blacklightEnvironment) {
         connectionFactory = connectionManager;
         this.blacklightEnvironment = blacklightEnvironment;
      }

      /// <summary> Attach I/O. </summary>
      /// <param name="blacklightPortDrivers"> All the port drivers. </param>
      public void ConnectToolbox(IEnumerable<PrimaryBlacklightPortDriver> blacklightPortDrivers) {
         PriroraAssert.Assert(blacklightPortDrivers != null);
         // Every element must be non-null, checked before any registration starts so a partial run
         // is avoided.
         PriroraAssert.Assert(PriroraAssert.ForAll(blacklightPortDrivers, b => b != null));

         foreach (var blacklightPortDriver in blacklightPortDrivers) {
            RegisterSlotAssignments(blacklightPortDriver);
         }
      }

      /// <summary> Registers BL-port slot assignments. </summary>
      /// <param name="blacklightPortDriver"> PrimaryBlacklightPortDriver object. </param>
      private void RegisterSlotAssignments(PrimaryBlacklightPortDriver blacklightPortDriver) {
         PriroraAssert.Assert(blacklightPortDriver != null);
         var terminal = connectionFactory.GetLocalBlacklightTerminal(blacklightPortDriver);
         // The assigner set is disposed once both registrations finish; its properties are read
         // inside this scope.
         using (var slotAssigners = new ToolbarLayout(blacklightPortDriver, blacklightEnvironment)) {
            // Sources are registered before destinations, both against the same local terminal of
            // this port.
            DspAudioSlotAssignmentRegistry.Sources.RegisterIncrementalAssignmentsAtTerminal(terminal, slotAssigners.SearchAspectAndReplaceDomain);
            DspAudioSlotAssignmentRegistry.Dests.RegisterIncrementalAssignmentsAtTerminal(terminal, slotAssigners.UncheckActivatorAndReplaceDomain);
         }
      }
   }
}
