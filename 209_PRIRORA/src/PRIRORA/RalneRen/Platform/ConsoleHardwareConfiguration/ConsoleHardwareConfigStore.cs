using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

using PRIRORA.CmdInterp;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using Options;
using PRIRORA.Severity;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration
{
    /// <summary>
    /// This class provides access to the hardware layout of the control surface: the screens and tiles,
    /// which are loaded from and saved to a hardware configuration file.
    /// </summary>
    public static class ConsoleHardwareConfigStore
    {
        /// <summary>
        /// Field initialisers run before this body, so traceSource, fileMutex and defaultConfigs
        /// already exist when the commands, the directory and the assigner control are set up here.
        /// </summary>
        static ConsoleHardwareConfigStore()
        {
            // register debug commands.
#pragma warning disable 162
            CmdLevel levelHardwareConfig = Interp.Instance.FindOrAddLevel("HardwareConfig", "Hardware config commands.");
            levelHardwareConfig.AddCmd(new Cmd("List", "List all screens and tiles in the hardware config", ListScreensAndTiles));
            levelHardwareConfig.AddCmd(new Cmd("Show", "Show the hardware config", ShowHardwareConfig));
            levelHardwareConfig.AddCmd(new Cmd("Delete", "Delete the hardware config file so it is rebuilt on the next run", DeleteHardwareConfigFilesCmd));
#pragma warning restore 162

            // create the configuration directory if it doesn't exist.
            try
            {
                // Failures are logged rather than thrown because an exception escaping a static
                // constructor would leave the whole class unusable for the rest of the process. A
                // directory that already exists is not an error.
                Directory.CreateDirectory(SystemFilePaths.ConfigFileDir);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, "Unable to create config file directory with {0}", ex);
            }

            // The control is kept alive only through its DisplayChanged subscription. Its LED
            // state decides whether the follow-detail tile sits under the Main screen or the
            // Overview screen.
            AutoEventAssignerControl followDetailScreenCtrl = new AutoEventAssignerControl("ConsoleHardwareConfigStoreFollowDetailScreenCtrl", AssignerRegularity.PerConsole, 0, 0);
            followDetailScreenCtrl.DisplayChanged += OnFollowDetailScreenDisplayChanged;
        }

#pragma warning disable 1591
        /// <summary>
        /// Runs on each display change of the follow-detail assigner control. LED on selects the
        /// Main screen and any other status selects Overview. Arguments of any other type are
        /// logged and ignored, so the stored follow-detail tile id stays unchanged.
        /// </summary>
        static void OnFollowDetailScreenDisplayChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Invalid args. ConsoleHardwareConfigStore IsChannelViewOnInternal1Screen expected LedValueEventArgs, got {0}",
                                    e);
                return;
            }

            UpdateFollowDetailTile(ledValueEventArgs.LedStatus == LedStatus.On ? ScreenType.Main : ScreenType.Overview);
        }

        /// <summary>
        /// Tracks whether the configuration file has been loaded yet, or has failed to load.
        /// </summary>
        public static bool LoadedConfigurationFile
        {
            get { return loadedConfigurationFile; }
            private set { loadedConfigurationFile = value; }
        }

        /// <summary>
        /// Loads the first hardware configuration file while holding the cross-process file mutex,
        /// retrying until a file appears or the time limit passes. If nothing loads, a built-in
        /// default for the product family is installed and listeners are notified.
        /// </summary>
        static internal void Initialise(bool isMaster)
        {
            bool mutexTaken = false;
            bool isTimedOut = false;

            try
            {
                // The master waits up to 500 ms for the mutex on each pass, and a non-master only
                // tests it. Both then sleep 1 s between passes, so one master pass takes about 1.5
                // s at most.
                int retryInterval = isMaster ? 500 : 0;
                // The master, or any process in development mode, gives up after 5 s. Other
                // processes wait up to 40 s for a file to appear. For example, with startTime 1000
                // the short limit is 6000 and the long limit is 41000 ticks.
                bool useShortTimeout = PRIRORA.UtilsLib.ProcessUtil.IsInDevelopmentMode || isMaster;
                int startTime = Environment.TickCount;
                int maxTime = useShortTimeout ? startTime + 5000 : startTime + 40 * 1000;

                do
                {
                    // Mutex ownership is per thread and recursive, so the LoadHardwareConfigFile
                    // call below can take the same mutex again while this thread holds it. Each
                    // successful WaitOne needs its own ReleaseMutex.
                    mutexTaken = fileMutex.WaitOne(retryInterval);
                    if (mutexTaken)
                    {
                        bool done;
                        List<string> configFiles = GetHardwareConfigFiles().ToList();
                        // Only the first matching file is loaded. The writers in this class delete
                        // every existing file before they write, so normally only one file exists.
                        if (configFiles.Count > 0)
                        {
                            LoadHardwareConfigFile(configFiles.First());
                            done = true;
                        }
                        else
                        {
                            // With no file present, the master stops at once and falls back to the
                            // default. Non-masters keep polling until the time limit, waiting for
                            // a file to be written.
                            done = isMaster;
                        }

                        fileMutex.ReleaseMutex();
                        // This is cleared straight after the release so that the finally block
                        // does not release a mutex this thread no longer owns.
                        mutexTaken = false;
                        if (done)
                            break;
                    }
                    // The deadline is checked only after a pass completes, so the last pass can
                    // end up to about 1.5 s past maxTime.
                    isTimedOut = Environment.TickCount > maxTime;
                    if (isTimedOut)
                        break;

                    Thread.Sleep(1000);

                } while (true);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Critical, 0, "Initialise: Failed with {0}", ex);
            }
            finally
            {
                // This branch is reached only when an exception was thrown between acquiring and
                // releasing the mutex.
                if (mutexTaken)
                {
                    fileMutex.ReleaseMutex();
                }

                // The flag is also false when a file was found but failed to deserialise, because
                // LoadHardwareConfigFile catches and logs its own errors.
                if (!LoadedConfigurationFile)
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "Initialise: Failed to load hardware config file, using default hardware config. is master={0}, timed out={1}", isMaster, isTimedOut);

                    // if no hardware configuration file could be loaded, use a default configuration.
                    try
                    {
                        // Only the Live and Broadcast families get a fallback here. Any other
                        // family leaves currentConfig as it was.
                        if (Options.Options.IsLiveFamily)
                        {
                            // The value assigned is the shared dictionary instance, not a copy.
                            // Later follow-detail changes therefore also change this default
                            // entry.
                            currentConfig = defaultConfigs[PhysicalModel.L500L500Plus];
                        }
                        else if (Options.Options.IsBroadcastFamily)
                        {
                            currentConfig = defaultConfigs[PhysicalModel.T500];
                        }
                    }
                    catch (Exception fallbackEx)
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "Initialise: Exception generating fallback hardware config: {0}", fallbackEx);
                        // This is the last resort if the family lookup throws. It takes whichever
                        // entry the dictionary enumerates first.
                        currentConfig = defaultConfigs.First().Value;
                    }

                    // Listeners are told the follow-detail tile id of the fallback configuration,
                    // just as after a successful file load.
                    RaiseFollowDetailTileIdChanged();
                }
            }
        }
#pragma warning restore 1591

        /// <summary>
        /// Create a default hardware configuration file for the specified model if one doesn't already exist.
        /// </summary>
        /// <param name="model">The model to create the default file for.</param>
        /// <param name="overwriteExistingFile">Set to true to overwrite an existing file.</param>
        public static void EnsureDefaultHardwareConfigFileExists(Model model, bool overwriteExistingFile)
        {
            // The value 0 means "no mapping found" and is tested after the chain below.
            PhysicalModel physicalModel = 0;

            // find the physical model for the model.
            if (model == Model.L100 || model == Model.L100Plus)
            {
                physicalModel = PhysicalModel.L100;
            }
            else if (model == Model.L200 || model == Model.L200Plus)
            {
                physicalModel = PhysicalModel.L200;
            }
            else if (model == Model.L300)
            {
                physicalModel = PhysicalModel.L300;
            }
            else if (model == Model.L350 || model == Model.L350Plus || model == Model.L350PlusE)
            {
                physicalModel = PhysicalModel.L350;
            }
            else if (model == Model.L450)
            {
                physicalModel = PhysicalModel.L450;
            }
            else if (model == Model.L500 || model == Model.L500Plus)
            {
                physicalModel = PhysicalModel.L500L500Plus;
            }
            else if (model == Model.L550 || model == Model.L550Plus)
            {
                physicalModel = PhysicalModel.L550;
            }
            else if (model == Model.L650)
            {
                physicalModel = PhysicalModel.L650;
            }
            else if (model.IsS500())
            {
                physicalModel = PhysicalModel.T500;
            }
            else if (model.IsS300())
            {
                physicalModel = PhysicalModel.Ts300;
            }
            else if (model.IsTcr())
            {
                physicalModel = PhysicalModel.TempestRack;
            }

            if (physicalModel != 0)
            {
                EnsureDefaultHardwareConfigFileExists(physicalModel, overwriteExistingFile);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "EnsureDefaultHardwareConfigFileExists failed to find PhysicalModel for Model {0}.", model);
                // An unmapped model is both logged and asserted. No file is written for it.
                PriroraAssert.Assert(false, "Missing support for Model " + model.ToString());
            }
        }

        /// <summary>
        /// Create a default hardware configuration file if one doesn't already exist.
        /// </summary>
        /// <param name="physicalModel">The physical model that will be stored in the file.</param>
        /// <param name="overwriteExistingFile">Set to true to overwrite an existing file.</param>
        public static void EnsureDefaultHardwareConfigFileExists(PhysicalModel physicalModel, bool overwriteExistingFile)
        {
            bool mutexTaken = false;

            try
            {
                // prepare the final file name and path.
                string configFilename = "HardwareConfiguration_" + physicalModel + ".xml";
                // For example, PhysicalModel.T500 gives "HardwareConfiguration_T500.xml" in the
                // config directory.
                string finalPath = Path.Combine(SystemFilePaths.ConfigFileDir, configFilename);
                // The existence test looks only for this model's file name. A file for a different
                // model does not count, and it will be deleted below.
                if (overwriteExistingFile || !File.Exists(finalPath))
                {
                    mutexTaken = fileMutex.WaitOne(FileMutexTimeout);
                    if (mutexTaken)
                    {
                        // All HardwareConfiguration_*.xml files are removed first, so that the one
                        // written next is the only candidate for Initialise and
                        // LoadHardwareConfigFile. This nested call takes the same mutex again on
                        // this thread.
                        DeleteHardwareConfigFiles();
                        traceSource.TraceEvent(TraceEventType.Information, 0, "EnsureDefaultHardwareConfigFileExists: Creating hardware config file for physical model {0}", physicalModel);
                        // What gets written is the default entry's current state. Its
                        // follow-detail tile id may have been changed at run time through
                        // currentConfig.
                        FileSerializableObject<ConsoleHardwareConfig>.SerializeViaXmlSerializer(
                            defaultConfigs[physicalModel],
                            finalPath);
                    }
                    else
                    {
                        throw new TimeoutException("Timed out waiting for file mutex");
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "EnsureDefaultHardwareConfigFileExists: Failed for physical model {0} with {1}", physicalModel,
                                    ex);
            }
            finally
            {
                if (mutexTaken)
                {
                    fileMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Create a new hardware configuration file for the specified physical model.
        /// </summary>
        /// <param name="physicalModel">The physical model that will be stored in the file.</param>
        /// <param name="tileConfigs">The tile configurations to save in the file.</param>
        /// <param name="screenConfigs">The screen configurations to save in the file.</param>
        /// <param name="followDetailTileId">The id of the tile used to follow the selected screen.</param>
        public static void GenerateHardwareConfigurationFile(
            PhysicalModel physicalModel,
            IEnumerable<TileConfig> tileConfigs,
            IEnumerable<ScreenConfig> screenConfigs,
            int? followDetailTileId)
        {
            bool mutexTaken = false;
            try
            {
                mutexTaken = fileMutex.WaitOne(FileMutexTimeout);
                if (mutexTaken)
                {
                    // This must happen before the write. Otherwise an older file for a different
                    // physical model could stay and be picked first on the next load.
                    DeleteHardwareConfigFiles();

                    traceSource.TraceEvent(TraceEventType.Information, 0, "GenerateHardwareConfigurationFile: Creating hardware config file for physical model {0}", physicalModel);

                    // Both sequences are enumerated here. A null argument throws inside the try
                    // block and is only logged, and in that case the existing files have already
                    // been deleted.
                    var configuration = new ConsoleHardwareConfig(tileConfigs.ToArray(), screenConfigs.ToArray(), followDetailTileId);

                    string configFilename = "HardwareConfiguration_" + physicalModel + ".xml";
                    string finalPath = Path.Combine(SystemFilePaths.ConfigFileDir, configFilename);
                    FileSerializableObject<ConsoleHardwareConfig>.SerializeViaXmlSerializer(configuration, finalPath);

                    string text = configuration.GetStringOfScreensAndTiles();
                    traceSource.TraceEvent(TraceEventType.Information, 0, "GenerateHardwareConfigurationFile: {0}", text);
                }
                else
                {
                    throw new TimeoutException("Timed out waiting for file mutex");
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "GenerateHardwareConfigurationFile: Failed for physical model {0} with {1}", physicalModel, ex);
            }
            finally
            {
                if (mutexTaken)
                {
                    fileMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Reloads the configuration of the console from the hardware configuration file.
        /// </summary>
        /// <param name="fileName">The file to load; if null, the first hardware configuration file found is used.</param>
        public static void LoadHardwareConfigFile(string fileName = null)
        {
            bool mutexTaken = false;
            try
            {
                mutexTaken = fileMutex.WaitOne(FileMutexTimeout);
                if (mutexTaken)
                {
                    if (fileName == null)
                    {
                        // With no name given, the first file in directory enumeration order is
                        // used.
                        fileName = GetHardwareConfigFiles().FirstOrDefault();
                    }

                    if (fileName != null)
                    {
                        traceSource.TraceEvent(TraceEventType.Information, 0, "LoadHardwareConfigFile: Loading hardware config from file \"{0}\"", fileName);
                        // The file's tiles and screens replace the previous ones in full. Nothing
                        // is merged.
                        currentConfig = FileSerializableObject<ConsoleHardwareConfig>.DeserializeViaXmlSerializer(fileName);
                        LoadedConfigurationFile = true; // sticky.

                        // notify listeners of the follow detail tile.
                        RaiseFollowDetailTileIdChanged();
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0, "LoadHardwareConfigFile: Cannot find a hardware configuration file");
                    }
                }
                else
                {
                    throw new TimeoutException("Timed out waiting for file mutex");
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "LoadHardwareConfigFile: Failed with {0}", ex);
            }
            finally
            {
                if (mutexTaken)
                {
                    fileMutex.ReleaseMutex();
                }
            }
        }

        /// <summary>
        /// Deletes the configuration files from the local control console, so that when it restarts it gets
        /// a brand new set.
        /// </summary>
        /// <returns>True if the files were deleted, false otherwise.</returns>
        public static bool DeleteHardwareConfigFiles()
        {
            bool success = false;
            bool mutexTaken = false;
            try
            {
                mutexTaken = fileMutex.WaitOne(FileMutexTimeout);
                if (mutexTaken)
                {
                    // The list is taken first, so the deletes do not run against a live directory
                    // enumeration.
                    GetHardwareConfigFiles().ToList().ForEach(System.IO.File.Delete);
                    success = true;
                }
                else
                {
                    throw new TimeoutException("Timed out waiting for file mutex");
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "DeleteHardwareConfigFiles: Failed with {0}", ex);
            }
            finally
            {
                if (mutexTaken)
                {
                    fileMutex.ReleaseMutex();
                }
            }

            return success;
        }

        /// <summary>
        /// Wrapper for DeleteHardwareConfigFiles(), for compatibility with debug console commands.
        /// </summary>
        private static void DeleteHardwareConfigFilesCmd()
        {
            DeleteHardwareConfigFiles();
        }

        /// <summary>
        /// Export the hardware configuration file to a connected USB key. If no hardware configuration file exists,
        /// exits silently.
        /// </summary>
        /// <returns>True if the file was exported, false otherwise.</returns>
        public static bool ExportHardwareConfigFiles()
        {
            bool wasExported = false;

            var configFiles = GetHardwareConfigFiles().ToList();
            if (configFiles.Count == 0)
            {
                return false;
            }

            // Only the first removable drive reported is used, even when several are connected.
            System.IO.DriveInfo usbDrive = DriveInfo.GetDrives().FirstOrDefault(drive => drive.DriveType == System.IO.DriveType.Removable);
            if (usbDrive == null)
            {
                return false;
            }

            try
            {
                string configurationCollectionName = Path.Combine(usbDrive.Name, SystemFilePaths.ProductExportRootDirName, "HardwareConfigurations");

                // CreateDirectory also creates the product export root if it is absent.
                if (!Directory.Exists(configurationCollectionName))
                {
                    Directory.CreateDirectory(configurationCollectionName);
                }

                foreach (string configFile in configFiles)
                {
                    string fileName = Path.GetFileName(configFile);

                    if (!string.IsNullOrEmpty(fileName))
                    {
                        string destFile = Path.Combine(configurationCollectionName, fileName);

                        // File.Copy without the overwrite flag throws when the target exists, so
                        // an earlier export is removed first.
                        if (File.Exists(destFile))
                        {
                            File.Delete(destFile);
                        }

                        File.Copy(configFile, destFile);
                    }
                }
                
                // This is reached only if every file was copied. A failure part way through leaves
                // the files already copied on the drive and returns false.
                wasExported = true;
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Could not export hardware config files with {0}", ex);
            }

            return wasExported;
        }

        /// <summary>
        /// Gets the names of the config files that exist for this machine.
        /// </summary>
        private static IEnumerable<string> GetHardwareConfigFiles()
        {
            return Directory.GetFiles(SystemFilePaths.ConfigFileDir, "HardwareConfiguration_*.xml", SearchOption.TopDirectoryOnly);
        }

        /// <summary>
        /// Determines the screen bay Regular for a user-selectable tile from its tile id.
        /// (The returned screen bay Regular and the input tile id are independent: they could have any relative values.)
        /// </summary>
        /// <param name="tileId">The tile id of the tile for which the screen bay Regular is found.</param>
        /// <returns>The screen bay Regular found. Null if the given tile id is not found.</returns>
        public static int? GetBayRegularFromTileId(int tileId)
        {
            int? bayRegular = null;
            foreach (TileConfig config in GetTileConfigs())
            {
                if (config.TileType.IsChannelTileType() && (config.Id == tileId))
                {
                    bayRegular = config.Regular;
                }
            }

            if (bayRegular == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find bay regular for tile 0x{0:x4}", tileId);
            }
            else if (!AssignerRegularityHelper.IsRegularValid(AssignerRegularity.PerBay, bayRegular.Value))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Bay regular {1} for tile 0x{0:x4} is invalid.", tileId,
                                    bayRegular);
                // An out-of-range regular is treated the same as a missing one.
                bayRegular = null;
            }

            if (bayRegular == null)
            {
                ShowHardwareConfig();
            }

            return bayRegular;
        }

        /// <summary>
        /// Determines the tile id for a user-selectable tile from its screen bay Regular.
        /// (The returned tile id and the input screen bay Regular are independent: they could have any relative values.)
        /// </summary>
        /// <param name="bayRegular">The bay Regular for which the tile id is found.</param>
        /// <returns>The tile id found. Null if the given screen bay Regular is not found.</returns>
        public static int? GetTileIdFromBayRegular(int bayRegular)
        {
            foreach (TileConfig config in GetTileConfigs())
            {
                if (config.TileType.IsChannelTileType() && (config.Regular == bayRegular))
                {
                    return config.Id;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the tile type associated with a given tile id.
        /// </summary>
        /// <param name="tileId">The tile id whose tile type is to be found.</param>
        /// <returns>The tile type found.</returns>
        public static TileType GetTileTypeFromTileId(int tileId)
        {
            foreach (TileConfig config in GetTileConfigs())
            {
                if (config.Id == tileId)
                {
                    return config.TileType;
                }
            }

            traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find tileType for tile 0x{0:x4}", tileId);

            return TileType.Unknown;
        }

        /// <summary>
        /// Gets the name of a tile based on its id.
        /// </summary>
        /// <param name="tileId">The id of the tile.</param>
        /// <returns></returns>
        public static string GetTileNameFromTileId(int tileId)
        {
            foreach (TileConfig config in GetTileConfigs())
            {
                if (config.Id == tileId)
                {
                    return config.Name;
                }
            }

            traceSource.TraceEvent(TraceEventType.Error, 0, "Failed to find name for tile 0x{0:x4}", tileId);

            return string.Empty;
        }

        /// <summary>
        /// Checks whether the tile with the given tile id is physically located on the Master section
        /// as opposed to being remoted to a bay. (The opposite state to remoted.)
        /// </summary>
        /// <param name="tileId">The tile id of the tile of interest.</param>
        /// <returns>True: the tile with the given tile id is physically located on the Master section,
        /// False: otherwise. </returns>
        public static bool TileIdIsLocal(int tileId)
        {
            bool retVal = false;
            TileConfig tileConfig = GetTileConfigFromTileId(tileId);

            if (tileConfig == null)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "TileIdIsLocal given invalid tileId {0}.", tileId);
            }
            else
            {
                retVal = !IsRemoteTile(tileConfig);
            }

            return retVal;
        }
        
        /// <summary>
        /// Remote tiles are marked only by sitting in row RemoteTileRow (3). No layout here uses
        /// row 3 for a tile on the main surface.
        /// </summary>
        private static bool IsRemoteTile(TileConfig tileConfig)
        {
            return ((tileConfig.Row == RemoteTileRow));
        }

        /// <summary>
        /// Returns the <see cref="TileConfig"/> object associated with the given tileId.
        /// </summary>
        /// <param name="tileId">The tile identifier of the TileConfig object to return</param>
        /// <returns>The associated <see cref="TileConfig"/> instance, if found, or null if not found</returns>
        public static TileConfig GetTileConfigFromTileId(int tileId)
        {
            return GetTileConfigs().FirstOrDefault(tile => (tile.Id == tileId));
        }

        /// <summary>
        /// Returns the hardware configuration tile configurations.
        /// </summary>
        /// <returns>An array of TileConfig objects.</returns>
        public static TileConfig[] GetTileConfigs()
        {
            return currentConfig.Tiles;
        }

        /// <summary>
        /// Remote tiles sort as if they were in row 0, so they fall in among the row-0 tiles by
        /// column. For example, a remote tile at column 1 sorts before a row-0 tile at column 2.
        /// </summary>
        private static void GetSortPosition(TileConfig tileConfig, out int row, out int column)
        {
            row = tileConfig.Row;
            column = tileConfig.Column;
            if (IsRemoteTile(tileConfig))
            {
                row = 0;
            }
        }
        /// <summary>
        /// Returns the supplied tiles, sorted from left to right, top to bottom.
        /// Supplying null returns null.
        /// </summary>
        /// <param name="tiles">The tile configs to be sorted.</param>
        public static TileConfig[] OrderTileConfigs(IEnumerable<TileConfig> tiles)
        {
            if (tiles == null)
            {
                return null;
            }

            var result = tiles.ToArray();
            Array.Sort<TileConfig>(result, ((first, second) =>
            {
                int firstRow;
                int firstColumn;
                GetSortPosition(first, out firstRow, out firstColumn);

                int secondRow;
                int secondColumn;
                GetSortPosition(second, out secondRow, out secondColumn);

                if (firstRow > secondRow)
                {
                    return 1;
                }
                else if (firstRow < secondRow)
                {
                    return -1;
                }
                else if (firstColumn < secondColumn)
                {
                    return -1;
                }
                else if (firstColumn > secondColumn)
                {
                    return 1;
                }

                return 0;
            }));
            return result;
        }

        /// <summary>
        /// Returns the hardware configuration screen configurations.
        /// </summary>
        /// <returns>An array screen layout data.</returns>
        public static ScreenConfig[] GetScreenConfigs()
        {
            return currentConfig.Screens;
        }

        /// <summary>
        /// Fires when the follow-detail setting has been changed.
        /// </summary>
        public static event EventHandler<FollowDetailTileIdEventArgs> FollowDetailTileIdChanged;

        /// <summary>
        /// Return the stored value of the follow detail tile id.
        /// </summary>
        public static int? GetFollowDetailTileId()
        {
            return currentConfig.FollowDetailTileId;
        }


        /// <summary>
        /// Picks the first channel tile in the same column as the first screen of the given type,
        /// ignoring rows. If either lookup fails, the id is set to null rather than left unchanged,
        /// and listeners are told in both cases.
        /// </summary>
        private static void UpdateFollowDetailTile(ScreenType screenType)
        {
            ScreenConfig screenConfig = currentConfig.Screens.FirstOrDefault(screen => screen.ScreenType == screenType);
            if (screenConfig == null)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "UpdateFollowDetailTile: Unable to find any screens of type {0}", screenType);

                // record a value of null in the config.
                SetFollowDetailTileId(null);

                return;
            }

            TileConfig tileConfig = currentConfig.Tiles.FirstOrDefault(tile => tile.TileType.IsChannelTileType() && tile.Column == screenConfig.Column);
            if (tileConfig != null)
            {
                SetFollowDetailTileId(tileConfig.Id);
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0,
                                    "UpdateFollowDetailTile: Unable to find a channel tile underneath screen {0}",
                                    screenType);

                // record a value of null in the config.
                SetFollowDetailTileId(null);
            }
        }

        private static void SetFollowDetailTileId(int? tileId)
        {
            // currentConfig may be the same object as a defaultConfigs entry, so this also changes
            // what EnsureDefaultHardwareConfigFileExists would write for that model.
            currentConfig.FollowDetailTileId = tileId;
            RaiseFollowDetailTileIdChanged();
        }

        /// <summary>
        /// Finds a tile bay regular under the specified screen.
        /// </summary>
        /// <param name="screenType">The type of the screen to lookup when finding a tile bay regular.</param>
        /// <returns>The tile bank, nullable.  Will be null if no tile existed under the specified screen.</returns>
        public static int? FindTileUnderScreenBayRegular(ScreenType screenType)
        {
            ScreenConfig screen = currentConfig.Screens.FirstOrDefault(s => s.ScreenType == screenType);
            if (screen == null)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "FindTileUnderScreenBayRegular: Unable to find any screens of type {0}", screenType);
                return null;
            }

            TileConfig tile = currentConfig.Tiles.FirstOrDefault(t => t.TileType.IsChannelTileType() && t.Column == screen.Column);
            return tile != null ? tile.Regular : (int?)null;
        }

        /// <summary>
        /// The screen for a tile is expected in the same column, one row higher. A remote tile in
        /// row 3 maps to row 1. For example, a tile at row 0, column 6 maps to row 1, column 6.
        /// </summary>
        private static void GetScreenPositionAboveTile(int tileColumn, int tileRow, out int screenColumn, out int screenRow)
        {
            screenColumn = tileColumn;
            screenRow = tileRow != RemoteTileRow ? tileRow + 1 : 1;
        }

        /// <summary>
        /// Translates a tile id into a screen type.
        /// </summary>
        /// <param name="tileId"></param>
        /// <param name="screenType">The target screen type.</param>
        /// <returns>True if a screen type was determined successfully.</returns>
        public static bool GetScreenTypeForTileId(int tileId, out ScreenType screenType)
        {
            TileConfig tile = currentConfig.Tiles.FirstOrDefault(t => t.Id == tileId && t.TileType.IsChannelTileType());
            if (tile != null)
            {
                int column;
                int row;
                GetScreenPositionAboveTile(tile.Column, tile.Row, out column, out row);

                // get the screen.
                ScreenConfig screen = FindScreenAt(column, row);
                if (screen != null)
                {
                    screenType = screen.ScreenType;
                    return true;
                }
            }

            screenType = ScreenType.Main;
            return false;
        }

        /// <summary>
        /// Tests whether the channel tile in the given bank is placed below a screen or not.
        /// </summary>
        /// <param name="bay"></param>
        /// <returns></returns>
        public static bool IsTileBelowScreen(int bay)
        {
            int tileRow;
            int tileColumn;
            if (!TryGetChannelTilePosition(bay, out tileRow, out tileColumn))
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "IsTileBelowScreen: Unable to determine position of channel tile in bay {0}", bay);
                return false;
            }

            int searchColumn;
            int searchRow;
            GetScreenPositionAboveTile(tileColumn, tileRow, out searchColumn, out searchRow);
            return (FindScreenAt(searchColumn, searchRow) != null);
        }

        /// <summary>
        /// Is running the single tile hardware emulator
        /// </summary>
        /// <returns></returns>
        public static bool IsSingleChannelTileConsole()
        {
            return GetTileConfigs().Count(tileConfig => tileConfig.TileType.IsChannelTileType()) == 1;
        }

        /// <summary>
        /// Does this console have an master section
        /// </summary>
        /// <returns></returns>
        public static bool HasMasterTile()
        {
            return GetTileConfigs().Any(tileConfig => tileConfig.TileType.IsMasterTileType());
        }

        /// <summary>
        /// Determines which screen groups a tile is in. Currently tiles are either on the Main group or the
        /// Overview group so this really is a Main of Overview decision.
        /// </summary>
        /// <param name="tileBay"></param>
        /// <returns></returns>
        public static ScreenType GetScreenGroupFromTileBay(int tileBay)
        {
            return TileIsInLeftScreenGroup(tileBay) ? ScreenType.Main : ScreenType.Overview;
        }

        /// <summary>
        /// Determines which screen groups a tile is in. Currently tiles are either on the Main group or the
        /// Overview group so this really is a Main of Overview decision.
        /// </summary>
        /// <param name="tileBay"></param>
        /// <returns></returns>
        public static int GetScreenGroupFromTileBayAsInt(int tileBay)
        {
            return 1 + (int)GetScreenGroupFromTileBay(tileBay);
        }

        /// <summary>
        /// Finds the screen hanging above/below the specified bay, and checks whether it is the left screen
        /// of the split screen.
        /// </summary>
        /// <param name="bay"></param>
        /// <returns></returns>
        public static bool TileIsInLeftScreenGroup(int bay)
        {
            bool isInLeftGroup = true;

            traceSource.TraceEvent(TraceEventType.Information, String.Format("Checking if tile in bay {0} is in the left screen group.", bay));

            // Find the hardware configuration containing the user-selectable tile in the specified bay.
            int tileRow;
            int tileColumn;
            // The first channel tile whose regular equals the bay is the one that counts.
            if (TryGetChannelTilePosition(bay, out tileRow, out tileColumn))
            {
                traceSource.TraceEvent(TraceEventType.Verbose, String.Format("Tile in bay {0} is in row {1}, column {2}.", bay, tileRow, tileColumn));

                // locate the screen above or below to that tile in oder to perform our test.
                ScreenConfig foundScreen = null;
                {
                    // first search in the same column as the tile.
                    int searchColumn;
                    int searchRow;
                    GetScreenPositionAboveTile(tileColumn, tileRow, out searchColumn, out searchRow);
                    foundScreen = FindScreenAt(searchColumn, searchRow);

                    // if we didn't find anything above the tile, look in adjacent columns.
                    if (foundScreen == null)
                    {
                        traceSource.TraceEvent(TraceEventType.Verbose, String.Format("Unable to find screen in row {0}, column {1}, searching adjacent columns", searchRow, searchColumn));

                        // The search widens outward one column at a time and tests left before
                        // right at each distance. For tile column 5, the order is 4, 6, 3, 7 and
                        // so on, down to column 0 and up to column 15. Only row 1 is searched
                        // here.
                        for (int i = tileColumn - 1, right = tileColumn + 1; i >= 0 || right <= 15; --i, ++right)
                        {
                            if (i >= 0)
                            {
                                foundScreen = FindScreenAt(i, 1);
                                if (foundScreen != null)
                                {
                                    traceSource.TraceEvent(TraceEventType.Verbose, String.Format("Searched left column {0}, found screen in row {1} column {2}", i, foundScreen.Row, foundScreen.Column));
                                    break;
                                }
                            }

                            if (right <= 15)
                            {
                                foundScreen = FindScreenAt(right, 1);
                                if (foundScreen != null)
                                {
                                    traceSource.TraceEvent(TraceEventType.Verbose, String.Format("Searched right column {0}, found screen in row {1} column {2}", right, foundScreen.Row, foundScreen.Column));
                                    break;
                                }
                            }
                        }
                    }
                }

                // determine position of the left screen.
                if (foundScreen != null)
                {
                    int leftScreenRow;
                    int leftScreenColumn;
                    // The leftmost screen is the one with the lowest column.
                    if (TryGetLeftScreenPosition(out leftScreenRow, out leftScreenColumn))
                    {
                        // Row and column must both match, so a screen in the same column but a
                        // different row does not count as the left screen.
                        isInLeftGroup = foundScreen.Row == leftScreenRow && foundScreen.Column == leftScreenColumn;
                        traceSource.TraceEvent(TraceEventType.Verbose, String.Format("TileIsInLeftScreenGroup: Is found screen the left hand screen ? {0}.", isInLeftGroup));
                    }
                    else
                    {
                        traceSource.TraceEvent(TraceEventType.Error, 0,
                                            "TileIsInLeftScreenGroup: Failed to find the left-hand screen.");
                    }
                }
                else
                {
                    traceSource.TraceEvent(TraceEventType.Warning, 0, "TileIsInLeftScreenGroup: Failed to find a screen nearest channel tile in bay {0}", bay);
                }
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "TileIsInLeftScreenGroup: Failed to find position for channel tile in bay {0}", bay);
            }

            return isInLeftGroup;
        }


        /// <summary>
        /// Returns null rather than an empty list when nothing is found, because ShowHardwareConfig
        /// treats null as an empty or fully printed cell. Each call builds a new list, so removing
        /// items from it does not touch the configuration.
        /// </summary>
        private static List<TileConfig> FindTilesAt(int column, int row)
        {
            if (currentConfig.Tiles == null)
            {
                return null;
            }

            var result = currentConfig.Tiles.Where(tile => tile.Column == column && tile.Row == row).ToList();
            return (result.Count > 0) ? result : null;
        }

        private static List<ScreenConfig> FindScreensAt(int column, int row)
        {
            if (currentConfig.Screens == null)
            {
                return null;
            }

            var result = currentConfig.Screens.Where(screen => screen.Column == column && screen.Row == row).ToList();
            return (result.Count > 0) ? result : null;
        }

        /// <summary>
        /// Returns the first channel tile whose regular equals the bay. The outputs are 0,0 when it
        /// fails, so they are meaningful only when the return value is true.
        /// </summary>
        private static bool TryGetChannelTilePosition(int bay, out int row, out int column)
        {
            row = 0;
            column = 0;

            foreach (var tileConfig in GetTileConfigs())
            {
                if (tileConfig.TileType.IsChannelTileType() && tileConfig.Regular == bay)
                {
                    row = tileConfig.Row;
                    column = tileConfig.Column;
                    return true;
                }
            }

            return false;
        }

        private static ScreenConfig FindScreenAt(int column, int row)
        {
            if (currentConfig.Screens == null)
            {
                return null;
            }

            return currentConfig.Screens.FirstOrDefault(screen => screen.Column == column && screen.Row == row);
        }

        /// <summary>
        /// OrderBy is stable, so when several screens share the lowest column, the one earliest in
        /// the array is chosen.
        /// </summary>
        private static bool TryGetLeftScreenPosition(out int row, out int column)
        {
            row = 0;
            column = 0;

            var arrScreens = GetScreenConfigs();
            if (arrScreens == null)
            {
                return false;
            }

            var screenConfig = arrScreens.OrderBy(screen => screen.Column).FirstOrDefault();
            if (screenConfig == null)
            {
                return false;
            }

            row = screenConfig.Row;
            column = screenConfig.Column;
            return true;
        }

        private static void ListScreensAndTiles()
        {
            Console.WriteLine(currentConfig.GetStringOfScreensAndTiles());
        }

        /// <summary>
        /// Prints the layout as a grid to the console: top row first, columns left to right, each
        /// cell 18 characters plus a '|' separator. A cell holding several items takes extra lines,
        /// with screens before tiles. The follow-detail tile is marked with " *".
        /// </summary>
        private static void ShowHardwareConfig()
        {
            bool hasScreens = currentConfig.Screens != null && currentConfig.Screens.Any();
            bool hasTiles = currentConfig.Tiles != null && currentConfig.Tiles.Any();

            // An empty or missing list counts as column 0 and row 0, so the grid is always at
            // least one cell.
            int maxScreenColumn = hasScreens ? currentConfig.Screens.Select(screen => screen.Column).Max() : 0;
            int maxTileColumn = hasTiles ? currentConfig.Tiles.Select(tile => tile.Column).Max() : 0;
            // A layout with a remote tile in row 3 prints four rows even if nothing sits in row 2.
            int maxColumn = (maxScreenColumn > maxTileColumn) ? maxScreenColumn : maxTileColumn;

            int maxScreenRow = hasScreens ? currentConfig.Screens.Select(screen => screen.Row).Max() : 0;
            int maxTileRow = hasTiles ? currentConfig.Tiles.Select(tile => tile.Row).Max() : 0;
            int maxRow = (maxScreenRow > maxTileRow) ? maxScreenRow : maxTileRow;

            Console.WriteLine("Console Hardware Config; {0} columns & {1} rows:", maxColumn + 1, maxRow + 1);

            var arrTiles = new List<TileConfig>[maxColumn + 1][];
            for (int i = 0; i <= maxColumn; ++i)
            {
                arrTiles[i] = new List<TileConfig>[maxRow + 1];
            }

            var arrScreens = new List<ScreenConfig>[maxColumn + 1][];
            for (int i = 0; i <= maxColumn; ++i)
            {
                arrScreens[i] = new List<ScreenConfig>[maxRow + 1];
            }

            for (int column = 0; column <= maxColumn; ++column)
            {
                for (int row = 0; row <= maxRow; ++row)
                {
                    arrTiles[column][row] = FindTilesAt(column, row);
                    arrScreens[column][row] = FindScreensAt(column, row);
                }
            }

            // Rows are printed from the highest number down, so row 0 appears at the bottom.
            for (int row = maxRow; row >= 0; --row)
            {
                // Each column takes 19 characters, 18 of padding plus '|', and the trailing "-"
                // covers the final '|'. For example, 12 columns give 228 dashes plus 1.
                for (int i = 0; i < (maxColumn + 1) * 19; ++i)
                {
                    Console.Write("-");
                }
                Console.WriteLine("-");

                bool fTilesLeftInRow;
                // Each pass prints one item from every cell in this row. The loop repeats while
                // any cell still holds more, so stacked items appear on following lines.
                do
                {
                    fTilesLeftInRow = false;
                    var arrRow = new object[maxColumn + 1];
                    for (int column = 0; column <= maxColumn; ++column)
                    {
                        // When a cell has both screens and tiles, all its screens are printed
                        // before any of its tiles.
                        if (arrScreens[column][row] != null)
                        {
                            arrRow[column] = arrScreens[column][row][0];
                            arrScreens[column][row].RemoveAt(0);
                            if (arrScreens[column][row].Count == 0)
                            {
                                arrScreens[column][row] = null;
                                fTilesLeftInRow |= arrTiles[column][row] != null;
                            }
                            else
                            {
                                fTilesLeftInRow = true;
                            }
                        }
                        else if (arrTiles[column][row] != null)
                        {
                            arrRow[column] = arrTiles[column][row][0];
                            arrTiles[column][row].RemoveAt(0);

                            if (arrTiles[column][row].Count == 0)
                            {
                                arrTiles[column][row] = null;
                            }
                            else
                            {
                                fTilesLeftInRow = true;
                            }
                        }
                    }

                    // log row by row the grid of screens and tiles.
                    for (int column = 0; column <= maxColumn; ++column)
                    {
                        Console.Write("|");
                        if (arrRow[column] is ScreenConfig)
                        {
                            Console.Write("Screen".PadRight(18));
                        }
                        else
                        {
                            TileConfig tileConfigArrow = arrRow[column] as TileConfig;
                            if (tileConfigArrow != null)
                            {
                                // Longer type names are not truncated by PadRight and will push
                                // the columns out of line.
                                string builder = tileConfigArrow.TileType.ToString();
                                if (tileConfigArrow.Id == currentConfig.FollowDetailTileId)
                                {
                                    builder += " *";
                                }

                                builder = builder.PadRight(18);
                                Console.Write(builder);
                            }
                            else
                            {
                                Console.Write(string.Empty.PadRight(18));
                            }
                        }
                    }

                    Console.WriteLine("|");

                    for (int column = 0; column <= maxColumn; ++column)
                    {
                        Console.Write("|");
                        ScreenConfig screenConfigarrow = arrRow[column] as ScreenConfig;
                        if (screenConfigarrow != null)
                        {
                            Console.Write(screenConfigarrow.ScreenTypeString.PadRight(18));
                        }
                        else
                        {
                            TileConfig tileConfigArrow = arrRow[column] as TileConfig;
                            if (tileConfigArrow != null)
                            {
                                Console.Write(tileConfigArrow.HexId.PadRight(18));
                            }
                            else
                            {
                                Console.Write(string.Empty.PadRight(18));
                            }
                        }
                    }
                    Console.WriteLine("|");
                }
                while (fTilesLeftInRow);
            }

            for (int i = 0; i < (maxColumn + 1) * 19; ++i)
            {
                Console.Write("-");
            }
            Console.WriteLine("-");
        }

        #region Data Members

        /// <summary>
        /// This is declared before the tables and the static constructor body that log through it.
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("ConsoleHardwareConfigStore", SourceLevels.Information);

        public const int BroadcastTileStartingColumn = 4;
        /// <summary>
        /// This row marks a remote tile. See IsRemoteTile, GetSortPosition and
        /// GetScreenPositionAboveTile.
        /// </summary>
        public const int RemoteTileRow = 3;

        public const PhysicalModel DefaultBroadcastTileConfigPhysicalModel = PhysicalModel.T500;

        /// <summary>
        /// The delegate is copied to a local first, so a handler removed between the null check and
        /// the call cannot cause a null reference. The sender is null because the class is static.
        /// </summary>
        static private void RaiseFollowDetailTileIdChanged()
        {
            var tileIdChanged = FollowDetailTileIdChanged;
            if (tileIdChanged != null)
            {
                // The id is read again from currentConfig, so listeners see the value just stored.
                tileIdChanged(null, new FollowDetailTileIdEventArgs { FollowDetailTileId = GetFollowDetailTileId() });
            }
        }

        /// <summary>
        /// Each table below is a default layout that is shared by reference with defaultConfigs.
        /// Fader tiles take Bank regulars 0 to 2 for tiles 1 to 3, and 4 and 5 for the remote
        /// tiles. Panel tiles all use Panel regular 0.
        /// </summary>
        private static readonly TileConfig[] ssrMono300Tiles =
        {
            // 0100 Fader Tile 1 (bank 1)
            new TileConfig(TileType.LiveChannel, "0100", 0, 2, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 0), "Fader Tile 1"),
            // 0101 Fader Tile 2 (bank 2)
            new TileConfig(TileType.LiveChannel, "0101", 0, 3, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 1), "Fader Tile 2"),
            // 0102 Fader Tile 3 (bank 3)
            new TileConfig(TileType.LiveChannel, "0102", 0, 4, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 2), "Fader Tile 3"),

            // 0F04 Control Tile
            new TileConfig(TileType.Lx50Control, "0F04", 1, 2, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Control Tile"),
            // 0A04 Master Tile
            new TileConfig(TileType.L650Master, "0A04", 1, 4, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Master Tile"),
            
            // 0104 Remote Fader Tile 1
            new TileConfig(TileType.LiveChannel, "0104", RemoteTileRow, 1, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 4), "Remote Fader Tile 1"),
            // 0105 Remote Fader Tile 2
            new TileConfig(TileType.LiveChannel, "0105", RemoteTileRow, 5, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 5), "Remote Fader Tile 2"),
        };

        /// <summary>
        /// The ordinal of "Fader Tile 1" does not follow its column here. It sits to the right of
        /// tile 2, so OrderTileConfigs and the ordinal give different orders.
        /// </summary>
        private static readonly TileConfig[] liveSurfaceCompactS500Tiles =
        {
            // 0100 Fader Tile 1 (bank 1)
            new TileConfig(TileType.LiveChannel, "0100", 0, 3, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 0), "Fader Tile 1"),
            // 0101 Fader Tile 2 (bank 2)
            new TileConfig(TileType.LiveChannel, "0101", 0, 2, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 1), "Fader Tile 2"),
            // 0102 Fader Tile 3 (bank 3)
            new TileConfig(TileType.LiveChannel, "0102", 1, 2, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 2), "Fader Tile 3"),

            // 0204 Master Tile
            new TileConfig(TileType.L500Master, "0204", 0, 4, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Master Tile"),

            // 0F04 Control Tile
            new TileConfig(TileType.Lx50Control, "0F04", 1, 4, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Control Tile"),

            // 0104 Remote Fader Tile 1
            new TileConfig(TileType.LiveChannel, "0104", RemoteTileRow, 1, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 4), "Remote Fader Tile 1"),
            // 0105 Remote Fader Tile 2
            new TileConfig(TileType.LiveChannel, "0105", RemoteTileRow, 5, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 5), "Remote Fader Tile 2"),
        };

        private static readonly TileConfig[] liveSurfaceS500Tiles =
        {
            // 0100 Fader Tile 1 (bank 1)
            new TileConfig(TileType.LiveChannel, "0100", 0, 3, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 0), "Fader Tile 1"),
            // 0101 Fader Tile 2 (bank 2)
            new TileConfig(TileType.LiveChannel, "0101", 0, 2, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 1), "Fader Tile 2"),
            // 0102 Fader Tile 3 (bank 3)
            new TileConfig(TileType.LiveChannel, "0102", 1, 2, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 2), "Fader Tile 3"),

            // 0204 Master Tile
            new TileConfig(TileType.L500Master, "0204", 0, 4, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Master Tile"),

            // 0304 Control Tile
            new TileConfig(TileType.LiveControl, "0304", 1, 4, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Control Tile"),

            // 0104 Remote Fader Tile 1
            new TileConfig(TileType.LiveChannel, "0104", RemoteTileRow, 1, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 4), "Remote Fader Tile 1"),
            // 0105 Remote Fader Tile 2
            new TileConfig(TileType.LiveChannel, "0105", RemoteTileRow, 5, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 5), "Remote Fader Tile 2"),
        };

        private static readonly TileConfig[] papyrusS500Tiles =
        {
            // 0100 Fader Tile 1 (bank 1)
            new TileConfig(TileType.LiveChannel, "0100", 0, 2, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 0), "Fader Tile 1"),
            // 0101 Fader Tile 2 (bank 2)
            new TileConfig(TileType.LiveChannel, "0101", 0, 3, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 1), "Fader Tile 2"),
            // 0102 Fader Tile 3 (bank 3)
            new TileConfig(TileType.LiveChannel, "0102", 0, 4, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 2), "Fader Tile 3"),

            // 0804 Misc Functions Tile
            new TileConfig(TileType.LiveMiscFuncTile, "0804", 1, 2, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Misc Functions Tile"),
            // 0A04 Master Tile
            new TileConfig(TileType.L450Master, "0A04", 1, 4, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Master Tile"),

            // 0104 Remote Fader Tile 1
            new TileConfig(TileType.LiveChannel, "0104", RemoteTileRow, 1, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 4), "Remote Fader Tile 1"),
            // 0105 Remote Fader Tile 2
            new TileConfig(TileType.LiveChannel, "0105", RemoteTileRow, 5, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 5), "Remote Fader Tile 2"),
        };

        private static readonly TileConfig[] ss500PlusTiles =
        {
            // 0100 Fader Tile 1 (bank 1)
            new TileConfig(TileType.LiveChannel, "0100", 0, 3, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 0), "Fader Tile 1"),
            // 0101 Fader Tile 2 (bank 2)
            new TileConfig(TileType.LiveChannel, "0101", 0, 2, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 1), "Fader Tile 2"),
            // 0102 Fader Tile 3 (bank 3)
            new TileConfig(TileType.LiveChannel, "0102", 2, 2, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 2), "Fader Tile 3"),

            // 0404 Master Tile
            new TileConfig(TileType.L300Master, "0404", 1, 4, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Master Tile"),

            // 0F04 Control Tile
            new TileConfig(TileType.Lx50Control, "0F04", 1, 3, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Control Tile"),

            // 0104 Remote Fader Tile 1
            new TileConfig(TileType.LiveChannel, "0104", RemoteTileRow, 1, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 4), "Remote Fader Tile 1"),
            // 0105 Remote Fader Tile 2
            new TileConfig(TileType.LiveChannel, "0105", RemoteTileRow, 5, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 5), "Remote Fader Tile 2"),
        };

        private static readonly TileConfig[] cambriaTiles =
        {
            // 0100 Fader Tile 1 (bank 1)
            new TileConfig(TileType.LiveChannel, "0100", 0, 3, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 0), "Fader Tile 1"),
            // 0101 Fader Tile 2 (bank 2)
            new TileConfig(TileType.LiveChannel, "0101", 0, 2, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 1), "Fader Tile 2"),
            // 0102 Fader Tile 3 (bank 3)
            new TileConfig(TileType.LiveChannel, "0102", 2, 2, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 2), "Fader Tile 3"),

            // 0404 Master Tile
            new TileConfig(TileType.L300Master, "0404", 1, 4, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Master Tile"),

            // 0304 Control Tile
            new TileConfig(TileType.LiveControl, "0304", 1, 3, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Control Tile"),

            // 0104 Remote Fader Tile 1
            new TileConfig(TileType.LiveChannel, "0104", RemoteTileRow, 1, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 4), "Remote Fader Tile 1"),
            // 0105 Remote Fader Tile 2
            new TileConfig(TileType.LiveChannel, "0105", RemoteTileRow, 5, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 5), "Remote Fader Tile 2"),
        };

        private static readonly TileConfig[] cambridgeTiles =
        {
            // 0100 Fader Tile 1 (bank 1)
            new TileConfig(TileType.LiveChannel, "0100", 0, 2, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 0), "Fader Tile 1"),
            // 0101 Fader Tile 2 (bank 2)
            new TileConfig(TileType.LiveChannel, "0101", 0, 3, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 1), "Fader Tile 2"),
            // 0102 Fader Tile 3 (bank 3)
            new TileConfig(TileType.LiveChannel, "0102", 0, 4, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 2), "Fader Tile 3"),

            // 0604 Master Tile
            new TileConfig(TileType.L200Master, "0604", 1, 3, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Master Tile"),

            // 0104 Remote Fader Tile 1
            new TileConfig(TileType.LiveChannel, "0104", RemoteTileRow, 1, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 4), "Remote Fader Tile 1"),
            // 0105 Remote Fader Tile 2
            new TileConfig(TileType.LiveChannel, "0105", RemoteTileRow, 5, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 5), "Remote Fader Tile 2"),
        };

        private static readonly TileConfig[] ss300Tiles =
        {
            // 0100 Fader Tile 1 (bank 1)
            new TileConfig(TileType.LiveChannel, "0100", 0, 2, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 0), "Fader Tile 1"),
            // 0101 Fader Tile 2 (bank 2)
            new TileConfig(TileType.LiveChannel, "0101", 2, 2, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 1), "Fader Tile 2"),
            // 0102 Fader Tile 3 (bank 3)
            new TileConfig(TileType.LiveChannel, "0102", 2, 3, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 2), "Fader Tile 3"),

            // 0704 Master Tile
            new TileConfig(TileType.L100Master, "0704", 0, 3, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Master Tile"),

            // 0104 Remote Fader Tile 1
            new TileConfig(TileType.LiveChannel, "0104", RemoteTileRow, 1, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 4), "Remote Fader Tile 1"),
            // 0105 Remote Fader Tile 2
            new TileConfig(TileType.LiveChannel, "0105", RemoteTileRow, 5, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 5), "Remote Fader Tile 2"),
        };

        /// <summary>
        /// This layout has no remote tiles.
        /// </summary>
        private static readonly TileConfig[] ss100Tiles =
        {
            // 0100 Fader Tile 1 (bank 1)
            new TileConfig(TileType.LiveChannel, "0100", 0, 2, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 0), "Fader Tile 1"),
            // 0101 Fader Tile 2 (bank 2)
            new TileConfig(TileType.LiveChannel, "0101", 0, 3, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 1), "Fader Tile 2"),
            // 0102 Fader Tile 3 (bank 3)
            new TileConfig(TileType.LiveChannel, "0102", 1, 3, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 2), "Fader Tile 3"),

            // 0504 Master Tile
            new TileConfig(TileType.Unknown, "0504", 0, 4, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Master Tile"),
            // 0304 Control Tile
            new TileConfig(TileType.LiveControl, "0304", 1, 4, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Control Tile"),
        };

        /// <summary>
        /// The bank ordinals do not follow column order. Tile 1 (row 1) and tile 2 (row 0) share
        /// column 4, and tiles 5 and 6 share column 11.
        /// </summary>
        private static readonly TileConfig[] broadcastTiles =
        {
            // 2014 Fader Tile 1 (bank 1)
            new TileConfig(TileType.BroadcastChannel, "2014", 1, 4, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 0), "Fader Tile 1"),
            // 2004 Fader Tile 2 (bank 2)
            new TileConfig(TileType.BroadcastChannel, "2004", 0, 4, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 1), "Fader Tile 2"),
            // 2006 Fader Tile 3 (bank 3)
            new TileConfig(TileType.BroadcastChannel, "2006", 0, 6, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 2), "Fader Tile 3"),

            // 8018 Control Tile
            new TileConfig(TileType.BroadcastControl, "8018", 1, 8, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Control Tile"),
            // 6008 Master Tile
            new TileConfig(TileType.BroadcastMaster, "6008", 0, 8, AssignerRegularity.PerConsole, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerConsole, 0), "Master Tile"),

            // 2009 Fader Tile 4 (bank 4)
            new TileConfig(TileType.BroadcastChannel, "2009", 0, 9, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 3), "Fader Tile 4"),
            // 201b Fader Tile 5 (bank 5)
            new TileConfig(TileType.BroadcastChannel, "201b", 1, 11, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 4), "Fader Tile 5"),
            // 200b Fader Tile 6 (bank 6)
            new TileConfig(TileType.BroadcastChannel, "200b", 0, 11, AssignerRegularity.PerBay, AssignerRegularityHelper.ToRegular(AssignerRegularity.PerBay, 5), "Fader Tile 6"),
        };

        // SsrMono300 1 Screen
        private static readonly ScreenConfig[] ssrMono300Screens =
        {
            new ScreenConfig(ScreenType.Main, 1, 3),
        };

        // LiveSurfaceCompactS500 1 Screen
        private static readonly ScreenConfig[] liveSurfaceCompactS500Screens =
        {
            new ScreenConfig(ScreenType.Main, 1, 3),
        };

        // LiveSurfaceS500 1 Screen
        private static readonly ScreenConfig[] liveSurfaceS500Screens =
        {
            new ScreenConfig(ScreenType.Main, 1, 3),
        };

        // PapyrusS500 1 Screen
        private static readonly ScreenConfig[] papyrusS500Screens =
        {
            new ScreenConfig(ScreenType.Main, 1, 3),
        };

        // SS500Plus 1 Screen
        private static readonly ScreenConfig[] ss500PlusScreens =
        {
            new ScreenConfig(ScreenType.Main, 1, 2),
        };

        // Cambria 1 Screen
        private static readonly ScreenConfig[] cambriaScreens =
        {
            new ScreenConfig(ScreenType.Main, 1, 2),
        };

        // Cambridge 1 Screen
        private static readonly ScreenConfig[] cambridgeScreens =
        {
            new ScreenConfig(ScreenType.Main, 1, 3),
        };

        // SS300 1 Screen
        private static readonly ScreenConfig[] ss300Screens =
        {
            new ScreenConfig(ScreenType.Main, 1, 2),
        };

        // SS100 1 Screen
        private static readonly ScreenConfig[] ss100Screens =
        {
            new ScreenConfig(ScreenType.Main, 1, 2),
        };

        // Broadcast 2 screens
        private static readonly ScreenConfig[] broadcastScreens =
        {
            new ScreenConfig(ScreenType.Main, 1, 6),
            new ScreenConfig(ScreenType.Overview, 1, 9),
        };

        /// <summary>Id of the tile that follows screen select when not running on a console.</summary>
        private const int OffConsoleFollowDetailTileId = 260;

        /// <summary>
        /// IsOnAConsole is read once, when the type is initialised. 256 and 257 written in hex are
        /// 0x0100 and 0x0101, the same digits as the ids of Fader Tile 1 and Fader Tile 2. SS100
        /// uses 257 whether or not it is on a console.
        /// </summary>
        static private readonly Dictionary<PhysicalModel, ConsoleHardwareConfig> defaultConfigs =
            new Dictionary<PhysicalModel, ConsoleHardwareConfig>
            {
                { PhysicalModel.L100, new ConsoleHardwareConfig(ss300Tiles, ss300Screens, PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole ? 256 : OffConsoleFollowDetailTileId) },
                { PhysicalModel.L200, new ConsoleHardwareConfig(cambridgeTiles, cambridgeScreens, PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole ? 257 : OffConsoleFollowDetailTileId) },
                { PhysicalModel.L300, new ConsoleHardwareConfig(cambriaTiles, cambriaScreens, PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole ? 257 : OffConsoleFollowDetailTileId) },
                { PhysicalModel.L350, new ConsoleHardwareConfig(ss500PlusTiles, ss500PlusScreens, PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole ? 257 : OffConsoleFollowDetailTileId) },
                { PhysicalModel.L450, new ConsoleHardwareConfig(papyrusS500Tiles, papyrusS500Screens, PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole ? 257 : OffConsoleFollowDetailTileId) },
                { PhysicalModel.L500L500Plus, new ConsoleHardwareConfig(liveSurfaceS500Tiles, liveSurfaceS500Screens, PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole ? 256 : OffConsoleFollowDetailTileId) },
                { PhysicalModel.L550, new ConsoleHardwareConfig(liveSurfaceCompactS500Tiles, liveSurfaceCompactS500Screens, PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole ? 256 : OffConsoleFollowDetailTileId) },
                { PhysicalModel.L650, new ConsoleHardwareConfig(ssrMono300Tiles, ssrMono300Screens, PRIRORA.UtilsLib.ProcessUtil.IsOnAConsole ? 257 : OffConsoleFollowDetailTileId) },
                { PhysicalModel.Unknown, new ConsoleHardwareConfig(ss100Tiles, ss100Screens, 257) },
                {
                    PhysicalModel.T500, new ConsoleHardwareConfig(
                        broadcastTiles,
                        broadcastScreens,
                        BroadcastSeriesFollowDetailTileId)
                },
            };


        /// <summary>Id of tile that follows screen select in Broadcast.</summary>
        public const int BroadcastSeriesFollowDetailTileId = 0x2004;

        const string ConfigFilePrefix = "HardwareConfiguration";
        const string ConfigFileExtension = ".xml";
        const string ExportDirectoryName = "HardwareConfigurations";

        /// <summary>
        /// Calls will block for up to this long waiting for the hardware file mutex ('fileMutex'). More than enough.
        /// </summary>
        private const int FileMutexTimeout = 5 * 1000;

        // This object is used to serialise access to the file storing the configuration
        private static readonly Mutex fileMutex = new Mutex(false, "ConsoleHardwareConfigStore.FileMutex");

        /// <summary>
        /// This is null until Initialise or LoadHardwareConfigFile assigns it. Every lookup in this
        /// class dereferences it.
        /// </summary>
        static ConsoleHardwareConfig currentConfig;

        static bool loadedConfigurationFile;

        /// <summary>
        /// Event args for the follow-detail tile Id.
        /// </summary>
        public class FollowDetailTileIdEventArgs
        {
            /// <summary>
            /// The tile id of the tile that will follow detail.
            /// </summary>
            public int? FollowDetailTileId { get; set; }
        }

        #endregion
    }
}
