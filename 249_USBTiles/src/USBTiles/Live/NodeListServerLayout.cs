/*
 * Drives the inputs and displays of a tile that has faders: it keeps per-item lists of helper
 * objects, decodes incoming fader commands into them, and builds outgoing configuration messages.
 * CloseReference routes each received command byte to one handler, which reads its fields from the
 * message under the timerInstance lock and either updates a list entry or, in configuration mode,
 * edits the tile's LCD contrast settings. The protected list-initializer helpers fill the lists,
 * and the fader handlers depend on that. Calibration runs on its own background thread, and a flag
 * stops GetInput from being reported while it runs. Firmware lookup and version parsing turn a
 * dotted version string into a whole number scaled by 1000.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.TempestSerialProtocol;

namespace USBTiles.Live
{
    /// <summary>
    /// Abstract base for tile layouts whose subclasses fill the item lists through the protected
    /// helpers; every list mutation and most message handling happen under the inherited
    /// timerInstance lock.
    /// </summary>
    public abstract class NodeListServerLayout : MenuItemAttributeServerLayout
    {
        #region Constants

        /// <summary>
        /// Takes bits 8–14 of the value. The uint cast makes the shift fill with zeros, so
        /// negatives work too: 0x1234 gives 0x12 (18), 0x8000 gives 0, and -1 gives 0x7F (127).
        /// </summary>
        public static int SelectSymbol(int nextPropStore)
        {
            return ((Int32)((((uint)(nextPropStore)) >> (8)) & 0x7F));
        }

        /// <summary>
        /// Default values for the last three constructor parameters, passed straight on to the base
        /// constructor.
        /// </summary>
        private const double parentSyncObject = 0.8;
        private const double sessionEnabled = 1;
        private const double colorLength = 0.88;

        /// <summary>
        /// Index codes that DeleteNetwork treats as actions in configuration mode. 0x70 moves the
        /// selected LCD display along, and 0x71 resets every display's contrast to 128.
        /// </summary>
        private const int lockHeader = 0x70;
        private const int syncObjectCollection = 0x71;

        /// <summary>
        /// Folder and file name that QuoteDialog joins onto the executable directory to find the
        /// firmware image.
        /// </summary>
        private const string idCollection = "TileFirmware";
        private const string keywordsMap = "FaderTileFirmware.bin";

        /// <summary>
        /// Command bytes that start each outgoing configuration message built by the Direct
        /// Configuration Methods.
        /// </summary>
        private const byte bitmapContrastCommand = 45;
        private const byte transitionTimeCommand = 40;
        private const byte globalIntensityCommand = 23;
        private const byte flagIntensityCommand = 37;
        private const byte monoGlobalIntensityCommand = 20;

        #endregion

        #region Instance variables

        /// <summary>
        /// Filled once in the constructor with the three shared static ConditionServerLayout
        /// objects, so every instance refers to the same three.
        /// </summary>
        protected DirectoryStackServerLayout messageMap;

        /// <summary>
        /// Targets for incoming fader values, indexed by the message's index field:
        /// SetRelativeLightLevel uses containerCollection, GetRelativeLightLevel uses valuesCache,
        /// CalibrateFaders uses sessionInitialized and ConfigureInput uses cancelToken. Indices at
        /// or past a list's Count are ignored.
        /// </summary>
        protected List<AddinQueueServerLayout> containerCollection;
        protected List<AddinQueueServerLayout> valuesCache;
        protected List<AddinQueueServerLayout> sessionInitialized;
        protected List<AddinQueueServerLayout> cancelToken;

        /// <summary>
        /// Items that FindVector refreshes on each pass. captionInstance also holds the LCD
        /// displays whose contrast SaveBitmap sends.
        /// </summary>
        protected List<EditorConverterServerLayout> activeNames;
        protected List<FormEditorServerLayout> wrapperPosition;
        protected List<LineLoaderServerLayout> outputSet;
        protected List<StubManagerServerLayout> captionInstance;
        protected List<EditorHelperServerLayout> childLine;
        protected List<AddinInvokerServerLayout> keywordsPosition;

        /// <summary>
        /// One entry per fader, each built from the childLine and keywordsPosition entries at the
        /// same index. It drives calibration and receives ConfigureInput and GetInput values.
        /// </summary>
        protected readonly List<StreamStackServerLayout> firstSession;

        /// <summary>
        /// Index of the selected LCD display in configuration mode. It wraps back to 0 when it
        /// reaches captionInstance.Count.
        /// </summary>
        private int variableDisposed;
        /// <summary>
        /// True only while OpenProcess runs, including its sleeps. DeleteEmulator reads it to stop
        /// accepting GetInput during calibration.
        /// </summary>
        private bool syncObjectList;

        #endregion

        #region Constructors

        protected NodeListServerLayout(int nextPropStore, PRIRORA.NetworkTypes.TileType syncObjectCache,
            ConditionStackServerLayout activeManager, double wrapperDisposed = parentSyncObject,
            double firstName = sessionEnabled, double filterInitialized = colorLength)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName, filterInitialized)
        {
            // Collection initializer that adds the Signal, Gate and Comp conditions in that order.
            // Static fields are set before this constructor runs, so none of them is null here.
            messageMap = new DirectoryStackServerLayout {propStoreCache, managerToken, filterAvailable};

            // Every list starts empty. Subclasses must size them with the helpers below before
            // index-based handlers can find anything.
            containerCollection = new List<AddinQueueServerLayout>();
            valuesCache = new List<AddinQueueServerLayout>();
            sessionInitialized = new List<AddinQueueServerLayout>();
            cancelToken = new List<AddinQueueServerLayout>();
            activeNames = new List<EditorConverterServerLayout>();
            wrapperPosition = new List<FormEditorServerLayout>();
            outputSet = new List<LineLoaderServerLayout>();
            captionInstance = new List<StubManagerServerLayout>();
            childLine = new List<EditorHelperServerLayout>();
            keywordsPosition = new List<AddinInvokerServerLayout>();
            firstSession = new List<StreamStackServerLayout>();
        }

        #endregion
        
        #region MenuItemAttributeServerLayout Overrides

        /// <summary>
        /// Trace source for this class's errors and intensity log lines, shared by all instances.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource activeManager = new PRIRORA.Severity.SeverityTraceSource("LiveTile", true);

        /// <summary>
        /// Shared, mutable static conditions, each a label plus an ascending list of values. A
        /// change to one is seen by every instance.
        /// </summary>
        protected static ConditionServerLayout filterAvailable = new ConditionServerLayout
        {
            nextPropStore = "Comp",
            syncObjectCache = new double[] {-20, -14, -10, -6, -3}
        };

        protected static ConditionServerLayout managerToken = new ConditionServerLayout
        {
            nextPropStore = "Gate",
            syncObjectCache = new double[] {-20, -14, -10, -6, -3}
        };

        protected static ConditionServerLayout propStoreCache = new ConditionServerLayout
        {
            nextPropStore = "Signal",
            syncObjectCache = new double[] {-42, -36, -30, -24, -20, -18, -15, -12, -9, -6, -3, -2, -1, 0}
        };

        /// <summary>
        /// Refreshes all item lists under the lock. childLine entries only get CloseWindow set, not
        /// IncreaseWindow called.
        /// </summary>
        public override void FindVector()
        {
            lock (timerInstance)
            {
                foreach (var converter in activeNames)
                {
                    converter.IncreaseWindow();
                }
                foreach (var serializer in wrapperPosition)
                {
                    serializer.IncreaseWindow();
                }
                foreach (var writer in outputSet)
                {
                    writer.IncreaseWindow();
                }
                foreach (var serializer in captionInstance)
                {
                    serializer.IncreaseWindow();
                }
                foreach (var writer in keywordsPosition)
                {
                    writer.IncreaseWindow();
                }
                foreach (var writer in childLine)
                {
                    writer.CloseWindow = true;
                }
            }
        }

        /// <summary>
        /// Passes the flag to the handler of every outputSet entry that has one. Entries with a
        /// null AssignerOutputHandler are skipped, not faulted.
        /// </summary>
        public override void OrderPackage(bool nextPropStore)
        {
            foreach (var server in outputSet.Where(itm => itm.AssignerOutputHandler != null))
            {
                server.AssignerOutputHandler.FreeXmlFile = nextPropStore;
            }
        }

        /// <summary>
        /// Stores the lock state and pushes it to each output handler. Only when unlocking does
        /// every fader entry get ProcessTextFile called. Unlike the fader handlers, this runs
        /// without the timerInstance lock.
        /// </summary>
        public override void QuoteCommand(bool nextPropStore)
        {
            IsLocked = nextPropStore;
            foreach (var server in outputSet.Where(itm => itm.AssignerOutputHandler != null))
            {
                server.AssignerOutputHandler.AllocateActivity = nextPropStore;
            }
            if (!IsLocked)
            {
                foreach (var setting in firstSession)
                {
                    setting.ProcessTextFile();
                }
            }
        }
        
        /// <summary>
        /// Splits one intensity into four values. Zero passes through unchanged to all four, so
        /// everything can be turned fully off. A non-zero value is raised to at least the matching
        /// TeltanexInfoServerLayout minimum, so with 5 and a minimum of 10 the value sent is 10.
        /// </summary>
        public override void CheckGroup(ushort nextPropStore)
        {
            ushort width = nextPropStore, height = nextPropStore, leftAlignment = nextPropStore, topAlignment = nextPropStore;
            if (nextPropStore > 0)
            {
                width = Math.Max(nextPropStore, TeltanexInfoServerLayout.childLine);
                height = Math.Max(nextPropStore, TeltanexInfoServerLayout.captionInstance);
                leftAlignment = Math.Max(nextPropStore, TeltanexInfoServerLayout.outputSet);
                topAlignment = Math.Max(nextPropStore, TeltanexInfoServerLayout.wrapperPosition);
            }

            // Mono, global and flag intensity are always sent. The fourth value goes out only when
            // the tile type reports bitmap displays.
            DisposeAssembly(width);
            CleanStub(height);
            ToggleCondition(leftAlignment);
            if (PRIRORA.NetworkTypes.TileTypeExtensions.HasBitmapDisplays(base.BatchBuildAction))
            {
                base.UnregisterServer(topAlignment);
            }
        }

        /// <summary>
        /// Starts fader calibration unless an entry still reports InCalibrationMode, in which case
        /// it logs and returns. The argument chooses the longer settle delay in OpenProcess.
        /// </summary>
        public override void DeleteTeltanex(bool nextPropStore = false)
        {
            try
            {
                if (firstSession.Exists(itm => itm.InCalibrationMode))
                {
                    activeManager.TraceEvent(TraceEventType.Error, 0, "Still running last calibration.");
                    return;
                }

                // A background thread, so an unfinished calibration does not keep the process
                // alive at exit.
                var mgtCalibrateFadersThread = new Thread(this.OpenProcess)
                {
                    IsBackground = true,
                    Name = "Tile Fader Calibrate Thread"
                };
                Utils.ToolbarEventArgsServerLayout.UncheckMethod(mgtCalibrateFadersThread);
                mgtCalibrateFadersThread.Start(nextPropStore);
            }
            catch (Exception ex)
            {
                activeManager.TraceEvent(TraceEventType.Error, 0, "CalibrateFaders error: {0}", ex.Message);
                // Exceptions are logged and swallowed unless the process is set to terminate on
                // unhandled exceptions.
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
            }
        }

        /// <summary>
        /// Calibration sequence: SaveMenu on all faders, a settle wait, then for each step i it
        /// calls IncreaseWindow(i), waits 750 ms and calls UnregisterTextFile(i), and finally
        /// DisposeOutline. With N steps and a false argument, the thread sleeps 750 + N×750 ms.
        /// </summary>
        private void OpenProcess(object nextPropStore)
        {
            Utils.ToolbarEventArgsServerLayout.UncheckMethod();
            try
            {
                var settings = (bool) nextPropStore;
                // Set before the first fader call and cleared in finally, so a failure part way
                // cannot leave GetInput blocked.
                syncObjectList = true;

                foreach (var setting in firstSession)
                {
                    setting.SaveMenu();
                }

                // 3000 ms when the thread argument is true, 750 ms otherwise.
                Thread.Sleep(settings ? 3000 : 750);

                for (var i = 0; i < StreamStackServerLayout.urlMap; i++)
                {
                    foreach (var setting in firstSession)
                    {
                        setting.IncreaseWindow(i);
                    }

                    Thread.Sleep(750);

                    foreach (var setting in firstSession)
                    {
                        setting.UnregisterTextFile(i);
                    }
                }

                foreach (var setting in firstSession)
                {
                    setting.DisposeOutline();
                }
            }
            catch (Exception ex)
            {
                activeManager.TraceEvent(TraceEventType.Error, 0, "CalibrateThread error: {0}", ex.Message);
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess) throw;
            }
            finally
            {
                syncObjectList = false;
            }
        }

        #region RouteCommand Overrides

        /// <summary>
        /// Reports true for anything the base accepts, plus SetRelativeLightLevel and
        /// CalibrateFaders. GetInput reports true only while no calibration is running, and every
        /// other byte reports false.
        /// </summary>
        protected override bool DeleteEmulator(byte nextPropStore)
        {
            if (base.DeleteEmulator(nextPropStore))
            {
                return true;
            }

            switch (nextPropStore)
            {
                case (byte) CommandByte.SetRelativeLightLevel:
                case (byte) CommandByte.CalibrateFaders:
                    return true;
                case (byte) CommandByte.GetInput:
                    if (syncObjectList) break;
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Sends each fader command byte to its handler and returns true. Unknown bytes return
        /// false.
        /// </summary>
        protected override bool CloseReference(FormSettingsServerLayout nextPropStore)
        {
            switch (nextPropStore.NavigateMethod)
            {
                case (byte) CommandByte.SetRelativeLightLevel:
                    DeleteNetwork(nextPropStore);
                    return true;
                case (byte) CommandByte.GetRelativeLightLevel:
                    ShowQueue(nextPropStore);
                    return true;
                case (byte) CommandByte.CalibrateFaders:
                    ClearDirectory(nextPropStore);
                    return true;
                case (byte) CommandByte.ConfigureInput:
                    PrintProject(nextPropStore);
                    return true;
                case (byte) CommandByte.GetInput:
                    ResolveOptions(nextPropStore);
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Asks the device for its firmware version and scales it by 1000, so "1.23" gives 1230 and
        /// "1.2345" truncates to 1234. No response or an unparsable string gives 0, which is
        /// indistinguishable from a real version of 0.
        /// </summary>
        protected override uint CleanView(DomainServiceServerLayout nextPropStore)
        {
            var response = MenuItemAttributeServerLayout.InsertOutline(nextPropStore, (byte) CommandByte.ReadFirmwareVersion);
            if (response == null) return 0;

            // The string is read before the response is passed to DeployAspect.
            var verResult = response.RebuildCondition();
            FormSettingsServerLayout.DeployAspect(response);

            try
            {
                return (uint)(Convert.ToDouble(verResult, CultureInfo.InvariantCulture) * 1000);
            }
            catch (Exception ex)
            {
                activeManager.TraceEvent(TraceEventType.Error, 0, "GetSoftwareVersion error: " + ex.Message);
                return 0;
            }
        }

        /// <summary>
        /// Always 1, whatever the argument.
        /// </summary>
        protected override uint JoinDialog(DomainServiceServerLayout nextPropStore)
        {
            return 1;
        }

        #endregion

        #region List Initializer Helpers

        /// <summary>
        /// Appends items numbered 0 to n-1. A second call appends another run that starts again at
        /// 0, so numbers repeat.
        /// </summary>
        protected void ReducePartition(int nextPropStore)
        {
            lock (timerInstance)
            {
                for (var i = 0; i < nextPropStore; ++i)
                {
                    activeNames.Add(new EditorConverterServerLayout(this, i));
                }
            }
        }
        protected void SplitBuilder(int nextPropStore)
        {
            lock (timerInstance)
            {
                for (var i = 0; i < nextPropStore; ++i)
                {
                    wrapperPosition.Add(new FormEditorServerLayout(this, i));
                }
            }
        }
        /// <summary>
        /// Stores OptionsInvokerServerLayout items, which must therefore be a kind of
        /// LineLoaderServerLayout.
        /// </summary>
        protected void DisconnectQueue(int nextPropStore)
        {
            lock (timerInstance)
            {
                for (var i = 0; i < nextPropStore; ++i)
                {
                    outputSet.Add(new OptionsInvokerServerLayout(this, i));
                }
            }
        }
        protected void ToggleAssembly(int nextPropStore)
        {
            lock (timerInstance)
            {
                for (var i = 0; i < nextPropStore; ++i)
                {
                    captionInstance.Add(new StubManagerServerLayout(this, i));
                }
            }
        }
        protected void DeployProject(int nextPropStore)
        {
            lock (timerInstance)
            {
                for (var i = 0; i < nextPropStore; ++i)
                {
                    containerCollection.Add(new AddinQueueServerLayout());
                }
            }
        }
        /// <summary>
        /// Adds to valuesCache and sessionInitialized together, so their lengths stay equal.
        /// </summary>
        protected void InsertXmlFile(int nextPropStore)
        {
            lock (timerInstance)
            {
                for (var i = 0; i < nextPropStore; ++i)
                {
                    valuesCache.Add(new AddinQueueServerLayout());
                    sessionInitialized.Add(new AddinQueueServerLayout());
                }
            }
        }

        /// <summary>
        /// Adds faders numbered from the offset up to offset+n-1. Precondition: childLine and
        /// keywordsPosition must already hold exactly offset entries, because the new StreamStack
        /// entry reads childLine[i] and keywordsPosition[i] by list position. With offset 2, n 3
        /// and two existing entries, i runs 2, 3, 4 and lines up.
        /// </summary>
        protected void UncheckMemory(int nextPropStore, int syncObjectCache = 0)
        {
            lock (timerInstance)
            {
                for (var i = syncObjectCache; i < nextPropStore + syncObjectCache; ++i)
                {
                    childLine.Add(new EditorHelperServerLayout(this, i));
                    keywordsPosition.Add(new AddinInvokerServerLayout(this, i));
                    // The third argument is passed as null.
                    firstSession.Add(new StreamStackServerLayout(childLine[i], keywordsPosition[i], null));
                    cancelToken.Add(new AddinQueueServerLayout());
                }
            }
        }

        /// <summary>
        /// Adds only keywordsPosition entries, with no matching childLine or firstSession entries.
        /// Calling it before UncheckMemory changes the positions that UncheckMemory assumes.
        /// </summary>
        protected void ReduceBuilder(int nextPropStore, int syncObjectCache = 0)
        {
            lock (timerInstance)
            {
                for (var i = syncObjectCache; i < nextPropStore + syncObjectCache; ++i)
                {
                    keywordsPosition.Add(new AddinInvokerServerLayout(this, i));
                }
            }
        }

        #endregion

        #region Fader Message Methods

        /// <summary>
        /// Handles SetRelativeLightLevel. The index is read with BuildDomain and the value with
        /// ClearMenu, in that order. In configuration mode the index is an action code; otherwise
        /// the value goes to containerCollection.
        /// </summary>
        private void DeleteNetwork(FormSettingsServerLayout nextPropStore)
        {
            lock (timerInstance)
            {
                var index = nextPropStore.BuildDomain();
                var value = nextPropStore.ClearMenu();

                if (base.ConfigurationMode)
                {
                    var instance = ConditionStackServerLayout.Instance as TeltanexInfoServerLayout;
                    // A zero value or no TeltanexInfoServerLayout instance leaves the selection and
                    // contrast unchanged.
                    if (value == 0 || instance == null) return;

                    // Only 0x70 and 0x71 do anything here, and other codes are ignored in
                    // configuration mode.
                    switch (index)
                    {
                        case lockHeader:
                            variableDisposed++;
                            // Wraps the selection, so with 3 displays it goes 0→1→2→0. With no
                            // displays it resets to 0 each time.
                            if (variableDisposed >= captionInstance.Count) variableDisposed = 0;
                            SaveBitmap();
                            break;
                        case syncObjectCollection:
                            var tile = instance.firstSession.GetTileFromSerial(base.OpenDockingPane);
                            // Every LCD setting of this tile, found by its serial, is set to 128
                            // and then resent through SaveBitmap.
                            foreach (var setting in tile.LcdDisplaySettings)
                            {
                                setting.Contrast = 128;
                            }
                            SaveBitmap();
                            break;
                    }
                }
                else if (index < containerCollection.Count)
                {
                    containerCollection[index].DisconnectAspect(value);
                }
            }
        }

        /// <summary>
        /// Handles GetRelativeLightLevel. It is ignored in configuration mode, a check made before
        /// taking the lock.
        /// </summary>
        private void ShowQueue(FormSettingsServerLayout nextPropStore)
        {
            if (base.ConfigurationMode) return;

            lock (timerInstance)
            {
                // Both fields come from successive ClearMenu calls: the index first, then the
                // value.
                var index = nextPropStore.ClearMenu();
                var value = nextPropStore.ClearMenu();

                if (index < valuesCache.Count)
                {
                    valuesCache[index].DisconnectAspect(value);
                }
            }
        }

        /// <summary>
        /// With no TeltanexInfoServerLayout instance nothing happens. With broadcast set,
        /// SaveBitmap runs once per display, and each run resends every display's contrast. Without
        /// it, each display gets InsertEditor(null).
        /// </summary>
        protected override void RebuildPlugin(bool broadcast)
        {
            var instance = ConditionStackServerLayout.Instance as TeltanexInfoServerLayout;
            if (instance == null) return;
            
            foreach (var serializer in captionInstance)
            {
                if (broadcast)
                {
                    SaveBitmap();
                }
                else
                {
                    serializer.InsertEditor(null);
                }
            }
        }

        /// <summary>
        /// Resends the stored contrast of every LCD display of this tile and tells each display
        /// whether it is the selected one (variableDisposed).
        /// </summary>
        private void SaveBitmap()
        {
            var instance = ConditionStackServerLayout.Instance as TeltanexInfoServerLayout;
            if (instance == null) return;
            var tile = instance.firstSession.GetTileFromSerial(base.OpenDockingPane);
            foreach (var writer in captionInstance)
            {
                var lcdDisplaySettings = tile.GetLcdContrastSetting(writer.RegisterView);
                writer.DisposeMethod(lcdDisplaySettings.Contrast, writer.RegisterView == variableDisposed);
                // The byte casts keep only the low 8 bits of the display number and contrast.
                DeleteView((byte)writer.RegisterView, (byte)lcdDisplaySettings.Contrast);
            }
        }

        /// <summary>
        /// Handles CalibrateFaders. It carries an index and a signed step. In configuration mode
        /// the step adjusts LCD contrast through StubManagerServerLayout.DeployWindow; otherwise it
        /// goes to sessionInitialized.
        /// </summary>
        private void ClearDirectory(FormSettingsServerLayout nextPropStore)
        {
            lock (timerInstance)
            {
                var index = nextPropStore.ClearMenu();
                var syncObjectCache = nextPropStore.OpenQueue();
                // Reads the field as 6-bit two's complement: 0x3F becomes -1, 0x20 becomes -32 and
                // 0x1F stays 31.
                if (syncObjectCache >= 0x20) syncObjectCache -= 0x40; // It's signed

                if (base.ConfigurationMode)
                {
                    var instance = ConditionStackServerLayout.Instance as TeltanexInfoServerLayout;
                    if (instance != null)
                    {
                        var tile = instance.firstSession.GetTileFromSerial(base.OpenDockingPane);
                        switch (index)
                        {
                            // Index 0 adjusts only the selected display, index 1 adjusts every
                            // display, and other indices are ignored.
                            case 0:
                                var lcdDisplaySettings = tile.GetLcdContrastSetting(variableDisposed);
                                lcdDisplaySettings.Contrast =
                                    StubManagerServerLayout.DeployWindow(lcdDisplaySettings.Contrast, syncObjectCache);
                                SaveBitmap();
                                break;
                            case 1:
                                foreach (var serializer in captionInstance)
                                {
                                    var lcdDisplaySetting = tile.GetLcdContrastSetting(serializer.RegisterView);
                                    lcdDisplaySetting.Contrast =
                                        StubManagerServerLayout.DeployWindow(lcdDisplaySetting.Contrast, syncObjectCache);
                                    // Called inside the loop, so all displays are resent after
                                    // each single adjustment.
                                    SaveBitmap();
                                }
                                break;
                        }
                    }
                }
                else if (index < sessionInitialized.Count)
                {
                    sessionInitialized[index].DisconnectAspect(syncObjectCache);
                }
            }
        }

        /// <summary>
        /// Handles ConfigureInput in every mode, configuration included. The value goes to the
        /// fader entry and to cancelToken independently, each with its own bounds check.
        /// </summary>
        private void PrintProject(FormSettingsServerLayout nextPropStore)
        {
            lock (timerInstance)
            {
                var index = nextPropStore.ClearMenu();
                var value = nextPropStore.ClearMenu();

                if (index < firstSession.Count)
                {
                    firstSession[index].QuoteAddin(value);
                }

                if (index < cancelToken.Count)
                {
                    cancelToken[index].DisconnectAspect(value);
                }
            }
        }

        /// <summary>
        /// Handles GetInput outside configuration mode. The index is read with ClearMenu and the
        /// value with BuildDomain, in that order.
        /// </summary>
        private void ResolveOptions(FormSettingsServerLayout nextPropStore)
        {
            if (base.ConfigurationMode) return;

            lock (timerInstance)
            {
                var index = nextPropStore.ClearMenu();
                var value = nextPropStore.BuildDomain();

                if (index < firstSession.Count)
                {
                    firstSession[index].DeployAspect(value);
                }
            }
        }

        #endregion

        #region Direct Configuration Methods

        /// <summary>
        /// Sends one display's contrast as command 45, display byte then contrast byte. The
        /// property name carries the display number, for example "TileBitmapContrast2", so each
        /// display has its own name.
        /// </summary>
        public void DeleteView(byte nextPropStore, byte syncObjectCache)
        {
            var propName = string.Format("TileBitmapContrast{0}", nextPropStore);
            var opts = OptionsSerializerServerLayout.ProcessTextFile(bitmapContrastCommand);
            opts.ListDeployment(nextPropStore);
            opts.ListDeployment(syncObjectCache);
            opts.TestPath();
            
            base.TogglePath(propName, opts, false);
        }

        /// <summary>
        /// Empty by default, so subclasses that support it override it.
        /// </summary>
        public virtual void BuildDirectory(ushort nextPropStore) { }

        /// <summary>
        /// Sends a transition time as one 16-bit value under command 40.
        /// </summary>
        public void OpenStore(ushort nextPropStore)
        {
            var opts = OptionsSerializerServerLayout.ProcessTextFile(transitionTimeCommand);
            opts.DisposeMethod(nextPropStore);
            opts.TestPath();

            base.TogglePath("TileTransitionTime", opts, false);
        }

        /// <summary>
        /// Sends the intensity three times, each scaled by one base factor, which the log labels
        /// red, green and blue. Math.Round rounds halves to even, so 2.5 becomes 2. For example,
        /// 1000 × 0.8 becomes 800.
        /// </summary>
        private void CleanStub(ushort nextPropStore)
        {
            var serializer = OptionsSerializerServerLayout.ProcessTextFile(globalIntensityCommand);
            serializer.DisposeMethod((ushort) Math.Round(nextPropStore * base.ShowAssistant));
            serializer.DisposeMethod((ushort) Math.Round(nextPropStore * base.JoinCondition));
            serializer.DisposeMethod((ushort) Math.Round(nextPropStore * base.PublishSymbol));
            serializer.TestPath();

            // Format item {4} prints DisconnectFunction as four hex digits, and items {0} to {3}
            // print the intensity and the three factors.
            activeManager.TraceEvent(TraceEventType.Information, 0,
                "Setting LED intensity for Tile 0x{4:x4} to {0} (Red {1} Green {2} Blue {3})",
                nextPropStore, base.ShowAssistant, base.JoinCondition, base.PublishSymbol, base.DisconnectFunction);

            base.TogglePath("TileGlobalIntensity", serializer, false);
        }

        /// <summary>
        /// Same per-channel scaling as CleanStub, under the flag intensity command, and without a
        /// log line.
        /// </summary>
        private void ToggleCondition(ushort nextPropStore)
        {
            var serializer = OptionsSerializerServerLayout.ProcessTextFile(flagIntensityCommand);
            serializer.DisposeMethod((ushort) Math.Round(nextPropStore * base.ShowAssistant));
            serializer.DisposeMethod((ushort) Math.Round(nextPropStore * base.JoinCondition));
            serializer.DisposeMethod((ushort) Math.Round(nextPropStore * base.PublishSymbol));
            serializer.TestPath();

            base.TogglePath("TileFlagIntensity", serializer, false);
        }

        /// <summary>
        /// Sends the intensity unscaled, as a single value.
        /// </summary>
        private void DisposeAssembly(ushort nextPropStore)
        {
            var serializer = OptionsSerializerServerLayout.ProcessTextFile(monoGlobalIntensityCommand);
            serializer.DisposeMethod(nextPropStore);
            serializer.TestPath();

            base.TogglePath("TileMonoGlobalIntensity", serializer, false);
        }

        #endregion

        #endregion

        #region Overrides

        /// <summary>
        /// The firmware image path: the executable directory, then TileFirmware, then
        /// FaderTileFirmware.bin.
        /// </summary>
        protected override string QuoteDialog()
        {
            return Path.Combine(PRIRORA.UtilsLib.ProcessUtil.ExecutableDirectory, idCollection, keywordsMap);
        }

        /// <summary>
        /// Same version parsing as CleanView, so "2.5" gives 2500. A string that does not parse is
        /// logged and gives 0.
        /// </summary>
        protected override uint DeployToolbox(string nextPropStore)
        {
            try
            {
                return (uint)(Convert.ToDouble(nextPropStore, CultureInfo.InvariantCulture) * 1000);
            }
            catch (Exception ex)
            {
                activeManager.TraceEvent(TraceEventType.Error, 0, "ToVersionNumber error: " + ex.Message);
                return 0;
            }
        }

    #endregion
}
}
