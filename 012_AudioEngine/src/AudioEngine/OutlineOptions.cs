namespace AudioEngine
{
    #region Initial using block

    using System;
    using System.Diagnostics;
    using System.IO;

    using PRIRORA.AudioEngineLib;
    using PRIRORA.Blacklight;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    #endregion Initial using block

    /// <summary>
    /// This class controls the external 051 card update process and links the assigner and the
    /// external 051 card firmware update function.
    /// </summary>
    internal class OutlineOptions
    {
        /// <summary>
        /// Directory containing the external 051 card firmware.
        /// </summary>
        public const string Firmware051Dir = "Firmware051";

        /// <summary>
        /// File name containing version number of external 051 card firmware.
        /// </summary>
        public const string Firmware051VersionFile = "Firmware051_version.txt";

        /// <summary>
        /// Directory containing the twin external 051 card firmware.
        /// </summary>
        public const string Firmware051TwinDir = "Firmware051Twin";

        /// <summary>
        /// File name containing version number of twin external 051 card firmware.
        /// </summary>
        public const string Firmware051TwinVersionFile = "Firmware051Twin_version.txt";

        /// <summary>
        /// File name of the external 051 card firmware.
        /// </summary>
        public const string Firmware051File = "Firmware051.cdf";

        /// <summary>
        /// File name of the twin external 051 card firmware.
        /// </summary>
        public const string Firmware051TwinFile = "Firmware051Twin.cdf";

        /// <summary>
        /// Trace severity for this class.
        /// </summary>
        private static readonly SeverityTraceSource Severity = new SeverityTraceSource("External051CardFirmwareController");

        /// <summary>
        /// Required version of external 051 card firmware.
        /// </summary>
        private static uint requiredVersion051;

        /// <summary>
        /// Required version of twin external 051 card firmware.
        /// </summary>
        private static uint requiredVersion051Twin;

        /// <summary>
        /// External 051 card controllers - one for each Blacklight port.
        /// </summary>
        private readonly ToolbarOptions[] external051CardControllers;

        /// <summary>
        /// Initializes a new instance of the OutlineOptions class.
        /// </summary>
        /// <param name="blacklightController">Source of Blacklight device status changes.</param>
        public OutlineOptions(MethodEventArgs blacklightController)
        {
            RequiredVersion051 = OutlineOptions.ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, OutlineOptions.Firmware051Dir, OutlineOptions.Firmware051VersionFile));
            RequiredVersion051Twin = OutlineOptions.ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, OutlineOptions.Firmware051TwinDir, OutlineOptions.Firmware051TwinVersionFile));

            // Each Blacklight port must have a 051 card controller.
            int length = AssignerRegularityHelper.NumRegulars(AssignerRegularity.External051CardFirmwareUpdater);

            this.external051CardControllers = new ToolbarOptions[length];
            for (int i = 0; i < length; ++i)
            {
                this.external051CardControllers[i] = new ToolbarOptions(i);
            }

            // Subscribe new Blacklight device status to below method.
            blacklightController.BlacklightDeviceStatusChanged += this.OnBlacklightDeviceStatusChanged;
        }

        /// <summary>
        /// Gets or sets the required version of external 051 firmware.
        /// </summary>
        public static uint RequiredVersion051
        {
            get
            {
                return OutlineOptions.requiredVersion051;
            }

            private set
            {
                OutlineOptions.requiredVersion051 = value;
            }
        }

        /// <summary>
        /// Gets or sets the required version of twin external 051 firmware.
        /// </summary>
        public static uint RequiredVersion051Twin
        {
            get
            {
                return OutlineOptions.requiredVersion051Twin;
            }

            private set
            {
                OutlineOptions.requiredVersion051Twin = value;
            }
        }

        internal void ReplacePage()
        {
            // We are disconnected, or mismatch, so clear the version data.
            foreach (ToolbarOptions external051CardController in this.external051CardControllers)
            {
                external051CardController.CleanAspect();
            }
        }

        /// <summary>
        /// Event raised by blacklight notifying us of device status object being updated (ie Connection status change).
        /// Pass new object to external 051 card controller - this is responibile for controlling whether update available etc.
        /// </summary>
        /// <param name="sender">Not used.</param>
        /// <param name="e">Blacklight device status object with status info.</param>
        private void OnBlacklightDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs e)
        {
            PriroraAssert.Assert(e != null, "BlacklightDeviceStatusEventArgs args is null.");

            int blacklightPortIndex = e.BlacklightDeviceStatus.BlacklightPortIndex;
            if (blacklightPortIndex < this.external051CardControllers.Length)
            {
                this.external051CardControllers[blacklightPortIndex].CheckComponent(e.BlacklightDeviceStatus);
            }
            else
            {
                OutlineOptions.Severity.TraceEvent(TraceEventType.Error, 0, "External051CardFirmwareController - blacklight port index {0} out of range", blacklightPortIndex);
            }
        }

        /// <summary>
        /// Reads the version file for the required version of firmware.
        /// </summary>
        /// <param name="fullFileNamePath">External 051 card version file.</param>
        /// <returns>Required version of external card firmware.</returns>
        private static uint ReadRequiredVersion(string fullFileNamePath)
        {
            uint requiredVersion = 0;
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                try
                {
                    // File names differ between mark II/Ie and tempest but format is the same: first line is a comment and second is the version number.
                    using (StreamReader file = new StreamReader(fullFileNamePath))
                    {
                        file.ReadLine();
                        string version = file.ReadLine();
                        if (version != null)
                        {
                            requiredVersion = uint.Parse(version);
                        }
                    }
                }
                catch (Exception ex)
                {
                    OutlineOptions.Severity.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", fullFileNamePath, ex.Message);
                }
            }

            return requiredVersion;
        }
    }
}
