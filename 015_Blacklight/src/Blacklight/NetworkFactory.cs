namespace Blacklight {
   using PRIRORA.BulkIO;
   using PRIRORA.Blacklight;
   using PRIRORA.NetworkTypes;
   using PRIRORA.NetworkTypes.IODevice;
   using PRIRORA.Severity;
   using System.Diagnostics;
   using System.Linq;
   using PRIRORA.UtilsLib;

   /// <summary>
   /// Applies TDM slot configurations to MADI ports.
   /// </summary>
   internal class NetworkFactory : DisposableObject {
      /// <summary> The Blacklight environment. </summary>
      readonly IBlacklightEnvironment  blacklightEnvironment;

      /// <summary> The trace events. </summary>
      readonly SeverityTraceSource traceSource;

      /// <summary> The MADI-over-Blacklight driver. </summary>
      readonly MadiOnBlacklightDriver madiOnBlacklightDriver;

      /// <summary> The port mode provider. </summary>
      readonly IProvidesBlacklightPortMode portModeProvider;

      /// <summary> Initializes a new instance of the NetworkFactory class. </summary>
      /// <param name="blacklightEnvironment">Blacklight environment.</param>
      /// <param name="portDrivers"> The port drivers. </param>
      /// <param name="connector"> The connector. </param>
      /// <param name="traceEvents"> The trace events. </param>
      public NetworkFactory(IBlacklightEnvironment blacklightEnvironment, MadiOnBlacklightDriver portDrivers, IProvidesBlacklightPortMode connector, SeverityTraceSource traceEvents) {
         this.blacklightEnvironment   = blacklightEnvironment;
         madiOnBlacklightDriver = portDrivers;
         portModeProvider     = connector;
         traceSource  = traceEvents;
      }

      /// <summary> Activates MADI ports for the given device type: at 48k, bridge device types use only the first four ports. </summary>
      /// <param name="blacklightDeviceType"> Device type for which to apply TDM config. </param>
      internal void FormatNetworkAndReplaceDomain(BlacklightDeviceType blacklightDeviceType) {
         // At 48k with a bridge device type, only ports with host index below 4 stay active; all
         // others are active.
         var noMappingRequired = blacklightEnvironment.SampleRateStatus.SampleRate == SampleRate._48k && blacklightDeviceType.IsBridgeDeviceType();
         foreach (var madiPortDriver in madiOnBlacklightDriver.PrimaryMadiPortDrivers) {
            madiPortDriver.IsActive = !noMappingRequired || madiPortDriver.IndexOnHost < 4;
         }
      }

      /// <summary> Executes the configuration for port driver operation.. </summary>
      /// <param name="portDriverIndex"> Index of the port driver. </param>
      internal void ExitDialogAndReplaceDomain(int portDriverIndex) {
         // A null configuration means nothing to apply, and the using block accepts null without
         // disposing.
         using (var tdmChannelsConfiguration = ApplyTdmScheme().AttachComponent(portDriverIndex, blacklightEnvironment.SampleRateStatus)) {
            if (tdmChannelsConfiguration == null) {
               return;
            }
            traceSource.TraceEvent(TraceEventType.Information, 0, "RefreshTdmChannelConnectionStates {0}: applying {1}.", this, tdmChannelsConfiguration);
            // Only connectors of primary MADI port drivers are configured, in the order the driver
            // lists them.
            tdmChannelsConfiguration.ClearProjectAndReplaceDomain(madiOnBlacklightDriver.PrimaryMadiPortDrivers.Select(p => p.MadiConnector));
         }
      }
      
      /// <summary> Obtain TDM slot assignment procedure currently in use. </summary>
      /// <returns> Configuration object. </returns>
      private TdmScheme ApplyTdmScheme() {
        // The scheme is chosen once and then set on every primary port's connector before
        // configuration is built.
        var schemeSetter = new TdmSchemeSetter { tdmSlotConfiguration = SelectTdmScheme() };
        madiOnBlacklightDriver.PrimaryMadiPortDrivers.ForEach(schemeSetter.Apply);
         return schemeSetter.tdmSlotConfiguration;
      }

      /// <summary> Get TDM slot configuration used on MADI ports. </summary>
      /// <returns> Configuration object. </returns>
      /// <seealso cref="Options.Options.SupportsBridgeDevices"/>
      /// <seealso cref="Options.Options.CanLockToMadiOverBlacklight"/>
      private TdmScheme SelectTdmScheme() {
         // Bridge mode takes priority over the lock option whenever bridge devices are supported.
         if (Options.Options.SupportsBridgeDevices && portModeProvider.BlacklightPortMode.IsBridgeMode()) {
            return TdmScheme.TdmA;
         }
         // Outside bridge mode, the default scheme is used only when locking to MADI over
         // Blacklight is allowed.
         return Options.Options.CanLockToMadiOverBlacklight ? TdmScheme.Default : TdmScheme.TdmA;
      }

      /// <summary> Sets a TDM slot configuration to current ports. </summary>
      private sealed class TdmSchemeSetter {
         /// <summary> The tdm slot configuration. </summary>
        public TdmScheme tdmSlotConfiguration;

        /// <summary> Replaces TDM configuration for current port. </summary>
        /// <param name="portDriver"> Port driver object on which to apply configuration. </param>
        internal void Apply(PrimaryMadiPortDriver portDriver) {
          portDriver.MadiConnector.SetTdmScheme(tdmSlotConfiguration);
        }
      }
   }
}
