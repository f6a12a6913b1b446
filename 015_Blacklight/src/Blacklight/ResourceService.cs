namespace Blacklight {
   using System.ComponentModel.Composition;
   using System.Linq;
   using PRIRORA.Blacklight;
   using PRIRORA.NetworkTypes.Redundancy;
   using PRIRORA.UtilsLib.Platform.Composition;

   /// <summary> Registers Blacklight slot assignments whenever the sample rate changes. </summary>
   [Export(typeof(IServerBootstrapComponent))]
   internal class ResourceService : ServerBootstrapComponent {
      /// <summary> The BLIO. </summary>
      readonly StreamInvoker blacklightIO;

      /// <summary> The port drivers. </summary>
      readonly BlacklightPortDriversManager portDrivers;

      /// <summary> Initializes a new instance of the Blacklight.ResourceService class. </summary>
      /// <param name="blacklightIO"> The BLIO. </param>
      /// <param name="portDrivers"> The port drivers. </param>
      /// <param name="blacklightEnvironment">Blacklight Environment</param>
      [ImportingConstructor]
      public ResourceService(StreamInvoker blacklightIO, BlacklightPortDriversManager portDrivers, IBlacklightEnvironment blacklightEnvironment) {
         this.blacklightIO     = blacklightIO;
         this.portDrivers     = portDrivers;

         // The handler is subscribed here and never removed, so this instance stays alive as long
         // as the sample rate status does.
         blacklightEnvironment.SampleRateStatus.SampleRateChanged += OnSampleRateChanged;
      }

      /// <summary> Registers slot assignments of the primary port drivers. </summary>
      private void RegisterPrimaryPortSlots() {
         // Only primary drivers of primary rank are registered; redundant ones share the primary's
         // assignments.
         var primaryDrivers = portDrivers.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().Where(b => b.DspCoreRedundancyRank == RedundancyRank.Primary);
         blacklightIO.ConnectToolbox(primaryDrivers);
      }

      /// <summary> Handles Sample-rate change events. </summary>
      /// <param name="sender"> Event issuer. </param>
      /// <param name="args"> Event arguments. </param>
      private void OnSampleRateChanged(object sender, PRIRORA.IODevice.SampleRateEventArgs args) {
         // Broadcast-family builds skip registration entirely on sample rate changes.
         if (Options.Options.IsBroadcastFamily) {
            return;
         }
         RegisterPrimaryPortSlots();
      }
   }
}
