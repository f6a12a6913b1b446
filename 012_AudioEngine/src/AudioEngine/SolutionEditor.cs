using System.Diagnostics;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;

/*
    External 151 card firmware update: controller (cross-network)
 */

namespace AudioEngine
{
    /// <summary>
    /// External 151 card firmware update
    /// Each external 151 card firmware updating card in the destination unit is represented by a SolutionEditor
    /// </summary>
    internal class SolutionEditor
    {
        /// <summary>
        ///  Constructor.
        /// </summary>
        /// <param name="blacklightPortIndex">Blacklight port index</param>
        public SolutionEditor(int blacklightPortIndex)
        {
            BlacklightPortIndex = blacklightPortIndex;

            // The version area must exist before InsertPane, which writes its default readout.
            versionArea = new CommandInvoker(this);
            // The function registers itself with the assigner, so no reference is kept.
            new ContextSettings(this);
            InsertPane();
        }

        #region Public properties
        public uint CurrentVersion { get; private set; }
        public int BlacklightPortIndex { get; private set; }
        #endregion

        #region Initialisation
        private static readonly SeverityTraceSource CardTrace = new SeverityTraceSource("External151Card", true);

        public void UnregisterEditor(string name, uint currentVersion, uint requiredVersion)
        {
            CurrentVersion = currentVersion;
            if (requiredVersion == 0)
            {   // No firmware available for update - rev 0 usually means we cannot read the version file
                versionArea.FreeConfigAndTestStream(name, CurrentVersion, requiredVersion, "Error: Missing update file", false);
            }
            else if (CurrentVersion == requiredVersion)
            {   // Version already up-to-date
                versionArea.FreeConfigAndTestStream(name, CurrentVersion, requiredVersion, "Up to date", false);
            }
            else
            {
                // The button is enabled whenever the versions differ.
                versionArea.FreeConfigAndTestStream(name, CurrentVersion, requiredVersion, "Update required (refer to install notes)", true);
            }

        }

        internal void InsertPane()
        {
            versionArea.ExtractPluginAndTestStream();
        }

        public void LoadControl(BlacklightStatusEventArgs status)
        {
            switch (status.DeviceType)
            {
                case BlacklightDeviceType.Empty:
                    InsertPane();
                    break;

                case BlacklightDeviceType.Single:
                    CardTrace.TraceEvent(TraceEventType.Error, 0, "SetDeviceType - we must not be set to BlacklightDeviceType.Single");
                    InsertPane();
                    break;

                case BlacklightDeviceType.Twin:
                    CardTrace.TraceEvent(TraceEventType.Error, 0, "SetDeviceType - we must not be set to BlacklightDeviceType.Twin");
                    InsertPane();
                    break;

                case BlacklightDeviceType.HCExternal:
                case BlacklightDeviceType.ZenleLinExternal:
                    // The reported version carries a 0x8000 offset, which is removed here. A raw
                    // value below 0x8000 wraps around as an unsigned number.
                    uint version = status.LowerVersion - 0x8000;
                    // The port index is shown one-based, so port 2 is shown as "3".
                    UnregisterEditor("ZenleLin 151 Card " + (BlacklightPortIndex + 1), version, PageToken.RequiredVersion);
                    // Only HC external devices are valid here. Single and Twin are logged and
                    // reset.
                    break; // Good
            }
        }
        #endregion
        private readonly CommandInvoker versionArea;
    }
}
