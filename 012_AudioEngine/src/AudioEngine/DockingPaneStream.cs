/*
 * Reads the required firmware version for the external 151 cards and keeps one PluginAttribute per
 * external regular, indexed by Blacklight port. Device status changes are forwarded to the card on
 * the matching port. The required version is static and set each time an instance is built, and
 * PluginAttribute reads it when it publishes a card's version. OrderAssistant resets every card's
 * published version.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Reads the required 151 card firmware version and tracks the external 151 cards.
    /// </summary>
    internal class DockingPaneStream
    {
        /// <summary>
        /// The constants name the firmware directory and files; ReadRequiredVersion builds its path
        /// from the same literal values as cancelAvailable and containerDisposed.
        /// </summary>
        public const string cancelAvailable = "Firmware151";

        public const string containerDisposed = "Firmware151_version.txt";

        public const string sessionPosition = "Firmware151.pof";

        public const string generatorInstance = "DanteSoftware151_Live_BLIIBridge_version.txt";

        public const string valuesPosition = "DanteSoftware151_Live_BLIIBridge.dnt";

        public const string uriCache = "DanteSoftware151_Live_XLightBridge_version.txt";

        public const string queryHeader = "DanteSoftware151_Live_XLightBridge.dnt";

        public const string userDataSet = "DanteSoftware151_SysT_NonSRC_version.txt";

        public const string outputList = "DanteSoftware151_SysT_NonSRC.dnt";

        public const string wrapperPosition = "DanteSoftware151_SysT_SRC_version.txt";

        public const string logMap = "DanteSoftware151_SysT_SRC.dnt";

        private readonly PluginAttribute[] cards;

        private static uint requiredVersion;

        public static uint RequiredVersion
        {
            get
            {
                return requiredVersion;
            }
            private set
            {
                requiredVersion = value;
            }
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("External151CardFirmwareController", SourceLevels.Verbose);

        public DockingPaneStream(StoreResolver resolver)
        {
            // Set before the cards are built and before the status event is subscribed, so any
            // version a card publishes is compared against this read.
            RequiredVersion = ReadRequiredVersion();
            int num = PRIRORA.NetworkTypes.AssignerRegularityHelper.NumRegulars(AssignerRegularity.external);
            cards = new PluginAttribute[num];
            for (int i = 0; i < num; i++)
            {
                cards[i] = new PluginAttribute(i);
            }
            resolver.BlacklightDeviceStatusChanged += OnBlacklightDeviceStatusChanged;
        }

        private void OnBlacklightDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs e)
        {
            BlacklightDeviceStatus blacklightDeviceStatus = e.BlacklightDeviceStatus;
            int blacklightPortIndex = blacklightDeviceStatus.BlacklightPortIndex;
            // Port indices at or beyond the card count are logged as errors and dropped; an
            // in-range index selects the card built for that position.
            if (blacklightPortIndex < cards.Length)
            {
                cards[blacklightPortIndex].DisconnectPage(blacklightDeviceStatus);
                return;
            }
            trace.TraceEvent(TraceEventType.Error, 0, "External151CardFirmwareController - blacklight card index {0} out of range", new object[1] { blacklightPortIndex });
        }

        /// <summary>
        /// Returns the number on the second line of the version file and skips the first line. It
        /// returns zero when update files are not accessible, when the file has fewer than two
        /// lines, or when opening, reading or parsing fails, which is logged; cards then show zero
        /// as a missing update file. For example, a file whose second line is 42 yields 42.
        /// </summary>
        private static uint ReadRequiredVersion()
        {
            uint result = 0u;
            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                string text = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, "Firmware151", "Firmware151_version.txt");
                try
                {
                    using (StreamReader streamReader = new StreamReader(text))
                    {
                        streamReader.ReadLine();
                        string text2 = streamReader.ReadLine();
                        if (text2 != null)
                        {
                            result = uint.Parse(text2);
                        }
                    }
                }
                catch (Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", new object[2] { text, ex.Message });
                    result = 0u;
                }
            }
            return result;
        }

        internal void OrderAssistant()
        {
            PluginAttribute[] array = cards;
            foreach (PluginAttribute pluginAttribute in array)
            {
                pluginAttribute.GenerateAssembly();
            }
        }
    }
}
