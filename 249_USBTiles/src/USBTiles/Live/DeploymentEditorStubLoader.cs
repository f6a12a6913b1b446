/*
 * Keeps the tile configuration in an XML file. It loads the file at construction, or creates a
 * blank configuration and saves it when the file is missing or yields null. The class creates a
 * tile object for each id according to the type id derived from it. When a tile is attached,
 * CloneServer pushes the current strip-light brightness and the stored LCD contrast values to it.
 * Brightness arrives through a listener built in ExtractQueue and is reapplied to every tile under
 * a lock on rootWindow. The configuration is written back when DetachDrive is called with false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using USBTiles;
using System.IO;
using PRIRORA.NetworkTypes;
using PRIRORA.USBTiles.Configuration;
using System.Diagnostics;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace USBTiles.Live
{
    /// <summary>
    /// Class to load and save the tile configuration.
    /// </summary>
    public class DeploymentEditorStubLoader : ConditionTypeStubLoader
    {
        /// <summary>
        /// Passed to ProcessDevice on each tile as it is attached in CloneServer.
        /// </summary>
        private const int outputInstance = 60;
        private const int activeVariable = 132;
        private const int nextUri = 1;
        /// <summary>
        /// Scale factor for ResolveDirectory.
        /// </summary>
        protected const double captionDisposed = 1.32;
        private const int categoryAvailable = 4095;
        /// <summary>
        /// Brightness multiplier in AllocatePath. An input of 100 gives 4095, and 1.0 gives
        /// Math.Round(40.95) = 41.
        /// </summary>
        private const double timerPosition = 40.95;

        private static readonly SeverityTraceSource queryCache = new SeverityTraceSource("LiveTileManager", true);

        /// <summary>
        /// Replaced by the loaded or blank configuration during construction, so it is non-null
        /// once the constructor returns normally. CloneServer reads per-tile LCD settings from it.
        /// </summary>
        public TileConfiguration managerSet;

        private int propStoreID;

        public static readonly ushort childCategory = 17;
        public static readonly ushort urlInitialized = 2;
        public static readonly ushort variableAvailable = 3;
        public static readonly ushort queryCollection = 5;
        /// <summary>
        /// Static, so every instance reads and writes the same file, in the directory given by
        /// PaneTokenStubLoader.SelectActivity.
        /// </summary>
        private static readonly string previousId = Path.Combine(PaneTokenStubLoader.SelectActivity, "TileConfiguration.xml");

        public DeploymentEditorStubLoader()
        {
            Instance = this;
            // -1 means no brightness has been received yet. OpenBuilder returns early while the
            // value is negative, so tiles attached before the first update keep their own light
            // level.
            LightsIntensity = -1;
            BatchBuildRegistry();
        }

        private int LightsIntensity
        {
            get { return propStoreID; }

            set { propStoreID = value; }
        }

        /// <summary>
        /// Load tile configuration from disk and setup the circuit.
        /// </summary>
        private void BatchBuildRegistry()
        {
            // Two cases fall through to the warning and a new default: the file is absent, or
            // deserialization returns null. This method catches no exceptions, so one thrown by
            // ExtractBuilder leaves the constructor.
            if (File.Exists(previousId))
            {
                this.managerSet = FileSerializableObject<TileConfiguration>.ExtractBuilder(previousId);
                if (this.managerSet != null)
                {
                    queryCache.TraceEvent(TraceEventType.Information, 0, "Loaded configuration");
                    return;
                }
            }

            queryCache.TraceEvent(TraceEventType.Warning, 0, "Unable to load tile configuration- Creating default settings");
            EnableDevice();
        }

        /// <summary>
        /// Writes managerSet to the configuration file. A failure is only logged as an error and
        /// swallowed, so callers carry on with the in-memory configuration.
        /// </summary>
        private void AttachNode()
        {
            try
            {
                FileSerializableObject<TileConfiguration>.CheckMenuItem(this.managerSet, previousId);
            }
            catch (Exception exception)
            {
                queryCache.TraceEvent(TraceEventType.Error, 0, "Error saving {0} file {1}", previousId, exception);
            }
        }

        /// <summary>
        /// Create a blank tile configuration and save it.
        /// </summary>
        private void EnableDevice()
        {
            this.managerSet = new TileConfiguration();
            // Saving at once means the next start finds a file instead of taking the default path
            // again.
            AttachNode();
            queryCache.TraceEvent(TraceEventType.Information, 0, "Created a blank configuration");
        }

        /// <summary>
        /// Load lights etc.
        /// </summary>
        public override void ExtractQueue()
        {
            // Base setup runs before the brightness listener is created.
            base.ExtractQueue();
            // The listener calls AllocatePath for each "LightsBrightnessCtrl" update. Its instance
            // is not stored here.
            new ImageAttributeStubLoader(
                    new ImageAttributeStubLoader.DeviceTypeStubLoader(AllocatePath),
                    "LightsBrightnessCtrl",
                    AssignerRegularity.Instance,
                    0,
                    0);

            queryCache.TraceEvent(TraceEventType.Information, 0, "Created Calibration listener");
        }

        /// <summary>
        /// Saves the configuration only when the flag is false. True skips the write.
        /// </summary>
        protected override void DetachDrive(bool urlList)
        {
            if (!urlList)
            {
                this.AttachNode();
            }
        }

        /// <summary>
        /// Create a default hardware config file if tiles are present in the supplied list that don't exist already
        /// </summary>
        protected override void ExitIcon(IEnumerable<int> urlList)
        {
            // Discover the tile types present
            PhysicalModel physicalModel = PhysicalModel.Unknown;

            // The first id whose type id is 2, 4, 5 or 6 picks the model and ends the scan. Ids of
            // other types, such as 1 or 3, are passed over. For example, type ids 1, 3, 5, 2 give
            // Talkback.
            foreach (int x in urlList)
            {
                int tileTypeId = PartitionEventArgsStubLoader.ConnectStore(x);
                if (tileTypeId == 2)
                {
                    physicalModel = PhysicalModel.L100MasterTile;
                    break;
                }
                else if (tileTypeId == 4)
                {
                    physicalModel = PhysicalModel.Solo;
                    break;
                }
                else if (tileTypeId == 5)
                {
                    physicalModel = PhysicalModel.Talkback;
                    break;
                }
                else if (tileTypeId == 6)
                {
                    physicalModel = PhysicalModel.X31007AE;
                    break;
                }
            }

            // An empty list, or one with no matching type, leaves the model Unknown, and no file
            // is created.
            if (physicalModel != PhysicalModel.Unknown)
            { 
                // Create the hardware config file if it doesn't exist already
                ConsoleHardwareConfigStore.EnsureDefaultHardwareConfigFileExists(physicalModel);
            }
        }

        /// <summary>
        /// Attempts to create a L100TileManager.Tile type tile for whatever id was passed in.
        /// </summary>
        protected override ComponentTableStubLoader CloneDevice(int urlList)
        {
            var tileType = ConsoleHardwareConfigStore.GetTileTypeFromTileId(urlList);
            if (tileType == TileType.Unknown)
            {
                queryCache.TraceEvent(TraceEventType.Error, 0, "NOT CREATING tile with ID 0x{0:x4} as it is not in the hardware configuration. Check your hardware config file.", urlList);
                return null;
            }

            PartitionEventArgsStubLoader header = null;

            // Type 1 needs a bay regular from the hardware configuration and yields null with an
            // error if there is none. Types 2, 4, 5 and 6 share EditorTreeStubLoader with
            // differing TileType, and type 3 gets ToolbarLayoutStubLoader. Any other type id
            // returns null without a log entry.
            var tileTypeId = PartitionEventArgsStubLoader.ConnectStore(urlList);
            switch (tileTypeId)
            {
                case 1:
                    var bayControlRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(urlList);
                    if (bayControlRegular != null)
                    {
                        header = new TemplateSettingsStubLoader(urlList, this, bayControlRegular.Value);
                    }
                    else
                    {
                        queryCache.TraceEvent(TraceEventType.Error, 0, "NOT CREATING tile with type ID 0x{0:x2} and tile ID 0x{1:x4} as cannot find bay regular. Check your hardware config file.", tileTypeId, urlList);
                    }

                    break;
                case 2:
                    header = new EditorTreeStubLoader(urlList, TileType.L100MasterTile, this);
                    break;

                case 4:
                    header = new EditorTreeStubLoader(urlList, TileType.Solo, this);
                    break;

                case 5:
                    header = new EditorTreeStubLoader(urlList, TileType.Talkback, this);
                    break;

                case 6:
                    header = new EditorTreeStubLoader(urlList, TileType.X31007AE, this);
                    break;

                case 3:
                    header = new ToolbarLayoutStubLoader(urlList, this);
                    break;
            }

            return header;
        }

        protected override void CloneServer(ComponentTableStubLoader urlList)
        {
            // Base attach runs first. Components that are not PartitionEventArgsStubLoader get no
            // further setup.
            base.CloneServer(urlList);

            var tile = urlList as PartitionEventArgsStubLoader;
            if (tile == null)
            {
                return;
            }

            // Applies the current brightness, or does nothing if none has arrived yet.
            this.OpenBuilder(tile);

            tile.ProcessDevice(DeploymentEditorStubLoader.outputInstance);

            // The loop below dereferences the result, so a tile must exist in managerSet for this
            // serial.
            Tile config = this.managerSet.GetTileFromSerial(urlList.UpdatePane);

            // Push LCD display settings to the unit
            foreach (LcdDisplaySetting lcdDisplaySetting in config.LcdDisplaySettings)
            {
                // Index and contrast are cast to byte, so values above 255 wrap.
                tile.QuoteNode((byte)lcdDisplaySetting.Index, (byte)lcdDisplaySetting.Contrast);
            }
        }

        protected override double ResolveDirectory(double urlList)
        {
            // Scales by 1.32 and rounds. For example, 10 gives 13.2, rounded to 13, and 50 gives
            // 66. Multiplying by 1f leaves the value unchanged.
            return Math.Round(urlList * DeploymentEditorStubLoader.captionDisposed) * 1f;
        }

        /// <summary>
        /// Handles lights brightness updates.
        /// </summary>
        private void AllocatePath(double urlList)
        {
            // Stored before the tiles are updated, so tiles attached later in CloneServer also
            // pick it up. For example, 0.5 × 40.95 = 20.475 rounds to 20.
            this.LightsIntensity = (int)Math.Round(urlList * timerPosition);
            // The lock on rootWindow guards the enumeration of DeleteSolution. Only its
            // PartitionEventArgsStubLoader members receive the brightness.
            lock (rootWindow)
            {
                foreach (var tile in this.DeleteSolution.OfType<PartitionEventArgsStubLoader>())
                {
                    this.OpenBuilder(tile);
                }
            }
        }

        private void OpenBuilder(PartitionEventArgsStubLoader urlList)
        {
            {
                // A negative value means no brightness yet. Nothing is sent.
                if (this.LightsIntensity < 0)
                {
                    return;
                }

                // Only tiles whose configuration reports strip lights are updated.
                // EditorTreeStubLoader.ShowResource repeats this check.
                if (urlList.AttachNode.HasStripLights())
                {
                    urlList.ShowResource((ushort)this.LightsIntensity);
                }
            }
        }
    }
}
