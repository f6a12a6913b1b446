/*
 * Tracks the firmware version of each external 151 card. MenuManager reads the required version
 * into a static once per construction, builds one AssemblySite per External051 regular, and
 * subscribes to device status changes. Each status event is routed by its port index to the
 * matching site, which for the Dante card types turns the reported version into a status row and
 * clears the row for other handled types. NavigateCondition clears every row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;



namespace AudioEngine
{
    internal class AssemblySite
    {
        private readonly FunctionContext versionData;
        
        private uint version;

        private int portIndex;

        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new SeverityTraceSource("External151Card");

        public AssemblySite(int blacklightPortIndex)
        {
            this.BlacklightPortIndex = blacklightPortIndex;
            this.versionData = new FunctionContext(this);

            new FileAttribute(this);

            // The row starts cleared until a status event reports a card.
            this.CheckMenu();
        }
        
        public uint CurrentVersion
        {
            get
            {
                return this.version;
            }

            private set
            {
                this.version = value;
            }
        }

        public int BlacklightPortIndex
        {
            get
            {
                return this.portIndex;
            }

            private set
            {
                this.portIndex = value;
            }
        }
        
        /// <summary>
        /// Stores the version, then picks the status: required 0 means a missing update file, an
        /// exact match is up to date, any other value sets the update flag.
        /// </summary>
        public void FormatLine(string name, uint currentVersion, uint requiredVersion)
        {
            this.CurrentVersion = currentVersion;

            if (requiredVersion == 0)
            {
                this.versionData.ConnectStubAndDisconnectNetwork(name, this.CurrentVersion, requiredVersion, "Error: Missing update file", false);
            }
            else if (this.CurrentVersion == requiredVersion)
                this.versionData.ConnectStubAndDisconnectNetwork(name, this.CurrentVersion, requiredVersion, "Up to date", false);
            else
                this.versionData.ConnectStubAndDisconnectNetwork(name, this.CurrentVersion, requiredVersion, "Update required (refer to install notes)", true);
        }

        /// <summary>
        /// Clears the displayed row only; CurrentVersion keeps its last value.
        /// </summary>
        internal void CheckMenu()
        {
            this.versionData.RebuildPackageAndDisconnectNetwork();
        }

        /// <summary>
        /// A null device type leaves the row and stored version unchanged.
        /// </summary>
        public void NavigateLine(GroupConverter deviceStatus)
        {
            if (deviceStatus.AddMenu != null)
            {
                switch (deviceStatus.AddMenu.GetValueOrDefault())
                {
                    case BlacklightDeviceType.NotPresent:
                        this.CheckMenu();
                        break;

                    // Single and Twin are logged as errors and then cleared like NotPresent.
                    case BlacklightDeviceType.Single:

                        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetDeviceType - we must not be set to BlacklightDeviceType.Single");
                        this.CheckMenu();
                        break;

                    case BlacklightDeviceType.Twin:

                        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetDeviceType - we must not be set to BlacklightDeviceType.Twin");
                        this.CheckMenu();
                        break;
                    case BlacklightDeviceType.GeneralCardDante:
                    case BlacklightDeviceType.GoldenLynxMkIICardDante:
                    case BlacklightDeviceType.BowtieCardDante:
                    case BlacklightDeviceType.BLIICardDante:
                    case BlacklightDeviceType.BowtieLIICardDante:
                        // Subtracts 32768 from the reported value, e.g. LowerVer 32773 gives
                        // version 5.
                        uint version = deviceStatus.LowerVer - 32768u;
                        // One-based number for the label, so port 0 gives "ZenleLin 151 Card 1".
                        int index = this.BlacklightPortIndex + 1;
                        // Only BLIICardDante gets the BLII Bridge label; the other four Dante
                        // types share the ZenleLin one.
                        string name = deviceStatus.AddMenu.GetValueOrDefault() ==
                                      BlacklightDeviceType.BLIICardDante
                            ? "BLII Bridge 151 Card "
                            : "ZenleLin 151 Card ";
                        
                        string action = name + index;

                        // Compared against the static required version read by MenuManager.
                        this.FormatLine(action, version, MenuManager.RequiredVersion);
                        break;
                    // Any other device type leaves the row as it was.
                    default:
                        break;
                }
            }
        }
    }

    internal class MenuManager
    {
        public  const    string wrapperSet      = "Firmware151";

        /// <summary>
        /// Resolves to Firmware151_version.txt, read from the Firmware151 folder beside the
        /// executable.
        /// </summary>
        public  const    string outputDisposed  = wrapperSet + "_version.txt";

        public  const    string optionsCollection       = wrapperSet + ".pof";

        public  const    string windowHeader  = "DanteSoftware151_Live_version.txt";
        public  const    string childContainer = "DanteSoftware151_Live.dnt";

        public  const    string linePosition  = "DanteSoftware151_SysT_NonSRC_version.txt";
        public  const    string activeLine       = "DanteSoftware151_SysT_NonSRC.dnt";

        public  const    string nextHandler  = "DanteSoftware151_SysT_SRC_version.txt";
        public  const    string reasonSet        = "DanteSoftware151_SysT_SRC.dnt";

        /// <summary>
        /// Static, so every MenuManager instance and every AssemblySite reads the same value; a new
        /// MenuManager rereads the file and replaces it.
        /// </summary>
        private static   uint requiredVersion;

        private readonly AssemblySite[] cards;

        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("External151CardFirmwareController", System.Diagnostics.SourceLevels.Verbose);

        public MenuManager(BitmapManager deviceStatus)
        {
            RequiredVersion = ReadRequiredVersion(); // read this once from the file
            // One site per External051 regular, indexed from 0 to match the port index in status
            // events.
            int numCards = AssignerRegularityHelper.NumRegulars(AssignerRegularity.External051);

            this.cards = new AssemblySite[numCards];

            for(int i = 0; i < numCards; ++i)
                this.cards[i] = new AssemblySite(i);

            // Every device status event is routed through OnDeviceStatusChanged.
            deviceStatus.linePosition += this.OnDeviceStatusChanged;
        }

        public static uint RequiredVersion
        {
            get { return requiredVersion; }
            private set { requiredVersion = value; }
        }


        private void OnDeviceStatusChanged(object sender, PathTree e)
        {
            // The event's device status carries the port index that selects the card.
            GroupConverter deviceStatus = e.BlacklightDeviceStatus;
            int cardIndex = deviceStatus.BlacklightPortIndex;
            // Port indexes at or beyond the card count are traced and dropped.
            if(cardIndex < this.cards.Length)
                this.cards[cardIndex].NavigateLine(deviceStatus);
            else
                trace.TraceEvent(TraceEventType.Error, 0, "External151CardFirmwareController - blacklight card index {0} out of range", cardIndex);
        }

        /// <summary>
        /// Same format as the 120 and 124 version files: header line skipped, version on line two;
        /// an empty or short file, a missing file or bad text gives 0.
        /// </summary>
        private static uint ReadRequiredVersion()
        {
            uint version = 0;
            if(ProcessUtil.AccessUpdateFiles)
            {
                string file = Path.Combine(ProcessUtil.ExecutableDirectory, wrapperSet, outputDisposed);
                

                try
                {
                    using(var sr = new StreamReader(file))
                    {
                        sr.ReadLine();  // ignore "Firmware version:" header
                        string line = sr.ReadLine();
                        if(line != null)
                            version = uint.Parse(line);
                    }
                }
                catch(Exception ex)
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion: file '{0}' failed with '{1}'", 
                                             file, ex.Message);
                    version = 0;
                }
            }

            return version;
        }

        /// <summary>
        /// Clears the row of every card without changing the stored versions.
        /// </summary>
        internal void NavigateCondition()
        {
            foreach (var card in this.cards)
                card.CheckMenu();
        }
    }

}
