using System;
using System.ComponentModel.Composition;
using System.Collections.Generic;
using System.Linq;
using Options;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;

namespace PRIRORA.Blacklight
{
    /// <summary>
    /// Shared creation policy means one manager per container, so every importer sees the same
    /// driver set and redundancy state.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public sealed class BlacklightPortDriversManager : PRIRORA.IODevice.ICanRequestSetRedundancyEnabledState
    {

        /// <summary>
        /// syncRoot serialises redundancy requests, and portDriversLock guards the driver arrays.
        /// The two are never taken together here.
        /// </summary>
        readonly object syncRoot = new object();

        readonly object portDriversLock = new object();

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("BlacklightPortDriversManager");

        #region Events

        /// <summary>
        /// Adds a handler to be called when port drivers are installed or immediately if they already are
        /// </summary>
        /// <param name="handler">The handler to add.</param>
        /// <remarks>The port drivers will never be uninstalled during a server run.</remarks>
        public void AddPortDriversBuiltHandlerOrCall(EventHandler handler)
        {

            // The null check and the subscription happen under the same lock that
            // CreateAllBlacklightPortDrivers holds while it assigns. A handler is therefore either
            // subscribed before the build or called directly, never lost.
            lock (portDriversLock)
            {
                if (AllBlacklightPortDrivers == null)
                {
                    portDriversBuilt += handler;
                    return;
                }
            }
            // Ports ARE available, so can call right now

            handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes the port drivers built handler.
        /// </summary>
        /// <param name="handler">The handler to remove.</param>
        public void RemovePortDriversBuiltHandler(EventHandler handler)
        {
            // Unsubscribing needs no lock, because the event accessors in C# are already
            // thread-safe.
            portDriversBuilt -= handler;
        }

        private event EventHandler portDriversBuilt;

        /// <summary>
        /// Called when [port drivers built].
        /// </summary>
        private void OnPortDriversBuilt()
        {
            portDriversBuilt?.Invoke(this, EventArgs.Empty);
        }
        #endregion


        #region RedundancyEnabledController Members
        private readonly PRIRORA.IODevice.RedundancyEnabledController redundancyEnabledController = new PRIRORA.IODevice.RedundancyEnabledController();


        /// <summary>
        /// Gets the redundancy enabled controller.
        /// </summary>
        /// <value>
        /// The redundancy enabled controller.
        /// </value>
        public PRIRORA.IODevice.RedundancyEnabledController RedundancyEnabledController
        {
            get { return redundancyEnabledController; }
        }

        #endregion

        private readonly BlacklightPortFactory portDriversFactory;
        [ImportingConstructor]
        private BlacklightPortDriversManager(BlacklightPortFactory portDriversFactory)
        {
            this.portDriversFactory = portDriversFactory;
        }


        /// <summary>
        /// Listing of all Blacklight port drivers in the system.
        /// </summary>
        private BlacklightPortDriver[] allPortDrivers;

        private PrimaryBlacklightPortDriver[] mainPrimaryPortDrivers;

        #region IRequestSetRedundancyEnabled Members
        /// <summary>
        /// Gets a value indicating whether this instance is redundancy enabled.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is redundancy enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsRedundancyEnabled
        {
            get;
            private set;
        } = true;

        /// <summary>
        /// Requests the set redundancy enabled.
        /// </summary>
        /// <param name="redundancyEnabled">if set to <c>true</c> [redundancy enabled].</param>
        /// <returns>
        /// True if request was accepted
        /// </returns>
        bool PRIRORA.IODevice.ICanRequestSetRedundancyEnabledState.RequestSetRedundancyEnabled(bool redundancyEnabled)
        {
            trace.TraceInformation("Request set Redundancy Enabled state to: {0}.", redundancyEnabled ? "enabled" : "not enabled");

            lock (syncRoot)
            {
                // The requested value is stored and the drivers are reconfigured even when the
                // hardware apply fails. The request is always reported as accepted.
                IsRedundancyEnabled = redundancyEnabled;

                if (Options.Options.SupportsRedundantBlacklight)
                {
                    // Try to apply the redundancy enabled state to the hardware, returning true if it succeeds
                    if (!TryApplyRedundancyEnabledToHardware())
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "RequestSetRedundancyEnabled: TryApplyRedundancyEnabledToHardware() failed.");
                    }
                }
                else
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "RequestSetRedundancyEnabled: Not attempting to apply RedundancyEnabled to hardware as not supported.");
                }

                // Throws if this is called before CreateAllBlacklightPortDrivers, because the
                // driver array is still null then.
                ConfigurePortDriversRedundancy(redundancyEnabled);

                return true;
            }
        }

        /// <summary>
        /// Configures the redundancy of all port drivers.
        /// </summary>
        /// <param name="redundancyEnabled">if set to <c>true</c> [redundancy enabled].</param>
        private void ConfigurePortDriversRedundancy(bool redundancyEnabled)
        {
            // Enabled maps to the OddEvenAdjacent scheme and disabled maps to Parallel.
            RedundancyScheme scheme = redundancyEnabled ? RedundancyScheme.OddEvenAdjacent : RedundancyScheme.Parallel;
            trace.TraceInformation($"Configure Blacklight ports redundancy | Redundancy enabled: {redundancyEnabled} | Redundancy Scheme: {scheme}.");

            foreach (var q in this.AllBlacklightPortDrivers)
            {
                q.ConfigureRedundancy(redundancyEnabled, scheme);
            }
        }

        /// <summary>
        /// Try to apply redundancy enabled to hardware.
        /// </summary>
        private bool TryApplyRedundancyEnabledToHardware()
        {
            trace.TraceInformation("Try apply redundancy enabled state to hardware...");
            return RedundancyEnabledController.SetIsRedundancyEnabled(IsRedundancyEnabled);
        }
        #endregion

        /// <summary>
        /// Gets the blacklight port drivers.
        /// </summary>
        /// <value>
        /// The blacklight port drivers.
        /// </value>
        public BlacklightPortDriver[] AllBlacklightPortDrivers
        {
            get
            {
                lock (portDriversLock)
                {
                    return allPortDrivers;
                }
            }
        }

        /// <summary>
        /// Gets the primary blacklight port drivers.
        /// </summary>
        /// <value>
        /// The primary blacklight port drivers.
        /// </value>
        public PrimaryBlacklightPortDriver[] AllPrimaryBlacklightPortDrivers
        {
            get
            {
                lock (portDriversLock)
                {
                    // Note: can't change OfType<T>() into Cast<T>() because that specifically excludes null entries that we want to handle null.
                    return this.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().ToArray();
                }
            }
        }


        /// <summary>
        /// Return the main port driver for the specified port in the MainDspCore.
        /// </summary>
        /// <param name="portNumber">The port number.</param>
        /// <returns></returns>
        public PrimaryBlacklightPortDriver GetMainDspPrimaryBlacklightPortDriver(int portNumber)
        {
            // Converts the port number to a zero-based array index. Out-of-range values return
            // null instead of throwing.
            int index = AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBlacklightCard, portNumber);
            lock (portDriversLock)
            {
                // mainPrimaryPortDrivers is null before the build, so this line throws at that
                // point.
                if (index >= 0 && index < mainPrimaryPortDrivers.Length)
                {
                    return mainPrimaryPortDrivers[index];
                }
            }
            return null;
        }

        public void CreateAllBlacklightPortDrivers(Dictionary<int, BlacklightPortNetDomains> blacklightPortNetDomainsByIndex)
        {
            lock (portDriversLock)
            {
                // Create all drivers
                this.allPortDrivers = BuildAllPortDrivers(this.portDriversFactory, blacklightPortNetDomainsByIndex).ToArray();

                this.mainPrimaryPortDrivers = this.AllBlacklightPortDrivers.OfType<PrimaryBlacklightPortDriver>().Where(portDriver => portDriver.DspCoreRedundancyRank == RedundancyRank.Main).ToArray();
            }
            // Handlers are raised outside the lock, so they may read the driver arrays without
            // deadlocking.
            OnPortDriversBuilt();
        }

        #region Helpers
        /// <summary>
        /// Builds all blacklight port drivers for the main DSP and, optionally, for the backup DSP.
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<BlacklightPortDriver> BuildAllPortDrivers(BlacklightPortFactory portDriversFactory, Dictionary<int, BlacklightPortNetDomains> blacklightPortNetDomainsByIndex)
        {
            UtilsLib.PriroraAssert.Assert(portDriversFactory != null, "portDriversFactory != null");
            UtilsLib.PriroraAssert.Assert(blacklightPortNetDomainsByIndex != null, "blacklightPortNetDomainsByIndex != null");

            List<BlacklightPortDriver> portDrivers = new List<BlacklightPortDriver>();


            // Main core drivers always come first, followed by backup core drivers. Within each
            // group the order follows the dictionary enumeration.
            portDrivers.AddRange(blacklightPortNetDomainsByIndex.SelectMany(pair => portDriversFactory.BuildMainDspCoreBlacklightPortDrivers(pair.Key, pair.Value)));

            if (Options.Options.SupportsRedundantDsp)
            {
                portDrivers.AddRange(blacklightPortNetDomainsByIndex.SelectMany(pair => portDriversFactory.BuildBackupDspCoreBlacklightPortDrivers(pair.Key, pair.Value)));
            }

            return portDrivers;
        }
        #endregion
    }
}
