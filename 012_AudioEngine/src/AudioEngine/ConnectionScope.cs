using System;
using System.Globalization;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;

namespace AudioEngine
{
    /// <summary>
    /// A <see cref="AssignerFunction"/> handling code version tracking.
    /// </summary>
    internal sealed class ConnectionScope : AssignerFunction
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="assigner">The <see cref="TextFileSerializer"/> object.</param>
        public ConnectionScope(TextFileSerializer assigner)
            : base("External151CardVersionData", (AssignerRegularity)42, AssignerRegularityHelper.ToRegular((AssignerRegularity)42, assigner.BlacklightPortIndex), 0, (DisplayAs)70,
            null, InputValidity.Regular, OutputValidity.Real, DisplayUnits.PercentI, LedColourType.Regular, true)
        {
        }

        /// <summary>
        /// Clears the version shown on the display(s).
        /// </summary>
        internal void AllocateActionAndClearServer()
        {
            // Sends a zero firmware number, which makes the display receive an empty version list;
            // the remaining arguments are then never shown.
            RebuildDatabaseAndClearServer("", 0, 0, "Error: No current version", false);
        }

        /// <summary>
        /// Used by <see cref="AudioEngine"/> to send a version to the display(s).  
        /// </summary>
        /// <param name="name">Name of overall FW version.</param>
        /// <param name="firmware">Version of firmware for IO.</param>
        /// <param name="dsp">Zero or version of dsp code.</param>
        /// <param name="version">The version text.</param>
        /// <param name="locked">The version is locked.</param>
        public void RebuildDatabaseAndClearServer(string name, uint firmware, uint dsp, string version, bool locked)
        {
            // A zero DSP number is shown as blank text rather than "0", so a missing DSP version
            // is not mistaken for version zero.
            var dspString = dsp.ToString(CultureInfo.InvariantCulture);
            if (dsp == 0)
                dspString = "";
            VersionListValueEventArgs data;
            var firmwareString = firmware.ToString(CultureInfo.InvariantCulture);
            // A zero firmware number sends an empty list, which clears the display; name, dsp,
            // version and locked are ignored in that case.
            if (firmware > 0)
                data = new VersionListValueEventArgs(new[] { new VersionData(name, firmwareString, dspString, version, locked, 0, 0, 0) });
            else
                data = new VersionListValueEventArgs();
            SendToDisplays(data);
        }

        /// <summary>
        /// Handles incoming data from sources.  Implements the abstract <see cref="AssignerFunction.Input"/> method.
        /// </summary>
        /// <param name="e">The incoming data as a <see cref="ValueEventArgs"/> object.</param>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
