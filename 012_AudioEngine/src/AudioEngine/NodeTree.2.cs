using System;
using System.Collections.Generic;
using System.Linq;
using DspIO;
using System.IO;
using System.Diagnostics;
using System.Threading;
using System.Xml.Serialization;
using PRIRORA.IODevice.Memory;
using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;

namespace AudioEngine
{
    /// <summary>
    /// Single instance created by ClearAction that owns the connection to the DSP card. Its
    /// background thread connects, handshakes, checks the card against the console model, updates
    /// the card's software if needed and downloads the configuration. It also registers the AEC
    /// console command tree.
    /// </summary>
    public class NodeTree : DialogLoader, TemplateProvider
    {
        #region Public members
        /// <summary>
        /// Indices 0 to 11.
        /// </summary>
        public static readonly IEnumerable<int> handlerAvailable = Enumerable.Range(0, 12);

        /// <summary>
        /// Indices 12 and 13.
        /// </summary>
        public static readonly IEnumerable<int> lineCollection = Enumerable.Range(12, 2);

        /// <summary>
        /// Indices 16 to 31.
        /// </summary>
        public static readonly IEnumerable<int> session = Enumerable.Range(16, 16);

        /// <summary>
        /// Gets, returns whether the DSP is currently connected.
        /// </summary>
        public bool ShowContext { get { return parentWindow.IncreasePane; } }

        /// <summary>
        /// Gets the IP address of the DSP Card
        /// </summary>
        public string ListIcon { get { return syncObjectCount; } }

        /// <summary>
        /// Gets, sets the dsp proxy hardware variant.
        /// </summary>
        public DspHardwareVariant ProcessSolution
        {
            get
            {
                // Get the last displayed hardware variant value, if it exists.
                EnumValueEventArgs<DspHardwareVariant> dspCardTypeMonitorPoint =
                    nextQuery.LastDisplayedValue as EnumValueEventArgs<DspHardwareVariant>;

                // If we have a value
                if (dspCardTypeMonitorPoint != null)
                {
                    // Get its value.
                    return dspCardTypeMonitorPoint.EnumValue;
                }
                // Otherwise
                else
                {
                    // No variant has been displayed yet, so the enum's zero value is returned.
                    return default(DspHardwareVariant);
                }
            }
            // There is no separate backing field. The value lives only as the last event sent to
            // the displays.
            private set
            {
                // Assign the value to the monitor point
                nextQuery.SendToDisplays(new EnumValueEventArgs<DspHardwareVariant>(value));
            }
        }

        /// <summary>
        /// Gets the software version of the DSP card
        /// </summary>
        public string UpdateStore
        {
            get
            {
                // This asks reasonPosition every time instead of caching the version.
                return reasonPosition.ChangeMethod();
            }
        }

        /// <summary>
        /// Gets the DSP hardware variant string
        /// </summary>
        public string SplitDrive { get { return keywordsInitialized; } }

        /// <summary>
        /// Gets, returns the mixer object to be able to set parameters within
        /// the network design.
        /// </summary>
        public OptionsDesigner DetachSymbol { get { return colorInstance; } }

        /// <summary>
        /// Gets, returns the object for sending data to be echoed on the MIDI Link connection bus.
        /// </summary>
        public LockStatus ReduceProject { get { return currentOptions; } }

        /// <summary>
        /// Gets, returns the object controlling the I/O connector redundancy.
        /// </summary>
        public RedundancyControl PublishAssembly { get { return activeSession; } }

        /// <summary>
        /// Gets, returns the object to send control messages to the DSP-051 card (or a controller chip,
        /// if more than one daisy chained)
        /// </summary>
        public MethodConverter EnableIcon { get { return addressAvailable; } }

        /// <summary>
        /// Returns an array of routable DSP Inputs based on the provided indeces
        /// </summary>
        /// <param name="startIndex">Zero based index of the first DSP Input.</param>
        /// <param name="count">Number of Inputs to be returned.</param>
        /// <returns>An array of indexed Inputs</returns>
        public StoreHelper[] DisablePath(int startIndex, int count)
        {
            // Validate the indeces.
            if (startIndex + count > valuesHeader.Count)
                throw new ArgumentException("Index and count exceed the total number of routable DSP inputs.");

            // Package up the specified DSPInputs.
            var retVal = new StoreHelper[count];
            // ToArray copies all 2048 entries on every call. With startIndex 2040 and count 8 the
            // copy succeeds; with 2041 and 8 the check above throws, since 2049 > 2048.
            Array.Copy(valuesHeader.ToArray(), startIndex, retVal, 0, count);

            // Return the input array.
            return retVal;
        }

        /// <summary>
        /// Returns an array of routable DSP Outputs based on the provided indeces
        /// </summary>
        /// <param name="startIndex">Zero based index of the first DSP Output.</param>
        /// <param name="count">Number of Outputs to be returned.</param>
        /// <returns>An array of indexed Output instances.</returns>
        public TextFileOptions[] ChangePage(int startIndex, int count)
        {
            // Validate the indeces.
            if (startIndex + count > parentQuery.Count)
                throw new ArgumentException("Index and count exceed the total number of routable DSP outputs.");

            // Package up the specified DSP outputs.
            var retVal = new TextFileOptions[count];
            // This copies the same way as DisablePath, bounded by the 2048 outputs.
            Array.Copy(parentQuery.ToArray(), startIndex, retVal, 0, count);

            // Return the output array.
            return retVal;
        }

        /// <summary>
        /// Gets, the number of output channels
        /// </summary>
        public int UnregisterPlugin
        { 
            get
            {
                // This is always 32, the fixed namesList size of the array.
                return firstSession.Length; 
            }
        }

        /// <summary>
        /// Returns the indexed output channel.
        /// </summary>
        /// <param name="index">Zero based index of the channel.</param>
        /// <returns>Reference to the specified output channel</returns>
        public Window UnregisterSolution(int index)
        {
            // Indices at or past 32 return null instead of throwing.
            if (firstSession.Length <= index)
                return null;

            // This returns the window object built in the constructor with the same index.
            return firstSession[index];
        }

        /// <summary>
        /// Returns a reference to the specified MIDI input channel
        /// </summary>
        /// <param name="index">MIDI input channel index.</param>
        /// <returns>Reference to the specified MIDI output channel.</returns>
        public MidiController UpdateContext(int index)
        {
            // This uses the same bound as UnregisterSolution: 32 or more returns null.
            if (nextWrapper.Length <= index)
                return null;

            // The contexts in this array also serve as the MIDI links for the IO MIDI command.
            return nextWrapper[index];
        }

        /// <summary>
        /// Gets, returns the flange object.
        /// </summary>
        public ServerProvider ResolveNode { get { return fontDisposed; } }

        /// <summary>
        /// Gets, returns an enumerable sequence of integers corresponding to the 
        /// currently supported types on the DMP network design.
        /// </summary>
        public static IEnumerable<int> DisableVector
        {
            get
            {
                // Yields exactly one element, containerInstance (14).
                yield return (int)containerInstance;
            }
        }

        /// <summary>
        /// Gets, returns an enumerable sequence of integers corresponding to the 
        /// currently supported card 020 network design types.
        /// </summary>
        public static IEnumerable<int> AttachComponent
        {
            get
            {
                // Yields exactly one element, nameHandle (15).
                yield return (int)nameHandle;
            }
        }

        /// <summary>
        /// Gets, returns the CmdInterp controller for the view exchange.
        /// </summary>
        public RegistryCollection ViewPartition { get { return handlerDisposed; } }

        /// <summary>
        /// Returns a routing object to the specified Advanced Function Generator input.
        /// </summary>
        public OptionsSet<ControlScope> EnableDomain { get { return parentData; } }

        /// <summary>
        /// Returns a routing object to the specified Samplemeter input.
        /// </summary>
        public OptionsSet<PathList> FreeVector { get { return outputCount; } }

        /// <summary>
        /// Returns a routing object to the specified Adder input.
        /// </summary>
        public OptionsSet<MenuItemTree> Uncheck { get { return dataHandle; } }

        /// <summary>
        /// Returns a routing object to the specified Fader input.
        /// </summary>
        public OptionsSet<ConfigLoader> GenerateTreeNode { get { return generatorDisposed; } }

        /// <summary>
        /// Returns a routing object to the specified EQ input.
        /// </summary>
        public OptionsSet<StreamStack> CloneSymbol { get { return colorCount; } }

        /// <summary>
        /// Returns a routing object to the specified AllPass input.
        /// </summary>
        public OptionsSet<EmulatorInfo> ClearActivity { get { return filterInitialized; } }

        /// <summary>
        /// Returns a routing object to the specified Compressor input.
        /// </summary>
        public OptionsSet<AspectEventArgs> PublishVector { get { return currentColor; } }

        /// <summary>
        /// Returns a routing object to the specified Gate input.
        /// </summary>
        public OptionsSet<AddinToken> EditIcon { get { return lockHeader; } }

        /// <summary>
        /// Returns a routing object to the specified LongDelay input.
        /// </summary>
        public OptionsSet<ConfigManager> SaveFunction { get { return addressCollection; } }

        /// <summary>
        /// Returns a routing object to the specified Bus input.
        /// </summary>
        public OptionsSet<PageManager> RegisterBuilder { get { return nextPath; } }

        /// <summary>
        /// Returns a routing object corresponding to the 31-band Graphic EQ.
        /// </summary>
        public OptionsSet<BuilderSettings> QuoteDockingPane { get { return nodeLength; } }

        /// <summary>
        /// Returns a routing object corresponding to the Reverb device.
        /// </summary>
        public OptionsSet<EditorType> SplitEditor { get { return syncObjectDisposed; } }

        /// <summary>
        /// Returns a routing object corresponding to the DeEsser device.
        /// </summary>
        public OptionsSet<FileService> ListRegistry { get { return nextNames; } }

        /// <summary>
        /// Returns a routing object corresponding to the 10-Biquad Parametric EQ device.
        /// </summary>
        public OptionsSet<NetworkSite> BuildCondition { get { return pathCollection; } }

        /// <summary>
        /// Returns a routing object corresponding to the 6-Biquad Parametric EQ device.
        /// </summary>
        public OptionsSet<FunctionEventArgs> PrintPage { get { return lastFilter; } }

        /// <summary>
        /// Returns a routing object corresponding to the BusComp device.
        /// </summary>
        public OptionsSet<DeviceSerializer> HideOutline { get { return syncObjectSet; } }

        /// <summary>
        /// Returns a routing object corresponding to the SimpleDelay device.
        /// </summary>
        public OptionsSet<AssemblyTable> ExtractXmlFile { get { return logAvailable; } }

        /// <summary>
        /// Returns a routing object corresponding to the ExtendedSimpleDelay device.
        /// </summary>
        public OptionsSet<MethodSerializer> ListMenu { get { return syncObjectCache; } }


        /// <summary>
        /// Returns a routing object corresponding to the SixTapDelay device.
        /// </summary>
        public OptionsSet<MenuItemType> InsertView { get { return lockAvailable; } }

        /// <summary>
        /// Returns a routing object corresponding to the FourTapDelay device.
        /// </summary>
        public OptionsSet<BitmapConverter> ViewConnection { get { return dataCollection; } }

        /// <summary>
        /// Returns a routing object corresponding to the ThreeTapDelay device.
        /// </summary>
        public OptionsSet<MemoryService> ConnectStore { get { return timerID; } }

        /// <summary>
        /// Returns a routing object corresponding to the FourBandDynamicEq device.
        /// </summary>
        public OptionsSet<PackageStack> Join { get { return previousLine; } }

        /// <summary>
        /// Returns a routing object corresponding to the TwoBandDynamicEq device.
        /// </summary>
        public OptionsSet<AssistantSettings> InsertToolbox { get { return childCategory; } }

        /// <summary>
        /// Returns a routing object corresponding to the OneBandDynamicEq device.
        /// </summary>
        public OptionsSet<OptionsLayout> ChangeMenu { get { return lockList; } }

        /// <summary>
        /// Returns a routing object corresponding to the ChorusI device.
        /// </summary>
        public OptionsSet<StoreInvoker> CloneServer { get { return windowHandle; } }

        /// <summary>
        /// Returns a routing object corresponding to the ChorusIv device.
        /// </summary>
        public OptionsSet<DeviceSite> CloneWindow { get { return managerToken; } }

        /// <summary>
        /// Returns a routing object corresponding to the ChorusGuitar device.
        /// </summary>
        public OptionsSet<VectorProvider> ReduceImage { get { return color; } }

        /// <summary>
        /// Returns a routing object corresponding to the ChorusStereo device.
        /// </summary>
        public OptionsSet<LineConverter> OpenView { get { return captionList; } }

        /// <summary>
        /// Returns a routing object corresponding to the ChorusBandSplit device.
        /// </summary>
        public OptionsSet<XmlFileResolver> RebuildDomain { get { return firstCaption; } }

        /// <summary>
        /// Returns a routing object corresponding to the PhaserClassic device.
        /// </summary>
        public OptionsSet<LineResolver> DisconnectMenuItem { get { return activeId; } }

        /// <summary>
        /// Returns a routing object corresponding to the FlangerClassic device.
        /// </summary>
        public OptionsSet<RegistryOptions> CloseSolution { get { return outputInstance; } }

        /// <summary>
        /// Returns a routing object corresponding to the FlangerEnvelope device.
        /// </summary>
        public OptionsSet<PluginToken> ExitConnection { get { return reasonInstance; } }

        /// <summary>
        /// Returns a routing object corresponding to the FlangerBandSplit device.
        /// </summary>
        public OptionsSet<ActivatorService> ExtractWindow { get { return firstData; } }

        /// <summary>
        /// Returns a routing object corresponding to the ListenMicCompressor device.
        /// </summary>
        public OptionsSet<BookmarkSet> HideCondition { get { return categoryInstance; } }

        /// <summary>
        /// Returns a routing object corresponding to the PitchShifter device.
        /// </summary>
        public OptionsSet<ProjectList> AllocateReference { get { return lastCaption; } }

        /// <summary>
        /// Returns a routing object corresponding to the VHD device.
        /// </summary>
        public OptionsSet<EditorAttribute> CopyDomain { get { return propStoreCount; } }

        /// <summary>
        /// Returns a routing object corresponding to the Tranny device.
        /// </summary>
        public OptionsSet<NetworkType> UpdateSelection { get { return currentManager; } }

        /// <summary>
        /// Returns a routing object corresponding to the Enhancer device.
        /// </summary>
        public OptionsSet<DomainSerializer> DeployStream { get { return uriAvailable; } }

        /// <summary>
        /// Returns a routing object corresponding to the HeadRoom device.
        /// </summary>
        public OptionsSet<TextFileSite> RegisterAction { get { return activeFilter; } }

        /// <summary>
        /// Returns a routing object corresponding to the RTA device.
        /// </summary>
        public OptionsSet<MethodService> DeployDialog { get { return currentTimer; } }

        /// <summary>
        /// Returns a routing object corresponding to the FFTAnalyser device.
        /// </summary>
        public OptionsSet<SolutionStack> AddBitmap { get { return firstGenerator; } }

        /// <summary>
        /// Returns a routing object corresponding to the GatedReverb device.
        /// </summary>
        public OptionsSet<ImageLayout> BatchBuildFile { get { return colorHandle; } }

        /// <summary>
        /// Returns a routing object corresponding to the HallReverbStandard reverb preset.
        /// </summary>
        public OptionsSet<EmulatorLayout> HideToolbar { get { return handlerInitialized; } }

        /// <summary>
        /// Returns a routing object corresponding to the HallReverbRecordingStudio reverb preset.
        /// </summary>
        public OptionsSet<EmulatorInvoker> CloseRegistry { get { return previousCaption; } }

        /// <summary>
        /// Returns a routing object corresponding to the HallReverbStadium reverb preset.
        /// </summary>
        public OptionsSet<DiskCollection> DisposeDrive { get { return colorID; } }

        /// <summary>
        /// Returns a routing object corresponding to the HallReverbCathedral reverb preset.
        /// </summary>
        public OptionsSet<SymbolFactory> ConnectForm { get { return previousNode; } }

        /// <summary>
        /// Returns a routing object corresponding to the HallReverbTight reverb preset.
        /// </summary>
        public OptionsSet<AspectDesigner> AttachFile { get { return queryList; } }

        /// <summary>
        /// Returns a routing object corresponding to the HallReverbAmbience reverb preset.
        /// </summary>
        public OptionsSet<DirectoryType> FreeFile { get { return dataHeader; } }

        /// <summary>
        /// Returns a routing object corresponding to the PlateReverb preset
        /// </summary>
        public OptionsSet<ServerInfo> EnableComponent { get { return parentNode; } }

        /// <summary>
        /// Returns a routing object corresponding to the Fenledex device.
        /// </summary>
        public OptionsSet<AssemblyConverter> ClearDrive { get { return outputList; } }

        /// <summary>
        /// Returns a routing object corresponding to the AutoGain device.
        /// </summary>
        public OptionsSet<EditorInfo> UnregisterDrive { get { return syncObjectInstance; } }

        /// <summary>
        /// Returns a routing object corresponding to the DrawEq device.
        /// </summary>
        public OptionsSet<ToolbarDictionary> ToggleXmlFile { get { return urlDisposed; } }

        /// <summary>
        /// Returns a routing object corresponding to the MultiBandComp device.
        /// </summary>
        public OptionsSet<ReferenceTable> OrderActivator { get { return nameInstance; } }

        /// <summary>
        /// Returns a routing object corresponding to the RackGate device.
        /// </summary>
        public OptionsSet<DatabaseManager> GeneratePlugin { get { return firstCategory; } }

        /// <summary>
        /// Returns a routing object corresponding to the DegenerateReverb device.
        /// </summary>
        public OptionsSet<LineEventArgs> TestDockingPane{ get { return idPosition; } }

        /// <summary>
        /// Returns a routing object corresponding to the LissajousPhaseScope device.
        /// </summary>
        public OptionsSet<DatabaseSerializer> UncheckActivity { get { return fontLength; } }

        /// <summary>
        /// Returns a routing object corresponding to the JellyfishPhaseScope device.
        /// </summary>
        public OptionsSet<DomainDesigner> ConnectStub { get { return lastWrapper; } }

        /// <summary>
        /// Returns a routing object corresponding to the AmpCab device.
        /// </summary>
        public OptionsSet<SelectionLoader> ReplaceSymbol { get { return cancelMap; } }

        /// <summary>
        /// Returns a routing object corresponding to the BassAmp device.
        /// </summary>
        public OptionsSet<IconTable> FreeConnection { get { return addressCount; } }

        /// <summary>
        /// Returns a routing object corresponding to the TapeEcho device.
        /// </summary>
        public OptionsSet<DockingPaneQueue> CheckPlugin { get { return idAvailable; } }

        /// <summary>
        /// Returns a routing object corresponding to the EightBiquadEq device.
        /// </summary>
        public OptionsSet<MemoryTable> ClearPackage { get { return outputHeader; } }

        /// <summary>
        /// Returns a routing object corresponding to the SixteenBiquadEq device.
        /// </summary>
        public OptionsSet<PluginTable> ReduceFunction { get { return uriCache; } }

        /// <summary>
        /// Returns a routing object corresponding to the TwentyFourBiquadEq device.
        /// </summary>
        public OptionsSet<StoreAttribute> OpenLine { get { return sessionList; } }

        /// <summary>
        /// Returns a routing object corresponding to the PingPongDelay device.
        /// </summary>
        public OptionsSet<XmlFileTable> OpenAspect { get { return parentHandler; } }

        /// <summary>
        /// Returns a routing object corresponding to the StereoMonitoring device.
        /// </summary>
        public OptionsSet<PackageFactory> SearchQueue { get { return queryCache; } }

        /// <summary>
        /// Returns a routing object corresponding to the MultiFormatMonitoring device.
        /// </summary>
        public OptionsSet<ResourceList> PrintStore { get { return logInitialized; } }

        /// <summary>
        /// Returns a rounting object to manage the monitor points.
        /// </summary>
        public EditorSettings RebuildIcon { get { return currentKeywords; } }
        #endregion

        #region Private constants
        /// <summary>
        /// These constants serve as both channel bounds and rack type numbers. Changing one moves
        /// the static index ranges and the effect bindings as well.
        /// </summary>
        private const int childHandler = 0;
        private const int sessionPosition = 12;
        internal const int idInstance = 12;
        private const int userDataAvailable = 2;
        private const int containerInstance = 14;
        private const int nameHandle = 15;
        /// <summary>
        /// firstVersion (16) and nameLength (16) match the start and length of the session range 16
        /// to 31.
        /// </summary>
        private const int firstVersion = 16;  // 0x10;
        private const int nameLength = 16;
        /// <summary>
        /// namesList is both the session channel count and the rack type for the FFT analyser set.
        /// </summary>
        private const int namesList = 32;  // 0x20;
        /// <summary>
        /// firstOptions is the output channel given to the MIDI link and I/O connector objects, and
        /// also the rack type for the rack gate set.
        /// </summary>
        private const int firstOptions = 48;  // 0x30;
        public const int activeCancel = 64;  // 0x40;
        /// <summary>
        /// This is the number of memory-mapped inputs and outputs built in the constructor.
        /// </summary>
        private const int idMap = 2048;  // 0x800;
        /// <summary>
        /// This string is used both as the command operator name and as the lookup key, so both
        /// uses stay in step.
        /// </summary>
        private const string dataMap = "card index";
        /// <summary>
        /// The same holds for the SETRED state operator: one constant is used for registration and
        /// for lookup.
        /// </summary>
        private const string lastCategory = "state";
        private const string previousUserData = "True or false";
        #endregion

        #region Private data members
        /// <summary>
        /// This logging object is used to trace protocol events
        /// </summary>
        private static readonly SeverityTraceSource timerHandle = new SeverityTraceSource("AudioEngine", true);

        /// <summary>
        /// The single instance created by ClearAction.
        /// </summary>
        private static NodeTree dspInterface;

        /// <summary>
        /// This member holds the IP address of the target DSP card
        /// </summary>
        private string syncObjectCount;

        /// <summary>
        /// This member provides an object to send/receive DSP messages.
        /// </summary>
        private readonly ContextDictionary parentWindow;

        /// <summary>
        /// This member provides an object with an API corresponding to the complete
        /// messaging protocol. 
        /// </summary>
        private readonly PathDesigner activeOptions;

        /// <summary>
        /// This member provides an object providing a streamlined interface to the DSP protocol.
        /// </summary>
        private readonly ProcessService handlerSet;

        /// <summary>
        /// This member is an instance of a class providing a mixer-like interface to the 
        /// DSP's audio routing resources.  Internally, it provides access to all the audio
        /// processing resources in the DSP which are routable to IO devices.  Accessor methods
        /// allow lists of input and output objects to be retrieved.  The input-output
        /// relationship for the audio sample objects follows the same convention as an analog 
        /// mixer; inputs can be routed to outputs, but routing an input device to another 
        /// input device is forbidden (similarily for outputs). In addition, each input and 
        /// output can receive an arbitrary pre-defined number of channels, and will maintain
        /// a set of coefficients defining the gain at which each channel is processed.
        /// </summary>
        private readonly EditorScope reasonPosition;

        /// <summary>
        /// This member is an instance of a class for handling IO multiplexing and sender ID.
        /// </summary>
        private readonly MenuItemAttribute idInitialized;

        /// <summary>
        /// This member is an instance of a class for handling optional 20 card daisy chaining.
        /// </summary>
        private readonly MethodConverter addressAvailable;

        /// <summary>
        /// This member is an instance of a class for collecting MIDI data.
        /// </summary>
        private readonly PluginResolver urlList;

        /// <summary>
        /// This object provides an instrumented DSP network design
        /// </summary>
        private readonly OptionsDesigner colorInstance;
        /// <summary>
        /// This member provides a class for sending midi data to be echoed on the midi link
        /// bus.
        /// </summary>
        private readonly LockStatus currentOptions;

        /// <summary>
        /// This member is an instance of a class for signalling which output port 
        /// is to be used to control the consoles on-board link port IO connector.
        /// </summary>
        private readonly TextFileStream activeSession;

        /// <summary>
        /// This member is an instance of a class for creating new server instances
        /// </summary>
        private readonly BitmapToken nameDisposed;

        /// <summary>
        /// This member holds the DSP hardware variant string.
        /// </summary>
        private string keywordsInitialized;

        /// <summary>
        /// This member provides variable to store the DSP hardware variant.
        /// </summary>
        private readonly StoreEditor nextQuery;

        /// <summary>
        /// Member variables concerning the routing of DSP I/O to console INPUT and 
        /// OUTPUT windows.
        /// </summary>
        private readonly DialogLayout[] firstSession = new DialogLayout[namesList];
        private readonly ProjectHelper[] nextWrapper = new ProjectHelper[namesList];
        private readonly List<EditorLayout> valuesHeader = new List<EditorLayout>();
        private readonly List<SymbolContext> parentQuery = new List<SymbolContext>();
        private readonly AssemblyLoader captionCache;
        private readonly OutlineTree windowLength;
        private readonly RegistryCollection handlerDisposed;
        private readonly ServerProvider fontDisposed;
        private readonly MenuTable dataCache;
        private readonly OptionsSet<PathList> outputCount;
        private readonly OptionsSet<MenuItemTree> dataHandle;
        private readonly OptionsSet<ConfigLoader> generatorDisposed;
        private readonly OptionsSet<StreamStack> colorCount;
        private readonly OptionsSet<EmulatorInfo> filterInitialized;
        private readonly OptionsSet<AspectEventArgs> currentColor;
        private readonly OptionsSet<AddinToken> lockHeader;
        private readonly OptionsSet<ConfigManager> addressCollection;
        private readonly OptionsSet<PageManager> nextPath;
        private readonly OptionsSet<ControlScope> parentData;
        private readonly OptionsSet<BuilderSettings> nodeLength;
        private readonly OptionsSet<EditorType> syncObjectDisposed;
        private readonly OptionsSet<FileService> nextNames;
        private readonly OptionsSet<NetworkSite> pathCollection;
        private readonly OptionsSet<FunctionEventArgs> lastFilter;
        private readonly OptionsSet<DeviceSerializer> syncObjectSet;
        private readonly OptionsSet<AssemblyTable> logAvailable;
        private readonly OptionsSet<MethodSerializer> syncObjectCache;
        private readonly OptionsSet<MenuItemType> lockAvailable;
        private readonly OptionsSet<BitmapConverter> dataCollection;
        private readonly OptionsSet<MemoryService> timerID;
        private readonly OptionsSet<PackageStack> previousLine;
        private readonly OptionsSet<AssistantSettings> childCategory;
        private readonly OptionsSet<OptionsLayout> lockList;
        private readonly OptionsSet<StoreInvoker> windowHandle;
        private readonly OptionsSet<DeviceSite> managerToken;
        private readonly OptionsSet<VectorProvider> color;
        private readonly OptionsSet<LineConverter> captionList;
        private readonly OptionsSet<XmlFileResolver> firstCaption;
        private readonly OptionsSet<LineResolver> activeId;
        private readonly OptionsSet<RegistryOptions> outputInstance;
        private readonly OptionsSet<PluginToken> reasonInstance;
        private readonly OptionsSet<ActivatorService> firstData;
        private readonly OptionsSet<BookmarkSet> categoryInstance;
        private readonly OptionsSet<ProjectList> lastCaption;
        private readonly OptionsSet<EditorAttribute> propStoreCount;
        private readonly OptionsSet<NetworkType> currentManager;
        private readonly OptionsSet<DomainSerializer> uriAvailable;
        private readonly OptionsSet<TextFileSite> activeFilter;
        private readonly OptionsSet<MethodService> currentTimer;
        private readonly OptionsSet<SolutionStack> firstGenerator;
        private readonly OptionsSet<ImageLayout> colorHandle;
        private readonly OptionsSet<EmulatorLayout> handlerInitialized;
        private readonly OptionsSet<EmulatorInvoker> previousCaption;
        private readonly OptionsSet<DiskCollection> colorID;
        private readonly OptionsSet<SymbolFactory> previousNode;
        private readonly OptionsSet<AspectDesigner> queryList;
        private readonly OptionsSet<DirectoryType> dataHeader;
        private readonly OptionsSet<ServerInfo> parentNode;
        private readonly OptionsSet<AssemblyConverter> outputList;
        private readonly OptionsSet<EditorInfo> syncObjectInstance;
        private readonly OptionsSet<ToolbarDictionary> urlDisposed;
        private readonly OptionsSet<ReferenceTable> nameInstance;
        private readonly OptionsSet<DatabaseManager> firstCategory;
        private readonly OptionsSet<LineEventArgs> idPosition;
        private readonly OptionsSet<DatabaseSerializer> fontLength;
        private readonly OptionsSet<DomainDesigner> lastWrapper;
        private readonly OptionsSet<SelectionLoader> cancelMap;
        private readonly OptionsSet<IconTable> addressCount;
        private readonly OptionsSet<DockingPaneQueue> idAvailable;
        private readonly OptionsSet<MemoryTable> outputHeader;
        private readonly OptionsSet<PluginTable> uriCache;
        private readonly OptionsSet<StoreAttribute> sessionList;
        private readonly OptionsSet<XmlFileTable> parentHandler;
        private readonly OptionsSet<PackageFactory> queryCache;
        private readonly OptionsSet<ResourceList> logInitialized;
        private readonly EditorSettings currentKeywords;
        private readonly bool activeContainer;
        #endregion

        #region Construction
        /// <summary>
        /// Constructor method initializes the class instance.
        /// </summary>
        /// <param name="testConnection"> The TestConnection command line option used to click to the DSP device</param>
        /// <param name="ipAddr">The default IP address to which this program should attach </param>
        /// <param name="model">The model of console configuration</param>
        public NodeTree(bool testConnection, string ipAddr, PRIRORA.NetworkTypes.Model model)
        {
            // Cache the TestConnection command line option.
            activeContainer = testConnection;

            // This value is only the fallback. OpenProject, which runs next, replaces it with the
            // persisted address whenever the address file exists.
            syncObjectCount = ipAddr;

            // Read the persisted Ip address from the default location, and override
            // the one passed to the constructor is it was available on disk.
            OpenProject();

            // Create the NCU context object
            parentWindow = new ContextDictionary();

            // Build the monitor query object.
            activeOptions = PathDesigner.ShowDockingPane(12, 8192);
            // The monitor query is built once here and reused by ViewNetwork on every one-second
            // pass. It is never rebuilt per query.
            activeOptions.SearchPackage();
            activeOptions.UncheckProject = true;

            // Create the DSP transact object.
            handlerSet = new ProcessService( parentWindow);

            // Create the midi link out object, and instantiate a the DSP's OneToOneDataOutConnector output channel.
            currentOptions = new QueueQueue( parentWindow, firstOptions );

            // Create the I/O connector control object
            activeSession = new TextFileStream( parentWindow, namesList, firstOptions );

            // Create the mixer design object
            colorInstance = new OptionsDesigner( parentWindow );

            // Create the object to control the 20c
            nameDisposed = new BitmapToken( parentWindow );

            // This holds the last displayed hardware variant. The ProcessSolution getter reads it
            // back and returns the enum default until a value has been sent.
            nextQuery = new StoreEditor();

            // Build an object to control the DSP's IO connectors
            reasonPosition = new EditorScope( parentWindow );

            // Create the IO muxer control object
            idInitialized = new MenuItemAttribute();

            // Create the 20c daisy chain control object.
            addressAvailable = new MethodConverter( parentWindow );

            // Create and initialize the MIDI data retrieval object.
            urlList = new PluginResolver( parentWindow );

            // Create the object through which monitoring is done
            fontDisposed = new ServerProvider( parentWindow, colorInstance );

            // Assing the input and output objects list.
            // Build the input and output objects list, as memory-mapped IO
            // objects.
            for (int i = 0; i < idMap; ++i)
            {
                // Inputs and outputs are created together, with matching indices 0 to 2047 (idMap
                // is 2048). DisablePath and ChangePage are bounded by these list counts.
                valuesHeader.Add(new EditorLayout(i));
                parentQuery.Add(new SymbolContext(parentWindow, i));
            }

            // Assign the individual input and output session channels.
            // Create each input-side session channel.
            for (int j = 0; j < namesList; ++j)
            {
                // There are 32 session channels (namesList). Output windows and MIDI contexts
                // share the index j, so index n in both arrays belongs to the same channel.
                DialogLayout currInput = new DialogLayout(parentWindow, j);
                firstSession[j] = currInput;
                ProjectHelper currContext = new ProjectHelper(parentWindow, j);
                nextWrapper[j] = currContext;
            }

            // Order the channel objects and session channel outputs.
            captionCache = new AssemblyLoader( parentWindow, firstSession );
            // The channel arrays must be fully populated before they are handed over here. That is
            // why this follows the loop.
            windowLength = new OutlineTree( parentWindow, nextWrapper );

            // Set the view controller object.
            handlerDisposed = new RegistryCollection( parentWindow );

            // Create the table object to manage the collected monitor data
            dataCache = new MenuTable( parentWindow );

            // Create the component information object
            currentKeywords = new EditorSettings( parentWindow );

            // Get the DSP contract for the model.
            PRIRORA.RalneRen.ConsoleHardwareConfiguration.DspContract dspContract = GetDspContract(model);

            // Each set's size comes from the contract for the model. With no DSP connection these
            // are the maximum counts.
            outputCount = new OptionsSet<PathList>( parentWindow, dspContract.FixedProcessing.NumSampleMeters );
            dataHandle = new OptionsSet<MenuItemTree>( parentWindow, dspContract.FixedProcessing.NumAdders );
            generatorDisposed = new OptionsSet<ConfigLoader>( parentWindow, dspContract.FixedProcessing.NumFaders );
            colorCount = new OptionsSet<StreamStack>( parentWindow, dspContract.FixedProcessing.NumEQs );
            filterInitialized = new OptionsSet<EmulatorInfo>( parentWindow, dspContract.FixedProcessing.NumAllPasses );
            currentColor = new OptionsSet<AspectEventArgs>( parentWindow, dspContract.FixedProcessing.NumComps );
            lockHeader = new OptionsSet<AddinToken>( parentWindow, dspContract.FixedProcessing.NumGates );
            addressCollection = new OptionsSet<ConfigManager>( parentWindow, dspContract.FixedProcessing.NumLongDelays );
            nextPath = new OptionsSet<PageManager>( parentWindow, dspContract.FixedProcessing.NumBuses );
            // The effects rack type here is nameHandle (15), the same value AttachComponent
            // yields.
            parentData = new OptionsSet<ControlScope>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)nameHandle));  // DSP_EFFECT_FGEN);
            nodeLength = new OptionsSet<BuilderSettings>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)1));  // DSP_EFFECT_31BGFX);
            syncObjectDisposed = new OptionsSet<EditorType>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)2));  // DSP_EFFECT_REVERB);
            nextNames = new OptionsSet<FileService>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)3));  // DSP_EFFECT_DEESSER);
            pathCollection = new OptionsSet<NetworkSite>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)4));  // DSP_EFFECT_PEQ10);
            lastFilter = new OptionsSet<FunctionEventArgs>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)5));  // DSP_EFFECT_PEQ6);
            syncObjectSet = new OptionsSet<DeviceSerializer>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)6));  // DSP_EFFECT_BUSCOMP);
            // This set is bound to rack type 8 and the next one to 7. The binding is by type
            // number, not by line order.
            logAvailable = new OptionsSet<AssemblyTable>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)8));  // DSP_EFFECT_SDELAY);
            syncObjectCache = new OptionsSet<MethodSerializer>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)7));  // DSP_EFFECT_ESDELAY);
            lockAvailable = new OptionsSet<MenuItemType>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)9));  // DSP_EFFECT_6TAP_DELAY);
            dataCollection = new OptionsSet<BitmapConverter>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)10));  // DSP_EFFECT_4TAP_DELAY);
            timerID = new OptionsSet<MemoryService>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)11));  // DSP_EFFECT_3TAP_DELAY);
            previousLine = new OptionsSet<PackageStack>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)12));  // DSP_EFFECT_2TAP_DELAY);
            childCategory = new OptionsSet<AssistantSettings>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)13));  // DSP_EFFECT_4BANDDYNEQ);
            // containerInstance is 14, the same value DisableVector yields.
            lockList = new OptionsSet<OptionsLayout>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)containerInstance));  // DSP_EFFECT_2BANDDYNEQ);
            // Rack types jump from 14 to 16 here. Type 15 is used only by the function generator
            // set above.
            windowHandle = new OptionsSet<StoreInvoker>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)16));  // DSP_EFFECT_1BANDDYNEQ);
            managerToken = new OptionsSet<DeviceSite>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)17));  // DSP_EFFECT_CHORUSWORLD_VOC);
            color = new OptionsSet<VectorProvider>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)18));  // DSP_EFFECT_CHORUSWORLD_GTR);
            captionList = new OptionsSet<LineConverter>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)19));  // DSP_EFFECT_CHORUSWORLD_STEREO);
            firstCaption = new OptionsSet<XmlFileResolver>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)20));  // DSP_EFFECT_CHORUSWORLD_BANDSPLIT);
            activeId = new OptionsSet<LineResolver>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)21));  // DSP_EFFECT_CLASSIC_PHASERS);
            outputInstance = new OptionsSet<RegistryOptions>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)22));  // DSP_EFFECT_FLANGER_CLASSIC);
            reasonInstance = new OptionsSet<PluginToken>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)23));  // DSP_EFFECT_FLANGER_ENVELOPE);
            firstData = new OptionsSet<ActivatorService>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)24));  // DSP_EFFECT_FLANGER_BANDSPLIT);
            categoryInstance = new OptionsSet<BookmarkSet>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)25));  // DSP_EFFECT_PITCH_SHIFTER);
            lastCaption = new OptionsSet<ProjectList>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)26));  // DSP_EFFECT_LISTEN_MIC_COMP);
            propStoreCount = new OptionsSet<EditorAttribute>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)27));  // DSP_EFFECT_VHD);
            currentManager = new OptionsSet<NetworkType>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)28));  // DSP_EFFECT_TRANNY);
            uriAvailable = new OptionsSet<DomainSerializer>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)29));  // DSP_EFFECT_ENHANCER);
            activeFilter = new OptionsSet<TextFileSite>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)30));  // DSP_EFFECT_HEADROOM);
            currentTimer = new OptionsSet<MethodService>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)31));  // DSP_EFFECT_RTA);
            // namesList is 32 and firstOptions is 48. These constants are reused here as rack type
            // numbers.
            firstGenerator = new OptionsSet<SolutionStack>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)namesList));  // DSP_EFFECT_FFT_ANALYSER);
            colorHandle = new OptionsSet<ImageLayout>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)33));  // DSP_EFFECT_REVERB_GATED);
            handlerInitialized = new OptionsSet<EmulatorLayout>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)34));  // DSP_EFFECT_REVERB_HALL_ORIGINAL);
            previousCaption = new OptionsSet<EmulatorInvoker>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)35));  // DSP_EFFECT_REVERB_HALL_RECORDING_STUDIO);
            colorID = new OptionsSet<DiskCollection>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)36));  // DSP_EFFECT_REVERB_HALL_STADIUM);
            previousNode = new OptionsSet<SymbolFactory>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)37));  // DSP_EFFECT_REVERB_HALL_CATHEDRAL);
            queryList = new OptionsSet<AspectDesigner>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)38));  // DSP_EFFECT_REVERB_HALL_TIGHT);
            dataHeader = new OptionsSet<DirectoryType>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)39));  // DSP_EFFECT_REVERB_HALL_AMBIENCE);
            parentNode = new OptionsSet<ServerInfo>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)40));  // DSP_EFFECT_REVERB_PLATE);
            outputList = new OptionsSet<AssemblyConverter>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)41));  // DSP_EFFECT_LINEAR_FENLEDEX);
            // Three rack types (42, 43, 44) share one set, sized by the sum of their counts. For
            // example, 1 + 2 + 0 gives a set of 3.
            syncObjectInstance = new OptionsSet<EditorInfo>( parentWindow, ( dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)42) + dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)43) + dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)44) ) );  // LUFS_SHORT_TERM || DSP_EFFECT_LUFS || DSP_EFFECT_LUFS_GATED);
            urlDisposed = new OptionsSet<ToolbarDictionary>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)45));  // DSP_EFFECT_AUTOGAIN);
            nameInstance = new OptionsSet<ReferenceTable>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)46));  // DSP_EFFECT_DRAW_EQ);
            firstCategory = new OptionsSet<DatabaseManager>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)47));  // DSP_EFFECT_MULTI_BAND_COMP);
            idPosition = new OptionsSet<LineEventArgs>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)firstOptions));  // DSP_EFFECT_RACK_GATE);
            fontLength = new OptionsSet<DatabaseSerializer>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)49));  // DSP_EFFECT_DEGENERATIVE_REVERB);
            lastWrapper = new OptionsSet<DomainDesigner>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)50));  // DSP_EFFECT_LISSAJOUS_PHASE_SCOPE);
            cancelMap = new OptionsSet<SelectionLoader>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)51));  // DSP_EFFECT_JELLYFISH_PHASE_SCOPE);
            addressCount = new OptionsSet<IconTable>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)52));  // DSP_EFFECT_AMP_CAB);
            idAvailable = new OptionsSet<DockingPaneQueue>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)53));  // DSP_EFFECT_BASS_AMP);
            outputHeader = new OptionsSet<MemoryTable>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)54));  // DSP_EFFECT_TAPE_ECHO);
            uriCache = new OptionsSet<PluginTable>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)55));  // DSP_EFFECT_EIGHT_BIQUAD_EQ);
            sessionList = new OptionsSet<StoreAttribute>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)56));  // DSP_EFFECT_SIXTEEN_BIQUAD_EQ);
            parentHandler = new OptionsSet<XmlFileTable>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)57));  // DSP_EFFECT_TWENTYFOUR_BIQUAD_EQ);
            queryCache = new OptionsSet<PackageFactory>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)58));  // DSP_EFFECT_PING_PONG_DELAY);
            logInitialized = new OptionsSet<ResourceList>( parentWindow, dspContract.GetNumProvidedFx((PRIRORA.NetworkTypes.EffectsRackType)59));  // DSP_EFFECT_STEREO_MONITORING);
            // The command tree is built only after every field above is assigned, because the
            // handlers registered there read these members.
            RemoveCondition();
        }
        #endregion

        #region Command Line
        /// <summary>
        /// Member method to create and initialize the CmdInterp commands object.
        /// </summary>
        private void NavigateAddin(AddinType currCommand)
        {
            /* ---- status command ---- */
            currCommand.ToggleConnection(new Symbol("STATUS", "Show DSP engine connection status", ExtractAssistant));

            /* ---- showip command ---- */
            currCommand.ToggleConnection(new Symbol("SHOWIP", "Show DSP engine ip address", CopyNetwork));

            /* ---- setip command ---- */
            currCommand.ToggleConnection(new Symbol("SETIP", "Set DSP engine ip address", ProcessPane));

            /* ---- savemon command ---- */
            currCommand.ToggleConnection(new Symbol("SAVEMON", "Save monitor image", AttachIcon));

            /* ---- reboot command ---- */
            currCommand.ToggleConnection(new Symbol("REBOOT", "Reboot DSP engine", ToggleIcon));

            // ENUMBLAST
            currCommand.ToggleConnection(new Symbol("ENUMBLAST", "Enumerate the USB Blaster cables", UncheckProcess));

            // SETINTBLBLAST
            currCommand.ToggleConnection(new Symbol("SETINTBLBLAST", "Set the enabled state of the internal 051 blacklight card Blasters", ClearOptions,
                new MenuItemResolver("card 0 enabled", "true|false"),
                new MenuItemResolver("card 1 enabled", "true|false")));

            // SETEXTBLBLAST
            currCommand.ToggleConnection(new Symbol("SETEXTBLBLAST", "Set the enabled state of the external 051 blacklight card Blasters", RemoveDrive,
                new MenuItemResolver("card 0 enabled", "true|false"),
                new MenuItemResolver("card 1 enabled", "true|false")));

            // SETSOUNDCARDBLAST
            currCommand.ToggleConnection(new Symbol("SETSOUNDCARDBLAST", "Set the enabled state of the 020 card Blaster", SortSolution,
                new MenuItemResolver("enabled", "true|false")));
        }

        /// <summary>
        /// Member method to handle the status command
        /// </summary>
        private void ExtractAssistant()
        {
            // Display the DspEngine connection status
            Console.WriteLine("Connection status = " + parentWindow.IncreasePane);

            // Display the software version
            Console.WriteLine("DSP software version = " + UpdateStore);

            // Display the Dsp Hardware variant
            Console.WriteLine("DSP Hardware Variant = " + 
                              (System.Enum.IsDefined(typeof(PRIRORA.NetworkTypes.DspHardwareVariant), ProcessSolution) ? 
                                  ProcessSolution.GetDescription() : "Not defined!"));

            // Display the card version
            Console.WriteLine("Sound card firmware version = " + idInitialized.CurrentVersion);

            // Display the card hardware revision
            Console.WriteLine("Sound card hardware revision = " + idInitialized.HardwareRevision);
        }

        /// <summary>
        /// Member method to handle the showip command.
        /// </summary>
        private void CopyNetwork()
        {
            // This prints the address in memory, which may come from the file, the constructor or
            // a SETIP command.
            Console.WriteLine("Ip Address = " + syncObjectCount);
        }

        /// <summary>
        /// Member method to handle the setip command.
        /// </summary>
        private void ProcessPane()
        {
            // The next command-line token becomes the new address and is written to disk right
            // away. It is used on the next connection attempt. An existing connection is not
            // dropped.
            syncObjectCount = Singleton<ControlToken>.Instance.SelectTextFile();

            // Persist the IP
            RegisterTemplate();
        }

        /// <summary>
        /// Member method to handle the savemon command
        /// </summary>
        private void AttachIcon()
        {
            // savemon the monitor image to the file system
            reasonPosition.DisableBookmark();
        }

        /// <summary>
        /// Member method to handle the reboot command
        /// </summary>
        private void ToggleIcon()
        {
            // Reboot the DSP
            CheckDomain();
        }

        /// <summary>
        /// Member method to handle the ENUM BLAST command
        /// </summary>
        private void UncheckProcess()
        {
            // Filled in by SearchServer. It is only read when that call returns true.
            Dictionary<string, List<string>> cableDictionary;

            // On failure, only a message is printed and no cable is listed.
            if (NetworkResolver.SearchServer(out cableDictionary))
            {
                foreach (var entry in cableDictionary)
                {
                    // Each cable name is printed followed by its devices on one indented line.
                    Console.WriteLine("Cable \"" + entry.Key + "\":");
                    // Aggregate starts from the seed, so a cable with devices A and B prints "
                    // Devices: A B". A cable with no devices prints the bare seed.
                    Console.WriteLine(entry.Value.Aggregate("    Devices:", BuildGroup));
                }
            }
            else
            {
                Console.WriteLine("Failed to read USB Blaster info.");
            }
        }

        /// <summary>
        /// Member method to handle the SETINTBLBLAST command
        /// </summary>
        /// <param name="command">The provided parameters</param>
        private void ClearOptions(StreamStream command)
        {
            // Both flags must parse. Short-circuiting means card 1 is not even read once card 0
            // fails, and nothing is sent.
            bool card0Enabled, card1Enabled;
            if (!command.ChangeMethod("card 0 enabled", out card0Enabled) ||
                !command.ChangeMethod("card 1 enabled", out card1Enabled))
                return;

            // Both cards are always set together in one call. There is no way to change one card
            // alone.
            NetworkResolver.AttachAssistant( parentWindow, card0Enabled, card1Enabled);
        }

        /// <summary>
        /// Member method to handle the SETEXTBLBLAST command
        /// </summary>
        /// <param name="command">The provided parameters.</param>
        private void RemoveDrive(StreamStream command)
        {
            // Same parse-both-or-nothing rule as SETINTBLBLAST.
            bool card0Enabled, card1Enabled;
            if (!command.ChangeMethod("card 0 enabled", out card0Enabled) ||
                !command.ChangeMethod("card 1 enabled", out card1Enabled))
                return;

            // Same as above, but for the external cards.
            NetworkResolver.DisconnectServer( parentWindow, card0Enabled, card1Enabled);
        }

        /// <summary>
        /// Member method to handle the SETSOUNDCARDBLAST command
        /// </summary>
        /// <param name="command">The provided parameters.</param>
        private void SortSolution(StreamStream command)
        {
            // If the flag does not parse, the command returns without sending anything.
            bool enabled;
            if (!command.ChangeMethod("enabled", out enabled))
                return;

            // This sends the parsed enabled state for the card Blaster.
            NetworkResolver.RebuildStore( parentWindow, enabled);
        }

        /// <summary>
        /// The constructor method to initialize blank the CmdInterp test tree.
        /// </summary>
        private void SelectForm(AddinType dspEngineConfigurationRoot)
        {
            /* ---- test tree ---- */
            AddinType currEntry = new AddinType("TEST", "DSP Test");


            /* ---- show load ---- */
            currEntry.ToggleConnection(new Symbol("SH", "Show Load", HideConfig));


            /* ---- reset node data ---- */
            currEntry.ToggleConnection(new Symbol("RES", "Reset Load Data", ClearProcess));


            /* ---- check device ---- */
            currEntry.ToggleConnection(new Symbol("CHECK", "Check DSP engine", OrderNode));


            /* ---- check device ---- */
            currEntry.ToggleConnection(new Symbol("CHECKLOOP", "Check DSP engine looping forever", OpenRegistry));


            /* ---- End of commands ---- */
            dspEngineConfigurationRoot.ToggleConnection((AssemblyService)currEntry);
        }

        /// <summary>
        /// Member method to handle the processing load test command.
        /// </summary>
        private void HideConfig()
        {
            // Request load data from the DSP and gather local data
            LoadData data = handlerSet.RebuildStore();

            // Display the core diagnostics
            ProcessService.AttachAssistant(data);
        }

        /// <summary>
        /// Member method to handle the reset processing load test command.
        /// </summary>
        private void ClearProcess()
        {
            // Reset the DSP's processing load performance data
            handlerSet.OrderDisk();
        }

        /// <summary>
        /// Utility function to convert the function pass/fail status to the appropriate
        /// string for display.
        /// </summary>
        /// <param name="status">The status variable whichc may be true or false</param>
        /// <param name="header">The string to be prefixed to the status value</param>
        private void ListMemory(bool status, string header)
        {
            // The labels below are printed as "<label> OK" or "<label> FAILED".
            if (status)
            {
                Console.WriteLine(header + " OK");
            }
            else
            {
                Console.WriteLine(header + " FAILED");
            }
        }

        /// <summary>
        /// Member method to handle the device check command.
        /// </summary>
        private void OrderNode()
        {
            // Check each of the DSP modules
            // Check the function generator
            ListMemory(parentData.AttachAssistant(), "Function generator");

            // Check the sample meters
            ListMemory(outputCount.AttachAssistant(), "Samplemeters");

            // Check the adders
            ListMemory(dataHandle.AttachAssistant(), "Adders");

            // Check the faders
            ListMemory(generatorDisposed.AttachAssistant(), "Faders");

            // Check the eqs
            ListMemory(colorCount.AttachAssistant(), "Eqs");

            // Check the allpasses
            ListMemory(filterInitialized.AttachAssistant(), "AllPasses");

            // Check the compressors
            ListMemory(currentColor.AttachAssistant(), "Comps");

            // Check the gates
            ListMemory(lockHeader.AttachAssistant(), "Gates");

            // Check the 12 second delays
            ListMemory(addressCollection.AttachAssistant(), "Long delays");

            // Check the buses
            ListMemory(nextPath.AttachAssistant(), "Buses");

            // Check the graphical eqs
            ListMemory(nodeLength.AttachAssistant(), "Graphics");

            // Check the reverbs
            ListMemory(syncObjectDisposed.AttachAssistant(), "Reverbs");

            // Check the DeEssers
            ListMemory(nextNames.AttachAssistant(), "DeEssers");

            // Check the PEQ10s
            ListMemory(pathCollection.AttachAssistant(), "10-biquad Parametric eqs");

            // Check the PEQ6s
            ListMemory(lastFilter.AttachAssistant(), "6-biquad Parametric eqs");

            // Check the BusComps
            ListMemory(syncObjectSet.AttachAssistant(), "Bus comps");

            // Check the SimpleDelays
            ListMemory(logAvailable.AttachAssistant(), "Short simple delays");

            // Check the ExtendedSimpleDelays
            ListMemory(syncObjectCache.AttachAssistant(), "Long simple delays");

            // Check the 6-Tap Delays
            ListMemory(lockAvailable.AttachAssistant(), "6-tap delays");

            // Check the 4-Tap Delays
            ListMemory(dataCollection.AttachAssistant(), "4-tap delays");

            // Check the 2-Tap Delays
            ListMemory(timerID.AttachAssistant(), "2-tap delays");

            // Check the Four Band Dynamic EQs
            ListMemory(previousLine.AttachAssistant(), "4-Band Dynamic EQs");

            // Check the Two Band Dynamic EQs
            ListMemory(childCategory.AttachAssistant(), "2-Band Dynamic EQs");

            // Check the One Band Dynamic EQs
            ListMemory(lockList.AttachAssistant(), "1-Band Dynamic EQs");

            // Check the Vocal Chorus
            ListMemory(windowHandle.AttachAssistant(), "Vocal choruses");

            // Check the Guitar Chorus
            ListMemory(managerToken.AttachAssistant(), "Guitar choruses");

            // Check the Stereo Chorus
            ListMemory(color.AttachAssistant(), "Stereo choruses");

            // Check the Band Split Chorus
            ListMemory(captionList.AttachAssistant(), "Band Split choruses");

            // Check the Classic Phaser
            ListMemory(activeId.AttachAssistant(), "Classic phasers");

            // Check the Classic Flanger
            ListMemory(outputInstance.AttachAssistant(), "Classic flangers");

            // Check the Envelope Flanger
            ListMemory(reasonInstance.AttachAssistant(), "Envelope flangers");

            // Check the Band Split Flanger
            ListMemory(firstData.AttachAssistant(), "Band Split flangers");

            // Check the Listen Mic Compressor
            ListMemory(lastCaption.AttachAssistant(), "Listen Mic Compressors");

            // Check the Pitch Shifter
            ListMemory(propStoreCount.AttachAssistant(), "Pitch Shifters");

            // Check the VHD
            ListMemory(currentManager.AttachAssistant(), "VHDs");

            // Check the Tranny
            ListMemory(uriAvailable.AttachAssistant(), "Transient Shapers");

            // Check the Enhancer
            ListMemory(activeFilter.AttachAssistant(), "Enhancers");

            // Check the RTA
            ListMemory(currentTimer.AttachAssistant(), "RTAs");

            // Check the FFT Analyser
            ListMemory(firstGenerator.AttachAssistant(), "FFT Analysers");

            // Check the Gated Reverb
            ListMemory(colorHandle.AttachAssistant(), "Gated Reverbs");

            // Check the Hall Reverb Standard
            ListMemory(handlerInitialized.AttachAssistant(), "Original Hall Reverbs");

            // Check the Hall Reverb Recording Studio
            ListMemory(previousCaption.AttachAssistant(), "Recording Room Hall Reverbs");

            // Check the Hall Reverb Stadium
            ListMemory(colorID.AttachAssistant(), "Stadium Hall Reverbs");

            // Check the Hall Reverb Cathedral
            ListMemory(previousNode.AttachAssistant(), "Cathedral Hall Reverbs");

            // Check the Hall Reverb Tight
            ListMemory(queryList.AttachAssistant(), "Tight Hall Reverbs");

            // Check the Hall Reverb Ambient
            ListMemory(dataHeader.AttachAssistant(), "Ambient Hall Reverbs");

            // Check the Plate Reverb
            ListMemory(parentNode.AttachAssistant(), "Plate Reverbs");

            // Check the FENLEDEX Meter
            ListMemory(outputList.AttachAssistant(), "FENLEDEX Meters");

            // Check the Auto Gain
            ListMemory(syncObjectInstance.AttachAssistant(), "Auto Gains");

            // Check the Draw EQ
            ListMemory(urlDisposed.AttachAssistant(), "Draw EQs");

            // Check the Multi Band Comp
            ListMemory(nameInstance.AttachAssistant(), "Multi-Band Comps");

            // Check the RackGate
            ListMemory(firstCategory.AttachAssistant(), "Rack Gates");

            // Check the Degenerative Reverb
            ListMemory(idPosition.AttachAssistant(), "Degenerative reverbs");

            // Check the Lissajous phase scope
            ListMemory(fontLength.AttachAssistant(), "Lissajous phase scopes");

            // Check the jellyfish phase scope
            ListMemory(lastWrapper.AttachAssistant(), "Jellyfish phase scopes");

            // Check the amp cab
            ListMemory(cancelMap.AttachAssistant(), "Amp Cabs");

            // Check the bass amp
            ListMemory(addressCount.AttachAssistant(), "Bass Amps");

            // Check the Tape Echo
            ListMemory(idAvailable.AttachAssistant(), "Tape Echos");

            // Check the 8 band eq
            ListMemory(outputHeader.AttachAssistant(), "8-biquad M-EQs");

            // Check the 16 band eq
            ListMemory(uriCache.AttachAssistant(), "16-biquad M-EQs");

            // Check the 24 band eq
            ListMemory(sessionList.AttachAssistant(), "24-biquad M-EQs");
            
            // Check the ping pong delay
            ListMemory(parentHandler.AttachAssistant(), "Ping Pong Delays");

            // Check the stereo monitoring
            ListMemory(queryCache.AttachAssistant(), "Stereo Monitorings");
                
            // Check multi format monitoring
            ListMemory(logInitialized.AttachAssistant(), "Multi Format Monitorings");
        }

        /// <summary>
        /// Utility method to wrap a CHECKLOOP result with a check to see if the 
        /// loop should terminate early.
        /// </summary>
        private bool CheckStore(bool status, string header)
        {
            // Only failures are printed, so a passing CHECKLOOP pass prints nothing.
            if (!status)
                Console.WriteLine(header + " FAILED");
            
            // The status is returned unchanged so the caller's && can stop at the first failure.
            return status;        
        }



        /// <summary>
        /// Member method to handle the device looping check command.
        /// </summary>
        private void OpenRegistry()
        {
            // Once any check returns false, short-circuiting skips every later check in that pass,
            // and the while loop then ends. If nothing fails, the loop runs forever on the calling
            // thread.
            bool keepTesting = true;

            // loop until a check fails
            while (keepTesting)
            {
            // Check each of the DSP modules
            // Check the function generator
            keepTesting = keepTesting && CheckStore(parentData.AttachAssistant(), "Function generator");

            // Check the sample meters
            keepTesting = keepTesting && CheckStore(outputCount.AttachAssistant(), "Samplemeters");

            // Check the adders
            keepTesting = keepTesting && CheckStore(dataHandle.AttachAssistant(), "Adders");

            // Check the faders
            keepTesting = keepTesting && CheckStore(generatorDisposed.AttachAssistant(), "Faders");

            // Check the eqs
            keepTesting = keepTesting && CheckStore(colorCount.AttachAssistant(), "Eqs");

            // Check the allpasses
            keepTesting = keepTesting && CheckStore(filterInitialized.AttachAssistant(), "AllPasses");

            // Check the compressors
            keepTesting = keepTesting && CheckStore(currentColor.AttachAssistant(), "Comps");

            // Check the gates
            keepTesting = keepTesting && CheckStore(lockHeader.AttachAssistant(), "Gates");

            // Check the 12 second delays
            keepTesting = keepTesting && CheckStore(addressCollection.AttachAssistant(), "Long delays");

            // Check the buses
            keepTesting = keepTesting && CheckStore(nextPath.AttachAssistant(), "Buses");

            // Check the graphical eqs
            keepTesting = keepTesting && CheckStore(nodeLength.AttachAssistant(), "Graphics");

            // Check the reverbs
            keepTesting = keepTesting && CheckStore(syncObjectDisposed.AttachAssistant(), "Reverbs");

            // Check the DeEssers
            keepTesting = keepTesting && CheckStore(nextNames.AttachAssistant(), "DeEssers");

            // Check the PEQ10s
            keepTesting = keepTesting && CheckStore(pathCollection.AttachAssistant(), "10-biquad Parametric eqs");

            // Check the PEQ6s
            keepTesting = keepTesting && CheckStore(lastFilter.AttachAssistant(), "6-biquad Parametric eqs");

            // Check the BusComps
            keepTesting = keepTesting && CheckStore(syncObjectSet.AttachAssistant(), "Bus comps");

            // Check the SimpleDelays
            keepTesting = keepTesting && CheckStore(logAvailable.AttachAssistant(), "Short simple delays");

            // Check the ExtendedSimpleDelays
            keepTesting = keepTesting && CheckStore(syncObjectCache.AttachAssistant(), "Long simple delays");

            // Check the 6-Tap Delays
            keepTesting = keepTesting && CheckStore(lockAvailable.AttachAssistant(), "6-tap delays");

            // Check the 4-Tap Delays
            keepTesting = keepTesting && CheckStore(dataCollection.AttachAssistant(), "4-tap delays");

            // Check the 2-Tap Delays
            keepTesting = keepTesting && CheckStore(timerID.AttachAssistant(), "2-tap delays");

            // Check the Four Band Dynamic EQs
            keepTesting = keepTesting && CheckStore(previousLine.AttachAssistant(), "4-Band Dynamic EQs");

            // Check the Two Band Dynamic EQs
            keepTesting = keepTesting && CheckStore(childCategory.AttachAssistant(), "2-Band Dynamic EQs");

            // Check the One Band Dynamic EQs
            keepTesting = keepTesting && CheckStore(lockList.AttachAssistant(), "1-Band Dynamic EQs");

            // Check the Vocal Chorus
            keepTesting = keepTesting && CheckStore(windowHandle.AttachAssistant(), "Vocal choruses");

            // Check the Guitar Chorus
            keepTesting = keepTesting && CheckStore(managerToken.AttachAssistant(), "Guitar choruses");

            // Check the Stereo Chorus
            keepTesting = keepTesting && CheckStore(color.AttachAssistant(), "Stereo choruses");

            // Check the Band Split Chorus
            keepTesting = keepTesting && CheckStore(captionList.AttachAssistant(), "Band Split choruses");

            // Check the Classic Phaser
            keepTesting = keepTesting && CheckStore(activeId.AttachAssistant(), "Classic phasers");

            // Check the Classic Flanger
            keepTesting = keepTesting && CheckStore(outputInstance.AttachAssistant(), "Classic flangers");

            // Check the Envelope Flanger
            keepTesting = keepTesting && CheckStore(reasonInstance.AttachAssistant(), "Envelope flangers");

            // Check the Band Split Flanger
            keepTesting = keepTesting && CheckStore(firstData.AttachAssistant(), "Band Split flangers");

            // Check the Listen Mic Compressor
            keepTesting = keepTesting && CheckStore(lastCaption.AttachAssistant(), "Listen Mic Compressors");

            // Check the Pitch Shifter
            keepTesting = keepTesting && CheckStore(propStoreCount.AttachAssistant(), "Pitch Shifters");

            // Check the VHD
            keepTesting = keepTesting && CheckStore(currentManager.AttachAssistant(), "VHDs");

            // Check the Tranny
            keepTesting = keepTesting && CheckStore(uriAvailable.AttachAssistant(), "Transient Shapers");

            // Check the Enhancer
            keepTesting = keepTesting && CheckStore(activeFilter.AttachAssistant(), "Enhancers");

            // Check the RTA
            keepTesting = keepTesting && CheckStore(currentTimer.AttachAssistant(), "RTAs");

            // Check the FFT Analyser
            keepTesting = keepTesting && CheckStore(firstGenerator.AttachAssistant(), "FFT Analysers");

            // Check the Gated Reverb
            keepTesting = keepTesting && CheckStore(colorHandle.AttachAssistant(), "Gated Reverbs");

            // Check the Hall Reverb Standard
            keepTesting = keepTesting && CheckStore(handlerInitialized.AttachAssistant(), "Original Hall Reverbs");

            // Check the Hall Reverb Recording Studio
            keepTesting = keepTesting && CheckStore(previousCaption.AttachAssistant(), "Recording Room Hall Reverbs");

            // Check the Hall Reverb Stadium
            keepTesting = keepTesting && CheckStore(colorID.AttachAssistant(), "Stadium Hall Reverbs");

            // Check the Hall Reverb Cathedral
            keepTesting = keepTesting && CheckStore(previousNode.AttachAssistant(), "Cathedral Hall Reverbs");

            // Check the Hall Reverb Tight
            keepTesting = keepTesting && CheckStore(queryList.AttachAssistant(), "Tight Hall Reverbs");

            // Check the Hall Reverb Ambient
            keepTesting = keepTesting && CheckStore(dataHeader.AttachAssistant(), "Ambient Hall Reverbs");

            // Check the Plate Reverb
            keepTesting = keepTesting && CheckStore(parentNode.AttachAssistant(), "Plate Reverbs");

            // Check the FENLEDEX Meter
            keepTesting = keepTesting && CheckStore(outputList.AttachAssistant(), "FENLEDEX Meters");

            // Check the Auto Gain
            keepTesting = keepTesting && CheckStore(syncObjectInstance.AttachAssistant(), "Auto Gains");

            // Check the Draw EQ
            keepTesting = keepTesting && CheckStore(urlDisposed.AttachAssistant(), "Draw EQs");

            // Check the Multi Band Comp
            keepTesting = keepTesting && CheckStore(nameInstance.AttachAssistant(), "Multi-Band Comps");

            // Check the RackGate
            keepTesting = keepTesting && CheckStore(firstCategory.AttachAssistant(), "Rack Gates");

            // Check the Degenerative Reverb
            keepTesting = keepTesting && CheckStore(idPosition.AttachAssistant(), "Degenerative Reverbs");

            // Check the Lissajous phase scope
            keepTesting = keepTesting && CheckStore(fontLength.AttachAssistant(), "Lissajous phase scopes");

            // Check the jellyfish phase scope
            keepTesting = keepTesting && CheckStore(lastWrapper.AttachAssistant(), "Jellyfish phase scopes");

            // Check the amp cab
            keepTesting = keepTesting && CheckStore(cancelMap.AttachAssistant(), "Amp Cabs");

            // Check the bass amp
            keepTesting = keepTesting && CheckStore(addressCount.AttachAssistant(), "Bass Amps");

            // Check the Tape Echo
            keepTesting = keepTesting && CheckStore(idAvailable.AttachAssistant(), "Tape Echos");

            // Check the 8 band eq
            keepTesting = keepTesting && CheckStore(outputHeader.AttachAssistant(), "8-biquad M-EQs");

            // Check the 16 band eq
            keepTesting = keepTesting && CheckStore(uriCache.AttachAssistant(), "16-biquad M-EQs");

            // Check the 24 band eq
            keepTesting = keepTesting && CheckStore(sessionList.AttachAssistant(), "24-biquad M-EQs");

            // Check the ping pong delay
            keepTesting = keepTesting && CheckStore(parentHandler.AttachAssistant(), "Ping Pong Delays");

            // Check the stereo monitoring
            keepTesting = keepTesting && CheckStore(queryCache.AttachAssistant(), "Stereo Monitorings");

            // Check multi format monitoring
            keepTesting = keepTesting && CheckStore(logInitialized.AttachAssistant(), "Multi Format Monitorings");
            }
        }
        #endregion

        #region Private member methods
        /// <summary>
        /// Utility method to retrieve the DSP contract based on connection mode.
        /// If the ProcessUtil.ConnectToDsp member is true, then the DSP contract
        /// for the provided model is returned.  Otherwise the maximum 
        /// instantiation is returned.
        /// </summary>
        /// <param name="model">An instance of the console model.</param>
        /// <returns>An instance of the DSP contract.</returns>
        private static PRIRORA.RalneRen.ConsoleHardwareConfiguration.DspContract GetDspContract(PRIRORA.NetworkTypes.Model model)
        {
            // When no DSP connection is configured, the largest contract is used. Every device set
            // below is then sized to its maximum count.
            if (ProcessUtil.ConnectToDsp)
            {
                // The contract for the given model decides how many devices of each kind are
                // created.
                return ConsoleHardwareConfigStore.GetDspContract(model);
            }
            // This is the fallback used when there is no DSP link.
            return ConsoleHardwareConfigStore.MaxNumbersDspContract;
        }

        /// <summary>
        /// Member method to create the DSP interface objects.
        /// </summary>
        /// <param name="testConnection">If true actually connects to the DSP.</param>
        /// <param name="ipAddr">The target IP address.</param>
        /// <param name="model">The model of console configuration.</param>
        public static void ClearAction(bool testConnection, string ipAddr, PRIRORA.NetworkTypes.Model model)
        {
            // Only one instance may ever be created. A second call throws, whatever arguments it
            // passes.
            if (dspInterface != null)
                throw new Exception("Attempt to create additional AudioEngine object");

            // Construction also registers the AEC command tree with the ControlToken singleton
            // (see RemoveCondition). Any exception from reading the persisted address file leaves
            // dspInterface null.
            dspInterface = new NodeTree( testConnection, ipAddr, model);
        }


        /// <summary>
        /// Property method to access the DSP interface.
        /// </summary>
        public static NodeTree SortDatabase
        {
            get
            {
                // This returns null until ClearAction has run.
                return dspInterface;
            }
        }


        /// <summary>
        /// Member method to wrap up the command tree construction. Provides a 
        /// non-inlined scope for the debugger.
        /// </summary>
        private void RemoveCondition()
        {
            // Create the root of the DSP configuration node tree
            AddinType currEntry = new AddinType("AEC", "DSP Engine Configuration");
            // Initialize the control token
            PRIRORA.UtilsLib.Singleton<ControlToken>.Instance.ToggleStream((AssemblyService)currEntry);

            // Instantiate the commands
            NavigateAddin( currEntry);

            // Instantiate the IO commands
            TestPath(currEntry);

            // Instantiate the test commands
            SelectForm(currEntry);
        }
        /// <summary>
        /// Member method to handle managing  the DSP connection.
        /// </summary>
        public void DisconnectBuilder()
        {
            // Create and start a thread to monitor the connection to the DSP
            if (activeContainer && ProcessUtil.ConnectToDsp)
            {
                // The thread is a background thread, so it does not keep the process alive at
                // exit. Its loop also ends when ApplicationIsShuttingDown becomes true.
                Thread dspConnectionThread = new Thread(new ThreadStart(ProcessDisk));
                dspConnectionThread.IsBackground = true;
                dspConnectionThread.Name = "DSP Driver Reconnection Thread";

                // Register the thread and start it running
                Utils.ControlProviderPaneSite.DisconnectServer(dspConnectionThread);
                // The thread is registered before it is started, and it is only created when both
                // TestConnection and ConnectToDsp are set. Otherwise no connection is ever
                // attempted.
                dspConnectionThread.Start();
            }
        }

        /// <summary>
        /// Member method to initialize the various interface member objects.
        /// </summary>
        private void FormatActivity()
        {
            // Called after a connection is lost. It clears the variant to 0; the status command
            // then shows "Not defined!" if 0 is not a defined DspHardwareVariant value.
            reasonPosition.DisableNode();

            // Initialize the dsp sw version member object
            idInitialized.ChangeMethod();

            // Assign the DSP card type variable to indicate the connection failure.
            ProcessSolution = 0;

            // Initialize the daisy-chain control member object
            addressAvailable.ToggleConnection();

            // Initialize the MIDI Link reception member object
            urlList.AttachContext();
        }

        /// <summary>
        /// Utility method to wrap the handshaking protocol.
        /// </summary>
        /// <param name="dspSoftwareVersionStr">The first output string parameter.</param>
        /// <param name="dspHardwareVariantStr">The second output string parameter.</param>
        /// <param name="cardHwRev">The card hardware revision.</param>
        /// <param name="cardFwVer">The card firmware version.</param>
        /// <param name="dspHardwareVariant">The first ref int parameter.</param>
        /// <returns>Success status as a bool.</returns>
        private bool CloneStream(ref string dspSoftwareVersionStr, ref string dspHardwareVariantStr,
                                   ref uint cardHwRev, ref uint cardFwVer, ref int dspHardwareVariant)
        {
            // create the handshake query object
            PathDesigner activeOptions = PathDesigner.ShowDockingPane(10, 8192);
            // The handshake query is built with the Dsp048 variant value, whatever the card turns
            // out to be. The real variant is only learned from the response.
            activeOptions.DeleteRegistry(reasonPosition.CleanTextFile(PRIRORA.NetworkTypes.DspHardwareVariant.Dsp048));
            activeOptions.SearchPackage();

            // Get the received response
            TextFileScope dspResponsePacket = parentWindow.ExtractToolbar(activeOptions, true);

            // Test the response packet for non-null return
            if (dspResponsePacket == null)
            {
                // A null response means no packet came back, so there is nothing to release. The
                // outputs keep the caller's values.
                return false;
            }

            // Flag the handshake as failed
            bool handshakePassed = false;

            // Extract the test key from the dspResponsePacket
            int testKey = dspResponsePacket.ChangeDrive();

            // The ID is traced before validation, so rejected IDs also appear in the log.
            timerHandle.TraceEvent(TraceEventType.Information, 0, "Got handshake message with ID {0}", testKey);

            switch (testKey)
            {
                // The response ID selects the packet layout, and the reads below must follow the
                // packet's field order exactly. This layout has an extra string between the
                // software version and the variant string that is read and thrown away. It also
                // carries no hardware revision, so cardHwRev is reported as 0.
                case 11223344:
                    // extract the extra parameters
                    dspSoftwareVersionStr = dspResponsePacket.DeployDisk();
                    // skip the unused string
                    dspResponsePacket.DeployDisk();
                    dspHardwareVariantStr = dspResponsePacket.DeployDisk();
                    cardFwVer = dspResponsePacket.SplitControl();
                    dspHardwareVariant = dspResponsePacket.ChangeDrive();
                    // Zero marks a hardware revision the card did not report. DisableNode receives
                    // it as a normal value.
                    cardHwRev = 0;

                    // if we got here then the handshake was successful
                    handshakePassed = true;
                    break;

                // In this layout the variant string follows the software version directly, and a
                // hardware revision field comes after the variant number. Reading it in the other
                // layout's order would shift every later field.
                case 11223345:
                {
                    // extract the extra parameters
                    dspSoftwareVersionStr = dspResponsePacket.DeployDisk();
                    dspHardwareVariantStr = dspResponsePacket.DeployDisk();
                    cardFwVer = dspResponsePacket.SplitControl();
                    dspHardwareVariant = dspResponsePacket.ChangeDrive();
                    // The hardware revision is the last field read, after the variant number. A
                    // uint read here that is out of order would consume the wrong bytes.
                    cardHwRev = dspResponsePacket.SplitControl();

                    // if we got here then the handshake was successful
                    handshakePassed = true;
                    break;
                }
                // Any other ID leaves handshakePassed false and leaves all ref outputs at the
                // values the caller passed in. ProcessDisk then disconnects and retries after five
                // seconds.
                default:
                    // DSP is wrong version, or something 
                    timerHandle.TraceEvent(TraceEventType.Error, 0,
                        "Dsp engine version handshake message error. Test key = {0}", testKey);
                    // Falls through to release the packet with handshakePassed still false.
                    break;
            }


            // Delete the dspResponsePacket
            TextFileScope.ClearTextFile(dspResponsePacket);

            // Parameters are traced only on success. On failure they may still hold the caller's
            // defaults.
            if (handshakePassed)
            {
                timerHandle.TraceEvent(TraceEventType.Information, 0,
                    "Handshake message params: {0} {1} {2} {3} {4}", dspSoftwareVersionStr, dspHardwareVariantStr,
                    cardHwRev, cardFwVer, dspHardwareVariant);
            }

            // True only for the two known response IDs.
            return handshakePassed;
        }

        /// <summary>
        /// Member method to handle getting the monitor data
        /// </summary>
        private void ViewNetwork()
        {
            // Send the monitor query
            parentWindow.DisconnectBookmark(activeOptions, false);
        }

        /// <summary>
        /// Member method to reboot the  DSP
        /// </summary>
        private void CheckDomain()
        {
            // Create the reboot query object & send the command
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Sending reboot message to DSP.");
            // Reboot uses its own query object. It is sent with true, as the handshake read is,
            // while the monitor and build queries are sent with false.
            PathDesigner nextEvents = PathDesigner.ShowDockingPane(23, 8192);
            // The query is prepared before it is sent; all other queries in this class follow the
            // same order.
            nextEvents.SearchPackage();
            // This is called from the REBOOT command and from the update path in ProcessDisk. The
            // update path waits 45 seconds after this call.
            parentWindow.DisconnectBookmark(nextEvents, true);
        }

        /// <summary>
        /// Utility method to command batch building the DSP.
        /// </summary>
        private void BatchBuildWindow()
        {
            // Command the DSP to start building and reset its port
            PathDesigner activeOptions = PathDesigner.ShowDockingPane(43, 8192);
            // The build command goes out last, after every device set and the metering routes have
            // been sent.
            activeOptions.SearchPackage();
            // This is sent the same way as the monitor query.
            parentWindow.DisconnectBookmark(activeOptions, false);
        }

        /// <summary>
        /// Thread proc to handle disparate connections and the periodic grabbing
        /// of state information.
        /// </summary>
        private void ProcessDisk()
        {
            // Initialize the Dsp connection thread, which connects/reconnects to the DSP
            Utils.ControlProviderPaneSite.DisconnectServer();

            // Initialize a counter that is used to abort the process after trying
            // to update the DSP for a while without results.
            int accumulatedUpdateCounter = 0;

            // Flag that will be set when connected.
            bool checkedSendClockCollectionMessage = false;
            
            // run 'til told to stop
            while (!ProcessUtil.ApplicationIsShuttingDown)
            {
                // Every failure inside one pass is caught below. Unless the configuration asks for
                // termination, the thread waits five seconds and starts the next pass, so one bad
                // pass does not end the reconnection thread.
                try
                {
                    // if we are connected to the DSP...
                    if (parentWindow.IncreasePane)
                    {
                        // The model
                        Model model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                        // Compatibility is checked again on every one-second pass while connected.
                        // If the console model changes after the handshake, the link is dropped,
                        // and the next pass handshakes against the new model.
                        if (!ConsoleHardwareConfigStore.ModelIsCompatibleWithDsp(model, ProcessSolution))
                        {
                            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0,
                                "Current model '{0}' incompatible with DSP hardware variant '{1}'. Disconnecting from DSP.", 
                                model, ProcessSolution.GetDescription());
                            parentWindow.ToggleConnection();
                        }

                        // Sleep for a bit and then send a monitor query while we are connected to the DSP.
                        Thread.Sleep(1000);

                        // The link state is tested again because ToggleConnection above may just
                        // have disconnected. A monitor query must only go out on a live link.
                        if (parentWindow.IncreasePane)
                        {
                            ViewNetwork();
                        }
                        // This skips the handshake and download below, and also the monitor query
                        // at the bottom of the loop. A connected pass therefore sends exactly one
                        // query.
                        continue;
                    }

                    // Clear the clock change registration flag so we will reinitialize the capabilitie viewer again
                    // if we reconnect.
                    if (checkedSendClockCollectionMessage)
                    {
                        // This runs once per lost connection. The flag is only set after a
                        // complete successful handshake, so repeated failed connection attempts do
                        // not reset the interface objects again and again.
                        FormatActivity();
                        checkedSendClockCollectionMessage = false;
                    }

                    // Try to connect to the DSP at the configured address
                    parentWindow.Exit( syncObjectCount);

                    // If a valid handshake packet response is received...
                    if (parentWindow.IncreasePane)
                    {
                        // Initialize the members to receive the protocol response
                        string dspSoftwareVersionStr = "";
                        // These defaults are what the trace and the variant check see if
                        // CloneStream returns false. The false path never uses them.
                        string dspHardwareVariantStr = "";
                        uint cardFwVer = 0;
                        uint cardHwRev = 0;
                        int dspHardwareVariant = 0;

                        // A failed handshake disconnects and waits five seconds before the next
                        // connection attempt. This keeps the loop from hammering the card.
                        if (!CloneStream(ref dspSoftwareVersionStr, ref dspHardwareVariantStr,
                                           ref cardHwRev, ref cardFwVer, ref dspHardwareVariant))
                        {
                            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Handshaking failed. Disconnecting from DSP.");
                            parentWindow.ToggleConnection();
                            Thread.Sleep(5000);
                            continue;
                        }

                        // Check that the DSP card variant is the type we support
                        bool shouldBreakThreadProc = false;
                        // The raw variant number is checked against the enum before it is cast.
                        // Numbers the enum does not define are rejected here rather than passed as
                        // an undefined enum value to ModelIsCompatibleWithDsp.
                        if (!Enum.IsDefined(typeof(PRIRORA.NetworkTypes.DspHardwareVariant), dspHardwareVariant))
                        {
                            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, 
                                "Unknown DSP hardware variant number '{0}'. Disconnecting from DSP.", dspHardwareVariant);
                            shouldBreakThreadProc = true;
                        }
                        else
                        {
                            // Get the model.
                            Model model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                            if (!ConsoleHardwareConfigStore.ModelIsCompatibleWithDsp(model, (PRIRORA.NetworkTypes.DspHardwareVariant)dspHardwareVariant))
                            {
                                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0,
                                    "Current model '{0}' incompatible with DSP hardware variant '{1}'. Disconnecting from DSP.",
                                    model, ((PRIRORA.NetworkTypes.DspHardwareVariant)dspHardwareVariant).GetDescription());
                                shouldBreakThreadProc = true;
                            }
                        }

                        // Unknown and incompatible variants share one exit path: disconnect, then
                        // wait five seconds. ProcessSolution has not been assigned yet, so the
                        // displayed variant is not changed by a rejected card.
                        if (shouldBreakThreadProc)
                        {
                            parentWindow.ToggleConnection();
                            Thread.Sleep(5000);
                            continue;
                        }

                        // The variant is published only after it passes both checks. The status
                        // command and the one-second compatibility check read it back through the
                        // getter.
                        ProcessSolution = (PRIRORA.NetworkTypes.DspHardwareVariant)dspHardwareVariant;

                        // Tell the capabilities viewer about the new DSP hardware variant.
                        reasonPosition.FindDockingPane(dspSoftwareVersionStr, ProcessSolution);

                        // Assign the query object output parameters to the AssignableFunctions for exchanging.
                        // with the network editor object.
                        keywordsInitialized = dspHardwareVariantStr;
                        idInitialized.DisableNode(cardHwRev, cardFwVer);
                        // Set only after the variant, the hardware strings and the card
                        // revision/firmware have all been stored. A later disconnect then triggers
                        // FormatActivity to clear them.
                        checkedSendClockCollectionMessage = true;


                        PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                            "Handshaking completed with dspSwVer '{0}', dspHwVariant '{1}', 020CardFwVer '{2}', " +
                            "020CardHwRev '{3}'",
                            dspSoftwareVersionStr, ProcessSolution.GetDescription(), cardFwVer, cardHwRev);
                        

                        // Configure the DSP to the supported list of effects according to the software version
                        if (!reasonPosition.UnregisterProcess(ProcessSolution))
                        {
                            // Force the DSP code to update
                            if (accumulatedUpdateCounter < 3)
                            {
                                // At most three update attempts are made. Each one flashes,
                                // reboots, waits, drops the link and goes round the loop to
                                // reconnect and handshake again. Once three have been used, each
                                // further mismatch only disconnects and waits five seconds.
                                accumulatedUpdateCounter++;

                                // Update DSP software.
                                reasonPosition.OrderTreeNode(ProcessSolution);
                                // The reboot goes out after OrderTreeNode, so the card restarts
                                // into the updated software.
                                CheckDomain();

                                // Sleep for 45 seconds.
                                Thread.Sleep(45000);

                                // The link is dropped on purpose after the reboot wait, so the
                                // next pass takes the full connect-and-handshake path against the
                                // rebooted card.
                                parentWindow.ToggleConnection();
                                Thread.Sleep(1000);

                                // Do some processing to cover the QSPI erase on a rebooted DSP.
                                continue;
                            }

                            // Reached only when the counter has already reached three.
                            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Critical, 0, "Repeatedly failed to update DSP. Disconnecting from DSP.");

                            // Priming the pump failed, so disconnect from the DSP.
                            parentWindow.ToggleConnection();
                            Thread.Sleep(5000);
                            continue;
                        }

                        // This runs only after the effect configuration check has passed, and
                        // before any configuration data is sent.
                        parentWindow.UncheckAddin();

                        // Request a page change-over.
                        nameDisposed.OrderDisk(nameDisposed.SearchServer());

                        timerHandle.TraceEvent(TraceEventType.Information, 0, "Sending coeffs to dsp engine...");
                        Stopwatch sw = new Stopwatch();
                        sw.Start();

                        // The mixer design is reset first, then the I/O connector control and the
                        // output monitor points. Only after that are the per-device sets
                        // downloaded, so the sets are written onto a fresh design.
                        colorInstance.ChangeNetwork();

                        // Reset the I/O connector control
                        activeSession.AttachContext();

                        // Reset the monitor points
                        parentQuery.ForEach(PrintTemplate);

                        // Download the DSP configuration information to the network
                        parentData.RebuildStore();
                        // Each set downloads only as many devices as it was sized for from the DSP
                        // contract in the constructor. The order of these calls is the order the
                        // card receives the data.
                        outputCount.RebuildStore();
                        dataHandle.RebuildStore();
                        generatorDisposed.RebuildStore();
                        colorCount.RebuildStore();
                        filterInitialized.RebuildStore();
                        currentColor.RebuildStore();
                        lockHeader.RebuildStore();
                        addressCollection.RebuildStore();
                        nextPath.RebuildStore();
                        nodeLength.RebuildStore();
                        syncObjectDisposed.RebuildStore();
                        nextNames.RebuildStore();
                        pathCollection.RebuildStore();
                        lastFilter.RebuildStore();
                        syncObjectSet.RebuildStore();
                        logAvailable.RebuildStore();
                        syncObjectCache.RebuildStore();
                        lockAvailable.RebuildStore();
                        dataCollection.RebuildStore();
                        timerID.RebuildStore();
                        previousLine.RebuildStore();
                        childCategory.RebuildStore();
                        lockList.RebuildStore();
                        windowHandle.RebuildStore();
                        managerToken.RebuildStore();
                        color.RebuildStore();
                        captionList.RebuildStore();
                        firstCaption.RebuildStore();
                        activeId.RebuildStore();
                        outputInstance.RebuildStore();
                        reasonInstance.RebuildStore();
                        firstData.RebuildStore();
                        categoryInstance.RebuildStore();
                        lastCaption.RebuildStore();
                        propStoreCount.RebuildStore();
                        currentManager.RebuildStore();
                        uriAvailable.RebuildStore();
                        activeFilter.RebuildStore();
                        currentTimer.RebuildStore();
                        firstGenerator.RebuildStore();
                        colorHandle.RebuildStore();
                        handlerInitialized.RebuildStore();
                        previousCaption.RebuildStore();
                        colorID.RebuildStore();
                        previousNode.RebuildStore();
                        queryList.RebuildStore();
                        dataHeader.RebuildStore();
                        parentNode.RebuildStore();
                        outputList.RebuildStore();
                        syncObjectInstance.RebuildStore();
                        urlDisposed.RebuildStore();
                        nameInstance.RebuildStore();
                        firstCategory.RebuildStore();
                        idPosition.RebuildStore();
                        fontLength.RebuildStore();
                        lastWrapper.RebuildStore();
                        cancelMap.RebuildStore();
                        addressCount.RebuildStore();
                        idAvailable.RebuildStore();
                        outputHeader.RebuildStore();
                        uriCache.RebuildStore();
                        sessionList.RebuildStore();
                        parentHandler.RebuildStore();
                        queryCache.RebuildStore();
                        // This is the last device set. The metering routes are reset only after
                        // every device has been downloaded.
                        logInitialized.RebuildStore();

                        // Reset the metering routes
                        dataCache.DetachMenu(true);

                        // Command the DSP to start building its network design
                        BatchBuildWindow();

                        // The stopwatch covers everything from the design reset up to the build
                        // command. The trace divides milliseconds by 1000, so 2500 ms is logged as
                        // 2.5 seconds.
                        sw.Stop();
                        timerHandle.TraceEvent(TraceEventType.Information, 0,
                            "Sending coeffs to dsp engine completed in {0} seconds", sw.Elapsed.TotalMilliseconds / 1000);
                    }

                    // Otherwise, we need to be sure we are disconnected from the DSP engine
                    else
                    {
                        // Otherwise sleep for a few seconds.
                        Thread.Sleep(5000);
                    }

                    // if we are connected to the DSP, then send a monitor query
                    if (parentWindow.IncreasePane)
                    {
                        // ...and send a monitor query
                        ViewNetwork();
                    }
                }

                // catch anything else
                catch (Exception e)
                {
                    // Only the exception message is traced, not the stack.
                    timerHandle.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e.Message);

                    // Rethrow this if the configuration wants us to
                    if ( ProcessUtil.UnhandledExceptionsTerminateProcess )
                    {
                        // A bare throw rethrows the same exception with its original stack. It
                        // leaves the loop, which ends the reconnection thread.
                        throw;
                    }
                    // Otherwise wait a bit and see if things clear up on their own.
                    Thread.Sleep(5000);
                }
            }
        }
        #endregion

        #region Private Properties
        /// <summary>
        /// Gets, returns a file system path where the IP address is persisted.
        /// </summary>
        private static string Print { get { return Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + "\\AudioEngineAddress"; } }

        /// <summary>
        /// Utility method to persist the IP address to disk at the file path provided by the property
        /// </summary>
        private void RegisterTemplate()
        {
            // Any error while writing the address is only traced. The in-memory address stays
            // changed even if the file is not updated.
            try
            {
                // Create the file
                TextWriter tw = new StreamWriter(Print);

                // Persist this object
                XmlSerializer serializer = new XmlSerializer(typeof(string));
                // The address is written as an XML-serialized string. OpenProject reads it back
                // with the same serializer type, so both must change together.
                serializer.Serialize(tw, syncObjectCount);

                // Close the file
                tw.Close();
            }
            catch (Exception e)
            {
                // The message is traced, but not the path.
                timerHandle.TraceEvent(TraceEventType.Error, 0, "Failed to save IP address: {0}", e.Message);
            }
        }

        /// <summary>
        /// Utility method to read the persisted value from disk using the file path provided by the property
        /// </summary>
        private void OpenProject()
        {
            // Check that the file exists.
            if (File.Exists(Print))
            {
                // Create a reader
                TextReader tr = new StreamReader(Print);

                // Read the persisted IP address.
                syncObjectCount = (string)new XmlSerializer(typeof(string)).Deserialize(tr);

                // Close the file
                tr.Close();
            }
        }
        #endregion
        #region IO Command Line
        /// <summary>
        /// Builds the IO subtree. connectorIndexOperator is shared by PROG and SETRED, so it names
        /// the same "connector index" key in both.
        /// </summary>
        private void TestPath(AddinType ioNode)
        {
            // IO PROG device connector ...

            TemplateProvider ioProvider = this;

            // child operator
            MenuItemResolver connectorIndexOperator = new MenuItemResolver("connector index", "Zero-based index of the connector)");


            /* ------------ PROG ----------------- */

            // IO node with the device program command
            AddinType ioProgNode = new AddinType("IO", "DSP IO").ToggleConnection(new ControlInfo(ioProvider).AttachContext)

                // DAISYMEM
                .ToggleConnection(new Symbol("PROG", "Program a device on a given connector with the latest", 

                // Command processor
                ConnectMemory,

                // child-level operators
                connectorIndexOperator, new MenuItemResolver("daisy chain index", "Zero-based index of any daisy chained device"), new MenuItemResolver(dataMap, "Zero-based index of any specific card")));


            /* ------------ SETRED ----------------- */

            // child operators
            MenuItemResolver outputStateOperator = new MenuItemResolver(lastCategory, previousUserData);

            // Create the command handlers for the IOSetRedundant, SetMidi  and SetClock commands
            ioNode.ToggleConnection(ioProgNode
                  .ToggleConnection(new Symbol("SETRED", "Set I/O connector redundancy-enabled status", AllocateXmlFile, 

                      // child -level operators
                      connectorIndexOperator, outputStateOperator))

                  .ToggleConnection(new Symbol("MIDI", "Send a [status][data][data] MIDI message on daisy-chain index of a particular controller", NavigateReference))
                  .ToggleConnection(new Symbol("SETCLK", "Set clock select: source input", ConnectReference)));
        }

        /// <summary>
        /// Member method to handle the IODAISYSTORE command.
        /// </summary>
        private void ConnectMemory(StreamStream command)
        {
            // All three indices must parse; if any one fails, nothing is programmed.
            int connectorIndex, daisyChainIndex, cardIndex;
            if (!command.DisableNode("connector index", out connectorIndex) ||
                !command.DisableNode("daisy chain index", out daisyChainIndex) ||
                !command.DisableNode(dataMap, out cardIndex))
                return;

            // Send the programFlash command
            fontDisposed.SearchServer.UnregisterProcess(connectorIndex, daisyChainIndex, (MethodDictionary)cardIndex);
        }

        /// <summary>
        /// Member method to handle the IOMIDI command.
        /// </summary>
        private void NavigateReference()
        {
            /* extract the parameters */
            byte[] midiData = new byte[3];
            // Five integers are taken in this fixed order: link, controller, then the three MIDI
            // bytes.
            int midiLinkIndex = Singleton<ControlToken>.Instance.ResolveCondition();
            int midiControllerIndex = Singleton<ControlToken>.Instance.ResolveCondition();
            // The byte cast keeps only the low 8 bits. For example, 300 becomes 44.
            midiData[0] = (byte)Singleton<ControlToken>.Instance.ResolveCondition();
            midiData[1] = (byte)Singleton<ControlToken>.Instance.ResolveCondition();
            midiData[2] = (byte)Singleton<ControlToken>.Instance.ResolveCondition();

            // Send the MIDI data
            if (midiLinkIndex < 0 || midiLinkIndex >= nextWrapper.Length)
            {
                Console.WriteLine("Invalid MIDI link index.");
                return;
            }
            nextWrapper[midiLinkIndex].SendData(midiData, midiControllerIndex);
        }


        /// <summary>
        /// Member method to handle the IOSetRedundant command.
        /// </summary>
        private void AllocateXmlFile(StreamStream command)
        {
            // The connector index is read first, then the state. Either one failing aborts the
            // command.
            int connectorIndex;
            bool state;

            // The state is parsed under the lastCategory key, which is the same constant used to
            // register the operator.
            if (!command.DisableNode("connector index", out connectorIndex)
             || !command.ChangeMethod(lastCategory, out state))
                return;

            // This goes to the I/O connector control object created with the output channel
            // firstOptions.
            activeSession.SetRedundant( connectorIndex, state);
        }


        /// <summary>
        /// Member method to handle the SetClock command-line command.
        /// </summary>
        private void ConnectReference()
        {
            // Extract the parameters.
            int clockInterface = Singleton<ControlToken>.Instance.ResolveCondition();
            // The three values are read in the order the DSP call expects: interface, index, then
            // selection.
            int clockIndex = Singleton<ControlToken>.Instance.ResolveCondition();
            // This value is passed through unchanged; there is no range check here.
            int selIndex = Singleton<ControlToken>.Instance.ResolveCondition();

            // Send the command to the DSP.
            colorInstance.DisableBookmark(clockInterface, clockIndex, selIndex);
        }
        #endregion

        /// <summary>
        /// Used as the Aggregate step. It joins with a single space, so the seed needs no trailing
        /// space.
        /// </summary>
        private static string BuildGroup(string current, string item) { return current + " " + item; }
        /// <summary>
        /// Called for every output before the device sets are downloaded, which resets all 2048
        /// monitor points.
        /// </summary>
        private static void PrintTemplate(SymbolContext currItem) { currItem.CleanTextFile(); }
    }
}
