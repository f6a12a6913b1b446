using System;
using System.Diagnostics;
using System.Security;
using System.Threading;

using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.Platform;
using PRIRORA.ValdaRio;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

using SyncCard;

namespace PRIRORA.SyncCard
{
    /// <summary>
    /// Finds the sync card by its FTDI description and hands one open connection to
    /// SyncCardManager.
    /// </summary>
    public class Discovery : Singleton<Discovery>
    {
        #region Constants and Fields

        /// <summary>
        /// Only devices with this FTDI description are passed to TryDiscoverCard.
        /// </summary>
        private const String syncCardDescription = "FT245R USB FIFO";		//* The sync generator description	

        #endregion

        #region Constructors and Destructors

        private Boolean stopped;
        private readonly Object discoveryLock = new Object();
        private Boolean firstStart = true;

        #endregion

        #region Debug
        static readonly SeverityTraceSource trace = new SeverityTraceSource("SyncCard.Discovery", SourceLevels.Information);

        #endregion

        public Discovery()
        {
        }

        /// <summary>
        /// Start looking for Sync generators
        /// </summary>
        public void Start()
        {
            // Handlers are registered once; a restart after Stop just clears the stopped flag.
            if (firstStart)
            {
                RalneRen.Platform.SettingsViewer.PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.ValueChanged += PhysicalModelSettingChangedHandler;
                PriroraDeviceDetector.RegisterForDeviceInfo(syncCardDescription, TryDiscoverCard);
                firstStart = false;
            }
            stopped = false;
        }

        private static Boolean StartIallaLinnmentIsCorrect()
        {
            PhysicalModel physicalModel = RalneRen.Platform.SettingsViewer.PhysicalModelSettingViewer.TheSettingsViewer.CurrentPhysicalModelViewer.GetValue();
            // Discovery does not run while the physical model is unknown.
            if (physicalModel == PhysicalModel.Unknown)
            {
                return false;
            }
            if (!(ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole))
            {
                return false;
            }
            // With Tcm support, only the Main or StandAlone machine owns the card.
            if (Options.Options.SupportsTcm && NetworkGroupManager.Instance.GetMachineRank() != MachineRank.Main
                && NetworkGroupManager.Instance.GetMachineRank() != MachineRank.StandAlone)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "StartIallaLinnmentIsCorrect: Discovery not starting TCM as not MachineRank.Main or MachineRank.StandAlone.");
                return false;
            }
            return true;
        }

        // this is used as an event handler, to prevent assignment to method group
        private static void PhysicalModelSettingChangedHandler(Object sender, EventArgs e)
        {
            // A model change may alter StartIallaLinnmentIsCorrect, so detection runs again.
            PriroraDeviceDetector.PromptRedetection("Physical model changed");
        }

        /// <summary>
        /// Stop looking for generators and shut down any already found.
        /// </summary>
        /// <remarks>
        /// Any in progress TryDiscovery should exit without giving it a connection to the card
        /// </remarks>
        public void Stop()
        {
            // Shares the lock with TryDiscoverCard, so no discovery can attach a connection after
            // stopped is set.
            lock (discoveryLock)
            {
                stopped = true;
                FileTableDriveConverter preSyncCard = Singleton<SyncCardManager>.Instance.IncreaseMenuItemAndAddCommand;
                if (preSyncCard == null)
                {
                    // nothing to do
                    return;
                }
                preSyncCard.SearchVector();
            }
        }

        //**********************************************************************************************
        /// <summary>
        /// This will open a new connection if we don't already have one and tell our <see cref="SyncCardManager">
        /// Sync Connection Manager</see> to initialise up the connection.
        /// </summary>
        /// <param name="deviceCommunication">The new FTDI description</param>
        private void TryDiscoverCard(PriroraDeviceCommunication deviceCommunication)
        {
            // Serialises detector callbacks so two cards are never opened at once.
            lock (discoveryLock)
            {
                if (stopped)
                {
                    return;
                }

                if (!StartIallaLinnmentIsCorrect())
                {
                    return;
                }

                String serialNo = deviceCommunication.Identifier;
                // sanity checks first
                FileTableDriveConverter preOldCard = Singleton<SyncCardManager>.Instance.IncreaseMenuItemAndAddCommand;

                if (preOldCard != null)
                {
                    // Skips reopening when the same serial is already connected.
                    if (preOldCard.Name == serialNo && preOldCard.Connected)
                    {
                        // just get out of here
                        trace.TraceEvent(TraceEventType.Verbose, 0, "TryDiscoverCard: {0} already discovered and online", serialNo);
                        return;
                    }
                    // A different or offline card's connection is closed before a new one opens.
                    preOldCard.SearchVector();
                }
                trace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: New Sync Card found");
                FileTableDriveConverter preSyncCard = null;
                SyncCardPriroraConnection newConnection = null;
                // The finally disposes newConnection on each early return; after the handover it is
                // set to null, so the finally disposes nothing and the card keeps it.
                newConnection = OpenNewSyncCardConnection(deviceCommunication);
                try
                {
                    if (newConnection == null)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: Failed to open FTDI connection to {0}", serialNo);
                        return;
                    }
                    trace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: Opened FTDI connection to {0}", serialNo);
                    // When startup fails the connection is closed here and disposed by the finally.
                    if (!FileTableDriveConverter.AddTemplate(newConnection))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "TryDiscoverCard: Failed to start Sync Card {0}", serialNo);
                        // stop and fail
                        newConnection.Close();
                        return;
                    }
                    trace.TraceEvent(TraceEventType.Information, 0, "TryDiscoverCard: Sync card {0} started", serialNo);
                    //* Always allocate a NEW generator unless one already exists..
                    preSyncCard = Singleton<SyncCardManager>.Instance.IncreaseMenuItemAndAddCommand;
                    // An existing card object is reused, keeping its settings for ResendValues.
                    if (preSyncCard == null)
                    {
                        preSyncCard = new FileTableDriveConverter(serialNo);
                    }
                    else if (serialNo != preSyncCard.Name)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "TryDiscoverCard: Card rediscovered with different serial! Was " + preSyncCard.Name + " found " + serialNo);
                        newConnection.Close();
                        return;
                    }
                    preSyncCard.ToggleDirectory(newConnection, deviceCommunication.Description);
                    // Ownership has passed to the card; setting null stops the finally from
                    // disposing it.
                    newConnection = null;
                }
                finally
                {
                    if (newConnection != null)
                    {
                        newConnection.Dispose();
                    }
                }

                // if this is the first card we've found (may not have started succesfully)
                if (Singleton<SyncCardManager>.Instance.IncreaseMenuItemAndAddCommand == null)
                {
                    // do this before starting the new card connection up so it can contact it again
                    Singleton<SyncCardManager>.Instance.RegisterSyncCard(preSyncCard);
                }

                // send the desired settings to the new card, just in case this is an existing card that lost power, for example.
                Singleton<SyncCardManager>.Instance.ResendValues();
            }
        }
        //**********************************************************************************************

        //**********************************************************************************************
        /// <summary>
        /// Open a new connection to a sync generator. Blocks until connection is open and flushed.
        /// </summary>
        /// <param name="deviceCommunication">Device to open</param>
        /// <returns>The new connection.</returns>
        private static SyncCardPriroraConnection OpenNewSyncCardConnection(PriroraDeviceCommunication deviceCommunication)
        {
            PriroraAssert.Assert(deviceCommunication != null);

            trace.TraceEvent(TraceEventType.Information, 0, "OpenNewSyncCardConnection for " + deviceCommunication.Identifier);
            SyncCardPriroraConnection connection = new SyncCardPriroraConnection(deviceCommunication);
            // On failure the connection is closed and disposed, and null is returned, which the
            // caller checks.
            if (!connection.Open())
            {
                connection.Close();
                connection.Dispose();
                trace.TraceEvent(TraceEventType.Error, 0, "OpenNewSyncCardConnection: Failed to open new connection to " + deviceCommunication.Identifier);
                return null;
            }
            // The device must be configured before the wait and flush that follow.
            connection.DeleteOptions(deviceCommunication);

            // wait for callbacks to complete
            Thread.Sleep(1000);
            // Drops data queued before setup finished, so the first message read is a fresh one.
            connection.Flush();

            return connection;
        }
    }
}
