/*
 * Controller for the external 151 cards. It reads the required firmware version once, creates one
 * External151Card per External151 regular, and routes Blacklight device status events to the card
 * for that port. The required version is kept in a static property that the cards read when they
 * compare versions, so the last StubSet constructed sets it for all cards.
 */
using System;
using System.Diagnostics;
using System.IO;
using PRIRORA.AssignerLib;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    internal class StubSet
    {
        /// <summary>
        /// Directory beside the executable that holds the 151 files; the export function also
        /// copies from it. The names below match the files that function exports.
        /// </summary>
        public const string reasonCount = "Firmware151";
        public const string syncObjectLength = "Firmware151_version.txt";
        public const string activeKeywords = "Firmware151.pof";

        public const string activeNames = "DanteSoftware151_Live_BLIIBridge_version.txt";
        public const string colorEnabled = "DanteSoftware151_Live_BLIIBridge.dnt";

        public const string reasonInstance = "DanteSoftware151_Live_XLightBridge_version.txt";
        public const string keywords = "DanteSoftware151_Live_XLightBridge.dnt";

        public const string firstId = "DanteSoftware151_SysT_NonSRC_version.txt";
        public const string parentData = "DanteSoftware151_SysT_NonSRC.dnt";

        public const string wrapperCache = "DanteSoftware151_SysT_SRC_version.txt";
        public const string handlerAvailable = "DanteSoftware151_SysT_SRC.dnt";
        private static uint requiredVersion;
        private readonly External151Card[] cards;
        public StubSet(MethodEventArgs events)
        {
            // The required version is set before the cards exist and before events are subscribed,
            // because SetDeviceType reads it while handling a status.
            RequiredVersion = ReadRequiredVersion();

            int numRegulars = AssignerRegularity.External151.NumRegulars();
            cards = new External151Card[numRegulars];

            for (int x = 0; x < numRegulars; ++x)
            {
                cards[x] = new External151Card(x);
            }

            events.BlacklightDeviceStatusChanged += OnBlacklightDeviceStatusChanged;
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource(
            "External151CardFirmwareController", SourceLevels.Verbose);
        public static uint RequiredVersion
        {
            get { return requiredVersion; }
            private set { requiredVersion = value; }
        }
        /// <summary>
        /// A port index at or beyond the number of cards is logged and ignored; a valid one is
        /// handed to that card's SetDeviceType.
        /// </summary>
        private void OnBlacklightDeviceStatusChanged(object sender, BlacklightDeviceStatusEventArgs args)
        {
            PriroraAssert.Assert(args != null, "BlacklightDeviceStatusEventArgs args is null.");

            BlacklightDeviceStatus cardDevice = args.BlacklightDeviceStatus;

            int blacklightCardNum = cardDevice.BlacklightPortIndex;

            if (blacklightCardNum >= cards.Length)
            {
                Log.TraceEvent(TraceEventType.Error,
                    0,
                    "External151CardFirmwareController - blacklight card index {0} out of range",
                    blacklightCardNum);
                return;
            }

            cards[blacklightCardNum].SetDeviceType(cardDevice);
        }

        /// <summary>
        /// Same rules as the 051 reader: it reads only when AccessUpdateFiles is set, skips the
        /// first line of Firmware151_version.txt and parses the second, so a second line of "3"
        /// gives 3. A missing second line, a missing file or a bad number gives 0, which the cards
        /// report as a missing update file.
        /// </summary>
        private static uint ReadRequiredVersion()
        {
            uint version = 0;

            if (PRIRORA.TempestUtils.ProcessUtil.AccessUpdateFiles)
            {
                string versionPath = Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, reasonCount, syncObjectLength);

                string curVersion;

                try
                {
                    using (var reader = new StreamReader(versionPath))
                    {
                        reader.ReadLine();
                        curVersion = reader.ReadLine();
                    }

                    if (curVersion != null)
                    {
                        version = uint.Parse(curVersion);
                    }
                }
                catch (Exception ex)
                {
                    Log.TraceEvent(TraceEventType.Error, 0,
                                          "ReadRequiredVersion: file '{0}' failed with '{1}'", versionPath,
                                          ex.Message);
                    version = 0;
                }
            }
       
            return version;
        }

        /// <summary>
        /// Clears the version display of every card.
        /// </summary>
        internal void ExitPackage()
        {
            foreach (External151Card info in cards)
            {
                info.ResetCurrentVersion();
            }
        }
    }
}
