/*
 * Keeps one settings block per transmission mode and returns the one that matches the mode
 * reported by a source obtained once at construction. Blocks are registered with ConnectEmulator,
 * keyed by their own mode, and JoinCommand looks up the current mode on every call.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Block for holding an array of PathLive settings blocks for input and output pins and collecting switch signals from the path.
    /// </summary>
    internal class DialogDesigner
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("TransmissionModeSettingsSwitcher");
        private readonly PluginTable transmissionModeSource;
        private readonly Dictionary<TransmissionMode, AspectInvoker> settingsByMode = new Dictionary<TransmissionMode, AspectInvoker>();

        public DialogDesigner(AssignerRegularity assignerGroup, int xPosition)
        {
            transmissionModeSource = TempestCentreSection.EarlyAccess.PublishView.FindStore(assignerGroup, xPosition);
        }

        #region Public Properties

        /// <summary>
        /// Returns a new array each time, so callers can iterate over it while more blocks are
        /// added.
        /// </summary>
        public AspectInvoker[] FreeCondition
        {
            get
            {
                return settingsByMode.Values.ToArray();
            }
        }

        #endregion

        #region Public Functions

        public void ConnectEmulator(AspectInvoker settings)
        {
            var mode = settings.ProcessTeltanex;
            // Dictionary.Add throws ArgumentException if a block for the same mode is already
            // registered.
            settingsByMode.Add(mode, settings);
        }

        public AspectInvoker JoinCommand()
        {
            AspectInvoker settings;

            TransmissionMode mode = transmissionModeSource.ExtractAddin;

            // When no block matches the mode, the error is logged and null is returned.
            if (!settingsByMode.TryGetValue(mode, out settings))
            {
                trace.TraceEvent(TraceEventType.Error, 0, string.Format("No per-TransmissionMode TransmissionMOdeSettingsBlock stored for current mode {0}.", mode));
            }

            return settings;
        }

        #endregion
    }
}
