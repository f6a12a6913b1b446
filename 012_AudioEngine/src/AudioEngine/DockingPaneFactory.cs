/*
 * Runs the console's link to one DSP engine, or to a main and backup pair, and holds the per-type
 * processing collections that get pushed to it. The constructor is reached once through
 * DeleteXmlFile, and the instance is then read through SplitFile. It loads IP addresses from an
 * XML file into lastWrapper, builds querySet and one TeltanexConverter per redundancy rank in
 * urlMap, sizes the TeltanexOptions collections from the model's DSP contract, makes the primary
 * rank active and registers the AEC console commands. RebuildAssistant then starts one background
 * thread per converter. Each thread connects, handshakes, updates DSP software when needed and
 * sends the full state through ResolveCommand. Console handlers choose their target DSP through
 * DeleteNetwork from the m (main) and b (backup) flags, and ToggleEmulator rewrites the address
 * file and forces a reconnect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Serialization;
using PRIRORA.CmdInterp;
using DspIO;
using PRIRORA.IODevice.Memory;
using NetworkTypes;
using NetworkUtils;
using Options;
using PRIRORA.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.RalneRen;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.UtilsLib;
using FixedProcessingType = PRIRORA.RalneRen.ConsoleHardwareConfiguration.DspContract.FixedProcessingType;


namespace AudioEngine
{
    /// <summary>
    /// One process-wide object: DeleteXmlFile creates it and throws on a second call, and SplitFile
    /// returns it. The nested TeltanexConverter threads call back into querySet, urlMap,
    /// lastWrapper and ResolveCommand, so all of these must be set before RebuildAssistant starts
    /// them.
    /// </summary>
    public class DockingPaneFactory
    {
        /// <summary>
        /// Several constant names are reused as parameter names, including in the constructor:
        /// nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName,
        /// filterInitialized, timerInstance and firstKeywords. Inside those methods the name means
        /// the parameter. Only constants that are not shadowed there, such as outputLength,
        /// handlerDisposed, lastUri and nextLock, reach the values declared here.
        /// </summary>
        const int nextPropStore = 0;
        const int syncObjectCache = 12;
        /// <summary>
        /// Length of uriList, which covers 0 to 11, and also the start of previousLog.
        /// </summary>
        internal const int activeManager = 12;
        /// <summary>
        /// Count for previousLog, which makes it 12 and 13. Together, uriList (0-11), previousLog
        /// (12-13), GenerateEmulator (14), EnableResource (15) and propStoreSet (16-31) list 0 to
        /// 31 once each, matching the 32 card slots in outputLength.
        /// </summary>
        const int wrapperDisposed = 2;
        /// <summary>
        /// The only value yielded by GenerateEmulator.
        /// </summary>
        const int firstName = 14;
        /// <summary>
        /// The only value yielded by EnableResource.
        /// </summary>
        const int filterInitialized = 15;
        /// <summary>
        /// Start of propStoreSet; with firstKeywords as its length it covers 16 to 31.
        /// </summary>
        const int timerInstance = 16;
        const int firstKeywords = 16;
        /// <summary>
        /// Number of card slots. It sizes containerCollection and sessionInitialized, bounds the
        /// card loop in the constructor and is passed to EditorAttribute.
        /// </summary>
        const int outputLength = 32;
        /// <summary>
        /// Passed to both BitmapLoader and EditorAttribute in the constructor.
        /// </summary>
        const int handlerDisposed = 48;
        /// <summary>
        /// Passed to BookmarkStack in the constructor together with namesInstance.
        /// </summary>
        const int lastUri = 1;
        public const int idHandle = 64;
        /// <summary>
        /// Number of entries the constructor adds to outputSet and captionInstance (indices 0 to
        /// 2047). This is the limit that ClonePath and DisposePlugin check against.
        /// </summary>
        const int nextLock = 2048;
        /// <summary>
        /// Argument name used both when PROG is registered and when ListProcess reads the value
        /// back. Only this shared constant keeps the two in step.
        /// </summary>
        const string line = "card index";
        /// <summary>
        /// Argument name for SETRED's boolean; EnableCondition reads the value back under the same
        /// name.
        /// </summary>
        const string syncObjectAvailable = "state";
        const string queryInstance = "True or false";
        /// <summary>
        /// IP address strings keyed first by redundancy rank, then by network rank. The constructor
        /// seeds it from its arguments, DisposeStore overwrites it with whatever the XML file
        /// holds, ToggleEmulator changes it, and GenerateMemory reads it on every reconnect
        /// attempt.
        /// </summary>
        private readonly Dictionary<RedundancyRank, Dictionary<NetworkRank, string>> lastWrapper;
        /// <summary>
        /// Holds the FormSite for each DSP: two when SupportsRedundantDsp is set, otherwise one.
        /// Almost every helper built in the constructor is handed this object.
        /// </summary>
        readonly ActivatorInfo querySet;
        readonly ImageHelper valuesID;
        /// <summary>
        /// Load-data source for the TEST SH and RES commands.
        /// </summary>
        readonly AddinSettings parentSyncObject;
        /// <summary>
        /// Set only for the live family, as are colorLength and wrapperPosition. lockHeader is set
        /// only for the broadcast family, and propStoreCache for both. On other families these stay
        /// null, which is why OpenAspect checks each one before use.
        /// </summary>
        readonly OptionsLoader sessionEnabled;
        readonly ComponentList colorLength;
        readonly DockingPaneStack lockHeader;
        readonly DialogProvider syncObjectCollection;
        readonly BitmapLoader idCollection;
        readonly AspectQueue keywordsMap;
        /// <summary>
        /// Used by ResolveCommand and by SETRED through UpdateDisk.AttachNode.
        /// </summary>
        readonly EditorAttribute filterAvailable;
        readonly BookmarkStack managerToken;
        readonly EmulatorInfo propStoreCache;
        readonly StubDesigner messageMap;
        readonly ToolboxEditor valuesCache;
        readonly ImageCollection cancelToken;
        readonly ImageOptions activeNames;
        readonly SelectionConverter wrapperPosition;
        readonly AddinSerializer childLine;
        /// <summary>
        /// Each TeltanexOptions field is assigned once in the constructor over withOcp, with an
        /// instance count taken from the DSP contract. Those down to childSession, and keywordsSet
        /// on live systems, use fixed-processing counts; the rest use provided-effect counts.
        /// ResolveCommand pushes them to a DSP, and CHECK and CHECKLOOP test them.
        /// </summary>
        readonly TeltanexOptions<ConditionResolver> keywordsPosition;
        readonly TeltanexOptions<RegistryTree> firstSession;
        readonly TeltanexOptions<FileOptions> variableDisposed;
        readonly TeltanexOptions<ReferenceService> syncObjectList;
        /// <summary>
        /// Null when the system uses neither the live nor the broadcast DSP; every other collection
        /// here is always built.
        /// </summary>
        readonly TeltanexOptions<CommandService> keywordsSet;
        readonly TeltanexOptions<OutlineSet> currentName;
        readonly TeltanexOptions<NetworkAttribute> parentColor;
        readonly TeltanexOptions<TemplateEditor> rootTimer;
        readonly TeltanexOptions<MemorySite> keywordsID;
        readonly TeltanexOptions<TextFileType> activeOutput;
        readonly TeltanexOptions<PathQueue> previousKeywords;
        readonly TeltanexOptions<DirectoryAttribute> pathID;
        readonly TeltanexOptions<LineStack> filterMap;
        readonly TeltanexOptions<OutlineConverter> containerLength;
        readonly TeltanexOptions<ComponentScope> containerInstance;
        readonly TeltanexOptions<AssemblyType> childSession;
        readonly TeltanexOptions<StubEventArgs> windowHandle;
        readonly TeltanexOptions<FunctionGeneratorPlusProcess> @lock;
        readonly TeltanexOptions<GroupHelper> sessionHeader;
        readonly TeltanexOptions<EmulatorSet> parentCategory;
        readonly TeltanexOptions<GroupEventArgs> variableInitialized;
        readonly TeltanexOptions<AspectEventArgs> categoryHeader;
        readonly TeltanexOptions<StoreService> addressInitialized;
        readonly TeltanexOptions<DeviceOptions> nodeLength;
        readonly TeltanexOptions<DomainFactory> captionCount;
        readonly TeltanexOptions<DatabaseTable> syncObjectToken;
        readonly TeltanexOptions<FormLoader> urlList;
        readonly TeltanexOptions<MethodLayout> handlerCount;
        readonly TeltanexOptions<TeltanexCollection> rootSession;
        readonly TeltanexOptions<CommandFactory> parentLock;
        readonly TeltanexOptions<ControlContext> dataDisposed;
        readonly TeltanexOptions<GroupDictionary> colorCollection;
        readonly TeltanexOptions<RegistryScope> parentFilter;
        readonly TeltanexOptions<QueueSerializer> nameLength;
        readonly TeltanexOptions<ClientToken> outputEnabled;
        readonly TeltanexOptions<FileFactory> managerInitialized;
        readonly TeltanexOptions<ProcessStack> currentColor;
        readonly TeltanexOptions<GroupTable> activeFont;
        readonly TeltanexOptions<ClientCollection> namesID;
        readonly TeltanexOptions<VectorLoader> propStore;
        readonly TeltanexOptions<XmlFileSerializer> handlerLength;
        readonly TeltanexOptions<AssemblyDesigner> pathCollection;
        readonly TeltanexOptions<TreeNodeScope> currentLock;
        readonly TeltanexOptions<OptionsConverter> urlInstance;
        readonly TeltanexOptions<ToolboxResolver> currentPath;
        readonly TeltanexOptions<AddinEventArgs> activeName;
        readonly TeltanexOptions<XmlFileType> parentQuery;
        readonly TeltanexOptions<BookmarkScope> containerCache;
        readonly TeltanexOptions<DeploymentResolver> queryDisposed;
        readonly TeltanexOptions<NetworkLayout> activeWindow;
        readonly TeltanexOptions<MenuHelper> messageInitialized;
        readonly TeltanexOptions<PluginType> userDataInitialized;
        readonly TeltanexOptions<PluginFactory> optionsList;
        readonly TeltanexOptions<MenuContext> parentData;
        readonly TeltanexOptions<BookmarkStream> logPosition;
        readonly TeltanexOptions<PartitionDesigner> valuesCollection;
        readonly TeltanexOptions<AspectEditor> childUrl;
        readonly TeltanexOptions<MemoryProvider> sessionHandle;
        readonly TeltanexOptions<EditorTree> childUri;
        readonly TeltanexOptions<OptionsDictionary> previousWrapper;
        readonly TeltanexOptions<MemorySettings> activeColor;
        readonly TeltanexOptions<DirectoryList> reasonEnabled;
        readonly TeltanexOptions<BookmarkTree> firstAddress;
        readonly TeltanexOptions<NetworkStack> lockCache;
        readonly TeltanexOptions<TemplateContext> outputPosition;
        readonly TeltanexOptions<ClientQueue> namesCache;
        readonly TeltanexOptions<BassAmpProcess> nodeHandle;
        readonly TeltanexOptions<ActionLayout> currentKeywords;
        readonly TeltanexOptions<TextFileList> filterPosition;
        readonly TeltanexOptions<DomainOptions> queryList;
        readonly TeltanexOptions<LineScope> currentGenerator;
        readonly TeltanexOptions<StoreSettings> rootUserData;
        readonly TeltanexOptions<DialogQueue> captionLength;
        readonly TeltanexOptions<FunctionStream> pathSet;
        readonly TeltanexOptions<PartitionConverter> previousFilter;
        readonly TeltanexOptions<ActivatorTree> parentContainer;
        readonly TeltanexOptions<MethodSite> currentTimer;
        readonly TeltanexOptions<ConditionCollection> logID;
        readonly TeltanexOptions<OutlineQueue> reasonID;
        readonly TeltanexOptions<FileSerializer> valuesHeader;
        readonly TeltanexOptions<ReferenceScope> values;
        /// <summary>
        /// First constructor argument. RebuildAssistant starts the reconnection threads only when
        /// this and ProcessUtil.ConnectToDsp are both true.
        /// </summary>
        readonly bool captionHeader;

        /// <summary>
        /// The m/main flag added to most DSP commands. DeleteNetwork finds it on a parsed command
        /// by reading Name through a cast to BuilderStack.
        /// </summary>
        private static readonly ProjectTable userDataToken = new ProjectTable('m', "main",
            "Access Main DSP (rather than whichever is Active)");

        /// <summary>
        /// The b/backup flag; DeleteNetwork rejects it when it is given together with the main
        /// flag.
        /// </summary>
        private static readonly ProjectTable lastReason = new ProjectTable('b', "backup",
            "Access Backup DSP (rather than whichever is Active)");

        /// <summary>
        /// Registers the top-level DSP commands on the AEC module. Each TreeNodeSerializer takes a
        /// command name, help text, the handler and then its arguments and flags. Handlers that
        /// take a parameter receive the parsed command as a DriveInfo.
        /// </summary>
        private void SelectSymbol(PartitionSerializer nextPropStore)
        {
            nextPropStore.CheckMenuItem(new TreeNodeSerializer("STATUS", "Show DSP engine connection status", OpenProcess,
                userDataToken, lastReason));
            nextPropStore.CheckMenuItem(new TreeNodeSerializer("SHOWIP", "Show DSP engine IP address(es)",
                ReducePartition, userDataToken, lastReason));
            // SETIP takes one ipaddr argument, the main/backup flags, and the p/s flags that say
            // which network connection is set; SplitBuilder chooses between them.
            nextPropStore.CheckMenuItem(new TreeNodeSerializer("SETIP", "Set DSP engine IP address", SplitBuilder,
                new TextFileManager("ipaddr", "The DSP computer IP address"), userDataToken, lastReason,
                new ProjectTable('p', "primary",
                    "set address for primary network connection to DSP rather than secondary"),
                new ProjectTable('s', "secondary",
                    "set address for secondary network connection to DSP rather than primary")));
            nextPropStore.CheckMenuItem(new TreeNodeSerializer("SAVEMON", "Save monitor image", DisconnectQueue,
                userDataToken, lastReason));
            nextPropStore.CheckMenuItem(new TreeNodeSerializer("REBOOT", "Reboot DSP engine", ToggleAssembly,
                userDataToken, lastReason));
            // ENUMBLAST has no arguments and no DSP flags, so its handler takes no parameter.
            nextPropStore.CheckMenuItem(new TreeNodeSerializer("ENUMBLAST", "Enumerate the USB Blaster cables",
                DeployProject));
            // SETINTBLBLAST and SETEXTBLBLAST both need two booleans, one per card, which
            // InsertXmlFile and UncheckMemory parse by these names.
            nextPropStore.CheckMenuItem(new TreeNodeSerializer("SETINTBLBLAST",
                "Set the enabled state of the internal 051 blacklight card Blasters", InsertXmlFile,
                new TextFileManager("card 0 enabled", "true|false"),
                new TextFileManager("card 1 enabled", "true|false"), userDataToken, lastReason));
            nextPropStore.CheckMenuItem(new TreeNodeSerializer("SETEXTBLBLAST",
                "Set the enabled state of the external 051 blacklight card Blasters", UncheckMemory,
                new TextFileManager("card 0 enabled", "true|false"),
                new TextFileManager("card 1 enabled", "true|false"), userDataToken, lastReason));
            nextPropStore.CheckMenuItem(new TreeNodeSerializer("SETSOUNDCARDBLAST",
                "Set the enabled state of the 020 card Blaster", ReduceBuilder,
                new TextFileManager("enabled", "true|false"), userDataToken, lastReason));
        }

        /// <summary>
        /// STATUS handler. It needs both the FormSite and the connection manager for the chosen
        /// DSP. Both come from the same flags, but DeleteNetwork runs twice, once here and once
        /// inside SaveBitmap. An invalid flag combination therefore prints its message twice and
        /// nothing else.
        /// </summary>
        private void OpenProcess(DriveInfo nextPropStore)
        {
            var specifiedRedundancyControl = DeleteNetwork(nextPropStore);
            var specifiedConnectionManager = SaveBitmap(nextPropStore);
            if (specifiedRedundancyControl != null && specifiedConnectionManager != null)
            {
                Console.WriteLine("Connection status = " + specifiedConnectionManager.CleanAddin);
                // Per-network lines appear only when each DSP has two network connections. The
                // suffix is added while UnregisterAspect returns true for that network rank.
                if (Options.Options.SupportsRedundantNetworksForDsp)
                {
                    Console.WriteLine("  primary nework connection status = {0}{1}",
                        specifiedRedundancyControl.NavigateStream(NetworkRank.ProductionPrimary),
                        specifiedRedundancyControl.UnregisterAspect(NetworkRank.ProductionPrimary)
                            ? " (waiting for Tx/Rx sync)"
                            : string.Empty);
                    Console.WriteLine("  secondary nework connection status = {0}{1}",
                        specifiedRedundancyControl.NavigateStream(NetworkRank.ProductionSecondary),
                        specifiedRedundancyControl.UnregisterAspect(NetworkRank.ProductionSecondary)
                            ? " (waiting for Tx/Rx sync)"
                            : string.Empty);
                }

                Console.WriteLine("DSP software version = " + specifiedConnectionManager.SortReference);
                // Enum.IsDefined guards GetDescription: a variant value that is not a
                // DspHardwareVariant member prints "Not defined!" instead.
                Console.WriteLine("DSP Hardware Variant = " +
                                  (Enum.IsDefined(typeof (DspHardwareVariant),
                                       specifiedConnectionManager.ConnectedDspHardwareVariant)
                                       ? DspContractUtilities.GetDescription(specifiedConnectionManager.
                                           ConnectedDspHardwareVariant)
                                       : "Not defined!"));
                // The firmware updater is null unless the 020 or 120 sound-card option is set; the
                // null-conditional then prints an empty value.
                Console.WriteLine("Sound card firmware version = " + specifiedConnectionManager.DspSoundCardFirmwareUpdater?.CurrentVersion);
                Console.WriteLine("Sound card hardware revision = " + specifiedConnectionManager.DspSoundCardFirmwareUpdater?.HardwareRevision);
                Console.WriteLine("Tx message protocol = " + specifiedRedundancyControl.ProtocolVersionToSend);
                // Active versus Dormant comes from querySet.ClearFile for this FormSite, not from
                // ActiveDspRank.
                Console.WriteLine("Redundancy Status = " + specifiedRedundancyControl.DspRedundancyRank + ", " +
                                  (querySet.ClearFile(specifiedRedundancyControl) ? "Active" : "Dormant"));
            }
        }

        /// <summary>
        /// SHOWIP: reads the stored strings through GenerateMemory for the chosen rank, so a rank
        /// with no entry prints two empty strings. Console.Write adds no line break after the
        /// output.
        /// </summary>
        private void ReducePartition(DriveInfo nextPropStore)
        {
            var specifiedRedundancyControl = DeleteNetwork(nextPropStore);
            if (specifiedRedundancyControl != null)
            {
                string primaryAddrStr;
                string secondaryAddrStr;
                GenerateMemory(specifiedRedundancyControl.DspRedundancyRank, out primaryAddrStr, out secondaryAddrStr);
                Console.Write("{0} IP Address(es) = \"{1}\", \"{2}\"", specifiedRedundancyControl.DisplayName,
                    primaryAddrStr, secondaryAddrStr);
            }
        }

        /// <summary>
        /// SETIP handler. Passing !SupportsRedundantDsp as the default flag means a redundant
        /// system requires m or b, while a single-DSP system falls back to the active one.
        /// </summary>
        private void SplitBuilder(DriveInfo nextPropStore)
        {
            var specifiedRedundancyControl = DeleteNetwork(nextPropStore, !Options.Options.SupportsRedundantDsp);
            if (specifiedRedundancyControl != null)
            {
                // If the system supports redundant network connections for each DSP,
                // the user has to specify primary or secondary.
                var primaryIpSpecified = nextPropStore.QuoteReference("primary");
                // Both flags are read first so that the error below can be given before any
                // address is parsed.
                var secondaryIpSpecified = nextPropStore.QuoteReference("secondary");
                if (Options.Options.SupportsRedundantNetworksForDsp && !(primaryIpSpecified || secondaryIpSpecified))
                {
                    Console.WriteLine("Error: must specify whether Primary or Secondary IP address is to be set");
                    return;
                }
                // If both p and s are given, s wins. With neither flag, which only gets this far
                // without redundant networks, the primary connection is set.
                var networkRank = nextPropStore.QuoteReference("secondary")
                    ? NetworkRank.ProductionSecondary
                    : NetworkRank.ProductionPrimary;

                string desiredIpAddr;
                // UncheckMethod fails when ipaddr is absent, and the method then ends with the
                // error at its foot.
                if (nextPropStore.UncheckMethod("ipaddr", out desiredIpAddr))
                {
                    // An empty address for the secondary connection passes this check even without
                    // redundant networks, so the stored secondary string is cleared rather than
                    // set.
                    if (networkRank == NetworkRank.ProductionSecondary &&
                        !Options.Options.SupportsRedundantNetworksForDsp && !String.IsNullOrEmpty(desiredIpAddr))
                    {
                        Console.WriteLine(
                            "Error: This system doesn't support secondary DSP connections so IP address can't be set.");
                        return;
                    }
                    // Only the chosen connection receives a string; the other is passed null,
                    // which ToggleEmulator treats as "keep the stored value". For example, the s
                    // flag on the main DSP becomes ToggleEmulator(Primary, null, address).
                    ToggleEmulator(specifiedRedundancyControl.DspRedundancyRank,
                        networkRank == NetworkRank.ProductionPrimary ? desiredIpAddr : null,
                        networkRank == NetworkRank.ProductionSecondary ? desiredIpAddr : null);
                    return;
                }
                Console.WriteLine("Error: an IP address must be specified.");
            }
        }

        /// <summary>
        /// SAVEMON: hands the request to the chosen DSP's software updater through UpdateDisk.
        /// </summary>
        private void DisconnectQueue(DriveInfo nextPropStore)
        {
            var specifiedConnectionManager = SaveBitmap(nextPropStore);
            if (specifiedConnectionManager != null)
            {
                specifiedConnectionManager.DspSoftwareUpdater.UpdateDisk();
            }
        }

        /// <summary>
        /// REBOOT: InsertPlugin traces the request and sends the reboot message to the chosen
        /// FormSite.
        /// </summary>
        private void ToggleAssembly(DriveInfo nextPropStore)
        {
            var specifiedRedundancyControl = DeleteNetwork(nextPropStore);
            if (specifiedRedundancyControl != null)
            {
                InsertPlugin(specifiedRedundancyControl);
            }
        }

        /// <summary>
        /// ENUMBLAST: DeployIcon fills a map from cable name to device names. Each cable prints a
        /// header line and one line listing its devices; a false return prints only the failure
        /// line.
        /// </summary>
        private void DeployProject()
        {
            Dictionary<String, List<String>> blasters;
            if (ConditionTable.DeployIcon(out blasters))
            {
                foreach (KeyValuePair<string, List<string>> kvp in blasters)
                {
                    Console.WriteLine("Cable \"" + kvp.Key + "\":");
                    var devices = kvp.Value;
                    // Aggregate starts from the label and ExtractServer appends each device after
                    // a space. ["A","B"] gives "    Devices: A B", and an empty list prints the
                    // label alone.
                    Console.WriteLine(devices.Aggregate("    Devices:", ExtractServer));
                }
            }
            else
            {
                Console.WriteLine("Failed to read USB Blaster info.");
            }
        }

        /// <summary>
        /// SETINTBLBLAST: on redundant systems a DSP flag is required. The &amp;&amp;
        /// short-circuits, so when card 0 fails to parse, card 1 is never read and nothing is sent.
        /// </summary>
        private void InsertXmlFile(DriveInfo nextPropStore)
        {
            var specifiedRedundancyControl = DeleteNetwork(nextPropStore, !Options.Options.SupportsRedundantDsp);
            if (specifiedRedundancyControl != null)
            {
                bool enable0, enable1;
                if
                    (
                    nextPropStore.CleanAddin("card 0 enabled", out enable0) &&
                    nextPropStore.CleanAddin("card 1 enabled", out enable1)
                    )
                {
                    ConditionTable.QuoteReference(specifiedRedundancyControl, enable0, enable1);
                }
            }
        }

        /// <summary>
        /// SETEXTBLBLAST follows the same argument rules as InsertXmlFile but calls
        /// ConditionTable.UncheckMethod.
        /// </summary>
        private void UncheckMemory(DriveInfo nextPropStore)
        {
            var specifiedRedundancyControl = DeleteNetwork(nextPropStore, !Options.Options.SupportsRedundantDsp);
            if (specifiedRedundancyControl != null)
            {
                bool enable0, enable1;
                if
                    (
                    nextPropStore.CleanAddin("card 0 enabled", out enable0) &&
                    nextPropStore.CleanAddin("card 1 enabled", out enable1)
                    )
                {
                    ConditionTable.UncheckMethod(specifiedRedundancyControl, enable0, enable1);
                }
            }
        }

        /// <summary>
        /// SETSOUNDCARDBLAST takes one boolean; no call is made when it fails to parse.
        /// </summary>
        private void ReduceBuilder(DriveInfo nextPropStore)
        {
            var specifiedRedundancyControl = DeleteNetwork(nextPropStore, !Options.Options.SupportsRedundantDsp);
            if (specifiedRedundancyControl != null)
            {
                bool enableState;
                if (nextPropStore.CleanAddin("enabled", out enableState))
                {
                    ConditionTable.DisconnectAspect(specifiedRedundancyControl, enableState);
                }
            }
        }

        /// <summary>
        /// Turns the m/b flags into a FormSite. Both flags give an error and null. Main only gives
        /// the primary FormSite. Backup only gives the secondary FormSite, with a message when
        /// there is none. Neither flag gives the active FormSite when the parameter allows a
        /// default (true), otherwise an error and null. Every caller treats null as "do nothing".
        /// </summary>
        private FormSite DeleteNetwork(DriveInfo nextPropStore, bool syncObjectCache = true)
        {
            FormSite specifiedRedundancyControl = null;
            // The flag names are taken from the same ProjectTable objects registered with the
            // commands, so renaming a flag there keeps this lookup in step.
            var firstSpecifiedDsp = nextPropStore.QuoteReference(((BuilderStack) userDataToken).Name);
            var secondSpecifiedDsp = nextPropStore.QuoteReference(((BuilderStack) lastReason).Name);

            // "!= false" on a bool is the same test as the bool itself.
            if (firstSpecifiedDsp && secondSpecifiedDsp != false)
            {
                Console.WriteLine("Invalid parameters: More than one DSP computer specified.");
            }
            else if (firstSpecifiedDsp)
            {
                //
                // Specified the Main DSP
                //
                specifiedRedundancyControl = querySet.RebuildNetwork(RedundancyRank.Primary);
            }
            else if (secondSpecifiedDsp)
            {
                //
                // Specified the Backup DSP
                //
                specifiedRedundancyControl = querySet.RebuildNetwork(RedundancyRank.Secondary);
                // The null result here is reported as the system having no backup connection,
                // which is how a single-DSP system rejects the b flag.
                if (specifiedRedundancyControl == null)
                {
                    Console.WriteLine("Invalid DSP specified: System doesn't have Backup DSP connection.");
                }
            }
            else if (syncObjectCache)
            {
                //
                // Didn't specify the Primary or Secondary DSP, so use active.
                //
                specifiedRedundancyControl = querySet.DisconnectEditor;
            }
            else
            {
                Console.WriteLine("Invalid parameters: A DSP computer must be specified.");
            }
            // Null on every error path; a message has already been printed for each of them except
            // a null primary lookup.
            return specifiedRedundancyControl;
        }

        /// <summary>
        /// Same selection as DeleteNetwork, reduced to the FormSite's rank, or null when none was
        /// chosen.
        /// </summary>
        private RedundancyRank? ShowQueue(DriveInfo nextPropStore, bool syncObjectCache = true)
        {
            var specifiedRedundancyControl = DeleteNetwork(nextPropStore, syncObjectCache);
            return specifiedRedundancyControl != null
                ? specifiedRedundancyControl.DspRedundancyRank
                : (RedundancyRank?) null;
        }

        /// <summary>
        /// Looks up the chosen rank in urlMap. Returns null when nothing was chosen or when no
        /// converter exists for that rank.
        /// </summary>
        private TeltanexConverter SaveBitmap(DriveInfo nextPropStore, bool syncObjectCache = true)
        {
            var specifiedRank = ShowQueue(nextPropStore, syncObjectCache);
            return specifiedRank.HasValue ? ToggleReference(specifiedRank.Value) : null;
        }

        /// <summary>
        /// Builds the TEST submenu under AEC; every command in it takes the main/backup flags and
        /// acts on one DSP.
        /// </summary>
        private void ClearDirectory(PartitionSerializer nextPropStore)
        {
            var testMenu = new PartitionSerializer("TEST", "DSP Test");

            testMenu.CheckMenuItem(new TreeNodeSerializer("SH", "Show Load", ResolveOptions, userDataToken,
                lastReason));
            testMenu.CheckMenuItem(new TreeNodeSerializer("RES", "Reset Load Data", DeleteView, userDataToken,
                lastReason));
            testMenu.CheckMenuItem(new TreeNodeSerializer("CHECK", "Check DSP engine", DisposeAssembly, userDataToken,
                lastReason));
            testMenu.CheckMenuItem(new TreeNodeSerializer("CHECKLOOP", "Check DSP engine looping forever", ReduceConfig,
                userDataToken, lastReason));
            testMenu.CheckMenuItem(new TreeNodeSerializer("NETworkstats", "Show network stats", OpenStore, userDataToken,
                lastReason));
            testMenu.CheckMenuItem(new TreeNodeSerializer("RESETNETworkstats", "Reset network stats", CleanStub,
                userDataToken, lastReason));
            testMenu.CheckMenuItem(new TreeNodeSerializer("ResendAllMessages", "Resends all messages to the DSP", PrintProject,
                userDataToken, lastReason));

            nextPropStore.CheckMenuItem(testMenu);
        }

        /// <summary>
        /// ResendAllMessages: runs ResolveCommand against the chosen FormSite, which is the same
        /// full push that follows a successful connection.
        /// </summary>
        private void PrintProject(DriveInfo nextPropStore)
        {
            var specifiedRedundancyControl = DeleteNetwork(nextPropStore);
            if (specifiedRedundancyControl != null)
            {
                ResolveCommand(specifiedRedundancyControl);
            }
        }

        /// <summary>
        /// SH: fetches the load data for the chosen DSP from parentSyncObject and passes it to the
        /// static AddinSettings.QuoteReference.
        /// </summary>
        private void ResolveOptions(DriveInfo nextPropStore)
        {
            var specifiedRedundancyControl = DeleteNetwork(nextPropStore);
            if (specifiedRedundancyControl != null)
            {
                var loadData = parentSyncObject.DisconnectAspect(specifiedRedundancyControl);
                AddinSettings.QuoteReference(loadData);
            }
        }

        /// <summary>
        /// RES: asks parentSyncObject, through PrintStub, to reset the chosen DSP's load data.
        /// </summary>
        private void DeleteView(DriveInfo nextPropStore)
        {
            var specifiedRedundancyControl = DeleteNetwork(nextPropStore);
            if (specifiedRedundancyControl != null)
            {
                parentSyncObject.PrintStub(specifiedRedundancyControl);
            }
        }

        /// <summary>
        /// NETworkstats and RESETNETworkstats both use the FormSite's CloseWindow object:
        /// DisconnectAspect for show, QuoteReference for reset.
        /// </summary>
        private void OpenStore(DriveInfo nextPropStore)
        {
            var specifiedRedundancyControl = DeleteNetwork(nextPropStore);
            if (specifiedRedundancyControl != null)
            {
                specifiedRedundancyControl.CloseWindow.DisconnectAspect();
            }
        }

        private void CleanStub(DriveInfo nextPropStore)
        {
            var specifiedRedundancyControl = DeleteNetwork(nextPropStore);
            if (specifiedRedundancyControl != null)
            {
                specifiedRedundancyControl.CloseWindow.QuoteReference();
            }
        }

        /// <summary>
        /// Prints "&lt;label&gt; OK" or "&lt;label&gt; FAILED" for one CHECK result.
        /// </summary>
        private void ToggleCondition(bool nextPropStore, string syncObjectCache)
        {
            if (nextPropStore)
            {
                Console.WriteLine(syncObjectCache + " OK");
            }
            else
            {
                Console.WriteLine(syncObjectCache + " FAILED");
            }
        }

        /// <summary>
        /// CHECK: calls UncheckMethod with the chosen DSP on a fixed list of collections and prints
        /// each result. Every call is made whatever the earlier results, so one pass reports all of
        /// them.
        /// </summary>
        private void DisposeAssembly(DriveInfo nextPropStore)
        {
            var specifiedRedundancyControl = DeleteNetwork(nextPropStore);
            if (specifiedRedundancyControl != null)
            {
                ToggleCondition(windowHandle.UncheckMethod(specifiedRedundancyControl), "Function generator");
                ToggleCondition(@lock.UncheckMethod(specifiedRedundancyControl), "Function generator pluses");
                ToggleCondition(keywordsPosition.UncheckMethod(specifiedRedundancyControl), "Samplemeters");
                ToggleCondition(firstSession.UncheckMethod(specifiedRedundancyControl), "Adders");
                ToggleCondition(variableDisposed.UncheckMethod(specifiedRedundancyControl), "Faders");
                ToggleCondition(syncObjectList.UncheckMethod(specifiedRedundancyControl), "Eqs");
                ToggleCondition(keywordsSet.UncheckMethod(specifiedRedundancyControl), "AllPasses");
                ToggleCondition(currentName.UncheckMethod(specifiedRedundancyControl), "Comps");
                ToggleCondition(parentColor.UncheckMethod(specifiedRedundancyControl), "Gates");
                ToggleCondition(rootTimer.UncheckMethod(specifiedRedundancyControl), "Long delays");
                ToggleCondition(keywordsID.UncheckMethod(specifiedRedundancyControl), "Buses");
                ToggleCondition(activeOutput.UncheckMethod(specifiedRedundancyControl), "Dynamics1");
                ToggleCondition(previousKeywords.UncheckMethod(specifiedRedundancyControl), "Dynamics2");
                ToggleCondition(pathID.UncheckMethod(specifiedRedundancyControl), "AutoFaders");
                ToggleCondition(filterMap.UncheckMethod(specifiedRedundancyControl), "AutoMixMembers");
                ToggleCondition(containerLength.UncheckMethod(specifiedRedundancyControl), "AutoMixGroups");
                ToggleCondition(containerInstance.UncheckMethod(specifiedRedundancyControl), "MonitorSections");
                ToggleCondition(childSession.UncheckMethod(specifiedRedundancyControl), "StudioMonitors");
                ToggleCondition(sessionHeader.UncheckMethod(specifiedRedundancyControl), "Graphics");
                ToggleCondition(parentCategory.UncheckMethod(specifiedRedundancyControl), "Reverbs");
                ToggleCondition(variableInitialized.UncheckMethod(specifiedRedundancyControl), "DeEssers");
                ToggleCondition(categoryHeader.UncheckMethod(specifiedRedundancyControl), "10-biquad Parametric eqs");
                ToggleCondition(addressInitialized.UncheckMethod(specifiedRedundancyControl), "6-biquad Parametric eqs");
                ToggleCondition(nodeLength.UncheckMethod(specifiedRedundancyControl), "Bus comps");
                ToggleCondition(captionCount.UncheckMethod(specifiedRedundancyControl), "Short simple delays");
                ToggleCondition(syncObjectToken.UncheckMethod(specifiedRedundancyControl), "Long simple delays");
                ToggleCondition(urlList.UncheckMethod(specifiedRedundancyControl), "6-tap delays");
                ToggleCondition(handlerCount.UncheckMethod(specifiedRedundancyControl), "4-tap delays");
                ToggleCondition(rootSession.UncheckMethod(specifiedRedundancyControl), "2-tap delays");
                ToggleCondition(parentLock.UncheckMethod(specifiedRedundancyControl), "4-Band Dynamic EQs");
                ToggleCondition(dataDisposed.UncheckMethod(specifiedRedundancyControl), "2-Band Dynamic EQs");
                ToggleCondition(colorCollection.UncheckMethod(specifiedRedundancyControl), "1-Band Dynamic EQs");
                ToggleCondition(parentFilter.UncheckMethod(specifiedRedundancyControl), "Vocal choruses");
                ToggleCondition(nameLength.UncheckMethod(specifiedRedundancyControl), "Guitar choruses");
                ToggleCondition(outputEnabled.UncheckMethod(specifiedRedundancyControl), "Stereo choruses");
                ToggleCondition(managerInitialized.UncheckMethod(specifiedRedundancyControl), "Band Split choruses");
                ToggleCondition(activeFont.UncheckMethod(specifiedRedundancyControl), "Classic phasers");
                ToggleCondition(namesID.UncheckMethod(specifiedRedundancyControl), "Classic flangers");
                ToggleCondition(propStore.UncheckMethod(specifiedRedundancyControl), "Envelope flangers");
                ToggleCondition(handlerLength.UncheckMethod(specifiedRedundancyControl), "Band Split flangers");
                ToggleCondition(currentLock.UncheckMethod(specifiedRedundancyControl), "Listen Mic Compressors");
                ToggleCondition(urlInstance.UncheckMethod(specifiedRedundancyControl), "Pitch Shifters");
                ToggleCondition(currentPath.UncheckMethod(specifiedRedundancyControl), "VHDs");
                ToggleCondition(activeName.UncheckMethod(specifiedRedundancyControl), "Transient Shapers");
                ToggleCondition(parentQuery.UncheckMethod(specifiedRedundancyControl), "Enhancers");
                ToggleCondition(containerCache.UncheckMethod(specifiedRedundancyControl), "RTAs");
                ToggleCondition(queryDisposed.UncheckMethod(specifiedRedundancyControl), "FFT Analysers");
                ToggleCondition(activeWindow.UncheckMethod(specifiedRedundancyControl), "Gated Reverbs");
                ToggleCondition(messageInitialized.UncheckMethod(specifiedRedundancyControl), "Original Hall Reverbs");
                ToggleCondition(userDataInitialized.UncheckMethod(specifiedRedundancyControl),
                    "Recording Room Hall Reverbs");
                ToggleCondition(optionsList.UncheckMethod(specifiedRedundancyControl), "Stadium Hall Reverbs");
                ToggleCondition(parentData.UncheckMethod(specifiedRedundancyControl), "Cathedral Hall Reverbs");
                ToggleCondition(logPosition.UncheckMethod(specifiedRedundancyControl), "Tight Hall Reverbs");
                ToggleCondition(valuesCollection.UncheckMethod(specifiedRedundancyControl), "Ambient Hall Reverbs");
                ToggleCondition(childUrl.UncheckMethod(specifiedRedundancyControl), "Plate Reverbs");
                ToggleCondition(sessionHandle.UncheckMethod(specifiedRedundancyControl), "FENLEDEX Meters");
                ToggleCondition(childUri.UncheckMethod(specifiedRedundancyControl), "Auto Gains");
                ToggleCondition(previousWrapper.UncheckMethod(specifiedRedundancyControl), "Draw EQs");
                ToggleCondition(activeColor.UncheckMethod(specifiedRedundancyControl), "Multi-Band Comps");
                ToggleCondition(reasonEnabled.UncheckMethod(specifiedRedundancyControl), "Rack Gates");
                ToggleCondition(firstAddress.UncheckMethod(specifiedRedundancyControl), "Degenerative reverbs");
                ToggleCondition(lockCache.UncheckMethod(specifiedRedundancyControl), "Lissajous phase scopes");
                ToggleCondition(outputPosition.UncheckMethod(specifiedRedundancyControl), "Jellyfish phase scopes");
                ToggleCondition(namesCache.UncheckMethod(specifiedRedundancyControl), "Amp Cabs");
                ToggleCondition(nodeHandle.UncheckMethod(specifiedRedundancyControl), "Bass Amps");
                ToggleCondition(currentKeywords.UncheckMethod(specifiedRedundancyControl), "Tape Echos");
                ToggleCondition(filterPosition.UncheckMethod(specifiedRedundancyControl), "8-biquad M-EQs");
                ToggleCondition(queryList.UncheckMethod(specifiedRedundancyControl), "16-biquad M-EQs");
                ToggleCondition(currentGenerator.UncheckMethod(specifiedRedundancyControl), "24-biquad M-EQs");
                ToggleCondition(rootUserData.UncheckMethod(specifiedRedundancyControl), "Ping Pong Delays");
                ToggleCondition(captionLength.UncheckMethod(specifiedRedundancyControl), "Stereo Monitorings");
                ToggleCondition(pathSet.UncheckMethod(specifiedRedundancyControl), "Multi Format Monitorings");
                ToggleCondition(previousFilter.UncheckMethod(specifiedRedundancyControl), "Auto BPMs");
                ToggleCondition(parentContainer.UncheckMethod(specifiedRedundancyControl), "BLITS Generators");
                ToggleCondition(currentTimer.UncheckMethod(specifiedRedundancyControl), "Stereo Ident Generators");
                ToggleCondition(logID.UncheckMethod(specifiedRedundancyControl), "Up-Mixers");
                ToggleCondition(reasonID.UncheckMethod(specifiedRedundancyControl), "Down-Mixers");
                ToggleCondition(valuesHeader.UncheckMethod(specifiedRedundancyControl), "Short Basic Delays");
                ToggleCondition(values.UncheckMethod(specifiedRedundancyControl), "Long Basic Delays");
            }
        }

        /// <summary>
        /// Like ToggleCondition but silent on success. It returns its input so CHECKLOOP can chain
        /// the checks.
        /// </summary>
        private bool IncreasePath(bool nextPropStore, string syncObjectCache)
        {
            if (!nextPropStore)
            {
                Console.WriteLine(syncObjectCache + " FAILED");
            }
            return nextPropStore;
        }

        /// <summary>
        /// CHECKLOOP: repeats the checks until one fails. Because "success &amp;&amp; ..."
        /// short-circuits, the first failure is printed, the rest of that pass is skipped and the
        /// loop ends. While every check passes, the command does not return.
        /// </summary>
        private void ReduceConfig(DriveInfo nextPropStore)
        {
            var specifiedRedundancyControl = DeleteNetwork(nextPropStore);
            if (specifiedRedundancyControl != null)
            {
                var success = true;
                while (success)
                {
                    success = success && IncreasePath(windowHandle.UncheckMethod(specifiedRedundancyControl),
                            "Function generator");
                    success = success && IncreasePath(@lock.UncheckMethod(specifiedRedundancyControl),
                            "Function generator pluses");
                    success = success && IncreasePath(keywordsPosition.UncheckMethod(specifiedRedundancyControl),
                            "Samplemeters");
                    success = success && IncreasePath(firstSession.UncheckMethod(specifiedRedundancyControl), "Adders");
                    success = success && IncreasePath(variableDisposed.UncheckMethod(specifiedRedundancyControl),
                            "Faders");
                    success = success && IncreasePath(syncObjectList.UncheckMethod(specifiedRedundancyControl), "Eqs");
                    success = success && IncreasePath(keywordsSet.UncheckMethod(specifiedRedundancyControl), "AllPasses");
                    success = success && IncreasePath(currentName.UncheckMethod(specifiedRedundancyControl), "Comps");
                    success = success && IncreasePath(parentColor.UncheckMethod(specifiedRedundancyControl), "Gates");
                    success = success && IncreasePath(rootTimer.UncheckMethod(specifiedRedundancyControl), "Long delays");
                    success = success && IncreasePath(keywordsID.UncheckMethod(specifiedRedundancyControl), "Buses");
                    success = success && IncreasePath(activeOutput.UncheckMethod(specifiedRedundancyControl),
                            "Dynamics1");
                    success = success && IncreasePath(previousKeywords.UncheckMethod(specifiedRedundancyControl),
                            "Dynamics2");
                    success = success && IncreasePath(pathID.UncheckMethod(specifiedRedundancyControl), "AutoFaders");
                    success = success && IncreasePath(filterMap.UncheckMethod(specifiedRedundancyControl),
                            "AutoMixMembers");
                    success = success && IncreasePath(containerLength.UncheckMethod(specifiedRedundancyControl),
                            "AutoMixGroups");
                    success = success && IncreasePath(containerInstance.UncheckMethod(specifiedRedundancyControl),
                            "MonitorSections");
                    success = success && IncreasePath(childSession.UncheckMethod(specifiedRedundancyControl),
                            "StudioMonitors");
                    success = success && IncreasePath(sessionHeader.UncheckMethod(specifiedRedundancyControl),
                            "Graphics");
                    success = success && IncreasePath(parentCategory.UncheckMethod(specifiedRedundancyControl),
                            "Reverbs");
                    success = success && IncreasePath(variableInitialized.UncheckMethod(specifiedRedundancyControl),
                            "DeEssers");
                    success = success && IncreasePath(categoryHeader.UncheckMethod(specifiedRedundancyControl),
                            "10-biquad Parametric eqs");
                    success = success && IncreasePath(addressInitialized.UncheckMethod(specifiedRedundancyControl),
                            "6-biquad Parametric eqs");
                    success = success && IncreasePath(nodeLength.UncheckMethod(specifiedRedundancyControl),
                            "Bus comps");
                    success = success && IncreasePath(captionCount.UncheckMethod(specifiedRedundancyControl),
                            "Short simple delays");
                    success = success && IncreasePath(syncObjectToken.UncheckMethod(specifiedRedundancyControl),
                            "Long simple delays");
                    success = success && IncreasePath(urlList.UncheckMethod(specifiedRedundancyControl),
                            "6-tap delays");
                    success = success && IncreasePath(handlerCount.UncheckMethod(specifiedRedundancyControl),
                            "4-tap delays");
                    success = success && IncreasePath(rootSession.UncheckMethod(specifiedRedundancyControl),
                            "2-tap delays");
                    success = success && IncreasePath(parentLock.UncheckMethod(specifiedRedundancyControl),
                            "4-Band Dynamic EQs");
                    success = success && IncreasePath(dataDisposed.UncheckMethod(specifiedRedundancyControl),
                            "2-Band Dynamic EQs");
                    success = success && IncreasePath(colorCollection.UncheckMethod(specifiedRedundancyControl),
                            "1-Band Dynamic EQs");
                    success = success && IncreasePath(parentFilter.UncheckMethod(specifiedRedundancyControl),
                            "Vocal choruses");
                    success = success && IncreasePath(nameLength.UncheckMethod(specifiedRedundancyControl),
                            "Guitar choruses");
                    success = success && IncreasePath(outputEnabled.UncheckMethod(specifiedRedundancyControl),
                            "Stereo choruses");
                    success = success && IncreasePath(managerInitialized.UncheckMethod(specifiedRedundancyControl),
                            "Band Split choruses");
                    success = success && IncreasePath(activeFont.UncheckMethod(specifiedRedundancyControl),
                            "Classic phasers");
                    success = success && IncreasePath(namesID.UncheckMethod(specifiedRedundancyControl),
                            "Classic flangers");
                    success = success && IncreasePath(propStore.UncheckMethod(specifiedRedundancyControl),
                            "Envelope flangers");
                    success = success && IncreasePath(handlerLength.UncheckMethod(specifiedRedundancyControl),
                            "Band Split flangers");
                    success = success && IncreasePath(currentLock.UncheckMethod(specifiedRedundancyControl),
                            "Listen Mic Compressors");
                    success = success && IncreasePath(urlInstance.UncheckMethod(specifiedRedundancyControl),
                            "Pitch Shifters");
                    success = success && IncreasePath(currentPath.UncheckMethod(specifiedRedundancyControl), "VHDs");
                    success = success && IncreasePath(activeName.UncheckMethod(specifiedRedundancyControl),
                            "Transient Shapers");
                    success = success && IncreasePath(parentQuery.UncheckMethod(specifiedRedundancyControl),
                            "Enhancers");
                    success = success && IncreasePath(containerCache.UncheckMethod(specifiedRedundancyControl), "RTAs");
                    success = success && IncreasePath(queryDisposed.UncheckMethod(specifiedRedundancyControl),
                            "FFT Analysers");
                    success = success && IncreasePath(activeWindow.UncheckMethod(specifiedRedundancyControl),
                            "Gated Reverbs");
                    success = success && IncreasePath(messageInitialized.UncheckMethod(specifiedRedundancyControl),
                            "Original Hall Reverbs");
                    success = success && IncreasePath(userDataInitialized.UncheckMethod(specifiedRedundancyControl),
                            "Recording Room Hall Reverbs");
                    success = success && IncreasePath(optionsList.UncheckMethod(specifiedRedundancyControl),
                            "Stadium Hall Reverbs");
                    success = success && IncreasePath(parentData.UncheckMethod(specifiedRedundancyControl),
                            "Cathedral Hall Reverbs");
                    success = success && IncreasePath(logPosition.UncheckMethod(specifiedRedundancyControl),
                            "Tight Hall Reverbs");
                    success = success && IncreasePath(valuesCollection.UncheckMethod(specifiedRedundancyControl),
                            "Ambient Hall Reverbs");
                    success = success && IncreasePath(childUrl.UncheckMethod(specifiedRedundancyControl),
                            "Plate Reverbs");
                    success = success && IncreasePath(sessionHandle.UncheckMethod(specifiedRedundancyControl),
                            "FENLEDEX Meters");
                    success = success && IncreasePath(childUri.UncheckMethod(specifiedRedundancyControl), "Auto Gains");
                    success = success && IncreasePath(previousWrapper.UncheckMethod(specifiedRedundancyControl),
                            "Draw EQs");
                    success = success && IncreasePath(activeColor.UncheckMethod(specifiedRedundancyControl),
                            "Multi-Band Comps");
                    success = success && IncreasePath(reasonEnabled.UncheckMethod(specifiedRedundancyControl),
                            "Rack Gates");
                    success = success && IncreasePath(firstAddress.UncheckMethod(specifiedRedundancyControl),
                            "Degenerative Reverbs");
                    success = success && IncreasePath(lockCache.UncheckMethod(specifiedRedundancyControl),
                            "Lissajous phase scopes");
                    success = success && IncreasePath(outputPosition.UncheckMethod(specifiedRedundancyControl),
                            "Jellyfish phase scopes");
                    success = success && IncreasePath(namesCache.UncheckMethod(specifiedRedundancyControl), "Amp Cabs");
                    success = success && IncreasePath(nodeHandle.UncheckMethod(specifiedRedundancyControl), "Bass Amps");
                    success = success && IncreasePath(currentKeywords.UncheckMethod(specifiedRedundancyControl),
                            "Tape Echos");
                    success = success && IncreasePath(filterPosition.UncheckMethod(specifiedRedundancyControl),
                            "8-biquad M-EQs");
                    success = success && IncreasePath(queryList.UncheckMethod(specifiedRedundancyControl),
                            "16-biquad M-EQs");
                    success = success && IncreasePath(currentGenerator.UncheckMethod(specifiedRedundancyControl),
                            "24-biquad M-EQs");
                    success = success && IncreasePath(rootUserData.UncheckMethod(specifiedRedundancyControl),
                            "Ping Pong Delays");
                    success = success && IncreasePath(captionLength.UncheckMethod(specifiedRedundancyControl),
                            "Stereo Monitorings");
                    success = success && IncreasePath(pathSet.UncheckMethod(specifiedRedundancyControl),
                            "Multi Format Monitorings");
                    success = success && IncreasePath(previousFilter.UncheckMethod(specifiedRedundancyControl),
                            "Auto BPMs");
                    success = success && IncreasePath(parentContainer.UncheckMethod(specifiedRedundancyControl),
                            "BLITS Generators");
                    success = success && IncreasePath(currentTimer.UncheckMethod(specifiedRedundancyControl),
                            "Stereo Ident Generators");
                    success = success && IncreasePath(logID.UncheckMethod(specifiedRedundancyControl), "Up-Mixers");
                    success = success && IncreasePath(reasonID.UncheckMethod(specifiedRedundancyControl), "Down-Mixers");
                    success = success && IncreasePath(valuesHeader.UncheckMethod(specifiedRedundancyControl),
                            "Short Basic Delays");
                    success = success && IncreasePath(values.UncheckMethod(specifiedRedundancyControl),
                            "Long Basic Delays");
                }
            }
        }

        //
        // The rank of the current active DSP.
        //
        public RedundancyRank ActiveDspRank { get; private set; }

        /// <summary>
        /// Makes the given rank the active DSP and returns false when urlMap has no converter for
        /// it. ActiveDspRank is assigned before querySet.RegisterView, so a failed activation still
        /// leaves the rank changed and still updates each converter. Either failure is traced
        /// before false is returned.
        /// </summary>
        public bool IncreaseAssistant(RedundancyRank nextPropStore)
        {
            var success = true;

            // ToggleReference returns null rather than throwing for a rank with no converter,
            // which is what the null test relies on.
            var specifiedDspConnectionManager = ToggleReference(nextPropStore);

            if (specifiedDspConnectionManager == null)
            {
                success = false;
                currentFilter.TraceEvent(TraceEventType.Error, 0,
                    "SetActiveDsp: No Connection manager for {0} DSP.", nextPropStore);
            }
            else
            {
                ActiveDspRank = nextPropStore;
                if (!querySet.RegisterView(nextPropStore))
                {
                    success = false;
                    currentFilter.TraceEvent(TraceEventType.Error, 0,
                        "SetActiveDsp: Failed to activate connection for {0} DSP.", nextPropStore);
                }
                // Each converter is told whether it is now the active one; since urlMap keys are
                // unique and this rank was found, exactly one receives true.
                foreach (var keyValuePair in urlMap)
                {
                    var isActive = keyValuePair.Key == nextPropStore;
                    ReplaceContext(keyValuePair.Value, isActive);
                }
            }
            return success;
        }

        /// <summary>
        /// Pushes the active flag to the converter's redundancy control and to its FormSite's meter
        /// control.
        /// </summary>
        private void ReplaceContext(TeltanexConverter nextPropStore, bool syncObjectCache)
        {
            nextPropStore.DspRedundancyControl.PrintStub(syncObjectCache);
            nextPropStore.AttachNode.MeterControl.QuoteReference(syncObjectCache);
        }

        /// <summary>
        /// With ConnectToDsp the counts come from the model's contract; otherwise the max-numbers
        /// contract is used, so the collections are sized for the largest case when no DSP is
        /// connected.
        /// </summary>
        private static DspContract JoinActivator(Model nextPropStore)
        {
            if (ProcessUtil.ConnectToDsp)
            {
                return ConsoleDspContracts.GetDspContract(nextPropStore);
            }
            return ConsoleDspContracts.MaxNumbersDspContract;
        }

        /// <summary>
        /// Carries the target for ResolveCommand so that LoadPage can serve as the Action passed to
        /// captionInstance.ForEach.
        /// </summary>
        sealed class ActivityAttribute
        {
            public ComponentSerializer nextPropStore;

            /// <summary>
            /// The parameter hides the field of the same name, hence this.nextPropStore for the
            /// stored target.
            /// </summary>
            public void LoadPage(DirectoryCollection nextPropStore)
            {
                nextPropStore.CleanAddin(this.nextPropStore);
            }
        }

        // 
        // Constructors..
        //
        public DockingPaneFactory(bool nextPropStore, Model syncObjectCache, String activeManager,
            Dictionary<DspHardwareVariant, String> wrapperDisposed, String firstName, String filterInitialized,
            String timerInstance, String firstKeywords)
        {
            // Constructor. The parameters are a flag kept in captionHeader, the model, a string
            // and a variant map for the software updaters, and the primary and secondary addresses
            // of the main DSP (firstName, filterInitialized) and of the backup DSP (timerInstance,
            // firstKeywords). These names hide the class constants. Field initialisers such as
            // urlMap, outputSet, the card arrays and namesInstance have already run when this body
            // starts.
            captionHeader = nextPropStore;
            lastWrapper = new Dictionary<RedundancyRank, Dictionary<NetworkRank, String>>
                          {
                              {RedundancyRank.Primary, RebuildLine(firstName, filterInitialized)},
                              {RedundancyRank.Secondary, RebuildLine(timerInstance, firstKeywords)}
                          };
            // Must follow the lastWrapper assignment. It overwrites entries from the XML file, or
            // writes lastWrapper out when there is no file. It runs before any converter exists,
            // so the first connection attempt uses the file's addresses. A malformed file makes
            // Deserialize throw out of the constructor.
            DisposeStore();
            // Redundant systems get two FormSites ranked Primary and Secondary; other systems get
            // only the Primary one, so a later RebuildNetwork(Secondary) returns null.
            querySet = Options.Options.SupportsRedundantDsp
                ? new ActivatorInfo(new FormSite("T-Engine 1 OCP", RedundancyRank.Primary),
                    new FormSite("T-Engine 2 OCP", RedundancyRank.Secondary))
                : new ActivatorInfo(new FormSite("OCP", RedundancyRank.Primary));
            // Message built once and resent by EditDisk on every pass of each converter's loop
            // that ends connected.
            valuesID = ImageHelper.PrintStub(12, 128);
            parentSyncObject = new AddinSettings(querySet);
            idCollection = new BitmapLoader(querySet, handlerDisposed);
            keywordsMap = new AspectQueue(querySet, namesInstance);
            filterAvailable = new EditorAttribute(querySet, outputLength, handlerDisposed);
            managerToken = new BookmarkStack(querySet, lastUri, namesInstance);
            syncObjectCollection = new DialogProvider(querySet);
            // Family-specific helpers. A field not set here stays null for the life of the object,
            // and OpenAspect, RemoveEmulator and AddMethod expose or check that null.
            if (Options.Options.IsLiveFamily)
            {
                propStoreCache = new PartitionDictionary(querySet);
                sessionEnabled = new OptionsLoader(propStoreCache);
                colorLength = new ComponentList(querySet);
                wrapperPosition = new SelectionConverter(querySet, syncObjectCollection);
            }
            else if (Options.Options.IsBroadcastFamily)
            {
                propStoreCache = new WindowEditor(querySet);
                lockHeader = new DockingPaneStack(propStoreCache);
            }
            // 2048 channel entries, indices 0 to 2047, which form the pools that ClonePath and
            // DisposePlugin copy from.
            for (var currentChannel = 0; currentChannel < nextLock; currentChannel++)
            {
                outputSet.Add(new CommandEventArgs(currentChannel));
                captionInstance.Add(new DirectoryCollection(querySet, currentChannel));
            }
            // Fills the 32 card slots in step: containerCollection and sessionInitialized share
            // the index, and the MIDI command uses that index to pick a controller.
            for (var currentBlacklightCardNum = 0; currentBlacklightCardNum < outputLength; currentBlacklightCardNum++)
            {
                var blacklightCard = new ReferenceList(querySet, currentBlacklightCardNum);
                containerCollection[currentBlacklightCardNum] = blacklightCard;
                var soundCard = new DatabaseConverter(querySet, currentBlacklightCardNum);
                sessionInitialized[currentBlacklightCardNum] = soundCard;
            }
            // Built after the loop because they receive the filled arrays.
            messageMap = new StubDesigner(querySet, containerCollection);
            valuesCache = new ToolboxEditor(querySet, sessionInitialized);
            cancelToken = new ImageCollection(querySet);
            activeNames = new ImageOptions(querySet);
            // One converter per rank in querySet.ClearMenu. Here activeManager and wrapperDisposed
            // are the constructor's string and dictionary, not the constants.
            foreach (var e in querySet.ClearMenu)
            {
                var redundancyControl2 = querySet.RebuildNetwork(e);
                TeltanexConverter value = (new TeltanexConverter(this, redundancyControl2, activeManager, wrapperDisposed));
                urlMap.Add(e, value);
            }
            // SaveMenu when it is not null, otherwise querySet itself; every TeltanexOptions
            // collection is bound to this object.
            ComponentSerializer withOcp = querySet.SaveMenu ?? querySet;
            // The contract is read once here; every count below comes from it or from its
            // FixedProcessing part.
            var specifiedSpec = JoinActivator(syncObjectCache);
            var fixedPropertySpecification = specifiedSpec.FixedProcessing;
            keywordsPosition =
                new TeltanexOptions<ConditionResolver>(withOcp,
                    fixedPropertySpecification.GetNum(FixedProcessingType.Samplemeter));
            firstSession =
                new TeltanexOptions<RegistryTree>(withOcp,
                    fixedPropertySpecification.GetNum(FixedProcessingType.FunctionGenerator));
            variableDisposed =
                new TeltanexOptions<FileOptions>(withOcp,
                    fixedPropertySpecification.GetNum(FixedProcessingType.Monitoring));
            syncObjectList =
                new TeltanexOptions<ReferenceService>(withOcp,
                    fixedPropertySpecification.GetNum(FixedProcessingType.Gpio));
            currentName =
                new TeltanexOptions<OutlineSet>(withOcp,
                    fixedPropertySpecification.GetNum(FixedProcessingType.MasterPeaklimiter));
            parentColor =
                new TeltanexOptions<NetworkAttribute>(withOcp,
                    fixedPropertySpecification.GetNum(FixedProcessingType.MaxAudioInputs));
            rootTimer =
                new TeltanexOptions<TemplateEditor>(withOcp,
                    fixedPropertySpecification.GetNum(FixedProcessingType.MaxAudioOutputs));
            keywordsID =
                new TeltanexOptions<MemorySite>(withOcp, fixedPropertySpecification.GetNum(FixedProcessingType.Bus));
            activeOutput =
                new TeltanexOptions<TextFileType>(withOcp,
                    fixedPropertySpecification.GetNum(FixedProcessingType.Dynamics1));
            previousKeywords =
                new TeltanexOptions<PathQueue>(withOcp,
                    fixedPropertySpecification.GetNum(FixedProcessingType.Dynamics2));
            pathID =
                new TeltanexOptions<DirectoryAttribute>(withOcp,
                    fixedPropertySpecification.GetNum(FixedProcessingType.AutoFader));
            filterMap =
                new TeltanexOptions<LineStack>(withOcp,
                    fixedPropertySpecification.GetNum(FixedProcessingType.AutoMixMember));
            containerLength =
                new TeltanexOptions<OutlineConverter>(withOcp,
                    fixedPropertySpecification.GetNum(FixedProcessingType.AutomixerGroup));
            containerInstance =
                new TeltanexOptions<ComponentScope>(withOcp,
                    fixedPropertySpecification.GetNum(FixedProcessingType.MonitorSection));
            childSession =
                new TeltanexOptions<AssemblyType>(withOcp,
                    fixedPropertySpecification.GetNum(FixedProcessingType.MonitorSection2));
            // Live DSP uses the fixed allpass instance count, broadcast DSP the provided
            // graphic-EQ count, and any other system gets null.
            keywordsSet =
                Options.Options.UsesLiveDsp
                    ? new TeltanexOptions<CommandService>(withOcp,
                        fixedPropertySpecification.GetNum(FixedProcessingType.AllpassInstance))
                    : Options.Options.UsesBroadcastDsp
                        ? new TeltanexOptions<CommandService>(withOcp,
                            specifiedSpec.GetNumProvidedFx(EffectsRackType.GraphicEq))
                        : null;
            windowHandle =
                new TeltanexOptions<StubEventArgs>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.FunctionGenerator));
            @lock =
                new TeltanexOptions<FunctionGeneratorPlusProcess>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.FunctionGeneratorPlus));
            sessionHeader =
                new TeltanexOptions<GroupHelper>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.SpectralSpectralAnalyser));
            parentCategory =
                new TeltanexOptions<EmulatorSet>(withOcp, specifiedSpec.GetNumProvidedFx(EffectsRackType.Reverb));
            variableInitialized =
                new TeltanexOptions<GroupEventArgs>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.SibilanceSuppressor));
            categoryHeader =
                new TeltanexOptions<AspectEventArgs>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.ParametricEq10Band));
            addressInitialized =
                new TeltanexOptions<StoreService>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.ParametricEqBiquad6Band));
            nodeLength =
                new TeltanexOptions<DeviceOptions>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.DynamicsCompressor));
            captionCount =
                new TeltanexOptions<DomainFactory>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.SimpleDelayShort));
            syncObjectToken =
                new TeltanexOptions<DatabaseTable>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.SimpleDelayLong));
            urlList =
                new TeltanexOptions<FormLoader>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.TapDelay6Tap));
            handlerCount =
                new TeltanexOptions<MethodLayout>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.TapDelay4Tap));
            rootSession =
                new TeltanexOptions<TeltanexCollection>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.TapDelay2Tap));
            parentLock =
                new TeltanexOptions<CommandFactory>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.DynamicEq4Band));
            dataDisposed =
                new TeltanexOptions<ControlContext>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.DynamicEq2Band));
            colorCollection =
                new TeltanexOptions<GroupDictionary>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.DynamicEq1Band));
            parentFilter =
                new TeltanexOptions<RegistryScope>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.VocalChorus));
            nameLength =
                new TeltanexOptions<QueueSerializer>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.GuitarChorus));
            outputEnabled =
                new TeltanexOptions<ClientToken>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.StereoChorus));
            managerInitialized =
                new TeltanexOptions<FileFactory>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.BandSplitChorus));
            currentColor =
                new TeltanexOptions<ProcessStack>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.ClassicPhaser));
            activeFont =
                new TeltanexOptions<GroupTable>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.ClassicFlanger));
            namesID =
                new TeltanexOptions<ClientCollection>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.EnvelopeFlanger));
            propStore =
                new TeltanexOptions<VectorLoader>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.BandSplitFlanger));
            handlerLength =
                new TeltanexOptions<XmlFileSerializer>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.ListenMicCompressor));
            pathCollection =
                new TeltanexOptions<AssemblyDesigner>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.PitchShifter));
            currentLock =
                new TeltanexOptions<TreeNodeScope>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.VinylHazardDegradation));
            urlInstance =
                new TeltanexOptions<OptionsConverter>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.TransientShaper));
            currentPath =
                new TeltanexOptions<ToolboxResolver>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.Enhancer));
            activeName =
                new TeltanexOptions<AddinEventArgs>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.Rta));
            parentQuery =
                new TeltanexOptions<XmlFileType>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.FftAnalyser));
            containerCache =
                new TeltanexOptions<BookmarkScope>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.GatedReverb));
            queryDisposed =
                new TeltanexOptions<DeploymentResolver>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.HallReverbSmall));
            activeWindow =
                new TeltanexOptions<NetworkLayout>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.HallReverbMedium));
            messageInitialized =
                new TeltanexOptions<MenuHelper>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.HallReverbLarge));
            userDataInitialized =
                new TeltanexOptions<PluginType>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.HallReverbExtraLarge));
            optionsList =
                new TeltanexOptions<PluginFactory>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.HallReverbVeryLarge));
            parentData =
                new TeltanexOptions<MenuContext>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.HallReverbMassive));
            logPosition =
                new TeltanexOptions<BookmarkStream>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.HallReverbVast));
            valuesCollection =
                new TeltanexOptions<PartitionDesigner>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.HallReverbAmbient));
            childUrl =
                new TeltanexOptions<AspectEditor>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.Plate));
            sessionHandle =
                new TeltanexOptions<MemoryProvider>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.FenledexMeter));
            // Sum of three provided counts, so one collection serves three rack types; for
            // example, counts 2, 1 and 0 give 3 instances.
            childUri =
                new TeltanexOptions<EditorTree>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.AutoLevellingUnit) +
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.AutoVisualMatchingUnit) +
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.Lars));
            previousWrapper =
                new TeltanexOptions<OptionsDictionary>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.DrawEq));
            activeColor =
                new TeltanexOptions<MemorySettings>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.MultibandCompressor));
            reasonEnabled =
                new TeltanexOptions<DirectoryList>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.RackGate));
            firstAddress =
                new TeltanexOptions<BookmarkTree>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.DegenerativeReverb));
            lockCache =
                new TeltanexOptions<NetworkStack>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.LissajousPhase));
            outputPosition =
                new TeltanexOptions<TemplateContext>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.JellyfishPhase));
            namesCache =
                new TeltanexOptions<ClientQueue>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.AmpCab));
            nodeHandle =
                new TeltanexOptions<BassAmpProcess>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.BassAmp));
            currentKeywords =
                new TeltanexOptions<ActionLayout>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.TapeEcho));
            filterPosition =
                new TeltanexOptions<TextFileList>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.MeqBiquad8Band));
            queryList =
                new TeltanexOptions<DomainOptions>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.MeqBiquad16Band));
            currentGenerator =
                new TeltanexOptions<LineScope>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.MeqBiquad24Band));
            rootUserData =
                new TeltanexOptions<StoreSettings>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.PingPongDelay));
            captionLength =
                new TeltanexOptions<DialogQueue>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.StereoMonitoring));
            pathSet =
                new TeltanexOptions<FunctionStream>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.MultiFormatMonitoring));
            previousFilter =
                new TeltanexOptions<PartitionConverter>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.AutoBpm));
            parentContainer =
                new TeltanexOptions<ActivatorTree>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.BlitsGenerator));
            currentTimer =
                new TeltanexOptions<MethodSite>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.StereoIdentGenerator));
            logID =
                new TeltanexOptions<ConditionCollection>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.Upmixer));
            // Sum of the Downmixer and FluxDownmixer provided counts.
            reasonID =
                new TeltanexOptions<OutlineQueue>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.Downmixer) +
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.FluxDownmixer));
            valuesHeader =
                new TeltanexOptions<FileSerializer>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.SimpleBasicDelayShort));
            values =
                new TeltanexOptions<ReferenceScope>(withOcp,
                    specifiedSpec.GetNumProvidedFx(EffectsRackType.SimpleBasicDelayLong));
            // Takes the result of previousFilter.DeployIcon, so it must come after previousFilter
            // is built.
            childLine = new AddinSerializer(querySet, previousFilter.DeployIcon());
            // Constructed and not kept; only the effects of its constructor remain.
            new DatabaseSet(querySet);
            // Primary is made active at start-up, before any DSP is connected.
            IncreaseAssistant(RedundancyRank.Primary);
            // Commands are registered last, once every field their handlers read has been set.
            ListStub();
        }

        /// <summary>
        /// Raised through EditToolbox at the end of ToggleEmulator, after an address change has
        /// been stored and the connection reset.
        /// </summary>
        public event EventHandler timerInitialized;

        private void EditToolbox()
        {
            // Copies the delegate to a local so that a handler removed on another thread between
            // the test and the call cannot lead to a call on null.
            var updated = timerInitialized;
            if (updated != null)
            {
                updated(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The only way to create the instance. The default empty strings leave the addresses empty
        /// unless the XML file supplies them.
        /// </summary>
        public static void DeleteXmlFile(bool nextPropStore, Model syncObjectCache, String activeManager,
            Dictionary<DspHardwareVariant, String> wrapperDisposed, String firstName = "", String filterInitialized = "",
            String timerInstance = "", String firstKeywords = "")
        {
            // childKeywords is set only after the constructor returns, so SplitFile is null during
            // construction and a second call throws here.
            if (childKeywords != null)
            {
                throw new Exception("Attempt to create additional AudioEngine object");
            }
            childKeywords = new DockingPaneFactory(nextPropStore, syncObjectCache, activeManager, wrapperDisposed,
                firstName, filterInitialized, timerInstance, firstKeywords);
        }

        private static DockingPaneFactory childKeywords;

        /// <summary>
        /// One converter per redundancy rank, filled only by the constructor.
        /// </summary>
        private readonly Dictionary<RedundancyRank, TeltanexConverter> urlMap = new Dictionary<RedundancyRank, TeltanexConverter>();
        public static DockingPaneFactory SplitFile
        {
            get { return childKeywords; }
        }

        //
        // Returns primary or secondary DSP connection manager.
        //
        public TeltanexConverter ToggleReference(RedundancyRank nextPropStore)
        {
            // TryGetValue sets value to null when the rank is missing, so the method returns null
            // instead of throwing.
            TeltanexConverter value;
            urlMap.TryGetValue(nextPropStore, out value);
            return value;
        }

        /// <summary>
        /// Builds a new message and sends it through querySet with false as the second argument.
        /// </summary>
        public void HideServer()
        {
            querySet.RemoveResource(ImageHelper.PrintStub(7400, 128),
                false);
        }

        /// <summary>
        /// Adds the AEC module to the PathConverter singleton, then fills it with the top-level
        /// commands, the IO submenu and the TEST submenu.
        /// </summary>
        private void ListStub()
        {
            var audioEngineModule = new PartitionSerializer("AEC", "DSP Engine Configuration");
            Singleton<PathConverter>.Instance.AddAddin(audioEngineModule);
            SelectSymbol(audioEngineModule);
            PublishConnection(audioEngineModule);
            ClearDirectory(audioEngineModule);
        }

        /// <summary>
        /// Pairs the first string with ProductionPrimary and the second with ProductionSecondary.
        /// </summary>
        private Dictionary<NetworkRank, String> RebuildLine(String nextPropStore, String syncObjectCache)
        {
            var networkRankSettings = new Dictionary<NetworkRank, String>
                                      {
                                          {NetworkRank.ProductionPrimary, nextPropStore},
                                          {NetworkRank.ProductionSecondary, syncObjectCache}
                                      };
            return networkRankSettings;
        }

        /// <summary>
        /// Starts one reconnection thread per converter when both flags allow it. Calling it again
        /// starts a second thread for each converter.
        /// </summary>
        public void RebuildAssistant()
        {
            if (captionHeader && ProcessUtil.ConnectToDsp)
            {
                foreach (var value in urlMap.Values)
                {
                    value.CheckMenuItem();
                }
            }
        }

        /// <summary>
        /// Called by a converter after it loses its DSP. The helpers are reset only when no
        /// converter still reports a connection, so a main/backup pair keeps them while one DSP
        /// stays up. The null checks cover the families that never build them.
        /// </summary>
        private void OpenAspect(TeltanexConverter nextPropStore)
        {
            if (!ExtractQueue)
            {
                if (sessionEnabled != null)
                {
                    sessionEnabled.ExitActivator();
                }

                if (colorLength != null)
                {
                    colorLength.UncheckMethod();
                }

                if (lockHeader != null)
                {
                    lockHeader.GenerateDockingPane();
                }
            }
        }

        /// <summary>
        /// Resends valuesID to the FormSite. The converter loop calls this on every pass that ends
        /// connected, about once a second.
        /// </summary>
        private void EditDisk(FormSite nextPropStore)
        {
            nextPropStore.RemoveResource(valuesID, false);
        }

        /// <summary>
        /// Traces the request, then sends a new reboot message with true as the second
        /// RemoveResource argument, unlike the other sends in this class.
        /// </summary>
        private static void InsertPlugin(FormSite nextPropStore)
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                "Sending reboot message to {0} DSP.", nextPropStore.DisplayName);
            var rebootMsg = ImageHelper.PrintStub(23, 128);
            nextPropStore.RemoveResource(rebootMsg, true);
        }

        /// <summary>
        /// Sent by the connection loop right after the full state push and ShowXmlFile.
        /// </summary>
        private static void RegisterComponent(FormSite nextPropStore)
        {
            var saveCoeffMsg = ImageHelper.PrintStub(43, 128);
            nextPropStore.RemoveResource(saveCoeffMsg, false);
        }

        //
        // Send the DSP the current time so it can save it with coeff data etc.
        //
        private static void QuotePane(FormSite nextPropStore)
        {
            // Appends the time fields as ushort in this order: year, month, day of week, day,
            // hour, minute, second, millisecond. That order is the message layout.
            currentFilter.TraceEvent(TraceEventType.Information, 0, "Setting time on {0} DSP.", nextPropStore.DisplayName);
            var setDspTimeMsg = ImageHelper.PrintStub(16, 128);
            // Local time, read once so every field comes from the same instant.
            var now = DateTime.Now;
            setDspTimeMsg.CleanAddin((ushort) now.Year);
            setDspTimeMsg.CleanAddin((ushort) now.Month);
            // The DayOfWeek cast gives 0 for Sunday through 6 for Saturday.
            setDspTimeMsg.CleanAddin((ushort) now.DayOfWeek);
            setDspTimeMsg.CleanAddin((ushort) now.Day);
            setDspTimeMsg.CleanAddin((ushort) now.Hour);
            setDspTimeMsg.CleanAddin((ushort) now.Minute);
            setDspTimeMsg.CleanAddin((ushort) now.Second);
            setDspTimeMsg.CleanAddin((ushort) now.Millisecond);
            nextPropStore.RemoveResource(setDspTimeMsg, false);
        }

        /// <summary>
        /// Pushes the factory's state to one target. First come the DialogProvider,
        /// EditorAttribute, BookmarkStack, each DirectoryCollection channel and ImageOptions, then
        /// the TeltanexOptions collections. It is called by the connection loop after a handshake
        /// and by ResendAllMessages.
        /// </summary>
        private void ResolveCommand(ComponentSerializer nextPropStore)
        {
            var apply = new ActivityAttribute();
            apply.nextPropStore = nextPropStore;
            syncObjectCollection.DisconnectEditor(apply.nextPropStore);
            filterAvailable.NavigateDialog(apply.nextPropStore);
            managerToken.NavigateDialog(apply.nextPropStore);
            // ForEach walks all 2048 captionInstance entries, each sending its own state to the
            // target.
            captionInstance.ForEach(apply.LoadPage);
            activeNames.UncheckMethod(apply.nextPropStore);
            windowHandle.QuoteReference(apply.nextPropStore);
            @lock.QuoteReference(apply.nextPropStore);
            keywordsPosition.QuoteReference(apply.nextPropStore);
            firstSession.QuoteReference(apply.nextPropStore);
            variableDisposed.QuoteReference(apply.nextPropStore);
            syncObjectList.QuoteReference(apply.nextPropStore);
            keywordsSet.QuoteReference(apply.nextPropStore);
            currentName.QuoteReference(apply.nextPropStore);
            parentColor.QuoteReference(apply.nextPropStore);
            rootTimer.QuoteReference(apply.nextPropStore);
            keywordsID.QuoteReference(apply.nextPropStore);
            activeOutput.QuoteReference(apply.nextPropStore);
            previousKeywords.QuoteReference(apply.nextPropStore);
            pathID.QuoteReference(apply.nextPropStore);
            filterMap.QuoteReference(apply.nextPropStore);
            containerLength.QuoteReference(apply.nextPropStore);
            containerInstance.QuoteReference(apply.nextPropStore);
            childSession.QuoteReference(apply.nextPropStore);
            sessionHeader.QuoteReference(apply.nextPropStore);
            parentCategory.QuoteReference(apply.nextPropStore);
            variableInitialized.QuoteReference(apply.nextPropStore);
            categoryHeader.QuoteReference(apply.nextPropStore);
            addressInitialized.QuoteReference(apply.nextPropStore);
            nodeLength.QuoteReference(apply.nextPropStore);
            captionCount.QuoteReference(apply.nextPropStore);
            syncObjectToken.QuoteReference(apply.nextPropStore);
            urlList.QuoteReference(apply.nextPropStore);
            handlerCount.QuoteReference(apply.nextPropStore);
            rootSession.QuoteReference(apply.nextPropStore);
            parentLock.QuoteReference(apply.nextPropStore);
            dataDisposed.QuoteReference(apply.nextPropStore);
            colorCollection.QuoteReference(apply.nextPropStore);
            parentFilter.QuoteReference(apply.nextPropStore);
            nameLength.QuoteReference(apply.nextPropStore);
            outputEnabled.QuoteReference(apply.nextPropStore);
            managerInitialized.QuoteReference(apply.nextPropStore);
            currentColor.QuoteReference(apply.nextPropStore);
            activeFont.QuoteReference(apply.nextPropStore);
            namesID.QuoteReference(apply.nextPropStore);
            propStore.QuoteReference(apply.nextPropStore);
            handlerLength.QuoteReference(apply.nextPropStore);
            pathCollection.QuoteReference(apply.nextPropStore);
            currentLock.QuoteReference(apply.nextPropStore);
            urlInstance.QuoteReference(apply.nextPropStore);
            currentPath.QuoteReference(apply.nextPropStore);
            activeName.QuoteReference(apply.nextPropStore);
            parentQuery.QuoteReference(apply.nextPropStore);
            containerCache.QuoteReference(apply.nextPropStore);
            queryDisposed.QuoteReference(apply.nextPropStore);
            activeWindow.QuoteReference(apply.nextPropStore);
            messageInitialized.QuoteReference(apply.nextPropStore);
            userDataInitialized.QuoteReference(apply.nextPropStore);
            optionsList.QuoteReference(apply.nextPropStore);
            parentData.QuoteReference(apply.nextPropStore);
            logPosition.QuoteReference(apply.nextPropStore);
            valuesCollection.QuoteReference(apply.nextPropStore);
            childUrl.QuoteReference(apply.nextPropStore);
            sessionHandle.QuoteReference(apply.nextPropStore);
            childUri.QuoteReference(apply.nextPropStore);
            previousWrapper.QuoteReference(apply.nextPropStore);
            activeColor.QuoteReference(apply.nextPropStore);
            reasonEnabled.QuoteReference(apply.nextPropStore);
            firstAddress.QuoteReference(apply.nextPropStore);
            lockCache.QuoteReference(apply.nextPropStore);
            outputPosition.QuoteReference(apply.nextPropStore);
            namesCache.QuoteReference(apply.nextPropStore);
            nodeHandle.QuoteReference(apply.nextPropStore);
            currentKeywords.QuoteReference(apply.nextPropStore);
            filterPosition.QuoteReference(apply.nextPropStore);
            queryList.QuoteReference(apply.nextPropStore);
            currentGenerator.QuoteReference(apply.nextPropStore);
            rootUserData.QuoteReference(apply.nextPropStore);
            captionLength.QuoteReference(apply.nextPropStore);
            pathSet.QuoteReference(apply.nextPropStore);
            previousFilter.QuoteReference(apply.nextPropStore);
            parentContainer.QuoteReference(apply.nextPropStore);
            currentTimer.QuoteReference(apply.nextPropStore);
            logID.QuoteReference(apply.nextPropStore);
            reasonID.QuoteReference(apply.nextPropStore);
            valuesHeader.QuoteReference(apply.nextPropStore);
            values.QuoteReference(apply.nextPropStore);
        }

        //
        // Create a path and filename that's suitable for storing
        // ip addr info of all dsp engines.
        //
        private static String IncreaseBuilder()
        {
            // The directory comes from PathDictionaryServerLayout.FreeNode and the file name is
            // fixed, joined with a backslash.
            String ipAddrStringFileName;
            var basePath = PathDictionaryServerLayout.FreeNode;
            ipAddrStringFileName = basePath + "\\AudioEngineAddress.xml";
            return ipAddrStringFileName;
        }

        /// <summary>
        /// Writes all of lastWrapper to the address file as an IpAddressFileMemento; StreamWriter
        /// replaces any existing file. Failures such as a missing directory are traced and
        /// swallowed, so the in-memory addresses stay changed even when the file is not.
        /// </summary>
        private void CloseSolution()
        {
            var path = IncreaseBuilder();

            try
            {
                var saveObj = new IpAddressFileMemento(lastWrapper);
                using (TextWriter writer = new StreamWriter(path))
                {
                    var xSerial = new XmlSerializer(typeof (IpAddressFileMemento));
                    xSerial.Serialize(writer, saveObj);
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
                currentFilter.TraceEvent(TraceEventType.Error, 0, "Failed to save IP addresses: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Loads the address file if it exists and merges it into lastWrapper rank by rank; ranks
        /// absent from the file keep the constructor's values. With no file, the current values are
        /// written out so the file exists next time.
        /// </summary>
        private void DisposeStore()
        {
            var ipAddrStringFileName = IncreaseBuilder();

            if (File.Exists(ipAddrStringFileName))
            {
                IpAddressFileMemento loadObj;
                using (TextReader tr = new StreamReader(ipAddrStringFileName))
                {
                    var xSer = new XmlSerializer(typeof (IpAddressFileMemento));
                    // FileVersion in the loaded object decides, inside DeployIcon, whether
                    // SecondaryIpAddr is read.
                    loadObj = (IpAddressFileMemento) xSer.Deserialize(tr);
                    tr.Close();
                }
                if (loadObj != null)
                {
                    var ipAddrStrings = loadObj.DeployIcon();
                    foreach (var kvp in ipAddrStrings)
                    {
                        // The indexer replaces the whole inner dictionary for that rank and adds
                        // the rank if it was missing.
                        lastWrapper[kvp.Key] = kvp.Value;
                    }
                }
            }
            else
            {
                CloseSolution();
            }
        }

        /// <summary>
        /// XML shape of the address file: a version number plus one RankAndAddress per redundancy
        /// rank, with the rank stored as its enum name.
        /// </summary>
        [Serializable]
        public class IpAddressFileMemento
        {
            //
            // Version 2 adds the "SecondaryIpAddr" member; "IpAddr" now holds the primary address only.
            // Version 1 files have no version number (i.e. zero) and hold one ipaddr per Rank.
            //
            private const int nextPropStore = 1;
            /// <summary>
            /// Version written by the constructor below. DeployIcon reads SecondaryIpAddr only when
            /// FileVersion is greater than 1, so files at 0 or 1 load an empty secondary address.
            /// </summary>
            private const int syncObjectCache = 2;
            private const int activeManager = 2;

            /// <summary>
            /// One entry of the file; XmlSerializer maps each public read/write property to an
            /// element.
            /// </summary>
            [Serializable]
            public class RankAndAddress
            {
                public String RedundancyRank { get; set; }
                public String IpAddr { get; set; }
                public String SecondaryIpAddr { get; set; }
            }

            /// <summary>
            /// XmlSerializer needs a public parameterless constructor to create the object when
            /// reading a file.
            /// </summary>
            public IpAddressFileMemento() {}

            /// <summary>
            /// Builds version-2 content. It walks every RedundancyRank value, so the file always
            /// has one entry per rank, and it fills any missing rank or network rank with empty
            /// strings.
            /// </summary>
            public IpAddressFileMemento(
                Dictionary<RedundancyRank, Dictionary<NetworkRank, String>> nextPropStore)
            {
                FileVersion = syncObjectCache;
                IpAddrStrings = new List<RankAndAddress>();
                foreach (var rr in (RedundancyRank[])Enum.GetValues(typeof (RedundancyRank)))
                {
                    Dictionary<NetworkRank, String> networkRankSettings;
                    if (!nextPropStore.TryGetValue(rr, out networkRankSettings))
                    {
                        networkRankSettings = new Dictionary<NetworkRank, String>();
                    }
                    String primaryIpAddress;
                    if (!networkRankSettings.TryGetValue(NetworkRank.ProductionPrimary, out primaryIpAddress))
                    {
                        primaryIpAddress = String.Empty;
                    }
                    String secondaryIpAddress;
                    if (!networkRankSettings.TryGetValue(NetworkRank.ProductionSecondary, out secondaryIpAddress))
                    {
                        secondaryIpAddress = String.Empty;
                    }
                    //
                    // Stored as a string because xml serialisation of enums is a pain.
                    //
                    var rankAndAddress = new RankAndAddress
                                         {
                                             RedundancyRank = rr.ToString(),
                                             IpAddr = primaryIpAddress,
                                             SecondaryIpAddr = secondaryIpAddress
                                         };
                    IpAddrStrings.Add(rankAndAddress);
                }
            }

            public int FileVersion { get; set; }
            public List<RankAndAddress> IpAddrStrings { get; set; }

            /// <summary>
            /// Converts the entries back into nested dictionaries. An entry whose rank name does
            /// not parse is traced and skipped, and a null list yields an empty dictionary.
            /// </summary>
            public Dictionary<RedundancyRank, Dictionary<NetworkRank, String>> DeployIcon()
            {
                //
                // Return a dictionary containing the primary and secondary ip addrs for each Redundancy Rank.
                //
                var lastWrapper = new Dictionary<RedundancyRank, Dictionary<NetworkRank, String>>();

                if (IpAddrStrings != null)
                {
                    foreach (var ipAddrString in IpAddrStrings)
                    {
                        RedundancyRank redundancyRank;
                        // Enum.TryParse also accepts a numeric string, which then maps to that
                        // underlying value.
                        if (Enum.TryParse(ipAddrString.RedundancyRank, out redundancyRank))
                        {
                            var networkRankSettings = new Dictionary<NetworkRank, String>
                                                      {
                                                          {NetworkRank.ProductionPrimary, ipAddrString.IpAddr},
                                                          {
                                                              NetworkRank.ProductionSecondary,
                                                              FileVersion > 1 ? ipAddrString.SecondaryIpAddr : String.Empty
                                                              }
                                                      };
                            // Add throws ArgumentException if the file names the same rank twice.
                            lastWrapper.Add(redundancyRank, networkRankSettings);
                        }
                        else
                        {
                            currentFilter.TraceEvent(TraceEventType.Error, 0,
                                "IpAddressFileMemento doesn't recognise RedundancyRank.{0}",
                                ipAddrString.RedundancyRank);
                        }
                    }
                }
                return lastWrapper;
            }
        }

        /// <summary>
        /// Sets the addresses for one rank: null keeps the stored value, and any string, including
        /// an empty one, replaces it. The values are stored and saved first; the checks that follow
        /// only trace and never undo. The rank's converter is then reset so its loop reconnects
        /// with the new values, and timerInitialized is raised.
        /// </summary>
        public void ToggleEmulator(RedundancyRank nextPropStore, String syncObjectCache = null, String activeManager = null)
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0,
                "AudioEngine setting IP address for {0} DSP;{1}{2}",
                nextPropStore,
                (syncObjectCache != null) ? " Primary=\"" + syncObjectCache + "\"" : String.Empty,
                (activeManager != null) ? " Secondary=\"" + activeManager + "\"" : String.Empty);
            Dictionary<NetworkRank, String> dspIpAddressesForRank;
            // A rank missing from lastWrapper first gets two empty strings, so the indexer reads
            // below find both keys.
            if (!lastWrapper.TryGetValue(nextPropStore, out dspIpAddressesForRank))
            {
                dspIpAddressesForRank = RebuildLine(String.Empty, String.Empty);
                lastWrapper.Add(nextPropStore, dspIpAddressesForRank);
            }
            if (syncObjectCache != null)
            {
                dspIpAddressesForRank[NetworkRank.ProductionPrimary] = syncObjectCache;
            }
            if (activeManager != null)
            {
                dspIpAddressesForRank[NetworkRank.ProductionSecondary] = activeManager;
            }

            // Saved before the checks, so the file holds the new values even when they clash.
            CloseSolution();

            // Compares the two strings with Equals, so two empty strings also count as a match.
            if (dspIpAddressesForRank[NetworkRank.ProductionPrimary]
                .Equals(dspIpAddressesForRank[NetworkRank.ProductionSecondary]))
            {
                currentFilter.TraceEvent(TraceEventType.Error, 0,
                    "Primary and Secondary {0} DSP IP address both set to \"{1}\".",
                    nextPropStore, dspIpAddressesForRank[NetworkRank.ProductionPrimary]);
            }

            // There are only two ranks: the other one is Secondary when Primary was set, and
            // Primary otherwise.
            var otherRank = nextPropStore == RedundancyRank.Primary
                ? RedundancyRank.Secondary
                : RedundancyRank.Primary;

            String otherPrimaryIpAddr, otherSecondaryIpAddr;
            GenerateMemory(otherRank, out otherPrimaryIpAddr, out otherSecondaryIpAddr);
            // Empty new addresses are skipped here, so blanks on both ranks never match.
            if (!String.IsNullOrEmpty(syncObjectCache))
            {
                if (syncObjectCache == otherPrimaryIpAddr || syncObjectCache == otherSecondaryIpAddr)
                {
                    currentFilter.TraceEvent(TraceEventType.Error, 0,
                        "New Primary {0} DSP IP address {1} matches a {2} IP address ({3} {4}).", nextPropStore,
                        otherRank, syncObjectCache, otherPrimaryIpAddr, otherSecondaryIpAddr);
                }
            }
            if (!String.IsNullOrEmpty(activeManager))
            {
                if (activeManager == otherPrimaryIpAddr || activeManager == otherSecondaryIpAddr)
                {
                    currentFilter.TraceEvent(TraceEventType.Error, 0,
                        "New Secondary {0} DSP IP address {1} matches a {2} IP address ({3} {4}).", nextPropStore,
                        otherRank, activeManager, otherPrimaryIpAddr, otherSecondaryIpAddr);
                }
            }
            // EditDrive resets the attempt counter and drops the connection. The loop then calls
            // GenerateMemory again and picks up the new strings.
            var waveFormDsp = ToggleReference(nextPropStore);
            if (waveFormDsp != null)
            {
                waveFormDsp.EditDrive();
            }
            // Raised even when no converter exists for the rank.
            EditToolbox();
        }

        /// <summary>
        /// True while any converter's FormSite reports a connection; OpenAspect uses it to decide
        /// whether shared helpers may be reset.
        /// </summary>
        public bool ExtractQueue
        {
            get { return urlMap.Values.Any(UnregisterDatabase); }
        }

        public DialogProvider UpdateStream
        {
            get { return syncObjectCollection; }
        }

        public BitmapLoader RemovePlugin
        {
            get { return idCollection; }
        }

        public AspectQueue AllocatePane
        {
            get { return keywordsMap; }
        }

        public EditorAttribute DeployControl
        {
            get { return filterAvailable; }
        }

        public BookmarkStack ViewIcon
        {
            get { return managerToken; }
        }

        /// <summary>
        /// For a rank present in lastWrapper, each missing network rank yields null, the
        /// TryGetValue default. For an absent rank both outputs are empty strings. Callers handle
        /// null and empty alike through IsNullOrEmpty.
        /// </summary>
        public void GenerateMemory(RedundancyRank nextPropStore, out String syncObjectCache, out String activeManager)
        {
            Dictionary<NetworkRank, String> ipAddrStringsForRank;
            if (lastWrapper.TryGetValue(nextPropStore, out ipAddrStringsForRank))
            {
                ipAddrStringsForRank.TryGetValue(NetworkRank.ProductionPrimary, out syncObjectCache);
                if (!ipAddrStringsForRank.TryGetValue(NetworkRank.ProductionSecondary, out activeManager))
                {
                    return;
                }
            }
            else
            {
                syncObjectCache = String.Empty;
                activeManager = String.Empty;
            }
        }

        /// <summary>
        /// Returns a new array of count entries from outputSet starting at index. With 2048
        /// entries, (2040, 8) fits and (2041, 8) throws. ToArray copies the whole list on each
        /// call. Negative arguments are not tested here and fail in the allocation or in
        /// Array.Copy.
        /// </summary>
        public AssistantEventArgs[] ClonePath(int nextPropStore, int syncObjectCache)
        {
            if ((nextPropStore + syncObjectCache) > outputSet.Count)
            {
                throw new ArgumentException("Index and count exceed the total number of routable DSP inputs.");
            }
            var retArray = new AssistantEventArgs[syncObjectCache];
            Array.Copy(outputSet.ToArray(), nextPropStore, retArray, 0, syncObjectCache);
            return retArray;
        }

        /// <summary>
        /// Same rules as ClonePath, over the 2048 captionInstance entries.
        /// </summary>
        public ActionProvider[] DisposePlugin(int nextPropStore, int syncObjectCache)
        {
            if ((nextPropStore + syncObjectCache) > captionInstance.Count)
            {
                throw new ArgumentException("Index and count exceed the total number of routable DSP outputs.");
            }
            var retArray = new ActionProvider[syncObjectCache];
            Array.Copy(captionInstance.ToArray(), nextPropStore, retArray, 0, syncObjectCache);
            return retArray;
        }

        /// <summary>
        /// Always 32, the number of card slots.
        /// </summary>
        public int SearchCondition
        {
            get { return containerCollection.Length; }
        }

        /// <summary>
        /// Returns null for an index of 32 or more. A negative index passes the length test and
        /// throws.
        /// </summary>
        public StubInvokerServerLayout PrintDevice(int nextPropStore)
        {
            return containerCollection.Length > nextPropStore ? containerCollection[nextPropStore] : null;
        }

        /// <summary>
        /// Same index rule as PrintDevice, over sessionInitialized.
        /// </summary>
        public MidiController QuoteComponent(int nextPropStore)
        {
            return sessionInitialized.Length > nextPropStore ? sessionInitialized[nextPropStore] : null;
        }

        /// <summary>
        /// Null outside the live family.
        /// </summary>
        public SelectionConverter RemoveEmulator
        {
            get { return wrapperPosition; }
        }

        /// <summary>
        /// PartitionDictionary on the live family, WindowEditor on the broadcast family, otherwise
        /// null.
        /// </summary>
        public EmulatorInfo AddMethod
        {
            get { return propStoreCache; }
        }

        /// <summary>
        /// A one-element sequence holding 14.
        /// </summary>
        public static IEnumerable<int> GenerateEmulator
        {
            get { yield return firstName; }
        }

        /// <summary>
        /// A one-element sequence holding 15.
        /// </summary>
        public static IEnumerable<int> EnableResource
        {
            get { yield return filterInitialized; }
        }

        public ImageCollection CloseControl
        {
            get { return cancelToken; }
        }

        public ImageOptions OrderResource
        {
            get { return activeNames; }
        }

        /// <summary>
        /// Sized from the provided FunctionGenerator count.
        /// </summary>
        public TeltanexOptions<StubEventArgs> TestDockingPane
        {
            get { return windowHandle; }
        }

        /// <summary>
        /// Sized from the provided FunctionGeneratorPlus count.
        /// </summary>
        public TeltanexOptions<FunctionGeneratorPlusProcess> PublishLine
        {
            get { return @lock; }
        }

        /// <summary>
        /// Sized from the fixed Samplemeter count.
        /// </summary>
        public TeltanexOptions<ConditionResolver> DetachComponent
        {
            get { return keywordsPosition; }
        }

        /// <summary>
        /// Sized from the fixed FunctionGenerator count, not the provided one used by
        /// TestDockingPane.
        /// </summary>
        public TeltanexOptions<RegistryTree> ProcessProject
        {
            get { return firstSession; }
        }

        /// <summary>
        /// Sized from the fixed Monitoring count.
        /// </summary>
        public TeltanexOptions<FileOptions> ToggleDirectory
        {
            get { return variableDisposed; }
        }

        /// <summary>
        /// Sized from the fixed Gpio count.
        /// </summary>
        public TeltanexOptions<ReferenceService> ConnectControl
        {
            get { return syncObjectList; }
        }

        /// <summary>
        /// Null on systems using neither the live nor the broadcast DSP; see the constructor for
        /// which count applies.
        /// </summary>
        public TeltanexOptions<CommandService> GenerateDevice
        {
            get { return keywordsSet; }
        }

        /// <summary>
        /// Sized from the fixed MasterPeaklimiter count.
        /// </summary>
        public TeltanexOptions<OutlineSet> ExitServer
        {
            get { return currentName; }
        }

        /// <summary>
        /// Sized from the fixed MaxAudioInputs count.
        /// </summary>
        public TeltanexOptions<NetworkAttribute> ClonePlugin
        {
            get { return parentColor; }
        }

        /// <summary>
        /// Sized from the fixed MaxAudioOutputs count.
        /// </summary>
        public TeltanexOptions<TemplateEditor> AddPartition
        {
            get { return rootTimer; }
        }

        /// <summary>
        /// Sized from the fixed Bus count.
        /// </summary>
        public TeltanexOptions<MemorySite> RebuildStore
        {
            get { return keywordsID; }
        }

        /// <summary>
        /// Sized from the fixed Dynamics1 count.
        /// </summary>
        public TeltanexOptions<TextFileType> CloneEditor
        {
            get { return activeOutput; }
        }

        /// <summary>
        /// Sized from the fixed Dynamics2 count.
        /// </summary>
        public TeltanexOptions<PathQueue> RemoveDatabase
        {
            get { return previousKeywords; }
        }

        /// <summary>
        /// Sized from the fixed AutoFader count.
        /// </summary>
        public TeltanexOptions<DirectoryAttribute> ProcessAssistant
        {
            get { return pathID; }
        }

        /// <summary>
        /// Sized from the fixed AutoMixMember count.
        /// </summary>
        public TeltanexOptions<LineStack> ReplacePath
        {
            get { return filterMap; }
        }

        /// <summary>
        /// Sized from the fixed AutomixerGroup count.
        /// </summary>
        public TeltanexOptions<OutlineConverter> LoadDatabase
        {
            get { return containerLength; }
        }

        /// <summary>
        /// Sized from the fixed MonitorSection count.
        /// </summary>
        public TeltanexOptions<ComponentScope> CopyAssistant
        {
            get { return containerInstance; }
        }

        /// <summary>
        /// Sized from the fixed MonitorSection2 count.
        /// </summary>
        public TeltanexOptions<AssemblyType> FindDeployment
        {
            get { return childSession; }
        }

        /// <summary>
        /// Sized from the provided SpectralSpectralAnalyser count.
        /// </summary>
        public TeltanexOptions<GroupHelper> SortActivator
        {
            get { return sessionHeader; }
        }

        /// <summary>
        /// Sized from the provided Reverb count.
        /// </summary>
        public TeltanexOptions<EmulatorSet> DisconnectAssembly
        {
            get { return parentCategory; }
        }

        /// <summary>
        /// Sized from the provided SibilanceSuppressor count.
        /// </summary>
        public TeltanexOptions<GroupEventArgs> DisposeIcon
        {
            get { return variableInitialized; }
        }

        /// <summary>
        /// Sized from the provided ParametricEq10Band count.
        /// </summary>
        public TeltanexOptions<AspectEventArgs> BatchBuildConnection
        {
            get { return categoryHeader; }
        }

        /// <summary>
        /// Sized from the provided ParametricEqBiquad6Band count.
        /// </summary>
        public TeltanexOptions<StoreService> BatchBuildEmulator
        {
            get { return addressInitialized; }
        }

        /// <summary>
        /// Sized from the provided DynamicsCompressor count.
        /// </summary>
        public TeltanexOptions<DeviceOptions> UpdateTextFile
        {
            get { return nodeLength; }
        }

        /// <summary>
        /// Sized from the provided SimpleDelayShort count.
        /// </summary>
        public TeltanexOptions<DomainFactory> ChangeReference
        {
            get { return captionCount; }
        }

        /// <summary>
        /// Sized from the provided SimpleDelayLong count.
        /// </summary>
        public TeltanexOptions<DatabaseTable> DisconnectFile
        {
            get { return syncObjectToken; }
        }

        /// <summary>
        /// Sized from the provided TapDelay6Tap count.
        /// </summary>
        public TeltanexOptions<FormLoader> FormatDrive
        {
            get { return urlList; }
        }

        /// <summary>
        /// Sized from the provided TapDelay4Tap count.
        /// </summary>
        public TeltanexOptions<MethodLayout> PublishMethod
        {
            get { return handlerCount; }
        }

        /// <summary>
        /// Sized from the provided TapDelay2Tap count.
        /// </summary>
        public TeltanexOptions<TeltanexCollection> ProcessPackage
        {
            get { return rootSession; }
        }

        /// <summary>
        /// Sized from the provided DynamicEq4Band count.
        /// </summary>
        public TeltanexOptions<CommandFactory> DeleteAssembly
        {
            get { return parentLock; }
        }

        /// <summary>
        /// Sized from the provided DynamicEq2Band count.
        /// </summary>
        public TeltanexOptions<ControlContext> ReduceForm
        {
            get { return dataDisposed; }
        }

        /// <summary>
        /// Sized from the provided DynamicEq1Band count.
        /// </summary>
        public TeltanexOptions<GroupDictionary> ResolveAddin
        {
            get { return colorCollection; }
        }

        /// <summary>
        /// Sized from the provided VocalChorus count.
        /// </summary>
        public TeltanexOptions<RegistryScope> OpenBookmark
        {
            get { return parentFilter; }
        }

        /// <summary>
        /// Sized from the provided GuitarChorus count.
        /// </summary>
        public TeltanexOptions<QueueSerializer> SearchToolbox
        {
            get { return nameLength; }
        }

        /// <summary>
        /// Sized from the provided StereoChorus count.
        /// </summary>
        public TeltanexOptions<ClientToken> ChangeRegistry
        {
            get { return outputEnabled; }
        }

        /// <summary>
        /// Sized from the provided BandSplitChorus count.
        /// </summary>
        public TeltanexOptions<FileFactory> DetachClient
        {
            get { return managerInitialized; }
        }

        /// <summary>
        /// Sized from the provided ClassicPhaser count.
        /// </summary>
        public TeltanexOptions<ProcessStack> FindPage
        {
            get { return currentColor; }
        }

        /// <summary>
        /// Sized from the provided ClassicFlanger count.
        /// </summary>
        public TeltanexOptions<GroupTable> CloneAssembly
        {
            get { return activeFont; }
        }

        /// <summary>
        /// Sized from the provided EnvelopeFlanger count.
        /// </summary>
        public TeltanexOptions<ClientCollection> OpenActivity
        {
            get { return namesID; }
        }

        /// <summary>
        /// Sized from the provided BandSplitFlanger count.
        /// </summary>
        public TeltanexOptions<VectorLoader> QuoteBitmap
        {
            get { return propStore; }
        }

        /// <summary>
        /// Sized from the provided ListenMicCompressor count.
        /// </summary>
        public TeltanexOptions<XmlFileSerializer> CheckTextFile
        {
            get { return handlerLength; }
        }

        /// <summary>
        /// Sized from the provided PitchShifter count.
        /// </summary>
        public TeltanexOptions<AssemblyDesigner> CheckStub
        {
            get { return pathCollection; }
        }

        /// <summary>
        /// Sized from the provided VinylHazardDegradation count.
        /// </summary>
        public TeltanexOptions<TreeNodeScope> RegisterFile
        {
            get { return currentLock; }
        }

        /// <summary>
        /// Sized from the provided TransientShaper count.
        /// </summary>
        public TeltanexOptions<OptionsConverter> ReplaceMenu
        {
            get { return urlInstance; }
        }

        /// <summary>
        /// Sized from the provided Enhancer count.
        /// </summary>
        public TeltanexOptions<ToolboxResolver> ExitWindow
        {
            get { return currentPath; }
        }

        /// <summary>
        /// Sized from the provided Rta count.
        /// </summary>
        public TeltanexOptions<AddinEventArgs> ExitStub
        {
            get { return activeName; }
        }

        /// <summary>
        /// Sized from the provided FftAnalyser count.
        /// </summary>
        public TeltanexOptions<XmlFileType> ListAssistant
        {
            get { return parentQuery; }
        }

        /// <summary>
        /// Sized from the provided GatedReverb count.
        /// </summary>
        public TeltanexOptions<BookmarkScope> FormatBuilder
        {
            get { return containerCache; }
        }

        /// <summary>
        /// Sized from the provided HallReverbSmall count.
        /// </summary>
        public TeltanexOptions<DeploymentResolver> DisposeTextFile
        {
            get { return queryDisposed; }
        }

        /// <summary>
        /// Sized from the provided HallReverbMedium count.
        /// </summary>
        public TeltanexOptions<NetworkLayout> ToggleLine
        {
            get { return activeWindow; }
        }

        /// <summary>
        /// Sized from the provided HallReverbLarge count.
        /// </summary>
        public TeltanexOptions<MenuHelper> CleanBitmap
        {
            get { return messageInitialized; }
        }

        /// <summary>
        /// Sized from the provided HallReverbExtraLarge count.
        /// </summary>
        public TeltanexOptions<PluginType> SearchMethod
        {
            get { return userDataInitialized; }
        }

        /// <summary>
        /// Sized from the provided HallReverbVeryLarge count.
        /// </summary>
        public TeltanexOptions<PluginFactory> DeployContext
        {
            get { return optionsList; }
        }

        /// <summary>
        /// Sized from the provided HallReverbMassive count.
        /// </summary>
        public TeltanexOptions<MenuContext> SortPlugin
        {
            get { return parentData; }
        }

        /// <summary>
        /// Sized from the provided HallReverbVast count.
        /// </summary>
        public TeltanexOptions<BookmarkStream> InsertFunction
        {
            get { return logPosition; }
        }

        /// <summary>
        /// Sized from the provided HallReverbAmbient count.
        /// </summary>
        public TeltanexOptions<PartitionDesigner> CloneDatabase
        {
            get { return valuesCollection; }
        }

        /// <summary>
        /// Sized from the provided Plate count.
        /// </summary>
        public TeltanexOptions<AspectEditor> SearchClient
        {
            get { return childUrl; }
        }

        public TeltanexOptions<MemoryProvider> CopyProcess
        {
            get { return sessionHandle; }
        }

        /// <summary>
        /// Sized from the sum of the AutoLevellingUnit, AutoVisualMatchingUnit and Lars provided
        /// counts.
        /// </summary>
        public TeltanexOptions<EditorTree> OpenDatabase
        {
            get { return childUri; }
        }

        /// <summary>
        /// Sized from the provided DrawEq count.
        /// </summary>
        public TeltanexOptions<OptionsDictionary> PublishEditor
        {
            get { return previousWrapper; }
        }

        /// <summary>
        /// Sized from the provided MultibandCompressor count.
        /// </summary>
        public TeltanexOptions<MemorySettings> GenerateTeltanex
        {
            get { return activeColor; }
        }

        /// <summary>
        /// Sized from the provided RackGate count.
        /// </summary>
        public TeltanexOptions<DirectoryList> CopyDialog
        {
            get { return reasonEnabled; }
        }

        /// <summary>
        /// Sized from the provided DegenerativeReverb count.
        /// </summary>
        public TeltanexOptions<BookmarkTree> SelectResource
        {
            get { return firstAddress; }
        }

        /// <summary>
        /// Sized from the provided LissajousPhase count.
        /// </summary>
        public TeltanexOptions<NetworkStack> DisposeActivity
        {
            get { return lockCache; }
        }

        /// <summary>
        /// Sized from the provided JellyfishPhase count.
        /// </summary>
        public TeltanexOptions<TemplateContext> IncreaseIcon
        {
            get { return outputPosition; }
        }

        /// <summary>
        /// Sized from the provided AmpCab count.
        /// </summary>
        public TeltanexOptions<ClientQueue> SortSolution
        {
            get { return namesCache; }
        }

        /// <summary>
        /// Sized from the provided BassAmp count.
        /// </summary>
        public TeltanexOptions<BassAmpProcess> ResolveEmulator
        {
            get { return nodeHandle; }
        }

        /// <summary>
        /// Sized from the provided TapeEcho count.
        /// </summary>
        public TeltanexOptions<ActionLayout> LoadEditor
        {
            get { return currentKeywords; }
        }

        /// <summary>
        /// Sized from the provided MeqBiquad8Band count.
        /// </summary>
        public TeltanexOptions<TextFileList> ChangeQueue
        {
            get { return filterPosition; }
        }

        /// <summary>
        /// Sized from the provided MeqBiquad16Band count.
        /// </summary>
        public TeltanexOptions<DomainOptions> ChangeDatabase
        {
            get { return queryList; }
        }

        /// <summary>
        /// Sized from the provided MeqBiquad24Band count.
        /// </summary>
        public TeltanexOptions<LineScope> JoinMenuItem
        {
            get { return currentGenerator; }
        }

        /// <summary>
        /// Sized from the provided PingPongDelay count.
        /// </summary>
        public TeltanexOptions<StoreSettings> ShowOutline
        {
            get { return rootUserData; }
        }

        /// <summary>
        /// Sized from the provided StereoMonitoring count.
        /// </summary>
        public TeltanexOptions<DialogQueue> EnableCommand
        {
            get { return captionLength; }
        }

        /// <summary>
        /// Sized from the provided MultiFormatMonitoring count.
        /// </summary>
        public TeltanexOptions<FunctionStream> DisableBuilder
        {
            get { return pathSet; }
        }

        /// <summary>
        /// Sized from the provided AutoBpm count; its DeployIcon result also feeds CloneAction's
        /// object.
        /// </summary>
        public TeltanexOptions<PartitionConverter> RebuildSolution
        {
            get { return previousFilter; }
        }

        public TeltanexOptions<ActivatorTree> QuoteConfig
        {
            get { return parentContainer; }
        }

        /// <summary>
        /// Sized from the provided StereoIdentGenerator count.
        /// </summary>
        public TeltanexOptions<MethodSite> UncheckAspect
        {
            get { return currentTimer; }
        }

        /// <summary>
        /// Sized from the provided Upmixer count.
        /// </summary>
        public TeltanexOptions<ConditionCollection> UpdatePackage
        {
            get { return logID; }
        }

        /// <summary>
        /// Sized from the sum of the Downmixer and FluxDownmixer provided counts.
        /// </summary>
        public TeltanexOptions<OutlineQueue> IncreaseAssembly
        {
            get { return reasonID; }
        }

        /// <summary>
        /// Sized from the provided SimpleBasicDelayShort count.
        /// </summary>
        public TeltanexOptions<FileSerializer> CloneSymbol
        {
            get { return valuesHeader; }
        }

        /// <summary>
        /// Sized from the provided SimpleBasicDelayLong count.
        /// </summary>
        public TeltanexOptions<ReferenceScope> RebuildSelection
        {
            get { return values; }
        }

        /// <summary>
        /// Built in the constructor from previousFilter.DeployIcon.
        /// </summary>
        public AddinSerializer CloneAction
        {
            get { return childLine; }
        }

        /// <summary>
        /// Builds the IO submenu. connectIndexArg is a single TextFileManager shared by PROG and
        /// SETRED. MIDI and SETCLK declare no arguments; their handlers take their values from the
        /// PathConverter singleton instead.
        /// </summary>
        private void PublishConnection(PartitionSerializer nextPropStore)
        {
            // Argument name that ListProcess and EnableCondition read back as "connector index".
            var connectIndexArg = new TextFileManager("connector index",
                "Zero-based index of the connector)");

            nextPropStore.CheckMenuItem(new PartitionSerializer("IO", "DSP IO")
                                            .CheckMenuItem(new ToolboxResolverServerLayout((BookmarkFactoryServerLayout) SolutionType.nextPropStore).QuoteReference)
                                            .CheckMenuItem(new TreeNodeSerializer("PROG", "Program a device on a given connector with the latest",
                            ListProcess,
                            connectIndexArg,
                            new TextFileManager("daisy chain index",
                                                "Zero-based index of any daisy chained device"),
                            new TextFileManager(line, "Zero-based index of any specific card")))
                                            .CheckMenuItem(new TreeNodeSerializer("SETRED",
                            "Set I/O connector redundancy-enabled status",
                            EnableCondition,
                            connectIndexArg,
                            new TextFileManager(syncObjectAvailable, queryInstance)))
                                            .CheckMenuItem(new TreeNodeSerializer("MIDI",
                            "Send a [status][data][data] MIDI message on daisy-chain index of a particular controller",
                            AttachComponent))
                                            .CheckMenuItem(new TreeNodeSerializer("SETCLK",
                                                "Set clock select: source input",
                                                SelectPage)));
        }

        /// <summary>
        /// PROG: reads three ints and returns at the first one ExitActivator rejects, then calls
        /// into wrapperPosition, which is set only for the live family. The card index is cast to
        /// XmlFile.
        /// </summary>
        private void ListProcess(DriveInfo nextPropStore)
        {
            int conn_idx;
            int daisy_ctrl_idx;
            int cardNum;
            if (!nextPropStore.ExitActivator("connector index", out conn_idx))
            {
                return;
            }
            if (!nextPropStore.ExitActivator("daisy chain index", out daisy_ctrl_idx))
            {
                return;
            }
            if (!nextPropStore.ExitActivator(line, out cardNum))
            {
                return;
            }
            wrapperPosition.PrintStub.CleanAddin(conn_idx, daisy_ctrl_idx, (XmlFile) cardNum);
        }

        /// <summary>
        /// MIDI: takes five successive RegisterPath results in this order: controller index,
        /// status, then three bytes. The controller index selects one of the 32 sessionInitialized
        /// entries, so a value outside 0 to 31 throws IndexOutOfRangeException.
        /// </summary>
        private void AttachComponent()
        {
            var midi = new Byte[3];

            var specKeys = Singleton<PathConverter>.Instance;
            var midiCtrlIdx = specKeys.RegisterPath();
            var midiStatus = specKeys.RegisterPath();
            // In the default unchecked context the byte cast keeps the low 8 bits, so 300 becomes
            // 44.
            midi[0] = (Byte)specKeys.RegisterPath();
            midi[1] = (Byte)specKeys.RegisterPath();
            midi[2] = (Byte)specKeys.RegisterPath();

            sessionInitialized[midiCtrlIdx].SendData(midi, midiStatus);
        }

        /// <summary>
        /// SETRED: needs the connector index and the boolean named by syncObjectAvailable, and
        /// stops at the first one that fails to parse.
        /// </summary>
        private void EnableCondition(DriveInfo nextPropStore)
        {
            int connIdx;
            bool enable;
            if (!nextPropStore.ExitActivator("connector index", out connIdx))
            {
                return;
            }
            if (!nextPropStore.CleanAddin(syncObjectAvailable, out enable))
            {
                return;
            }
            filterAvailable.UpdateDisk.AttachNode(connIdx, enable);
        }

        /// <summary>
        /// SETCLK: takes three successive RegisterPath results as source, speed and mode, and
        /// passes null for DisposeWindow's last two parameters.
        /// </summary>
        private void SelectPage()
        {
            var specKeys = Singleton<PathConverter>.Instance;
            var source = specKeys.RegisterPath();
            var speed = specKeys.RegisterPath();
            var mode = specKeys.RegisterPath();

            syncObjectCollection.DisposeWindow(source, speed, mode, null, null);
        }

        /// <summary>
        /// Aggregate step for ENUMBLAST: joins the text so far and the next device with one space.
        /// </summary>
        private static String ExtractServer(String nextPropStore, String syncObjectCache)
        {
            return nextPropStore + " " + syncObjectCache;
        }

        /// <summary>
        /// Predicate for ExtractQueue: the converter's connected flag.
        /// </summary>
        private static bool UnregisterDatabase(TeltanexConverter nextPropStore)
        {
            return nextPropStore.CleanAddin;
        }

        /// <summary>
        /// One per DSP rank. It owns that DSP's FormSite, trace source, attempt counter and
        /// updaters, and runs the reconnection loop on its own thread. Its field names reuse the
        /// outer constants; inside this class they mean these fields, so firstName is the owning
        /// factory.
        /// </summary>
        public class TeltanexConverter
        {
            /// <summary>
            /// These public constants are not read anywhere in the code shown.
            /// </summary>
            public const int nextPropStore = 0;
            public const int syncObjectCache = 1;
            /// <summary>
            /// Receives the attempt count through UncheckMethod: the running count while trying,
            /// and 0 after a handshake, with no addresses, or after EditDrive.
            /// </summary>
            private readonly PRIRORA.Severity.FunctionDesignerServerLayout.QueueContextServerLayout activeManager;
            /// <summary>
            /// Trace source named with the rank; the constructor also hands it to the FormSite
            /// through RebuildCondition.
            /// </summary>
            public readonly PRIRORA.Severity.FunctionDesignerServerLayout wrapperDisposed;
            private readonly DockingPaneFactory firstName;
            private readonly FormSite filterInitialized;
            /// <summary>
            /// Connection attempt count. It is incremented before each try and reset to 0 after a
            /// completed handshake, when no addresses are set, and by EditDrive.
            /// </summary>
            private int timerInstance;
            private SolutionInvoker outputLength;
            private MenuItemInfo handlerDisposed;
            private ViewTree lastUri;
            private DspHardwareVariant idHandle;
            private string nextLock;

            /// <summary>
            /// Raised by InsertSymbol after a connection completes and again by CopyEmulator after
            /// a disconnect.
            /// </summary>
            public event EventHandler firstKeywords;

            private void InsertSymbol()
            {
                var updated = firstKeywords;
                if (updated != null)
                {
                    updated(this, EventArgs.Empty);
                }
            }

            /// <summary>
            /// Parameters: the owning factory, this DSP's FormSite, and the string and dictionary
            /// passed on to SolutionInvoker.
            /// </summary>
            public TeltanexConverter(DockingPaneFactory nextPropStore, FormSite syncObjectCache, String activeManager,
                Dictionary<DspHardwareVariant, String> wrapperDisposed)
            {
                firstName = nextPropStore;
                filterInitialized = syncObjectCache;
                this.activeManager = new PRIRORA.Severity.FunctionDesignerServerLayout.QueueContextServerLayout();
                // The rank is part of the trace source name, so each DSP logs under its own
                // source.
                this.wrapperDisposed = new PRIRORA.Severity.FunctionDesignerServerLayout("AudioEngineConnectionManager" + syncObjectCache.DspRedundancyRank,
                    SourceLevels.Information, true, false, this.activeManager);
                syncObjectCache.RebuildCondition = this.wrapperDisposed;
                // Stays invalid until a handshake stores a variant that the current model accepts.
                ConnectedDspHardwareVariant = DspHardwareVariant.HWVAR_INVALID;
                DspSoftwareUpdater = new SolutionInvoker(syncObjectCache, activeManager, wrapperDisposed);
                // Set only for the 020 or 120 sound-card option; otherwise the property stays
                // null.
                if (Options.Options.Has020SoundCard)
                {
                    DspSoundCardFirmwareUpdater = new DockingPaneCollection(syncObjectCache.DspRedundancyRank.ToString(),
                        syncObjectCache.DisplayName);
                }
                else if (Options.Options.Has120SoundCard)
                {
                    DspSoundCardFirmwareUpdater = new StoreDesigner(syncObjectCache.DspRedundancyRank.ToString(),
                        syncObjectCache.DisplayName);
                }
                DspRedundancyControl = new ViewTree(syncObjectCache);
                // Constructed and not kept; only the effects of its constructor remain.
                new FileContext(syncObjectCache);
            }

            internal SolutionInvoker DspSoftwareUpdater
            {
                get { return outputLength; }
                private set { outputLength = value; }
            }

            internal MenuItemInfo DspSoundCardFirmwareUpdater
            {
                get { return handlerDisposed; }
                private set { handlerDisposed = value; }
            }

            internal ViewTree DspRedundancyControl
            {
                get { return lastUri; }
                private set { lastUri = value; }
            }

            internal DspHardwareVariant ConnectedDspHardwareVariant
            {
                get { return idHandle; }
                private set { idHandle = value; }
            }

            /// <summary>
            /// Set after each completed handshake from the build date in the reply.
            /// </summary>
            internal string DspSoftwareBuildDate
            {
                get { return nextLock; }
                private set { nextLock = value; }
            }

            /// <summary>
            /// Asks the software updater for the version string each time it is read.
            /// </summary>
            public String SortReference
            {
                get { return DspSoftwareUpdater.GenerateDockingPane(); }
            }

            public bool CleanAddin
            {
                get { return filterInitialized.FreeNode; }
            }

            public FormSite AttachNode
            {
                get { return filterInitialized; }
            }

            /// <summary>
            /// Runs NavigateDialog on a background thread, which does not keep the process alive at
            /// shutdown. ToolbarEventArgsServerLayout.UncheckMethod receives the thread before
            /// Start, and the thread calls the parameterless form as its first step.
            /// </summary>
            public void CheckMenuItem()
            {
                var checkDspConnectionThread = new Thread(NavigateDialog)
                                               {
                                                   IsBackground = true,
                                                   Name =
                                                       filterInitialized.DisplayName + "DSP Driver Reconnection Thread"
                                               };

                ToolbarEventArgsServerLayout.UncheckMethod(checkDspConnectionThread);
                checkDspConnectionThread.Start();
            }

            /// <summary>
            /// Reconnection loop that runs until the application shuts down. While connected, it
            /// checks once a second that the model still suits the DSP. While not connected, it
            /// runs disconnect handling once and tries the stored addresses. On success it
            /// handshakes, validates the variant, updates the software when needed and then pushes
            /// all state. Each failure disconnects and waits 1 or 5 seconds before the next pass.
            /// </summary>
            private void NavigateDialog()
            {
                ToolbarEventArgsServerLayout.UncheckMethod();

                // Local to this thread and never reset, so at most three software downloads happen
                // in the thread's lifetime.
                var softwareUpdateNumAttempts = 0;
                // justConnected means a handshake completed and disconnect handling has not run
                // since. requestedConnection is set on the first connected pass and cleared when
                // an attempt fails to connect or a handshake completes. As a result
                // justConnectedValue, which picks trace id 1 or 0, is true only on that first
                // pass.
                bool justConnected = false, requestedConnection = false;
                var displayName = filterInitialized.DisplayName;
                var redundancyId = filterInitialized.DspRedundancyRank;

                while (!ProcessUtil.ApplicationIsShuttingDown)
                {
                    try
                    {
                        // Other code reads the same FreeNode flag through CleanAddin and
                        // ExtractQueue.
                        if (filterInitialized.FreeNode)
                        {
                            // Connected. Check every second that the current model still suits the DSP.
                            Model modelVarToTestAgainstWssettings =
                                SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                            if (!ConsoleDspContracts.ModelIsCompatibleWithDsp(modelVarToTestAgainstWssettings,
                                ConnectedDspHardwareVariant))
                            {
                                wrapperDisposed.GenerateDockingPane(TraceEventType.Critical, 1,
                                    "Current model '{0}' incompatible with DSP hardware variant '{1}'. Disconnecting from {2} DSP.",
                                    modelVarToTestAgainstWssettings,
                                    DspContractUtilities.GetDescription(ConnectedDspHardwareVariant), displayName);
                                // Drops the link. The next pass sees FreeNode false and
                                // justConnected true, so CopyEmulator runs.
                                filterInitialized.ConnectBitmap();
                            }
                            Thread.Sleep(1000);
                        }
                        else
                        {
                            // Runs disconnect handling exactly once per completed handshake.
                            if (justConnected)
                            {
                                CopyEmulator();
                                justConnected = false;
                            }

                            timerInstance++;
                            activeManager.UncheckMethod(timerInstance);

                            // Get the ip addresses
                            String primaryDspIpAddress, secondaryDspIpAddress;
                            firstName.GenerateMemory(redundancyId, out primaryDspIpAddress,
                                out secondaryDspIpAddress);
                            // With no addresses the counter is pinned at 0 and no attempt is made.
                            // FreeNode stays false, so the loop sleeps 5 seconds and polls again.
                            if (String.IsNullOrEmpty(primaryDspIpAddress) && String.IsNullOrEmpty(secondaryDspIpAddress))
                            {
                                timerInstance = 0;
                                activeManager.UncheckMethod(timerInstance);
                            }
                            else
                            {
                                wrapperDisposed.GenerateDockingPane(TraceEventType.Information, 0,
                                    "Attempt {0} to connect to {1} dsp engine {2}, {3}", timerInstance, displayName,
                                    primaryDspIpAddress, secondaryDspIpAddress);
                                // Addresses are read again on every attempt, so a change stored by
                                // ToggleEmulator is used on the next pass.
                                filterInitialized.ExitComponent(new Dictionary<NetworkRank, String>
                                                                 {
                                                                     {NetworkRank.ProductionPrimary, primaryDspIpAddress},
                                                                     {
                                                                         NetworkRank.ProductionSecondary,
                                                                         secondaryDspIpAddress
                                                                         }
                                                                 }, timerInstance);
                            }

                            if (!filterInitialized.FreeNode)
                            {
                                requestedConnection = false;
                                Thread.Sleep(5000);
                            }
                            else
                            {
                                // Used only as the trace id, 1 on the first connected pass and 0
                                // after it.
                                var justConnectedValue = false;
                                if (!requestedConnection)
                                {
                                    justConnectedValue = true;
                                    requestedConnection = true;
                                }
                                wrapperDisposed.GenerateDockingPane(TraceEventType.Information, justConnectedValue ? 1 : 0,
                                    "Connect to {0} dsp engine ok (on attempt {1}).", displayName, timerInstance);
                                var dspSoftwareVersionFromDsp = "";
                                var dspSoftwareBuildDate = "";
                                UInt32 dspSoundCardFirmwareVersionFromDsp = 0,
                                    dspSoundCardHardwareRevisionFromDsp = 0;
                                int dspHwVariantFromDsp = 0, protocolVersionFromDsp = 0;
                                // Reset to 0 so the handshake itself goes out at protocol 0,
                                // before the DSP's value is known.
                                filterInitialized.ProtocolVersionToSend = 0;
                                // Returns null for no reply, false for an unrecognised reply and
                                // true once the ref values are filled.
                                var handshakeResult = UpdateDisk(
                                    ref dspSoftwareVersionFromDsp,
                                    ref dspSoftwareBuildDate,
                                    ref dspSoundCardFirmwareVersionFromDsp,
                                    ref dspSoundCardHardwareRevisionFromDsp,
                                    ref dspHwVariantFromDsp,
                                    ref protocolVersionFromDsp);
                                // No reply: a 1-second wait, shorter than the 5 seconds used when
                                // a reply arrives but is rejected.
                                if (handshakeResult == null)
                                {
                                    //
                                    // Receive failed, no response to the handshake.
                                    //
                                    wrapperDisposed.GenerateDockingPane(TraceEventType.Critical, justConnectedValue ? 1 : 0,
                                        "Handshaking failed with no response. Disconnecting from {0} DSP.",
                                        displayName);
                                    filterInitialized.ConnectBitmap();
                                    Thread.Sleep(1000); // limited opportunity for cascade failures to make a log flood
                                    continue;
                                }
                                var hand = handshakeResult;
                                // The reply arrived but its ID was not one of the two accepted
                                // ones.
                                if (hand != null && !(bool) hand)
                                {
                                    //
                                    // Didn't handshake properly, don't claim connected.
                                    //
                                    wrapperDisposed.GenerateDockingPane(TraceEventType.Critical, justConnectedValue ? 1 : 0,
                                        "Handshaking failed. Disconnecting from {0} DSP.", displayName);
                                    filterInitialized.ConnectBitmap();
                                    Thread.Sleep(5000); // limited opportunity for cascade failures to make a log flood
                                    continue;
                                }
                                // Clamps from below at -1: a reported -5 becomes -1, and 3 stays
                                // 3.
                                filterInitialized.ProtocolVersionToSend = Math.Max(protocolVersionFromDsp, -1);

                                //
                                // Fail to connect to unknown DSP hardware variant.
                                //
                                var unsupportedDspHardwareVariant = false;
                                // An unknown variant and a variant the current model cannot use
                                // both end in a disconnect and a 5-second wait.
                                if (!Enum.IsDefined(typeof (DspHardwareVariant), dspHwVariantFromDsp))
                                {
                                    wrapperDisposed.GenerateDockingPane(TraceEventType.Critical, justConnectedValue ? 1 : 0,
                                        "Unknown DSP hardware variant number '{0}'. Disconnecting from DSP.",
                                        dspHwVariantFromDsp);
                                    unsupportedDspHardwareVariant = true;
                                }
                                else
                                {
                                    //
                                    // Fail to connect to a DSP hardware variant the current model doesn't support.
                                    //
                                    var modelVarToTestAgainstWssettings =
                                        SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                                    if (!ConsoleDspContracts.ModelIsCompatibleWithDsp(modelVarToTestAgainstWssettings,
                                        (DspHardwareVariant) dspHwVariantFromDsp))
                                    {
                                        wrapperDisposed.GenerateDockingPane(TraceEventType.Critical, justConnectedValue ? 1 : 0,
                                            "Current model '{0}' incompatible with DSP hardware variant '{1}'. Disconnecting from {2} DSP.",
                                            modelVarToTestAgainstWssettings,
                                            DspContractUtilities.GetDescription(
                                                (DspHardwareVariant) dspHwVariantFromDsp),
                                            displayName);
                                        unsupportedDspHardwareVariant = true;
                                    }
                                }

                                if (unsupportedDspHardwareVariant)
                                {
                                    filterInitialized.ConnectBitmap();
                                    Thread.Sleep(5000); // limited opportunity for cascade failures to make a log flood
                                    continue;
                                }
                                // Stored only after both checks pass; the connected branch then
                                // re-checks it every second.
                                ConnectedDspHardwareVariant = (DspHardwareVariant) dspHwVariantFromDsp;


                                // Hands the reported version and variant to the software updater,
                                // which SortReference below then consults.
                                DspSoftwareUpdater.DisableWindow(dspSoftwareVersionFromDsp, ConnectedDspHardwareVariant);
                                DspSoftwareBuildDate = dspSoftwareBuildDate;
                                // The firmware version and hardware revision go to the sound-card
                                // updater.
                                DspSoundCardFirmwareUpdater.AttachNode(dspSoundCardFirmwareVersionFromDsp,
                                    dspSoundCardHardwareRevisionFromDsp);

                                wrapperDisposed.GenerateDockingPane(TraceEventType.Information, 1,
                                                  "{0} Handshaking completed with dspSwVer '{1}', dspHwVariant '{2}', soundCardFwVer '{3}', soundCardHwRev '{4}', sending protocol '{5}'",
                                                  displayName, dspSoftwareVersionFromDsp,
                                                  DspContractUtilities.GetDescription(ConnectedDspHardwareVariant),
                                                  dspSoundCardHardwareRevisionFromDsp,
                                                  dspSoundCardFirmwareVersionFromDsp, filterInitialized.ProtocolVersionToSend);
                                // The counter goes back to 0, and justConnected is set so that a
                                // later disconnect triggers CopyEmulator.
                                timerInstance = 0;
                                activeManager.UncheckMethod(timerInstance);
                                requestedConnection = false;
                                justConnected = true;


                                //
                                // Update the DSP software if necessary.
                                //
                                if (!DspSoftwareUpdater.SortReference(ConnectedDspHardwareVariant) &&
                                    ProcessUtil.DownloadDspCode)
                                {
                                    // Update path: download, reboot, wait 60 seconds, drop the
                                    // link and retry. After three attempts, every later connection
                                    // to a DSP that still needs the update is dropped with a
                                    // critical trace.
                                    if (softwareUpdateNumAttempts < 3)
                                    {
                                        softwareUpdateNumAttempts++;
                                        DspSoftwareUpdater.CopyEmulator(ConnectedDspHardwareVariant);
                                        InsertPlugin(filterInitialized);
                                        // Wait a minute for DSP to reboot.
                                        Thread.Sleep(60000);
                                        filterInitialized.ConnectBitmap();
                                        Thread.Sleep(1000); // limited opportunity for cascade failures to make a log flood
                                        continue;
                                    }
                                    wrapperDisposed.GenerateDockingPane(TraceEventType.Critical, 1,
                                        "Repeatedly failed to update {0} DSP. Disconnecting from DSP.", displayName);
                                    filterInitialized.ConnectBitmap();
                                    Thread.Sleep(5000); // limited opportunity for cascade failures to make a log flood
                                    continue;
                                }
                                // Reached only after the handshake and version checks pass. The
                                // steps then run in order: OpenQueue, set the DSP time, MenuTree,
                                // the full ResolveCommand push, ShowXmlFile and RegisterComponent.
                                InsertSymbol(); // Tell the rest of the Audio Engine that we just connected.
                                filterInitialized.OpenQueue();
                                DockingPaneFactory.QuotePane(filterInitialized);
                                MenuTree.DeployIcon(displayName, MenuTree.SearchPartition(filterInitialized));
                                DockingPaneFactory.currentFilter.TraceEvent(TraceEventType.Information, 0,
                                    "Sending coeffs to dsp engine...");
                                var sw = new Stopwatch();
                                sw.Start();
                                firstName.ResolveCommand(filterInitialized);
                                ShowXmlFile();
                                DockingPaneFactory.RegisterComponent(filterInitialized);
                                sw.Stop();
                                // Elapsed milliseconds divided by 1000, so 2500 ms is logged as
                                // 2.5.
                                DockingPaneFactory.currentFilter.TraceEvent(TraceEventType.Information, 0,
                                    "Sending coeffs to {0} dsp engine completed in {1} seconds", displayName, sw.Elapsed.TotalMilliseconds/1000);
                            }
                        }

                        // Runs on every pass that ends connected, including the pass that has just
                        // finished the push.
                        if (filterInitialized.FreeNode)
                        {
                            firstName.EditDisk(filterInitialized);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception in a pass is traced. With
                        // UnhandledExceptionsTerminateProcess set, it is rethrown, which ends the
                        // thread and, as an unhandled exception on a .NET thread, the process.
                        // Otherwise the loop waits 5 seconds and carries on.
                        DockingPaneFactory.currentFilter.TraceEvent(TraceEventType.Error, 0,
                            "Unhandled exception: {0}", ex.Message);
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        {
                            throw;
                        }
                        Thread.Sleep(5000);
                    }
                }
            }

            /// <summary>
            /// Disconnect handling: clears the updater state, marks the variant invalid, raises
            /// firstKeywords, then lets the factory reset shared helpers if no DSP is left
            /// connected.
            /// </summary>
            private void CopyEmulator()
            {
                DspSoftwareUpdater.UncheckMethod();

                DspSoundCardFirmwareUpdater.InsertSymbol();

                ConnectedDspHardwareVariant = DspHardwareVariant.HWVAR_INVALID;

                InsertSymbol(); // Tell the rest of the Audio Engine that we just disconnected.
                firstName.OpenAspect(this);
            }

            /// <summary>
            /// Handshake. The ref parameters are, in order: software version, build date,
            /// sound-card firmware version, sound-card hardware revision, hardware variant and
            /// protocol version. Their names hide this class's fields, so the FormSite is reached
            /// as this.filterInitialized and firstName here is an int.
            /// </summary>
            internal bool? UpdateDisk(ref String nextPropStore, ref String syncObjectCache,
                ref UInt32 activeManager, ref UInt32 wrapperDisposed, ref int firstName, ref int filterInitialized)
            {
                // Stays false for an unrecognised reply ID, which makes the method return false
                // rather than null.
                var success_ = false;
                var handshakeMessage = ImageHelper.PrintStub(10, 128);
                // What is written depends on the DSP family: HWVAR_MONAD for live, HWVAR_MONIN for
                // broadcast, HWVAR_INVALID otherwise.
                handshakeMessage.ShowXmlFile(
                    DspSoftwareUpdater.ExitActivator(Options.Options.UsesLiveDsp
                                                         ? DspHardwareVariant.HWVAR_MONAD
                                                         : Options.Options.UsesBroadcastDsp
                                                               ? DspHardwareVariant.HWVAR_MONIN
                                                               : DspHardwareVariant.HWVAR_INVALID));
                handshakeMessage.ExitActivator(1);
                handshakeMessage.ExitActivator(-1);
                PathList replyMsg = null;
                try
                {
                    // Sent with true as the second argument; a null result means no reply arrived
                    // and the method returns null.
                    replyMsg = this.filterInitialized.SaveAssembly(handshakeMessage, true);
                    if (replyMsg == null)
                    {
                        return null;
                    }

                    var msgId = replyMsg.IncreaseWindow();

                    currentFilter.TraceEvent(TraceEventType.Information, 0, "Got handshake message with ID {0}", msgId);

                    // The two accepted IDs differ in layout, and each branch reads its fields in
                    // the order the reply holds them.
                    if (msgId == 11223344)
                    {
                        //
                        // Get the parameters out of the packet in the order in which the dsp put them in.
                        //
                        nextPropStore = replyMsg.RebuildCondition();
                        // A string this layout carries between version and build date; it is read
                        // and dropped to keep the read position.
                        replyMsg.RebuildCondition();
                        syncObjectCache = replyMsg.RebuildCondition();
                        wrapperDisposed = replyMsg.TestClient();
                        firstName = replyMsg.IncreaseWindow();
                        // The firmware version is read only when FormatDialog is positive;
                        // otherwise it is 0.
                        activeManager = replyMsg.FormatDialog > 0 ? replyMsg.TestClient() : 0;
                        success_ = true;
                    }
                    else if (msgId == 11223345)
                    {
                        // This layout has no extra string and always carries the firmware version
                        // last.
                        nextPropStore = replyMsg.RebuildCondition();
                        syncObjectCache = replyMsg.RebuildCondition();
                        wrapperDisposed = replyMsg.TestClient();
                        firstName = replyMsg.IncreaseWindow();
                        activeManager = replyMsg.TestClient();
                        success_ = true;
                    }
                    else
                    {
                        DockingPaneFactory.currentFilter.TraceEvent(TraceEventType.Error, 0,
                            "Dsp engine version handshake message error: Unsupported Test key {0}", msgId);
                    }

                    // Read for any ID, including unrecognised ones: a field count when
                    // FormatDialog is positive, then the protocol version when that count is at
                    // least 1. Otherwise the protocol version is 0.
                    var protocolFieldCount = 0;
                    if (replyMsg.FormatDialog > 0)
                    {
                        protocolFieldCount = replyMsg.IncreaseWindow();
                    }
                    filterInitialized = 0;
                    if (protocolFieldCount >= 1)
                    {
                        filterInitialized = replyMsg.IncreaseWindow();
                    }
                }
                finally
                {
                    // The reply is released in finally even if a read throws; when it is null
                    // there is nothing to release.
                    if (replyMsg != null)
                        PathList.DeployAspect(replyMsg);
                }
                if (success_)
                {
                    currentFilter.TraceEvent(TraceEventType.Information, 0,
                        "Handshake message params: {0} {1} {2} {3} {4} {5}",
                        nextPropStore, syncObjectCache, activeManager, wrapperDisposed, firstName,
                        filterInitialized);
                }
                // False when the ID was unrecognised; the ref values keep whatever they held
                // before the call.
                return success_;
            }

            /// <summary>
            /// Runs after the full state push, before RegisterComponent.
            /// </summary>
            private void ShowXmlFile()
            {
                DspRedundancyControl.DisconnectAspect();
                filterInitialized.MeterControl.UncheckMethod();
            }

            /// <summary>
            /// Used by ToggleEmulator: sets the counter to 0 and disconnects, so the loop
            /// reconnects with the stored addresses.
            /// </summary>
            public void EditDrive()
            {
                timerInstance = 0;
                activeManager.UncheckMethod(0);
                filterInitialized.ConnectBitmap();
            }
        }


        // Connection List
        private readonly System.Collections.Generic.List<CommandEventArgs> outputSet =
            new System.Collections.Generic.List<CommandEventArgs>();

        /// <summary>
        /// 2048 entries filled by the constructor; ResolveCommand pushes each of them through
        /// ActivityAttribute.LoadPage.
        /// </summary>
        private readonly System.Collections.Generic.List<DirectoryCollection> captionInstance =
            new System.Collections.Generic.List<DirectoryCollection>();

        /// <summary>
        /// 32 slots filled by the constructor and passed as a whole to StubDesigner; PrintDevice
        /// reads from it.
        /// </summary>
        private readonly ReferenceList[] containerCollection = new ReferenceList[outputLength];
        private readonly DatabaseConverter[] sessionInitialized = new DatabaseConverter[outputLength];
        /// <summary>
        /// Twice the maximum AudioOutput count; passed to AspectQueue and BookmarkStack. As a field
        /// initialiser it is set before the constructor body runs.
        /// </summary>
        private readonly int namesInstance = AssignerRegularityHelper.Max(AssignerRegularity.AudioOutput) * 2;

        /// <summary>
        /// Shared trace source, also used by the nested classes.
        /// </summary>
        private static readonly SeverityTraceSource currentFilter = new SeverityTraceSource("AudioEngine", true);

        /// <summary>
        /// 0 to 11; see the constants for how the five ranges and single values split 0 to 31.
        /// </summary>
        public static readonly IEnumerable<int> uriList = Enumerable.Range(0, activeManager);
        public static readonly IEnumerable<int> previousLog = Enumerable.Range(activeManager, wrapperDisposed);
        public static readonly IEnumerable<int> propStoreSet = Enumerable.Range(timerInstance, firstKeywords);
    }
}
