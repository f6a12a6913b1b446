namespace USBTiles
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Threading;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using PRIRORA.StatusBarLib;
    using USBUtils;
    using Utils;

    public abstract class TemplateInfoAspectToken
    {
        #region Fields and Constants

        // Used in EditSolution
        private const ushort queryID = 0x1234;

        private const string activeFont = @"\TileFirmware\CLiveFaderTile.bin";
        private const string sessionCache = @"This is the software version ";
        private bool pathID;
        private bool fontID;

        // Default LED base color values.
        private const double uriHandle = 0.8;
        private const double pathCache = 1.0;
        private const double uriCache = 0.88;

        private uint session;
        private uint cancelList;
        private readonly int dataEnabled;
        private readonly TileType childSession;
        private BuilderSettingsAspectToken windowToken;
        private string childManager;
        private TemplateHelperAspectToken wrapperInitialized;

        // Flash pulse timer rate in milliseconds.
        private const ushort previousHandler = 6;
        private double timerHandle;
        private double queryEnabled;
        private double urlAvailable;

        private readonly List<AssignerControl> categoryLength = new List<AssignerControl>();
        private readonly object syncObjectSet = new object();

        #region Device message queue handling

        /// <summary>
        /// Received tile message is sent as TileValueEventArgs.
        /// </summary>
        protected TileValueEventArgs idHeader;

        // Message queues for sending serial data to device.
        private Queue<string> lockMap = new Queue<string>();
        private Queue<string> logToken = new Queue<string>();
        private Dictionary<string, EmulatorOptionsAspectToken> valuesInitialized = new Dictionary<string, EmulatorOptionsAspectToken>();
        private readonly object reasonInstance = new object();
        private AutoResetEvent windowAvailable = new AutoResetEvent(false);

        #endregion Device message queue handling

        #region Function families

        // Lists of device functions.
        protected List<AspectDesignerAspectToken> syncObjectDisposed = new List<AspectDesignerAspectToken>();
        protected List<AspectDesignerAspectToken> queryLength = new List<AspectDesignerAspectToken>();
        protected List<AspectDesignerAspectToken> cancelCount = new List<AspectDesignerAspectToken>();

        // Not a function family. Right now it's easiest to treat it like one.
        protected List<AspectDesignerAspectToken> reasonEnabled = new List<AspectDesignerAspectToken>();

        // Output function families
        protected List<ConditionServiceAspectToken> propStoreSet = new List<ConditionServiceAspectToken>();
        protected List<PaneServiceAspectToken> parentFont = new List<PaneServiceAspectToken>();
        protected List<FormTypeAspectToken> namesDisposed = new List<FormTypeAspectToken>();
        protected List<PaneCollectionAspectToken> nameHandle = new List<PaneCollectionAspectToken>();

        // I/O function families
        protected List<StubSerializerAspectToken> propStoreLength = new List<StubSerializerAspectToken>();
        protected List<MemorySetAspectToken> firstHandler = new List<MemorySetAspectToken>();
        protected readonly List<RegistrySiteAspectToken> currentCaption = new List<RegistrySiteAspectToken>();

        #endregion Function families
        #endregion Fields and Constants

        #region Constructors and destructors

        /// <summary>
        /// Base class constructor
        /// </summary>
        /// <param name="queryID">Id (serial number) of this tile</param>
        /// <param name="activeFont">Tile type (onboard, out-of-bay, etc) of this tile</param>
        /// <param name="sessionCache">Settings object for this device type</param>
        protected TemplateInfoAspectToken(int queryID, TileType activeFont, BuilderSettingsAspectToken sessionCache)
        {
            dataEnabled = queryID;
            childSession = activeFont;

            timerHandle = uriHandle;
            queryEnabled = pathCache;
            urlAvailable = uriCache;

            cancelList = QuoteQueue();

            windowToken = sessionCache;

            pathID = false;
        }

        #endregion Constructors and destructors

        /// <summary>
        /// Tile class-specific trace source.
        /// </summary>
        private static readonly SeverityTraceSource activePropStore = new SeverityTraceSource("Tile", true);

        #region Static and Member Functions
        #region Connection

        /// <summary>
        /// Open NBT USB connection.
        /// </summary>
        /// <param name="queryID">USB object.</param>
        /// <param name="activeFont">Connection type that this connection is in support of.</param>
        /// <returns>USB object or null if the call failed.</returns>
        private static RegistryContextAspectToken CloneAddin(TemplateHelperAspectToken queryID, byte activeFont)
        {
            // Get USB firmware version so the working firmware knows this connection has started the update process.
            EmulatorOptionsAspectToken request = EmulatorOptionsAspectToken.ReplaceDeployment(activeFont);
            // Sending the request opens the connection. If the send fails, the request is released
            // and null is returned at once.
            request.CloseEmulator();
            if (!queryID.Exit(request))
            {
                EmulatorOptionsAspectToken.UncheckEmulator(request);
                return null;
            }

            EmulatorOptionsAspectToken.UncheckEmulator(request);

            RegistryContextAspectToken response;
            // Replies are polled for up to 3 seconds. Replies whose code differs from the request
            // code are skipped and released here.
            DateTime deadline = DateTime.UtcNow.AddSeconds(3);
            do
            {
                response = queryID.ToggleMethod(1);
                if (response != null && response.CloneMenu == activeFont)
                {
                    return response;
                }

                if (response != null)
                {
                    RegistryContextAspectToken.UncheckEmulator(response);
                }
            }
            while (DateTime.UtcNow < deadline);

            return null;
        }

        /// <summary>
        /// Open connection in firmware update mode.
        /// </summary>
        /// <param name="queryID">USB object.</param>
        /// <returns>True if update mode, false otherwise.</returns>
        public static bool EditSolution(TemplateHelperAspectToken queryID)
        {
            RegistryContextAspectToken response = CloneAddin(queryID, 1);
            if (response == null)
            {
                return false;
            }

            var value = response.RebuildView();
            RegistryContextAspectToken.UncheckEmulator(response);
            // Update mode is confirmed only when the tile echoes the fixed value 0x1234, which is
            // also the value of queryID.
            return value == 0x1234;
        }

        /// <summary>
        /// Get the firmware version.
        /// </summary>
        /// <param name="queryID">USB object.</param>
        /// <returns>Firmware version, or 0 on error.</returns>
        public static uint SelectDirectory(TemplateHelperAspectToken queryID)
        {
            RegistryContextAspectToken response = CloneAddin(queryID, 3);
            if (response == null)
            {
                return 0;
            }

            string text = response.SaveSelection();
            RegistryContextAspectToken.UncheckEmulator(response);
            uint version = 0;
            try
            {
                var number = Convert.ToDouble(text, CultureInfo.InvariantCulture);
                // The version text is parsed as a decimal and scaled by 1000, so "1.25" becomes
                // 1250. Conversion uses the invariant culture, and unparsable text gives 0.
                version = (uint)(number * 1000);
            }
            catch (Exception ex)
            {
                ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "GetSoftwareVersion error: " + ex.Message);
                return 0;
            }

            return version;
        }

        /// <summary>
        /// Get the framing error code.
        /// </summary>
        /// <param name="queryID">USB object.</param>
        /// <returns>Framing error code, or 0 on error.</returns>
        public static int RemoveAssembly(TemplateHelperAspectToken queryID)
        {
            RegistryContextAspectToken response = CloneAddin(queryID, 2);
            if (response == null)
            {
                return 0;
            }

            var code = response.RebuildView();
            RegistryContextAspectToken.UncheckEmulator(response);
            return code;
        }

        /// <summary>
        /// Exit firmware update mode.
        /// </summary>
        /// <param name="queryID">USB object.</param>
        /// <returns>True on success, false otherwise.</returns>
        public static bool ConnectTreeNode(TemplateHelperAspectToken queryID)
        {
            RegistryContextAspectToken response = CloneAddin(queryID, 5);
            // The reply to the exit command is released here; only its presence counts as
            // success.
            if (response == null)
            {
                return false;
            }

            RegistryContextAspectToken.UncheckEmulator(response);
            return true;
        }

        #endregion Connection

        /// <summary>
        /// Get address from tile ID
        /// </summary>
        /// <param name="queryID">Tile ID</param>
        /// <returns>Tile's address</returns>
        public static int NavigateDirectory(int queryID)
        {
            // Tile IDs keep a 7-bit address in bits 8 to 14 and an 8-bit serial number in bits 0
            // to 7. For example, 0x0305 has address 3 and serial 5.
            return (queryID >> 8) & 0x7f;
        }

        /// <summary>
        /// Get serial number from tile ID
        /// </summary>
        /// <param name="queryID">Tile ID</param>
        /// <returns>Tile's serial number</returns>
        public static int ReplaceWindow(int queryID)
        {
            return queryID & 0xff;
        }

        /// <summary>
        /// Make tile ID from address and serial number.
        /// </summary>
        public static int RebuildView(int queryID, int activeFont)
        {
            // Inputs are masked before combining, so an address of 0x83 keeps only its low seven
            // bits: address 3 with serial 5 gives 0x0305.
            return ((activeFont & 0x7f) << 8) | (queryID & 0xff);
        }

        /// <summary>
        /// Get tile type from tile ID
        /// </summary>
        /// <param name="queryID">Tile ID</param>
        /// <returns>Tile's tile type</returns>
        public static TileType ReduceDomain(int queryID)
        {
            // Addresses 1, 2 and 3 map to tile types; any other address gives Unknown.
            // RebuildVector is the inverse mapping.
            switch (NavigateDirectory(queryID))
            {
                case 1:
                    return TileType.Onboard;
                case 3:
                    return TileType.MonoTile;
                case 2:
                    return TileType.OutOfBay;
                default:
                    return TileType.Unknown;
            }
        }

        /// <summary>
        /// Transform numeric bay type to int.
        /// </summary>
        /// <param name="queryID">
        /// The query ID.
        /// </param>
        /// <returns>
        /// New int.
        /// </returns>
        public static int RebuildVector(TileType queryID)
        {
            TileType tileType = queryID;
            switch (tileType)
            {
                case TileType.Onboard:
                    return 1;

                case TileType.MonoTile:
                    return 3;

                case TileType.OutOfBay:
                    return 2;

                default:
                    // Unknown and any other type map to 0, which ReduceDomain never maps back to a
                    // known type.
                    return 0;
            }
        }

        /// <summary>
        /// Gets the software version of this tile.
        /// </summary>
        public uint IncreaseStore
        {
            get { return session; }
        }

        /// <summary>
        /// Gets the required software version of this tile.
        /// </summary>
        public uint ExitBuilder
        {
            get { return cancelList; }
        }

        /// <summary>
        /// Gets the tile's serial number.
        /// </summary>
        public int ExtractGroup
        {
            get { return dataEnabled; }
        }

        /// <summary>
        /// Gets the tile's tile type.
        /// </summary>
        public TileType ConnectView
        {
            get { return childSession; }
        }

        #region Connection and Device

        /// <summary>
        /// Reset all LEDs color and mask values to defaults.
        /// </summary>
        public void ReduceTreeNode()
        {
            bool taken = false;
            try
            {
                Monitor.Enter(syncObjectSet, ref taken);

                foreach (ConditionServiceAspectToken led in propStoreSet)
                {
                    led.DeployBuilder();
                }

                foreach (PaneServiceAspectToken monoLed in parentFont)
                {
                    monoLed.DeployBuilder();
                }

                foreach (FormTypeAspectToken output in namesDisposed)
                {
                    output.DeployBuilder();
                }

                foreach (PaneCollectionAspectToken multiOutput in nameHandle)
                {
                    multiOutput.DeployBuilder();
                }

                foreach (MemorySetAspectToken faderState in firstHandler)
                {
                    faderState.DeployBuilder();
                }

                // Meters are not reset to a default; each one is only flagged through CleanStub.
                foreach (StubSerializerAspectToken meter in propStoreLength)
                {
                    meter.CleanStub = true;
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(syncObjectSet);
                }
            }
            return;
        }

        /// <summary>
        /// Connect this tile over NBT USB.
        /// </summary>
        /// <param name="queryID">Application specific NBT object.</param>
        public void SearchClient(TemplateHelperAspectToken queryID)
        {
            // The version is read before the connection is stored. The receiver thread only starts
            // reading once wrapperInitialized is non-null, so the query reply is not taken by that
            // thread.
            session = SelectDirectory(queryID);
            childManager = queryID.UncheckEmulator;
            wrapperInitialized = queryID;
            ReduceTreeNode();
        }

        /// <summary>
        /// Disconnect device.
        /// </summary>
        /// <param name="queryID">Why we're disconnecting to insert in the trace msg.</param>
        private void DeployTreeNode(string queryID)
        {
            ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "Disconnect() called by {0} for Tile ID 0x{1:x4}", queryID, dataEnabled);
            try
            {
                // Errors while closing are ignored so that the state below is always cleared, even
                // when the device has already gone.
                wrapperInitialized.QuoteStub();
            }
            catch (Exception)
            {
            }

            wrapperInitialized = null;
            childManager = null;
            // A zero version marks the tile as not connected to any firmware until the next
            // connect.
            session = 0;

            windowToken.SelectPath();
        }

        /// <summary>
        /// Returns true if this tile connected, false otherwise.
        /// </summary>
        /// <returns>Returns true if this tile connected, false otherwise.</returns>
        public bool EditFile()
        {
            return wrapperInitialized != null;
        }

        /// <summary>
        /// Returns the NBT USB generated comm path name for this tile.
        /// </summary>
        public string HideView
        {
            get { return childManager; }
        }

        #endregion Connection and Device

        #region Function families

        /// <summary>
        /// Create the LED function family -- defines the colors of the LEDs if used.
        /// </summary>
        /// <param name="queryID">Number of LEDs for this tile.</param>
        protected void CleanCommand(int queryID)
        {
            int index;

            bool taken = false;
            try
            {
                Monitor.Enter(syncObjectSet, ref taken);

                for (index = 0; index < queryID; index++)
                {
                    propStoreSet.Add(new ConditionServiceAspectToken(this, index));
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(syncObjectSet);
                }
            }
            return;
        }

        /// <summary>
        /// Create the monochrome LED function family -- defines the levels of the LEDs if used.
        /// </summary>
        /// <param name="queryID">Number of LEDs for this tile.</param>
        protected void SplitProcess(int queryID)
        {
            int index;

            bool taken = false;
            try
            {
                Monitor.Enter(syncObjectSet, ref taken);

                for (index = 0; index < queryID; index++)
                {
                    parentFont.Add(new PaneServiceAspectToken(this, index));
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(syncObjectSet);
                }
            }
            return;
        }

        /// <summary>
        /// Create the Output Device function family -- allows callbacks when it's been activated.
        /// </summary>
        /// <param name="queryID">Number of devices in this tile.</param>
        protected void RegisterDisk(int queryID)
        {
            int index;

            bool taken = false;
            try
            {
                Monitor.Enter(syncObjectSet, ref taken);

                for (index = 0; index < queryID; index++)
                {
                    namesDisposed.Add(new FormTypeAspectToken(this, index));
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(syncObjectSet);
                }
            }
            return;
        }

        /// <summary>
        /// Create the Multi-State Output Device function family -- allows callbacks when it's been activated.
        /// </summary>
        /// <param name="queryID">Number of devices in this tile.</param>
        protected void JoinClient(int queryID)
        {
            int index;

            bool taken = false;
            try
            {
                Monitor.Enter(syncObjectSet, ref taken);

                for (index = 0; index < queryID; index++)
                {
                    nameHandle.Add(new PaneCollectionAspectToken(this, index));
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(syncObjectSet);
                }
            }
            return;
        }

        /// <summary>
        /// Create the Multi-Axis Voltage function family -- allows grouping of status display LEDs for meters.
        /// </summary>
        /// <param name="queryID">Number of meter graphs for this tile.</param>
        protected void UpdateBookmark(int queryID)
        {
            int index;

            bool taken = false;
            try
            {
                Monitor.Enter(syncObjectSet, ref taken);

                for (index = 0; index < queryID; index++)
                {
                    syncObjectDisposed.Add(new AspectDesignerAspectToken());
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(syncObjectSet);
                }
            }
            return;
        }

        /// <summary>
        /// Create the Dial function family -- allows grouping of status display LEDs for dial display.
        /// It is not considered Input since it is not strictly a UI assignment; it is used for status display only.
        /// </summary>
        /// <param name="queryID">Number of dials for this tile.</param>
        protected void ResolveGroup(int queryID)
        {
            int index;

            bool taken = false;
            try
            {
                Monitor.Enter(syncObjectSet, ref taken);

                for (index = 0; index < queryID; index++)
                {
                    queryLength.Add(new AspectDesignerAspectToken());
                    cancelCount.Add(new AspectDesignerAspectToken());
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(syncObjectSet);
                }
            }
            return;
        }

        /// <summary>
        /// Create the Fader function family -- allows callbacks when it's been moved and communcation to hardware and software state.
        /// </summary>
        /// <param name="queryID">Number of Faders in this tile.</param>
        /// <param name="activeFont">Optional // Offset number of faders disabled.</param>
        protected void ReplaceDevice(int queryID, int activeFont = 0)
        {
            int index;

            bool taken = false;
            try
            {
                Monitor.Enter(syncObjectSet, ref taken);

                // The indices start at the offset, but propStoreLength and firstHandler are
                // indexed from zero. The offset therefore has to leave those lists aligned,
                // meaning the lists must already hold activeFont items.
                for (index = activeFont; index < queryID + activeFont; index++)
                {
                    propStoreLength.Add(new StubSerializerAspectToken(this, index));
                    firstHandler.Add(new MemorySetAspectToken(this, index));
                    currentCaption.Add(new RegistrySiteAspectToken(propStoreLength[index], firstHandler[index]));
                    reasonEnabled.Add(new AspectDesignerAspectToken());
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(syncObjectSet);
                }
            }
            return;
        }

        /// <summary>
        /// Create the Fader Unit State function family -- allows callbacks when position has been changed and communication to hardware and UI also.
        /// </summary>
        /// <param name="queryID">Number of Faders in this tile.</param>
        /// <param name="activeFont">Optional // Offset number of faders disabled.</param>
        protected void DetachAssistant(int queryID, int activeFont = 0)
        {
            int index;

            bool taken = false;
            try
            {
                Monitor.Enter(syncObjectSet, ref taken);

                for (index = activeFont; index < queryID + activeFont; index++)
                {
                    firstHandler.Add(new MemorySetAspectToken(this, index));
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(syncObjectSet);
                }
            }
            return;
        }

        #endregion Function families

        #region Device Message Handlers

        /// <summary>
        /// Process LED message.
        /// </summary>
        /// <param name="queryID">Message implementation object.</param>
        private void CleanAssistant(RegistryContextAspectToken queryID)
        {
            int index;
            byte value;

            bool taken = false;
            try
            {
                Monitor.Enter(syncObjectSet, ref taken);

                index = queryID.RebuildView();
                value = queryID.ViewCondition();
                if (index < syncObjectDisposed.Count)
                {
                    syncObjectDisposed[index].ReduceSelection(value);
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(syncObjectSet);
                }
            }
            return;
        }

        /// <summary>
        /// Process Monochrome LED message.
        /// </summary>
        /// <param name="queryID">Message implementation object.</param>
        private void UnregisterResource(RegistryContextAspectToken queryID)
        {
            int index;
            byte value;

            bool taken = false;
            try
            {
                Monitor.Enter(syncObjectSet, ref taken);

                // The index and value are two successive reads from the message.
                index = queryID.ViewCondition();
                value = queryID.ViewCondition();
                if (index < queryLength.Count)
                {
                    queryLength[index].ReduceSelection(value);
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(syncObjectSet);
                }
            }
            return;
        }

        /// <summary>
        /// Reset all meter states.
        /// </summary>
        public void DetachTeltanex()
        {
            bool taken = false;
            try
            {
                Monitor.Enter(syncObjectSet, ref taken);

                foreach (StubSerializerAspectToken meter in propStoreLength)
                {
                    meter.ReplaceDeployment();
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(syncObjectSet);
                }
            }
            return;
        }

        /// <summary>
        /// Gets or sets a value indicating whether flags are calibrating, or displaying status.
        /// </summary>
        public bool CalibrateLeds
        {
            private get { return fontID; }
            set { fontID = value; }
        }

        /// <summary>
        /// Limit value to these limits.
        /// </summary>
        /// <param name="queryID">The query ID.</param>
        /// <returns>
        /// New double.
        /// </returns>
        private static double DisconnectPath(double queryID)
        {
            // The result is clamped to the range 0 to 1, so base colour factors can never scale an
            // intensity up.
            if (queryID > 1)
            {
                return 1;
            }

            if (queryID < 0)
            {
                return 0;
            }

            return queryID;
        }

        /// <summary>
        /// Change LED color.
        /// </summary>
        private void ToggleToolbox()
        {
            // A negative surface intensity means there is nothing to send; both the colour and
            // flag messages are skipped.
            var intensity = Singleton<BuilderSettingsAspectToken>.Instance.SurfaceIntensity;
            if (intensity < 0)
            {
                return;
            }

            var level = (ushort)intensity;
            this.CleanConfig(level);
            this.DeleteEmulator(level);
        }

        /// <summary>
        /// Gets or sets base red color property.
        /// </summary>
        public double ClearEmulator
        {
            get { return timerHandle; }

            set
            {
                timerHandle = DisconnectPath(value);
                ToggleToolbox();
            }
        }

        /// <summary>
        /// Gets or sets base green color property.
        /// </summary>
        public double ViewPane
        {
            get { return queryEnabled; }

            set
            {
                queryEnabled = DisconnectPath(value);
                ToggleToolbox();
            }
        }

        /// <summary>
        /// Gets or sets base blue color property.
        /// </summary>
        public double DisposeStore
        {
            get { return urlAvailable; }

            set
            {
                urlAvailable = DisconnectPath(value);
                ToggleToolbox();
            }
        }

        /// <summary>
        /// Process meter position message.
        /// </summary>
        /// <param name="queryID">Message implementation object.</param>
        private void ClearTeltanex(RegistryContextAspectToken queryID)
        {
            int index, delta;
            bool taken = false;
            try
            {
                Monitor.Enter(syncObjectSet, ref taken);

                index = queryID.ViewCondition();
                delta = queryID.NavigateDirectory();

                // Normalize non-standard [-1..1).
                if (delta >= 32)
                {
                    delta -= 64;
                }

                // While calibrating the LEDs, encoders 0 to 2 nudge red, green and blue by 0.01
                // per step, and encoder 3 adjusts the surface intensity. These moves are not
                // passed to the dial family.
                if (CalibrateLeds && index < 4)
                {
                    switch (index)
                    {
                        case 0:
                            // Each setter clamps the result to 0 to 1 and resends the LED colour
                            // to the tile.
                            ClearEmulator += delta / 100.0;
                            break;

                        case 1:
                            ViewPane += delta / 100.0;
                            break;

                        case 2:
                            DisposeStore += delta / 100.0;
                            break;

                        case 3:
                            Singleton<BuilderSettingsAspectToken>.Instance.AllocateMethod(delta);
                            break;
                    }
                    return;
                }

                if (index < cancelCount.Count)
                {
                    cancelCount[index].ReduceSelection(delta);
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(syncObjectSet);
                }
            }
            return;
        }

        /// <summary>
        /// Process LED message.
        /// </summary>
        /// <param name="queryID">Message implementation object.</param>
        private void PrintNode(RegistryContextAspectToken queryID)
        {
            int index;
            byte state;
            bool taken = false;
            try
            {
                Monitor.Enter(syncObjectSet, ref taken);

                index = queryID.ViewCondition();
                state = queryID.ViewCondition();
                if (index < currentCaption.Count)
                {
                    currentCaption[index].SaveDialog(state);
                }

                if (index < reasonEnabled.Count)
                {
                    reasonEnabled[index].ReduceSelection(state);
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(syncObjectSet);
                }
            }
            return;
        }

        /// <summary>
        /// Process fader position message.
        /// </summary>
        /// <param name="queryID">Message implementation object.</param>
        private void HideStub(RegistryContextAspectToken queryID)
        {
            int index, position;
            bool taken = false;
            try
            {
                Monitor.Enter(syncObjectSet, ref taken);

                index = queryID.ViewCondition();
                position = queryID.RebuildView();
                if (index < currentCaption.Count)
                {
                    currentCaption[index].GenerateSelection(position);
                }
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(syncObjectSet);
                }
            }
            return;
        }

        /// <summary>
        /// Process new program message.
        /// </summary>
        /// <param name="queryID">Message implementation object.</param>
        private static void FreeQueue(RegistryContextAspectToken queryID)
        {
            if (queryID.CloneMenu == 14)
            {
                ((TraceSource)activePropStore).TraceEvent(TraceEventType.Verbose, 0, "Program done");
            }

            if (queryID.CloneMenu == 13)
            {
                ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "Program error");
            }
        }

        /// <summary>
        /// Process framing error message.
        /// </summary>
        /// <param name="queryID">Message implementation object.</param>
        private void FindDisk(RegistryContextAspectToken queryID)
        {
            ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "Message from Tile ID 0x{0:x4}: Error code {1}", dataEnabled, queryID.RebuildView());
        }

        /// <summary>
        /// Process firmware reset message.
        /// </summary>
        private void ProcessAssembly()
        {
            // Tile firmware will restart after receipt of this 
            // message, and this host end must also restart.
            ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "Connection with tile 0x{0:x4} lost. Reconnecting...", dataEnabled);
            DeployTreeNode("Reconnect");
            Singleton<BuilderSettingsAspectToken>.Instance.DetachProject();
        }

        /// <summary>
        /// Callback -- Console writeline tile message payload.
        /// </summary>
        /// <param name="queryID">Message implementation object.</param>
        private static void ProcessAction(RegistryContextAspectToken queryID)
        {
            Console.WriteLine(queryID.SaveSelection());
        }

        #endregion Device Message Handlers

        #region Host communication threads

        /// <summary>
        /// Start all communication threads.
        /// </summary>
        public void GenerateAssistant()
        {
            Thread thread;
            Thread receiver = new Thread(this.CloneAction);
            receiver.IsBackground = true;
            receiver.Name = "USB Tile Receiver Thread";
            thread = receiver;
            thread.Start();
            CommandTableAspectToken.ExitXmlFile(thread);

            Thread transmitter = new Thread(this.ExitSelection);
            transmitter.IsBackground = true;
            transmitter.Name = "USB Tile Transmitter Thread";
            thread = transmitter;
            thread.Start();
            CommandTableAspectToken.ExitXmlFile(thread);
        }

        /// <summary>
        /// Filter helper for parsing serial data stream.  Returns true for messages that pass the filter.
        /// </summary>
        /// <param name="queryID">Message to check against filter.</param>
        /// <returns>True if message matches filter, false otherwise.</returns>
        private static bool PrintAspect(byte queryID)
        {
            // These codes match the 0x20, 0x22, 0x23 and 0x24 handlers in the receiver. Code 0x21,
            // the fader position message, is not in this list and passes the filter.
            if (queryID == 34 || queryID == 35 || queryID == 36 || queryID == 32)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Receiver thread.
        /// </summary>
        private void CloneAction()
        {
            CommandTableAspectToken.ExitXmlFile();
            while (true)
            {
                try
                {
                    if (wrapperInitialized == null)
                    {
                        Thread.Sleep(3000);
                        continue;
                    }

                    // A null read is taken as a lost link, so the tile is disconnected. The loop
                    // then sleeps in the null-connection branch until something connects again.
                    RegistryContextAspectToken message = wrapperInitialized.ToggleMethod(0);
                    if (message == null)
                    {
                        DeployTreeNode("Receiver");
                        continue;
                    }

                    long start = Stopwatch.GetTimestamp();

                    bool accepted = PrintAspect(message.CloneMenu);
                    // While pathID is set, only messages that pass PrintAspect are dispatched.
                    // Codes 0x20 to 0x24, meaning state, position, LED and meter messages, are
                    // dropped. When pathID is clear, every message is dispatched.
                    if (!pathID || (pathID && accepted != false))
                    {
                        switch (message.CloneMenu)
                        {
                            // Received tile settings message.
                            case 0x22:
                                this.CleanAssistant(message);
                                break;

                            // Received tile settings message.
                            case 0x23:
                                this.UnregisterResource(message);
                                break;

                            // Received tile meter position message.
                            case 0x24:
                                this.ClearTeltanex(message);
                                break;

                            // Received tile state message.
                            case 0x20:
                                this.PrintNode(message);
                                break;

                            // Received tile position message.
                            case 0x21:
                                this.HideStub(message);
                                break;

                            // Received firmware version query.
                            case 0x03:
                                ProcessAction(message);
                                break;

                            // Received firmware update complete.
                            case 0x0e:
                                FreeQueue(message);
                                break;

                            // Received firmware update error.
                            case 0x0d:
                                FreeQueue(message);
                                break;

                            // Received framing error.
                            case 0x04:
                                this.FindDisk(message);
                                break;

                            // Received firmware reset.
                            case 0x06:
                                this.ProcessAssembly();
                                break;

                            default:
                                ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "Unknown code: {0}", message.CloneMenu);
                                break;
                        }
                    }

                    long end = Stopwatch.GetTimestamp();
                    // The message is released after dispatch and before the timing check. Only its
                    // code is read after release.
                    RegistryContextAspectToken.UncheckEmulator(message);

                    if (ProcessUtil.IsInDevelopmentMode)
                    {
                        // Slow dispatches over 40 are reported only in development mode, in
                        // whatever unit DeployCommand returns for the timestamp delta.
                        if (LineLayoutAspectToken.DeployCommand(end - start) > 40F)
                        {
                            VectorEditorAspectToken.UncheckAction(new DebugErrorMsgEventArgs(string.Format("USB RX took {0} to process {1}", LineLayoutAspectToken.DeployCommand(end - start), message.CloneMenu), 15));
                        }
                    }
                }
                catch (Exception ex)
                {
                    ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "Tile: ReceiverThread: Unhandled exception: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Adds a message to the queue and signals the communication thread to send as soon as possible.
        /// </summary>
        /// <param name="queryID">Name of the request being sent (device-specific).</param>
        /// <param name="activeFont">The USB object in which to send the message.</param>
        public void SearchConfig(string queryID, EmulatorOptionsAspectToken activeFont, bool sessionCache = false)
        {
            bool taken = false;
            try
            {
                Monitor.Enter(this.reasonInstance, ref taken);
                // Requests are keyed by name, so a newer request of the same name replaces the
                // older pending one. The older one is released and the key keeps its original
                // place in its queue, so repeated settings collapse to the latest value.
                if (valuesInitialized.ContainsKey(queryID))
                {
                    EmulatorOptionsAspectToken.UncheckEmulator(valuesInitialized[queryID]); // Prevent a memory leak (not gracefully)
                }
                else if (sessionCache)
                {
                    this.logToken.Enqueue(queryID);
                }
                else
                {
                    this.lockMap.Enqueue(queryID);
                }

                valuesInitialized[queryID] = activeFont;
            }
            finally
            {
                if (taken)
                {
                    Monitor.Exit(this.reasonInstance);
                }
            }

            // The signal is raised outside the lock so the transmitter can wake and take the lock
            // at once.
            windowAvailable.Set();
        }

        /// <summary>
        /// Send one message to device.
        /// </summary>
        /// <param name="queryID">USB object to send.</param>
        private void SplitMenu(EmulatorOptionsAspectToken queryID)
        {
            if (wrapperInitialized != null)
            {
                try
                {
                    if (!wrapperInitialized.Exit(queryID))
                    {
                        DeployTreeNode("Transmitter");
                    }
                }
                catch (Exception ex)
                {
                    ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "Tile: TransmitterThread: Unhandled exception: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Transmitter thread.
        /// </summary>
        private void ExitSelection()
        {
            CommandTableAspectToken.ExitXmlFile();

            int normalCount, lowCount;
            EmulatorOptionsAspectToken request;
            int index;
            string key;
            bool taken;
            string lowKey;
            bool lockTaken, logTaken;
            do
            {
                lockTaken = false;
                try
                {
                    Monitor.Enter(this.reasonInstance, ref lockTaken);
                    // The counts are read once under the lock. Requests queued after this snapshot
                    // wait for the next pass, so one pass cannot run forever under steady input.
                    normalCount = this.lockMap.Count;
                    lowCount = this.logToken.Count;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(this.reasonInstance);
                    }
                }

                if (normalCount + lowCount == 0)
                {
                    // The event is an AutoResetEvent. A Set that arrives while this thread is busy
                    // stays signalled, so a request queued during sending is not missed.
                    this.windowAvailable.WaitOne();
                }
                else
                {
                    // Every normal-priority request in the snapshot is sent before the
                    // low-priority queue gets a turn.
                    for (index = 0; index < normalCount; index++)
                    {
                        taken = false;
                        try
                        {
                            Monitor.Enter(this.reasonInstance, ref taken);
                            key = this.lockMap.Dequeue();
                            request = this.valuesInitialized[key];
                            this.valuesInitialized.Remove(key);
                        }
                        finally
                        {
                            if (taken)
                            {
                                Monitor.Exit(this.reasonInstance);
                            }
                        }

                        // Sending happens outside the lock so producers are not blocked by USB
                        // writes. The request is released after the send whether or not it
                        // succeeded.
                        this.SplitMenu(request);
                        EmulatorOptionsAspectToken.UncheckEmulator(request);
                    }

                    // Only one low-priority request is sent per pass, so normal traffic keeps
                    // priority while low-priority items still drain one at a time.
                    if (lowCount > 0)
                    {
                        logTaken = false;
                        try
                        {
                            Monitor.Enter(this.reasonInstance, ref logTaken);
                            lowKey = this.logToken.Dequeue();
                            request = this.valuesInitialized[lowKey];
                            this.valuesInitialized.Remove(lowKey);
                        }
                        finally
                        {
                            if (logTaken)
                            {
                                Monitor.Exit(this.reasonInstance);
                            }
                        }

                        this.SplitMenu(request);
                        EmulatorOptionsAspectToken.UncheckEmulator(request);
                    }
                }
            }
            while (true);
        }

        #endregion Host communication threads

        #region Device setters

        /// <summary>
        /// Send color to device.
        /// </summary>
        /// <param name="queryID">Tile ID.</param>
        public void CleanConfig(ushort queryID)
        {
            EmulatorOptionsAspectToken request = EmulatorOptionsAspectToken.ReplaceDeployment(23);
            // Each channel is the intensity scaled by its base colour. With intensity 200 and
            // factors 0.8, 1.0 and 0.88, the channels are 160, 200 and 176.
            request.IncreaseStore((ushort)Math.Round(((double)queryID) * ClearEmulator));
            request.IncreaseStore((ushort)Math.Round(((double)queryID) * ViewPane));
            request.IncreaseStore((ushort)Math.Round(((double)queryID) * DisposeStore));
            request.CloseEmulator();
            ((TraceSource)activePropStore).TraceEvent(TraceEventType.Information, 0, "Setting LED intensity for Tile 0x{4:x4} to {0} (Red {1} Green {2} Blue {3})", queryID, ClearEmulator, ViewPane, DisposeStore, this.ExtractGroup);
            this.SearchConfig("TileGlobalIntensity", request);
        }

        /// <summary>
        /// Send brightness to device.
        /// </summary>
        /// <param name="queryID">Tile ID.</param>
        public void DeleteEmulator(ushort queryID)
        {
            // Flag LEDs run at half the global intensity, raised to at least 6 unless the result
            // is 0. An intensity of 8 gives 4, which is raised to 6; an intensity of 0 stays 0, so
            // off stays off.
            ushort intensity = (ushort)(queryID / 2);

            if (intensity > 0 && intensity < 6)
            {
                intensity = 6; // Minimum
            }

            EmulatorOptionsAspectToken request = EmulatorOptionsAspectToken.ReplaceDeployment(37);
            request.IncreaseStore((ushort)Math.Round(((double)intensity) * ClearEmulator));
            request.IncreaseStore((ushort)Math.Round(((double)intensity) * ViewPane));
            request.IncreaseStore((ushort)Math.Round(((double)intensity) * DisposeStore));
            request.CloseEmulator();
            this.SearchConfig("TileFlagIntensity", request);
        }

        /// <summary>
        /// The search mono global intensity.
        /// </summary>
        /// <param name="queryID">
        /// The query ID.
        /// </param>
        public void ConnectToolbar(ushort queryID)
        {
            EmulatorOptionsAspectToken request = EmulatorOptionsAspectToken.ReplaceDeployment(20);
            request.IncreaseStore(queryID);
            request.CloseEmulator();
            this.SearchConfig("TileMonoGlobalIntensity", request);
        }

        /// <summary>
        /// The print edge intensity.
        /// </summary>
        /// <param name="queryID">
        /// The query ID.
        /// </param>
        public void DisposeOutline(ushort queryID)
        {
            // Non-zero values below the BuilderSettingsAspectToken floor are raised to it; 0 is
            // kept so the display can still be turned off.
            if (queryID > 0 && queryID < BuilderSettingsAspectToken.previousCategory)
            {
                queryID = BuilderSettingsAspectToken.previousCategory;
            }

            EmulatorOptionsAspectToken request = EmulatorOptionsAspectToken.ReplaceDeployment(38);
            request.IncreaseStore(queryID);
            request.CloseEmulator();
            this.SearchConfig("TileBitmapIntensity", request);
        }

        /// <summary>
        /// Sets The print edge contrast.
        /// </summary>
        /// <param name="queryID">
        /// The query id.
        /// </param>
        public void SearchStream(ushort queryID)
        {
            EmulatorOptionsAspectToken request = EmulatorOptionsAspectToken.ReplaceDeployment(39);
            request.IncreaseStore(queryID);
            request.CloseEmulator();
            this.SearchConfig("TileBitmapContrast", request);
        }

        /// <summary>
        /// Sends the tile flash mode command.
        /// </summary>
        /// <param name="queryID">
        /// Flash mode 1 == flash
        /// Flash mode 0 == on
        /// Flash mode 2 == off
        /// </param>
        public virtual void UpdatePath(ushort queryID)
        {
        }

        /// <summary>
        /// Send fader threshold to device.
        /// </summary>
        /// <param name="queryID">Threshold value.</param>
        internal void DisableWindow(ushort queryID)
        {
            EmulatorOptionsAspectToken request = EmulatorOptionsAspectToken.ReplaceDeployment(31);
            request.IncreaseStore(queryID);
            request.CloseEmulator();
            this.SearchConfig("TileFaderThreshold", request);
        }

        /// <summary>
        /// Sets the device transition period to the given value.
        /// </summary>
        public void UncheckContext(ushort queryID)
        {
            EmulatorOptionsAspectToken request = EmulatorOptionsAspectToken.ReplaceDeployment(40);
            request.IncreaseStore(queryID);
            request.CloseEmulator();
            this.SearchConfig("TileTransitionTime", request);
        }

        /// <summary>
        /// Start tile flash mode.
        /// </summary>
        /// <param name="queryID">
        /// Flash mode 1 == flash
        /// Flash mode 0 == on
        /// Flash mode 2 == off
        /// </param>
        public void FormatBookmark(byte queryID)
        {
            EmulatorOptionsAspectToken request = EmulatorOptionsAspectToken.ReplaceDeployment(27);
            request.GenerateReference(queryID);
            request.CloseEmulator();
            this.SearchConfig("TileFlash", request);
        }

        /// <summary>
        /// The list activity.
        /// </summary>
        /// <param name="queryID">
        /// The query ID.
        /// </param>
        public void ListActivity(bool queryID)
        {
            foreach (FormTypeAspectToken device in namesDisposed.Where(FreeForm))
            {
                device.AssignerOutputHandler.DeleteStub = queryID;
            }
        }

        public void LoadActivator(bool queryID)
        {
            // This flag also switches the receiver filter in CloneAction, which drops LED, state
            // and meter messages while it is set.
            pathID = queryID;
            foreach (FormTypeAspectToken device in namesDisposed.Where(ToggleActivator))
            {
                device.AssignerOutputHandler.SortOptions = queryID;
            }
        }

        /// <summary>
        /// The clear icon.
        /// </summary>
        /// <param name="queryID">
        /// The query ID.
        /// </param>
        public void ClearIcon(bool queryID = false)
        {
            try
            {
                // Verify no calibration currently running.
                if (currentCaption.Exists(LoadControl))
                {
                    ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "Still running last calibration.");
                    return;
                }

                Thread thread;
                Thread calibrator = new Thread(this.EnableDevice);
                calibrator.IsBackground = true;
                calibrator.Name = "Tile Fader Calibrate Thread";
                thread = calibrator;
                CommandTableAspectToken.ExitXmlFile(thread);
                thread.Start(queryID);
            }
            catch (Exception ex)
            {
                ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "CalibrateFaders error: {0}", ex.Message);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Calibrate thread.
        /// </summary>
        /// <param name="queryID">Determines wait times between touch and release tests.</param>
        private void EnableDevice(object queryID)
        {
            CommandTableAspectToken.ExitXmlFile();
            try
            {
                bool firstTouch = (bool)queryID;
                foreach (RegistrySiteAspectToken fader in currentCaption)
                {
                    fader.NavigateSolution();
                }

                // Extra wait time for first touch calibration.
                Thread.Sleep(firstTouch ? 3000 : 750);

                for (int step = 0; step < RegistrySiteAspectToken.parentFont; step++)
                {
                    foreach (RegistrySiteAspectToken fader in currentCaption)
                    {
                        fader.ClearStore(step);
                    }

                    Thread.Sleep(750);
                    foreach (RegistrySiteAspectToken fader in currentCaption)
                    {
                        fader.UncheckEmulator(step);
                    }
                }

                foreach (RegistrySiteAspectToken fader in currentCaption)
                {
                    fader.CleanStub();
                }
            }
            catch (Exception ex)
            {
                ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "CalibrateThread error: {0}", ex.Message);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        #endregion Device setters

        #region Programming/Firmware update

        /// <summary>
        /// Send version request message.
        /// Response will be handled by Receiver thread calling the tile's DoCallback.
        /// After that is done, this same thread will handle or discard queued messages.
        /// </summary>
        public void ViewLine()
        {
            EmulatorOptionsAspectToken request = EmulatorOptionsAspectToken.ReplaceDeployment(3);
            request.CloseEmulator();
            this.SearchConfig("TileSwVersion", request);
        }

        #endregion Programming/Firmware update

        #region Data access

        /// <summary>
        /// Gets tile information for serialization.
        /// </summary>
        /// <returns>Tile information for this tile.</returns>
        public virtual TileValueEventArgs JoinXmlFile()
        {
            if (idHeader == null)
            {
                idHeader = new TileValueEventArgs();
            }

            idHeader.TileId = dataEnabled;
            idHeader.TileType = childSession;
            idHeader.BayIndex = TemplateInfoAspectToken.ReplaceWindow(dataEnabled);
            // The bay offset is the serial number plus one, so the offset is one-based while the
            // index is zero-based.
            idHeader.BayOffset = TemplateInfoAspectToken.ReplaceWindow(dataEnabled) + 1;
            // The control list is rebuilt on every call, but the event-args object itself is
            // reused and returned each time.
            idHeader.ControlList = new List<ControlId>();
            foreach (var control in categoryLength)
            {
                idHeader.ControlList.Add(control.Id);
            }

            return idHeader;
        }

        /// <summary>
        /// Add to control list.
        /// </summary>
        /// <param name="queryID">The control to add.</param>
        public void LoadStream(AssignerControl queryID)
        {
            categoryLength.Add(queryID);
        }

        /// <summary>
        /// Print contents to stdout.
        /// </summary>
        public void CloneAspect()
        {
            Console.WriteLine();
            Console.WriteLine("Tile Id 0x{0:x4}", dataEnabled);
            foreach (var control in categoryLength)
            {
                Console.WriteLine("  {0}", control);
            }

            Console.WriteLine();
        }

        #endregion Data access

        /// <summary>
        /// Updates the tile firmware from the firmware file next to the executable.
        /// </summary>
        public void FindIcon()
        {
            TemplateHelperAspectToken connection = null;
            try
            {
                // A null image means the firmware file could not be read; the throw sends control
                // to the shared error status handler below.
                byte[] firmware = this.DeleteOutline(this.RebuildActivity(activeFont));
                if (firmware == null)
                {
                    throw new Exception();
                }

                // Block count rounds up to whole 128-byte blocks, so a 300-byte image gives (300 +
                // 127) / 128 = 3 blocks: 128, 128 and a final 44. It is used only in the failure
                // trace; the send loop below is driven by the remaining byte count.
                int remaining = firmware.Length,
                    offset = 0,
                    block = 0,
                    blockCount = (remaining + 127) / 128;

                windowToken.ConnectMemory(true, "Updating tile firmware");
                string path = wrapperInitialized.UncheckEmulator;
                // The normal connection is closed and the path kept, so the update can reopen the
                // same device path on a fresh connection. The 7 second sleep gives the tile time
                // to restart before that reopen.
                DeployTreeNode("Update");
                Thread.Sleep(7000);

                connection = new TemplateHelperAspectToken(path);
                if (!connection.ClearPlugin())
                {
                    ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "Update failed to open connection to tile " + path);
                    throw new Exception();
                }

                ((TraceSource)activePropStore).TraceEvent(TraceEventType.Verbose, 0, "Updating tile {0}", connection.UncheckEmulator);
                this.windowToken.ConnectMemory(true, "Sending tile firmware", 25);

                // !!! {Begin firmware update} !!!
                EmulatorOptionsAspectToken request = EmulatorOptionsAspectToken.ReplaceDeployment(10);
                request.CloseEmulator();
                if (!connection.Exit(request))
                {
                    ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "Unable to send start firmware download command to tile {0}.", connection.UncheckEmulator);
                    EmulatorOptionsAspectToken.UncheckEmulator(request);
                    throw new Exception();
                }

                EmulatorOptionsAspectToken.UncheckEmulator(request);

                // Each block message carries the byte offset and the block size ahead of the data.
                // The offset and remaining count move together inside the loop, so the last block
                // is shorter when the image length is not a multiple of 128.
                while (remaining > 0)
                {
                    request = EmulatorOptionsAspectToken.ReplaceDeployment(11);
                    int size = remaining < 128 ? remaining : 128;
                    request.ExtractPackage(offset);
                    request.ExtractPackage(size);
                    for (int index = 0; index < size; index++)
                    {
                        request.GenerateReference(firmware[offset]);
                        ++offset;
                        --remaining;
                    }

                    request.CloseEmulator();
                    if (!connection.Exit(request))
                    {
                        ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "Unable to send firmware block {0} of {1} to tile {2}", block, blockCount, connection.UncheckEmulator);
                        EmulatorOptionsAspectToken.UncheckEmulator(request);
                        throw new Exception();
                    }

                    EmulatorOptionsAspectToken.UncheckEmulator(request);
                    ++block;
                }

                this.windowToken.ConnectMemory(true, "Processing tile firmware", 50);
                // The save command sends the total image length and the MD5 hash of the whole
                // image that was just sent block by block. The block data and this length must
                // describe the same array.
                request = EmulatorOptionsAspectToken.ReplaceDeployment(12);
                request.ExtractPackage(firmware.Length);
                MD5 hasher = MD5.Create();
                byte[] hash = hasher.ComputeHash(firmware);
                foreach (byte hashByte in hash)
                {
                    request.GenerateReference(hashByte);
                }

                request.CloseEmulator();

                if (!connection.Exit(request))
                {
                    ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "Unable to send save firmware command to tile {0}.", connection.UncheckEmulator);
                    EmulatorOptionsAspectToken.UncheckEmulator(request);
                    throw new Exception();
                }

                EmulatorOptionsAspectToken.UncheckEmulator(request);
                Thread.Sleep(1000);

                // Get firmware update success/failure indication.
                List<byte> doneCodes = new List<byte>(new[] { (byte)0x0E, (byte)0x0D, (byte)0x04 });
                RegistryContextAspectToken response = null;
                // The wait is polled for up to 60 seconds. Replies with other codes are released
                // when the next poll starts, and when time runs out the last reply, which may not
                // be a done code, reaches the default branch below.
                DateTime deadline = DateTime.UtcNow.AddSeconds(60d);
                do
                {
                    if (response != null)
                    {
                        RegistryContextAspectToken.UncheckEmulator(response);
                    }

                    response = connection.ToggleMethod(1);
                    if (response != null && doneCodes.Contains(response.CloneMenu))
                    {
                        break;
                    }
                }
                while (DateTime.UtcNow < deadline);

                // A null reply skips the result switch entirely, and the update still goes on to
                // the reboot step.
                if (response != null)
                {
                    byte code = response.CloneMenu;
                    RegistryContextAspectToken.UncheckEmulator(response);
                    switch (code)
                    {
                        case 14:
                            {
                                ((TraceSource)activePropStore).TraceEvent(TraceEventType.Verbose, 0, "Updating tile {0} succeeded", connection.UncheckEmulator);
                                break;
                            }

                        case 4:
                        case 13:
                            {
                                ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "Error updating tile {0}", connection.UncheckEmulator);
                                break;
                            }

                        default:
                            {
                                ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "Unable to verify receipt of save firmware command to tile {0}", connection.UncheckEmulator);
                                break;
                            }
                    }
                }

                // !!! {Reboot new firmware} !!!
                this.windowToken.ConnectMemory(true, "Restarting tile firmware", 75);

                ((TraceSource)activePropStore).TraceEvent(TraceEventType.Verbose, 0, "Rebooting tile {0}", connection.UncheckEmulator);
                // The reboot is sent whatever the save result was. Only a failure to send this
                // command reaches the error status below.
                request = EmulatorOptionsAspectToken.ReplaceDeployment(15);
                request.CloseEmulator();
                if (!connection.Exit(request))
                {
                    ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "Unable to reboot tile {0}", connection.UncheckEmulator);
                    EmulatorOptionsAspectToken.UncheckEmulator(request);
                    throw new Exception();
                }

                EmulatorOptionsAspectToken.UncheckEmulator(request);
                connection.QuoteStub();
                Thread.Sleep(7000);
                this.windowToken.ConnectMemory(true, "Tile firmware update complete", 100, true);
            }
            catch (Exception)
            {
                if (connection != null)
                {
                    connection.QuoteStub();
                }

                this.windowToken.ConnectMemory(true, "Tile firmware update error", 100, true);
            }
        }

        /// <summary>
        /// Parses tile firmware and returns version.
        /// </summary>
        /// <returns>Firmware version.</returns>
        private uint QuoteQueue()
        {
            byte[] firmware;
            try
            {
                firmware = this.DeleteOutline(this.RebuildActivity(activeFont));
            }
            catch (Exception ex)
            {
                ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: Failed to read firmware file: " + ex.Message);
                return 0;
            }

            var position = this.ClonePage(firmware, this.RebuildBitmap(sessionCache));
            // A marker at position 0 is also treated as not found.
            if (position <= 0)
            {
                return 0;
            }

            // The version is read from the 16 bytes after the marker text and cut at the first
            // space. If fewer than 16 bytes follow the marker, only those bytes are read.
            var versionText = Encoding.ASCII.GetString(firmware, position + sessionCache.Length, Math.Min(16, firmware.Length - position - sessionCache.Length));
            int spaceIndex = versionText.IndexOf(' ');
            if (spaceIndex <= 0)
            {
                return 0;
            }

            versionText = versionText.Substring(0, spaceIndex);
            uint version = 0;
            try
            {
                var number = Convert.ToDouble(versionText, CultureInfo.InvariantCulture);
                // This uses the same scaling as SelectDirectory, so the required version and the
                // tile version can be compared directly: "2.1" gives 2100.
                version = (uint)(number * 1000);
            }
            catch (Exception ex)
            {
                ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: " + ex.Message);
                return 0;
            }

            return version;
        }

        /// <summary>
        /// Combines executable directory path with app-specific relative path.
        /// </summary>
        /// <param name="queryID">Relative path/file name.</param>
        /// <returns>Local PC directory path + file name.</returns>
        private string RebuildActivity(string queryID)
        {
            // The relative path starts with a backslash, so plain concatenation gives a path
            // inside the directory of the executable.
            return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + queryID;
        }

        /// <summary>
        /// Returns the bytes in a file --or-- null if the file could not be opened.
        /// </summary>
        /// <param name="queryID">File path or name.</param>
        /// <returns>File contents.</returns>
        private byte[] DeleteOutline(string queryID)
        {
            try
            {
                return FunctionProviderAspectToken.DeployCommand(queryID);
            }
            catch (Exception ex)
            {
                ((TraceSource)activePropStore).TraceEvent(TraceEventType.Error, 0, "ReadFile: file '{0}' failed with '{1}'", queryID, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Convert string to byte[] using  Ascii encoding - single byte per character.
        /// </summary>
        /// <param name="queryID">The query ID.</param>
        /// <returns>New byte[].</returns>
        private byte[] RebuildBitmap(string queryID)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();
            return encoding.GetBytes(queryID);
        }

        /// <summary>
        /// Check input.
        /// </summary>
        /// <param name="queryID">Main array.</param>
        /// <param name="activeFont">Sub-array.</param>
        /// <returns>True if (activeFont == null || queryID == null) || (activeFont.Length > queryID.Length || activeFont.Length == 0) || queryID.Length == 0.</returns>
        private bool IncreaseDockingPane(byte[] queryID, byte[] activeFont)
        {
            // Null arrays, an empty main array, an empty pattern or a pattern longer than the main
            // array all count as invalid input, and the search returns -1.
            return (activeFont == null || queryID == null) || (activeFont.Length > queryID.Length || activeFont.Length == 0) || queryID.Length == 0;
        }

        /// <summary>
        /// Search for sub-array.
        /// </summary>
        /// <param name="queryID">main array.</param>
        /// <param name="activeFont">index of potential match.</param>
        /// <param name="sessionCache">sub-array.</param>
        /// <returns>True if sub-array match else false.</returns>
        private bool DisableConnection(byte[] queryID, int activeFont, byte[] sessionCache)
        {
            // A match that would run past the end of the main array is rejected before any byte
            // comparison, which keeps every index inside the array.
            if (sessionCache.Length > queryID.Length - activeFont)
            {
                return false;
            }

            for (int index = 0; index < sessionCache.Length; index++)
            {
                if (queryID[activeFont + index] != sessionCache[index])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Search for sub-array in main array.
        /// </summary>
        /// <param name="queryID">Main array.</param>
        /// <param name="activeFont">Sub-array.</param>
        /// <returns>Index into main array wheree match starts or -1.</returns>
        private int ClonePage(byte[] queryID, byte[] activeFont)
        {
            // can't search is there's no match array or source array.
            if (this.IncreaseDockingPane(queryID, activeFont))
            {
                return -1;
            }

            for (int index = 0; index < queryID.Length; index++)
            {
                if (this.DisableConnection(queryID, index, activeFont))
                {
                    return index;
                }
            }

            return -1;
        }
        #endregion Static and Member Functions

        #region Output filtering lambdas

        /// <summary>
        /// Output device with ref to assigner output, if any.
        /// </summary>
        /// <param name="queryID">OutputDevice to verify.</param>
        /// <returns>New bool.</returns>
        private static bool FreeForm(FormTypeAspectToken queryID)
        {
            return queryID.AssignerOutputHandler != null;
        }

        /// <summary>
        /// Output device with ref to assigner output, if any.
        /// </summary>
        /// <param name="queryID">OutputDevice to verify.</param>
        /// <returns>True if the device has a ref to an assigner output.</returns>
        private static bool ToggleActivator(FormTypeAspectToken queryID)
        {
            return queryID.AssignerOutputHandler != null;
        }

        /// <summary>
        /// Return true if the calibration timer is running.
        /// </summary>
        /// <param name="queryID">The query ID.</param>
        /// <returns>
        /// New bool.
        /// </returns>
        private static bool LoadControl(RegistrySiteAspectToken queryID)
        {
            return queryID.InCalibrationMode;
        }
        #endregion Output filtering lambdas

        #region Enums

        /// <summary>
        /// Registry tile properties that may be of interest.
        /// </summary>
        public enum ServerDesignerAspectToken
        {
            /// <summary>
            /// Tile serial number.
            /// </summary>
            queryID,

            /// <summary>
            /// Tile type.
            /// </summary>
            activeFont,

            /// <summary>
            /// Tile state value.
            /// </summary>
            sessionCache,

            /// <summary>
            /// Tile configuration value.
            /// </summary>
            uriHandle
        }
        #endregion Enums
    }
}
