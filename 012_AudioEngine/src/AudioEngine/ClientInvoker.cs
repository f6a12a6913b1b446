using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TalbeVik;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using System.IO;
using System.Linq;
using static PRIRORA.AudioEngineLib.External051CardFirmwareUpdater;

namespace AudioEngine
{
    /// <summary>
    /// Stores update version information for the external 051 card.
    /// </summary>
    /// <remarks>
    /// A child of this class is created for each port. They maintain the required and actual card versions.
    /// </remarks>
    internal class ClientInvoker
    {
        #region Fields

        /// <summary>
        /// The assigner function used to report the firmware update status.
        /// </summary>
        private readonly ProcessStream statusFunction;

        /// <summary>
        /// The full path name to the card file.
        /// </summary>
        /// <remarks>
        /// This is generated on a per-card basis.
        /// </remarks>
        private string fullFilePath;

        /// <summary>
        /// The current card version.
        /// </summary>
        /// <remarks>
        /// These are generated on a per-card basis, with the data collected from the card.
        /// </remarks>
        private uint currentVersion;

        /// <summary>
        /// The required card version.
        /// </summary>
        /// <remarks>
        /// These are generated on a per-card basis, from a constant.
        /// </remarks>
        private uint requiredVersion;

        /// <summary>
        /// Kept as given; the parameter documentation gives 1..4.
        /// </summary>
        private readonly int blacklightPortIndex;
        /// <summary>
        /// captionID means the first firmware memory (db0) and firstAddress the second (db1).
        /// </summary>
        private readonly DialogCollection.PluginType cardIndex;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Create a new instance of the external 051 card firmware class.
        /// </summary>
        /// <param name="blacklightPortIndex"> The BL Card port number, 1..4.</param>
        /// <param name="cardIndex"> The index of this sound card firmware updater in the owning firmware updater collection.</param>
        public ClientInvoker(int blacklightPortIndex, DialogCollection.PluginType cardIndex)
        {
            // Must be set before the functions below are created, because they read
            // BlacklightPortIndex and CardIndex in their base constructors.
            this.blacklightPortIndex = blacklightPortIndex;
            this.cardIndex = cardIndex;
            // Construct the update function.
            new ProcessSerializer(this);

            // Construct a parameterised update status function.
            statusFunction = new ProcessStream(this);

            // Reset the card state.
            ShowSymbol();
        }

        #endregion Constructors

        #region Fields

        /// <summary>
        /// No source level is given here, unlike the other trace sources in these files.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("External051Card");

        #endregion Fields

        #region Properties

        /// <summary>
        /// The required card firmware file.
        /// </summary>
        public string FullFilePath
        {
            get => fullFilePath;

            private set => fullFilePath = value;
        }

        /// <summary>
        /// The current card version.
        /// </summary>
        public uint CurrentVersion
        {
            get => currentVersion;

            private set => currentVersion = value;
        }

        /// <summary>
        /// The required card version.
        /// </summary>
        public uint RequiredVersion
        {
            get => requiredVersion;

            private set => requiredVersion = value;
        }

        /// <summary>
        /// The BL Card index, 1..4.
        /// </summary>
        public int BlacklightPortIndex => blacklightPortIndex;

        /// <summary>
        ///  The card index that owns this firmware updater.
        /// </summary>
        public DialogCollection.PluginType CardIndex => cardIndex;

        #endregion Properties

        #region Methods

        /// <summary>
        /// Update the current firmware and firmware update status assigner functions.
        /// </summary>
        /// <param name="name"> The card display name. </param>
        /// <param name="currentVersion"> The port version of the current firmware.</param>
        /// <param name="requiredVersion"> The required version of firmware.</param>
        public void DetachPackage(string name, uint currentVersion, uint requiredVersion)
        {
            // Remember the firmware versions.
            CurrentVersion = currentVersion;

            // Track the firmware versions and populate the assigner function.
            if (requiredVersion == 0)
            {
                // Could not read the reference version.
                statusFunction.UnregisterServer(name, CurrentVersion, requiredVersion, "Error: Missing update file", false);
            }
            else if (CurrentVersion == requiredVersion)
            {
                // The firmware is current.
                statusFunction.UnregisterServer(name, CurrentVersion, requiredVersion, "Up to date", false);
            }
            else
            {
                // The firmware is different to the reference - an update is required.
                statusFunction.UnregisterServer(name, CurrentVersion, requiredVersion, "Press and hold button to start update (refer to install notes)", true);
            }
        }

        /// <summary>
        /// Invalidate the current firmware and update reported version numbers.
        /// </summary>
        internal void ShowSymbol()
        {
            // Clears the reported status row for this memory.
            statusFunction.CloseReference();
        }

        /// <summary>
        /// Handle deployment messages.
        /// </summary>
        /// <param name="status"> The Blacklight device status included with the deployment message.</param>
        /// <remarks>
        /// This handler needs to respond to the new distinct device type codes that are included in the device status Blacklight message.
        /// </remarks>
        public void DeployMenu(BlacklightDeviceStatus status)
        {
            if (status.DeviceType.HasValue)
            {
                // GetValueOrDefault is safe because HasValue was checked above.
                switch (status.DeviceType.GetValueOrDefault())
                {
                    case BlacklightDeviceType.Dsp120:
                        {
                            // Objects retain the record of the current card version and of the required version, so these do not need to be passed in the event
                            ShowSymbol();
                        }
                        // Returns so the unhandled-type trace below is not written.
                        return;
                    case BlacklightDeviceType.D051Card:
                        {
                            FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, "Firmware051", "Firmware051.cdf");
                            RequiredVersion = OutlineDesigner.RequiredVersion051;
                            // A single card has only the first memory, so the second updater is
                            // reset rather than reported.
                            switch (CardIndex)
                            {
                                case DialogCollection.PluginType.captionID:
                                    DetachPackage(string.Format("BLII/MADI Concentrator 051 Card {0}", BlacklightPortIndex), status.LowerVer, RequiredVersion);
                                    break;

                                case DialogCollection.PluginType.firstAddress:
                                    // Reset the card state.
                                    ShowSymbol();
                                    break;
                            }
                        }
                        return;
                    case BlacklightDeviceType.D051Twin:
                        {
                            FullFilePath = Path.Combine(ProcessUtil.ExecutableDirectory, "Firmware051Twin", "Firmware051Twin.cdf");
                            RequiredVersion = OutlineDesigner.RequiredVersion051Twin;
                            // A twin card reports the lower version for memory a and the upper
                            // version for memory b.
                            switch (CardIndex)
                            {
                                case DialogCollection.PluginType.captionID:
                                    DetachPackage(string.Format("BLII/MADI Concentrator 051 Card {0}a", BlacklightPortIndex), status.LowerVer, RequiredVersion);
                                    break;

                                case DialogCollection.PluginType.firstAddress:
                                    DetachPackage(string.Format("BLII/MADI Concentrator 051 Card {0}b", BlacklightPortIndex), status.UpperVer, RequiredVersion);
                                    break;
                            }
                        }
                        return;
                }
            }

            // Reset the card state.
            trace.TraceEvent(TraceEventType.Information, 0, string.Format("SetDeviceType - ResetCurrentVersion as we don't handle {0}", status.DeviceType));
            // Reached for a missing device type or any type not listed above.
            ShowSymbol();
        }

        #endregion Methods
    }
}
