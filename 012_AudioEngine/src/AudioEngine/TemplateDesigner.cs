namespace AudioEngine
{
    #region Initial using block

    using System;

    using PRIRORA.AudioEngineLib;
    using PRIRORA.Blacklight;
    using PRIRORA.NetworkTypes.IODevice;
    using PRIRORA.UtilsLib;

    using System.IO;

    using SeverityTraceSource = PRIRORA.Severity.SeverityTraceSource;

    #endregion Initial using block

    /// <summary>
    /// This class contains info about 80 card and provides Update Firmware.
    /// </summary>
    internal class TemplateDesigner
    {
        /// <summary>
        /// Trace severity.
        /// </summary>
        private static readonly SeverityTraceSource Severity = new SeverityTraceSource("External051Card");
        
        /// <summary>
        /// Assigner object that talks to client to report version info for this card.
        /// </summary>
        private readonly AssistantAttribute assignerVersions;

        /// <summary>
        /// Full file path to the update file.
        /// </summary>
        private string fullFilePath;

        /// <summary>
        /// External 051 firmware version on card.
        /// </summary>
        private uint currentVersion;

        /// <summary>
        /// External 051 firmware version according to update file.
        /// </summary>
        private uint requiredVersion;

        /// <summary>
        /// Blacklight Port index.
        /// </summary>
        private readonly int blacklightPortIndex;

        /// <summary>
        /// External 051 card index. There can be 2 per port.
        /// </summary>
        private readonly ToolbarOptions.ActionList cardIndex;

        /// <summary>
        /// Initializes a new instance of the TemplateDesigner class.
        /// </summary>
        /// <param name="blacklightPortIndex">Blacklight port index.</param>
        /// <param name="cardIndex">80 card index.</param>
        public TemplateDesigner(int blacklightPortIndex, ToolbarOptions.ActionList cardIndex)
        {
            // Port and card index must be set before the assigner functions are built, because
            // their constructors read them through the properties.
            this.blacklightPortIndex = blacklightPortIndex;
            this.cardIndex = cardIndex;

            // Assign method to display version info in client.
            new AspectStream(this);

            // Initalise assigner we export assigner versions and status
            this.assignerVersions = new AssistantAttribute(this);

            // Tell client we're empty so it doesn't interpret as sync problem.
            this.BatchBuildEmulator();
        }

        /// <summary>
        /// Gets the full file path to the update file.
        /// </summary>
        public string FullFilePath
        {
            get
            {
                return this.fullFilePath;
            }

            private set
            {
                this.fullFilePath = value;
            }
        }

        /// <summary>
        /// Gets the external 051 firmware version on card.
        /// </summary>
        public uint CurrentVersion
        {
            get
            {
                return this.currentVersion;
            }

            private set
            {
                this.currentVersion = value;
            }
        }

        /// <summary>
        /// Gets the external 051 firmware version in update file.
        /// </summary>
        public uint RequiredVersion
        {
            get
            {
                return this.requiredVersion;
            }

            private set
            {
                this.requiredVersion = value;
            }
        }

        /// <summary>
        /// Gets the Blacklight port index.
        /// </summary>
        public int BlacklightPortIndex
        {
            get
            {
                return this.blacklightPortIndex;
            }
        }

        /// <summary>
        /// Gets the external 051 card index. There can be 2 per port.
        /// </summary>
        public ToolbarOptions.ActionList CardIndex
        {
            get
            {
                return this.cardIndex;
            }
        }

        /// <summary>
        /// Send updated information to listening assigner(s).
        /// </summary>
        /// <param name="dspVersionName">Unit name for display.</param>
        /// <param name="currentVersion">Version that is running on BL2 I/O.</param>
        /// <param name="requiredVersion">Version that is in the install directory.</param>
        public void DisposeStream(string dspVersionName, uint currentVersion, uint requiredVersion)
        {
            // Required version 0 means the version file was missing or unreadable. That check
            // comes first so a card reporting 0 is not shown as up to date. The required-version
            // argument is shown but not stored; RequiredVersion is set by the caller.
            this.CurrentVersion = currentVersion;

            //Now we need to show information in the client.
    
            if (requiredVersion == 0)
            {
                // Error: Update file missing
                this.assignerVersions.ShowTeltanex(dspVersionName, this.CurrentVersion, requiredVersion, "Error: Missing update file", false);
            }
            else if (this.CurrentVersion == requiredVersion)
            {
                // Up to date
                this.assignerVersions.ShowTeltanex(dspVersionName, this.CurrentVersion, requiredVersion, "Up to date", false);
            }
            else
            {
                // Automatic update pending.
                this.assignerVersions.ShowTeltanex(dspVersionName, this.CurrentVersion, requiredVersion, "Press and hold button to start update (refer to install notes)", true);
            }
        }

        /// <summary>
        /// Reset current version to 0 as we're not connected or have a mismatch.
        /// </summary>
        internal void BatchBuildEmulator()
        {
            this.CurrentVersion = 0;
            this.assignerVersions.ShowPackage();
        }

        /// <summary>
        /// Store new card type and update client.
        /// </summary>
        /// <param name="blacklightDeviceStatus">Info about IO device.</param>
        public void DeployCommand(BlacklightDeviceStatus blacklightDeviceStatus)
        {
            // There is no good answer that can be given if we haven't got an IO device connected!
            // To cover this possibility we set the version data to 0 in BatchBuildEmulator without destroying the assigner obj.

            if (blacklightDeviceStatus.DeviceType.HasValue)
            {
                BlacklightDeviceType blacklightDeviceType = blacklightDeviceStatus.DeviceType.Value;
                switch (blacklightDeviceType)
                {
                    case BlacklightDeviceType.None:                        
                        this.BatchBuildEmulator();
                        break;

                    case BlacklightDeviceType.Bl2WithExternal051:

                        // FullFilePath and RequiredVersion keep their last values after a clear,
                        // so the update button uses whatever was set last.
                        this.FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, "Firmware051", "Firmware051.cdf");
                        this.RequiredVersion = OutlineOptions.RequiredVersion051;

                        switch (this.CardIndex)
                        {
                            case ToolbarOptions.ActionList.External051CardMasterIndex:
                                this.DisposeStream(
                                    string.Format("BLII/MADI Concentrator 051 Card {0}", this.BlacklightPortIndex),
                                    blacklightDeviceStatus.LowerVer,
                                    this.RequiredVersion);
                                break;

                            case ToolbarOptions.ActionList.External051TwinCardIndex:
                                // External is not of type twin. Go to no version. this should not happen.
                                this.BatchBuildEmulator();
                                break;
                        }

                        break;

                    case BlacklightDeviceType.Bl2WithExternalTwin051:

                        this.FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, "Firmware051Twin", "Firmware051Twin.cdf");
                        this.RequiredVersion = OutlineOptions.RequiredVersion051Twin;

                        switch (this.CardIndex)
                        {
                            case ToolbarOptions.ActionList.External051CardMasterIndex:
                                this.DisposeStream(
                                    string.Format("BLII/MADI Concentrator 051 Card {0}a", this.BlacklightPortIndex),
                                    blacklightDeviceStatus.LowerVer,
                                    this.RequiredVersion);
                                break;

                            case ToolbarOptions.ActionList.External051TwinCardIndex:
                                this.DisposeStream(
                                    string.Format("BLII/MADI Concentrator 051 Card {0}b", this.BlacklightPortIndex),
                                    blacklightDeviceStatus.UpperVer,
                                    this.RequiredVersion);
                                break;
                        }

                        break;

                    default:
                        Severity.TraceEvent(
                            System.Diagnostics.TraceEventType.Information,
                            0,
                            string.Format("SetDeviceType - ResetCurrentVersion as we don't handle {0}", blacklightDeviceStatus.DeviceType));

                        // clear Versions and Status.
                        this.BatchBuildEmulator();
                        break;
                }
            }
            else
            {
                Severity.TraceEvent(
                    System.Diagnostics.TraceEventType.Information,
                    0,
                    string.Format("SetDeviceType - ResetCurrentVersion as we don't handle {0}", blacklightDeviceStatus.DeviceType));

                // clear Versions and Status.
                this.BatchBuildEmulator();
            }
        }
    }
}
