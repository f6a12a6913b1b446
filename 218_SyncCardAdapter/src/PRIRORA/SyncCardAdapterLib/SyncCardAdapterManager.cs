using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.MidiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Platform.Composition;
using Options;

namespace PRIRORA.SyncCardAdapterLib
{
    /// <summary>
    /// Manages the SyncCardAdapter instances.
    /// On the Network there are multiple Surfaces, so we need one SyncCardAdapter instance per card per Surface.
    /// </summary>
    public class SyncCardAdapterManager : Singleton<SyncCardAdapterManager>
    {
        private static readonly SeverityTraceSource Logger = new SeverityTraceSource("SyncCardAdapterManager");

        /// <summary>
        /// The IEnvironment, when it becomes available.
        /// </summary>
        private IEnvironment environment;

        /// <summary>
        /// 'Cache' of the SyncCardAdapter instances we create, one per Surface, keyed by surface ID.
        /// </summary>
        private readonly Dictionary<SurfaceId, SyncCardAdapter> syncCardAdapters = new Dictionary<SurfaceId, SyncCardAdapter>();

        /// <summary>
        /// The SubHostID of the MIDI sub-host.
        /// </summary>
        private static readonly SubHostID MidiSubHostId = Options.Options.IsBroadcastFamily ? SubHostID.ExternalMidi : SubHostID.Midi;

        /// <summary>
        /// The SubHostID of the GPI/O sub-host.
        /// </summary>
        private static readonly SubHostID GpiSubHostId = Options.Options.IsBroadcastFamily ? SubHostID.ExternalGpi : SubHostID.Gpi;

        /// <summary>
        /// Constructor
        /// </summary>
        public SyncCardAdapterManager()
        {
            // The lock is taken even in the constructor so that every change to the dictionary
            // goes through the same lock.
            lock (syncCardAdapters)
            {
                // create a basic SyncCardAdapter for the Stage
                var syncCardAdapter = new SyncCardAdapter(new SurfaceId(ConnectivityMode.MainSurface, 1), GpiSubHostId, MidiSubHostId);
                // The local stage adapter always exists, so a card reported for that surface
                // always finds an adapter.
                syncCardAdapters.Add(syncCardAdapter.SurfaceId, syncCardAdapter);
            }

            // Registering the command tree here means the Show command exists exactly once,
            // because the manager is a singleton.
            RegisterCmdTree();
        }

        /// <summary>
        /// Given a Surface ID, find the SyncCardAdapter for the sync card on that Surface,
        /// and tell it about the sync card (e.g. register ourselves as an event handler for the card).
        /// </summary>
        /// <param name="surfaceId">the surface ID</param>
        /// <param name="syncCard">the sync card instance</param>
        public void FindAdapterAndRegisterCard(SurfaceId surfaceId, ISyncCard syncCard)
        {
            lock (syncCardAdapters)
            {
                SyncCardAdapter syncCardAdapter;
                // A card reported for a surface with no adapter is only logged and is not
                // registered anywhere.
                if (syncCardAdapters.TryGetValue(surfaceId, out syncCardAdapter))
                    syncCardAdapter.RegisterCard(syncCard);
                else
                    Logger.TraceEvent(TraceEventType.Error, 0, "FindProxyAndRegisterCard: No card for Surface with ID {0}", surfaceId);
            }
        }

        /// <summary>
        /// Clear all GPO on all syncCardAdapters
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        public void ClearAllGpos(object sender, EventArgs args)
        {
            // The adapters are copied under the lock and reset outside it, so a slow GPO reset
            // never holds the dictionary lock.
            List<SyncCardAdapter> adapters;
            lock (syncCardAdapters)
            {
                adapters = syncCardAdapters.Values.ToList();
            }
            foreach (var adapter in adapters)
                adapter.ResetAllGpiOutputs();
        }

        /// <summary>
        /// Inform all SyncCardAdapters of the IEnvironment.
        /// </summary>
        /// <param name="environment">The environment.</param>
        /// <remarks>Register all device IOs with the DeviceRouter.</remarks>
        public void InstallEnvironmentAndTryRegisterAllIO(IEnvironment environment)
        {
            // The environment is stored before the adapters are told about it, so that
            // ConfigureAllSyncCardIO stops returning early from this point on.
            this.environment = environment;

            // This value is passed to each adapter as its forceRegistration flag.
            bool supportsTcm = !Options.Options.SupportsTcm;

            lock (syncCardAdapters)
            {
                // Force registration of devices with IODE, if there is no card connected
                foreach (var kvp in syncCardAdapters)
                    kvp.Value.InstallEnvironmentAndTryRegisterRoutableIO(this.environment, supportsTcm);
            }
        }

        // called after the pre-registered GPIO are registered with SolraLor.
        /// <summary>
        /// Handles the GpioPreRegisteredToSolraLor event.
        /// Force registration of the pre-registered GPIO with any adapters that will conflict.
        /// </summary>
        /// <param name="preRegisterdGpioNumbers">An enumeratation of the GPIO numbers that were pre-registered with SolraLor.</param>
        public void HandleGpioPreRegisteredToSolraLor(IEnumerable<short> preRegisterdGpioNumbers)
        {
            // A null sequence would fail inside the Where filter below.
            PriroraAssert.Assert(preRegisterdGpioNumbers != null);

            lock (syncCardAdapters)
            {
                // Only adapters whose surface connection index appears among the pre-registered
                // GPIO numbers are forced. An empty sequence forces none.
                foreach (var kvp in syncCardAdapters
                    .Where(kvp => preRegisterdGpioNumbers.Contains(kvp.Key.ConnectionIndex)))
                {
                    kvp.Value.ForceRegistrationOfRoutableIO();
                }
            }
        }

        /// <summary>
        /// Inform all SyncCardAdapters that the IOs connected to the card are online/offline.
        /// </summary>
        /// <param name="syncCardAvailable"></param>
        public void ConfigureAllSyncCardIO(bool syncCardAvailable)
        {
            // Calls made before an environment is installed are dropped and are not replayed
            // later.
            if (environment == null)
                return;

            lock (syncCardAdapters)
            {
                // Tell the adapters about change in card connection
                foreach (var kvp in syncCardAdapters)
                    kvp.Value.ConfigureSyncCardIO(environment, syncCardAvailable);
            }
        }

        #region Private methods
        /// <summary>
        /// Register a command tree for this instance.
        /// </summary>
        private void RegisterCmdTree()
        {
            // The command group is named after the runtime type, which is "SyncCardAdapterManager"
            // here.
            var cmdGroup = new CmdLevel(GetType().Name, "Manages the Sync Card adapters");

            cmdGroup.AddCmd(new Cmd("Show", "Show information on adapter managers we have created.", CmdShow));

            Interp.Instance.AddCmd(cmdGroup);
        }

        /// <summary>
        /// Show information about this instance.
        /// </summary>
        private void CmdShow()
        {
            Console.WriteLine("Sync Card Adapters:");
            // The lock keeps the dictionary from changing while the console command walks through
            // it.
            lock (syncCardAdapters)
            {
                foreach (var kvp in syncCardAdapters)
                {
                    Console.WriteLine("  Adapter for {0}", kvp.Key);
                    kvp.Value.Show("    ");
                }
            }
        }
        #endregion
    }
}
