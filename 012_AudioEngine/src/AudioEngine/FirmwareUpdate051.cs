using System;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;
using System.IO;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using PRIRORA.Blacklight.Twin;
using System.Globalization;

namespace AudioEngine
{
    /// <summary>
    /// This instance manages the required 051 firmware versions and forwards
    /// Blacklight device status changes to one context per port.
    /// </summary>
    internal class External051CardFirmwareController
    {
        /// <summary>
        /// The folder and version file of the 051 firmware.
        /// </summary>
        public const string Firmware051DirName = @"Firmware051";
        /// <summary>
        /// Both the version file and the firmware folder take their names from the folder name, so
        /// the version file lives inside its own folder, e.g. Firmware051/Firmware051_version.txt.
        /// </summary>
        public const string Firmware051VersionFile = Firmware051DirName + "_version.txt";

        /// <summary>
        /// The folder and version file of the 051 twin firmware.
        /// </summary>
        public const string Firmware051TwinDirName = @"Firmware051Twin";
        public const string Firmware051TwinVersionFile = Firmware051TwinDirName + "_version.txt";

        public const string Firmware051File = @"Firmware051.cdf";
        public const string Firmware051TwinFile = @"Firmware051Twin.cdf";

		/// <summary>
		/// Gets the required version of the 051 firmware
		/// </summary>
        public static uint RequiredVersion051 { get; private set; }

		/// <summary>
		/// Gets the required version of the 051 twin firmware
		/// </summary>
        public static uint RequiredVersion051Twin { get; private set; }

        static readonly SeverityTraceSource Log = new SeverityTraceSource("External051CardFirmwareController");

        private readonly AddinContext[] contexts;

        /// <summary>
        /// Initializes a new instance of the <see cref="External051CardFirmwareController"/> class.
        /// </summary>
        /// <param name="session">The Blacklight session interface.</param>
        public External051CardFirmwareController(AssistantCollection session)
        {
            // Both required versions are static and are read again by every new controller, so the
            // last instance built sets them for all callers.
            RequiredVersion051 = ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, Firmware051DirName, Firmware051VersionFile));
            // A missing or unreadable twin version file leaves the required twin version at 0, and
            // displays treat 0 as having no required version.
            RequiredVersion051Twin = ReadRequiredVersion(Path.Combine(ProcessUtil.ExecutableDirectory, Firmware051TwinDirName, Firmware051TwinVersionFile));

            // setup one context class for each port
            int count = AssignerRegularityHelper.NumRegulars(AssignerRegularity.regular42);
            // There is one context per regular42 slot, so the device port index is used directly
            // as the array index.
            this.contexts = new AddinContext[count];

            for (int i = 0; i < count; i++)
            {
                this.contexts[i] = new AddinContext(i);
            }

            // The handler is subscribed and never removed, so the session keeps this controller
            // alive.
            session.BlacklightDeviceStatusChanged += this.OnBlacklightDeviceStatusChanged;
        }

        /// <summary>
        /// Each context rebuilds its own path, so versions can be picked up again after the update
        /// files change, without building a new controller.
        /// </summary>
        internal void RefreshVersions()
        {
            foreach (AddinContext context in this.contexts)
            {
                context.RebuildPath();
            }
        }

        /// <summary>
        /// Event handler for Blacklight device change event firing on either connect or disconnect of an 051 card (including twin).
        /// </summary>
        /// <param name="sender">The blacklight session interface sending the event.</param>
        /// <param name="e">The blacklight device event args.</param>
        private void OnBlacklightDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs e)
        {
            PriroraAssert.Assert(e != null, "BlacklightDeviceStatusEventArgs args is null.");

            var portIndex = e.BlacklightDeviceStatus.BlacklightPortIndex;
            // An index at or past the context count is logged and dropped instead of throwing
            // inside the session's event.
            if (portIndex < this.contexts.Length)
            {
                this.contexts[portIndex].ChangeMemory(e.BlacklightDeviceStatus);
            }
            else
            {
                Log.TraceEvent(TraceEventType.Error, 0, "External051CardFirmwareController - blacklight port index {0} out of range", portIndex);
            }
        }

        /// <summary>
        /// this reads the firmware version file and returns the Required Version
        /// </summary>
        /// <param name="path">The path of the version file.</param>
        /// <returns>The required version, or 0 if it could not be read.</returns>
        private static uint ReadRequiredVersion(string path)
        {
            // 0 means "unknown". It is returned when update files cannot be accessed, when the
            // file has fewer than two lines, or when parsing fails.
            uint version = 0;           // version number

            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                try
                {
                    using (StreamReader reader = new StreamReader(path))
                    {
                        // The first line holds the file name and is skipped. Only the second line
                        // is parsed, as a plain unsigned integer.
                        reader.ReadLine();                   // file name
                        string line = reader.ReadLine();      // version number
                        if (line != null)
                        {
                            // A line that is not a number, or is negative, throws here and is
                            // caught below, so the result stays 0.
                            version = uint.Parse(line);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", path, ex.Message);
                }
            }

            return version;
        }
    }

    // display for expected version 
    internal sealed class External051CardVersionFunction : AssignerFunction
    {
        public External051CardVersionFunction(DeviceScope scope)
            : base(
                "External051CardVersionData",
                AssignerRegularity.regular42,
                AssignerRegularityHelper.ToRegular(AssignerRegularity.regular42, scope.BlacklightPortIndex),
                (int)scope.CardIndex,
                DisplayAs.VersionList,
                null,
                InputValidity.Instance,
                OutputValidity.Function,
                DisplayUnits.UnitA,
                LedColourType.Default,
                true)
        {
        }

        public void ShowNoVersion()
        {
            // With a current version of 0, ShowVersion sends an empty version list, so the name
            // and status given here never reach the display.
            this.ShowVersion(string.Empty, 0, 0, "Error: No current version", false);
        }

        public void ShowVersion(string name, uint currentVersion, uint requiredVersion, string status, bool enabled)
        {
            string required = requiredVersion.ToString(CultureInfo.InvariantCulture);
            // A required version of 0 is shown as a blank instead of "0".
            if (requiredVersion == 0)
                required = "";

            VersionListValueEventArgs events;
            string current = currentVersion.ToString(CultureInfo.InvariantCulture);
            // Only a nonzero current version produces a row. Otherwise an empty list clears the
            // display.
            if (currentVersion > 0)
            {
                events = new VersionListValueEventArgs(new VersionData(name, current, required, status, enabled, "Update", 0, 0, 0, null));
            }
            else
            {
                events = new VersionListValueEventArgs();
            }

            this.SendToDisplays(events);
        }

        protected override void Input(ValueEventArgs e) { }
    }
}
