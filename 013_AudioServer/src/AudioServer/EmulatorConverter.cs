/*
 * Keeps one settings child for each transmission mode (mono, stereo and inherited) and turns
 * changes to their four inhibit settings into calls on shared static PackageDictionary objects.
 * Each dictionary is built with a static callback that applies an on/off flag to a processing
 * block of one ServerList. A change event from a child routes to an update method, which reads the
 * active child's flag and passes either a target collection or null to DisconnectBitmap. A linked
 * system must first be registered through OrderFunction. Until then each update only traces an
 * error; after registration, its activeOutput event reapplies the bus inhibits.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AudioServer.Settings;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Handles bus tone, ident and talkback inhibit and path input tone inhibit settings, one child per transmission mode, for a linked PathLive system.
    /// </summary>
    internal class EmulatorConverter
    {
        private IconSettings uriList;

        private XmlFileInvoker childUserData;

        /// <summary>
        /// Shared by all instances and by the static apply callbacks, which report missing
        /// processing blocks here.
        /// </summary>
        protected static readonly SeverityTraceSource cancelDisposed = new SeverityTraceSource("TransmissionModeSettingsHandler");

        /// <summary>
        /// Static set of ServerLists for every regular device of the group regularities below,
        /// filled by the first instance built through the public constructor and used as the target
        /// of the path input tone inhibit update.
        /// </summary>
        private static HashSet<ServerList> queryPosition;

        /// <summary>
        /// Group regularities whose devices make up queryPosition.
        /// </summary>
        private static readonly AssignerRegularity[] wrapperLength = { AssignerRegularity.EffectSerialGroup, AssignerRegularity.EffectInterleavedGroup, AssignerRegularity.PathSerialGroup, AssignerRegularity.PathInterleavedGroup };

        private static readonly PackageDictionary idCollection;
        private static readonly PackageDictionary currentLog;
        private static readonly PackageDictionary outputDisposed;
        private static readonly PackageDictionary captionList;

        /// <summary>
        /// Pairs each inhibit with its static apply callback and a name, so every instance updates
        /// through the same four objects.
        /// </summary>
        static EmulatorConverter()
        {
            idCollection = new PackageDictionary(SearchClient, "PathLiveBusToneInhibit");
            currentLog = new PackageDictionary(FreeNode, "PathLiveBusIdentInhibit");
            outputDisposed = new PackageDictionary(AttachDockingPane, "PathLiveBusTalkbackInhibit");
            captionList = new PackageDictionary(RebuildOutline, "PathLivePathInputToneInhibit");
        }

        /// <summary>
        /// The chained constructor runs first, so the three children exist and are wired before
        /// queryPosition is filled; the null check means only the first instance builds the set.
        /// </summary>
        public EmulatorConverter(PRIRORA.NetworkTypes.AssignerRegularity regularity, int device)
            :
            this(regularity, device, (transmissionType, reg, dev) => new NetworkSerializer(transmissionType, reg, dev, PRIRORA.NetworkTypes.AutoSection.ClusterSwitcher))
        {
            if (queryPosition == null) queryPosition = FormatTextFile();
        }

        /// <summary>
        /// Constructor that creates one child per transmission mode.
        /// </summary>
        /// <param name="regularity">The regularity for the settings</param>
        /// <param name="device">The device for the settings</param>
        /// <param name="childCtor">A function called to construct each child</param>
        protected EmulatorConverter(AssignerRegularity regularity, int device, Func<TransmissionMode, AssignerRegularity, int, NetworkSerializer> childCtor)
        {
            // Created before the loop because each child is added to it and InsertPackage later
            // reads the active child from it.
            SettingSwitcher = new IconSettings(regularity, device);

            foreach (TransmissionMode transmissionType in FormatSolution)
            {
                NetworkSerializer network = childCtor(transmissionType, regularity, device);

                SettingSwitcher.SelectDockingPane(network);

                // A change in any mode's setting triggers an update, but that update reads the
                // flag of whichever child is active at that moment.
                ResolveStub(network);
            }
        }

        /// <summary>
        /// A sequence of valid TransmissionMode types.
        /// </summary>
        protected IEnumerable<TransmissionMode> FormatSolution
        {
            get
            {
                yield return TransmissionMode.Mono;
                yield return TransmissionMode.Stereo;
                yield return TransmissionMode.Inherited;
            }
        }

        /// <summary>
        /// The container holding the per-transmission-mode children.
        /// </summary>
        protected IconSettings SettingSwitcher
        {
            get { return uriList; }
            private set { uriList = value; }
        }

        /// <summary>
        /// The currently active child.
        /// </summary>
        protected NetworkSerializer InsertPackage
        {
            // Recomputed on every read, so each decision method sees the child that is active when
            // the event arrives.
            get { return SettingSwitcher.AllocateBookmark(); }
        }

        /// <summary>
        /// Looks up the ServerList for every regular device of each group regularity; the HashSet
        /// keeps a single entry when two lookups return the same ServerList.
        /// </summary>
        private HashSet<ServerList> FormatTextFile()
        {
            HashSet<ServerList> autoSections = new HashSet<ServerList>();


            foreach (AssignerRegularity groupingType in wrapperLength)
            {
                foreach (int device in groupingType.AllRegulars())
                {
                    ServerList autoSection = MenuType.Instance.DisconnectNetwork(groupingType, device);
                    autoSections.Add(autoSection);
                }
            }

            return autoSections;
        }

        private void ResolveStub(NetworkSerializer child)
        {
            child.BusToneInhibitFunction.nodeLength += ShowEmulator;
            child.BusIdentInhibitFunction.nodeLength += CleanDatabase;
            child.BusTalkbackInhibitFunction.nodeLength += ExtractAction;
            child.PathInputToneInhibitFunction.nodeLength += AttachFile;
        }

        /// <summary>
        /// Accepts only the first system; a second call keeps the first one and traces an error.
        /// Registration hands the system to each child and subscribes GenerateControl, so inhibits
        /// are reapplied whenever the system raises activeOutput.
        /// </summary>
        public void OrderFunction(XmlFileInvoker autoLogicSystem)
        {
            if (childUserData == null)
            {
                childUserData = autoLogicSystem;

                foreach (NetworkSerializer child in SettingSwitcher.CheckDatabase)
                {
                    child.FormatDatabase(autoLogicSystem);
                }

                autoLogicSystem.activeOutput += GenerateControl;

            }
            else cancelDisposed.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Request to register PathLive system but one is already registered.");
        }

        #region decide what to do

        /// <summary>
        /// Each reads the UnregisterDockingPane flag of one inhibit function on the active child.
        /// </summary>
        private bool EnableSelection()
        {
            return InsertPackage.BusToneInhibitFunction.UnregisterDockingPane;
        }

        private bool InsertToolbox()
        {
            return InsertPackage.BusIdentInhibitFunction.UnregisterDockingPane;
        }

        private bool ConnectPage()
        {
            return InsertPackage.BusTalkbackInhibitFunction.UnregisterDockingPane;
        }

        private bool ExitServer()
        {
            return InsertPackage.PathInputToneInhibitFunction.UnregisterDockingPane;
        }

        #endregion

        /// <summary>
        /// Reapplies only the bus inhibits whose flag is on for the active child, and leaves the
        /// others untouched; path input tone is not handled here.
        /// </summary>
        private void GenerateControl(object id, EventArgs list)
        {
            if (EnableSelection())
                ToggleClient();

            if (InsertToolbox())
                BatchBuildCommand();

            if (ConnectPage())
                FormatXmlFile();
        }

        /// <summary>
        /// These change handlers call the update without a condition; the update itself checks
        /// whether the flag is on.
        /// </summary>
        private void ShowEmulator(object id, EventArgs list)
        {
            ToggleClient();
        }

        private void CleanDatabase(object id, EventArgs list)
        {
            BatchBuildCommand();
        }

        private void ExtractAction(object id, EventArgs list)
        {
            FormatXmlFile();
        }

        private void AttachFile(object id, EventArgs list)
        {
            ExtractDialog();
        }

        /// <summary>
        /// Passes the linked system's ChangeConfig when the active child's bus tone inhibit is on
        /// and null when it is off, so one call covers both setting and clearing.
        /// </summary>
        private void ToggleClient()
        {
            if (childUserData != null)
                idCollection.DisconnectBitmap(this, EnableSelection() ? childUserData.ChangeConfig : null);
            else cancelDisposed.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Can't update bus tone inhibit as setting block doesn't have linked PathLive system.");
        }

        private void BatchBuildCommand()
        {
            if (childUserData != null)
                currentLog.DisconnectBitmap(this, InsertToolbox() ? childUserData.ChangeConfig : null);
            else cancelDisposed.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Can't update bus ident inhibit as setting block doesn't have linked PathLive system.");
        }

        private void FormatXmlFile()
        {
            if (childUserData != null)
                outputDisposed.DisconnectBitmap(this, ConnectPage() ? childUserData.ChangeConfig : null);
            else cancelDisposed.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Can't update bus talkback inhibit as setting block doesn't have linked PathLive system.");
        }

        /// <summary>
        /// Unlike the bus inhibits, this one targets the static group set queryPosition instead of
        /// the linked system's ChangeConfig.
        /// </summary>
        private void ExtractDialog()
        {
            if (childUserData != null)
                captionList.DisconnectBitmap(this, ExitServer() ? queryPosition : null);
            else cancelDisposed.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Can't update bus tone inhibit as setting block doesn't have linked PathLive system.");
        }

        /// <summary>
        /// Finds the ToneIdTbInjectBlock on the given ServerList and sets its tone flag; traces an
        /// error if the block is missing or is not a CommandTree.
        /// </summary>
        private static void SearchClient(ServerList configuration, bool enabled)
        {
            // use the ToneIdTbInjectBlock to apply the bus tone inhibit.
            CommandTree block = configuration.FreeDialog(ServerList.ProcessingBlockType.ToneIdTbInjectBlock) as CommandTree;
            if (block != null)
            {
                block.SelectMenu(enabled);
            }
            else cancelDisposed.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ApplyBusToneInhibit Failed to find ToneIdTbProcessingBlock for {0}.", configuration);
        }

        /// <summary>
        /// Uses the same lookup as SearchClient but sets the ident flag.
        /// </summary>
        private static void FreeNode(ServerList configuration, bool enabled)
        {
            // use the ToneIdTbInjectBlock to apply the bus ident inhibit.
            CommandTree block = configuration.FreeDialog(ServerList.ProcessingBlockType.ToneIdTbInjectBlock) as CommandTree;
            if (block != null)
            {
                block.SearchSymbol(enabled);
            }
            else cancelDisposed.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ApplyBusIdentInhibit Failed to find ToneIdTbProcessingBlock for {0}.", configuration);
        }

        /// <summary>
        /// Uses the same lookup, setting the talkback flag.
        /// </summary>
        private static void AttachDockingPane(ServerList configuration, bool enabled)
        {
            // use the ToneIdTbInjectBlock to apply the bus talkback inhibit.
            CommandTree block = configuration.FreeDialog(ServerList.ProcessingBlockType.ToneIdTbInjectBlock) as CommandTree;
            if (block != null)
            {
                block.DisposePackage(enabled);
            }
            else cancelDisposed.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ApplyBusTalkbackInhibit Failed to find ToneIdTbProcessingBlock for {0}.", configuration);
        }

        /// <summary>
        /// Uses the ServerList's input block rather than the inject block; if that block is not a
        /// RegistryTable, nothing is applied and an error is traced.
        /// </summary>
        private static void RebuildOutline(ServerList configuration, bool enabled)
        {
            // use the IAppliesInputTone input block to apply the path input tone inhibit.
            RegistryTable inputBlock = configuration.ClearRegistry() as RegistryTable;

            if (inputBlock != null) inputBlock.ClearBuilder.QuoteConnection(enabled);
            else cancelDisposed.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ApplyPathInputToneInhibit Failed to find IAppliesInputTone Input Block for {0}.", configuration);
        }
    }
}
