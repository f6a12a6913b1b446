/*
 * Keeps a set of stored MixPasses keyed by Uid, plus one current and one revert MixPass, and
 * exposes them in two ways: as assigner functions registered on a ProcessingBlock and as console
 * commands. It also converts the whole set to and from a protobuf RegistryInfo for project files.
 * The constructor registers the assigner functions and then the console level. User actions from
 * those functions reach private handlers, which call the public store, apply and revert methods,
 * and most changes end by pushing fresh lists, notes, names and counters back out. The dictionary
 * and the two MixPass references are shared state guarded by one lock object. Saving flattens
 * MixPasses and their linked packet chains into arrays that refer to each other by index, and
 * loading rebuilds them and prunes Tournament positions that no longer match.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ProtoBuf;
using ProtoBuf.Meta;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.AudioServer.Automation;
using PRIRORA.AudioServer.Automation.AssignerFunctions;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.Severity;
using DiskConverter = AudioServer.MixPass;
using DockingPaneProvider = AudioServer.AutoPacket;
using PaneCollection = AudioServer.StoreMixPassAsAssignerFunction;
using PartitionType = AudioServer.RenameMixPassAssignerFunction;
using SolutionResolver = AudioServer.IntActionAssignerFunction;
using EditorContext = AudioServer.IntActionAssignerFunction;
using FormSite = AudioServer.Tournament;

#endregion Using Directives

// The MixPassStore is the point through which the application can select MixPasses to load and store.
// It stores the current and revert MixPasses, plus a list of user-generated MixPasses.

namespace AudioServer
{
    #region QueueInvoker

    /// <summary>
    /// State is touched from assigner handlers, console commands and project load/save. The
    /// dictionary and the current and revert references are guarded by mGraphicsState, and each
    /// lookup takes the lock only for the read so that any apply or refresh runs outside it.
    /// </summary>
    internal class QueueInvoker
    {
        #region Fields & Constructor

        /// <summary>
        /// Snapshot of the store for a project file. Each distinct MixPass is held once in
        /// MixPasses, and everything else refers to it by its position in that array.
        /// StoredMixPasses lists positions of the stored set, while RevertMixPass and
        /// CurrentMixPass are single positions, or -1 when there was none.
        /// </summary>
        [ProtoContract]
        public class RegistryInfo
        {
            /// <summary>
            /// Value for an absent revert or current MixPass position; it matches what
            /// IncreaseResource writes and UpdateBuilder accepts.
            /// </summary>
            public const int NoMixPassIndex = -1;

            /// <summary>
            /// Parameterless form needed by protobuf-net for deserialization. It starts every
            /// collection empty, so a field missing from the data still leaves a non-null
            /// collection. RevertMixPass and CurrentMixPass stay at 0 here, which reads as position
            /// 0 rather than -1.
            /// </summary>
            public RegistryInfo()
            {
                TournamentFunctionIds = new List<FunctionId>(0);
                AutoPacketLists = new ToolboxList[0];
                MixPasses = new DiskConverter.Memento[0];
                StoredMixPasses = new List<int>(0);
            }

            /// <summary>
            /// Used by DisableIcon; it stores the passed collection references as they are, without
            /// copying them.
            /// </summary>
            public RegistryInfo(List<FunctionId> tournamentFunctionIds, ToolboxList[] autoPacketLists,
                                DiskConverter.Memento[] mixPasses, List<int> storedMixPasses,
                                int revertMixPass, int currentMixPass)
            {
                TournamentFunctionIds = tournamentFunctionIds;
                AutoPacketLists = autoPacketLists;
                MixPasses = mixPasses;
                StoredMixPasses = storedMixPasses;
                RevertMixPass = revertMixPass;
                CurrentMixPass = currentMixPass;
            }

            /// <summary>
            /// One entry per Tournament position. A null entry marks an element that was discarded
            /// at save time, and keeping those nulls through serialization depends on ListXmlFile
            /// enabling SupportNull for field 1.
            /// </summary>
            [ProtoMember(1)]
            public List<FunctionId> TournamentFunctionIds { get; private set; }

            /// <summary>
            /// Each entry is one distinct packet chain written out from its head. MixPass mementos
            /// refer to these entries by the head-to-index map that IncreaseNode builds.
            /// </summary>
            [ProtoMember(2)]
            public ToolboxList[] AutoPacketLists { get; private set; }

            /// <summary>
            /// One memento per distinct MixPass, at the index that DisableIcon assigned to it in
            /// first-seen order.
            /// </summary>
            [ProtoMember(3)]
            public DiskConverter.Memento[] MixPasses { get; private set; }

            /// <summary>
            /// Positions in MixPasses, in the dictionary's enumeration order of the stored set at
            /// save time.
            /// </summary>
            [ProtoMember(4)]
            public List<int> StoredMixPasses { get; private set; }

            /// <summary>
            /// Position in MixPasses of the revert MixPass, or -1 if there was none.
            /// </summary>
            [ProtoMember(5)]
            public int RevertMixPass { get; private set; }

            /// <summary>
            /// Position in MixPasses of the current MixPass, or -1 if there was none; on load, -1
            /// falls back to the hub's default MixPass.
            /// </summary>
            [ProtoMember(6)]
            public int CurrentMixPass { get; private set; }

            /// <summary>
            /// Wrapper that lets a list of packet lists be serialized, because protobuf-net cannot
            /// carry a list of lists directly as nested repeated fields.
            /// </summary>
            [ProtoContract]
            public class ToolboxList
            {
                public ToolboxList()
                {
                    AutoPacketList = new List<DockingPaneProvider>();
                }

                public ToolboxList(List<DockingPaneProvider> autoPacketList)
                {
                    AutoPacketList = autoPacketList;
                }

                /// <summary>
                /// Packets in chain order, starting from the head; on load, UpdateClient relinks
                /// them by position through SetNextPacket.
                /// </summary>
                [ProtoMember(1)]
                public List<DockingPaneProvider> AutoPacketList { get; private set; }
            }
        }

        /// <summary>
        /// Asserts that the hub is not null, then builds the assigner functions and the console
        /// level. processingBlock and parentCmdLevel are used only during construction and are not
        /// kept.
        /// </summary>
        public QueueInvoker(AutomationSystem hub, ProcessingBlock processingBlock, CmdLevel parentCmdLevel)
        {
            PriroraAssert.Assert(hub != null);

            mHub = hub;

            FormatStream(processingBlock);
            SearchPath(parentCmdLevel);
        }

        /// <summary>
        /// Assigner functions created in FormatStream. After construction the class only writes to
        /// these to refresh what they show, or to change their validity.
        /// </summary>
        private LedEventTriggerSwitchAssignerFunction mAudLoadMixPass;
        private LedEventTriggerSwitchAssignerFunction mAudStoreCurrentMixPass;
        private PaneCollection mAudStoreCurrentMixPassAs;
        private ReadonlyMixPassListAssignerFunction mAudReadOnlyMixPassList;
        private ReadonlyMixPassIdNameAndDateAssignerFunction mAudReadOnlyRevertMixPassNameDate;
        private ReadonlyMixPassIdNameAndDateAssignerFunction mAudReadOnlyCurrentMixPassNameDate;
        private PartitionType mAudRenameMixPass;
        private SolutionResolver mAudLoadMixPassFromStore;
        private EditorContext mAudRemoveMixPass;
        private MixPassNotesAssignerFunction mAudMixPassNotes;
        private ReadonlyIntAssignerFunction mAudMixPassCounter;
        /// <summary>
        /// Previous current MixPass, set through ViewControl and loaded by the revert switch or the
        /// REVert command; may be null.
        /// </summary>
        private DiskConverter mRevertMixPass;
        /// <summary>
        /// MixPass last set through CloseReference; may be null, for example after NavigateTextFile
        /// clears it.
        /// </summary>
        private DiskConverter mCurrentMixPass;
        /// <summary>
        /// Backing field for UnsavedProjectData.
        /// </summary>
        private bool mUnsavedProjectData;

        /// <summary>
        /// Stored MixPasses keyed by Uid. ExtractSolution refuses a second MixPass with a Uid that
        /// is already present, so each Uid maps to exactly one stored object.
        /// </summary>
        private readonly Dictionary<int, DiskConverter> mStoredMixPasses = new Dictionary<int, DiskConverter>();
        /// <summary>
        /// Single lock for mStoredMixPasses, mRevertMixPass and mCurrentMixPass.
        /// </summary>
        private readonly object mGraphicsState = new object();
        /// <summary>
        /// Source of AutomationModeManager, AutomationPlayer and the Tournament used throughout.
        /// </summary>
        private readonly AutomationSystem mHub;

        #endregion Fields & Constructor

        #region Static Methods & Fields

        /// <summary>
        /// With SourceLevels.Warning only critical, error and warning events pass, so the many
        /// Information and Verbose traces stay silent unless the switch level is raised.
        /// </summary>
        private static readonly SeverityTraceSource sSlimShell = new SeverityTraceSource("MixPassStore", SourceLevels.Warning);

        #endregion Static Methods & Fields

        #region Private Methods to Build Presentation Layer

        #region Create Assigner Functions

        /// <summary>
        /// Creates each assigner function, keeps it in its field and registers it with the block.
        /// Handlers are bound here, so presses and edits arrive in ExtractControl, DeploySymbol,
        /// DetachAction, DisconnectFunction, ToggleDirectory, AddTemplate and CheckEmulator. The
        /// read-only functions have no handler and only receive data.
        /// </summary>
        private void FormatStream(ProcessingBlock processingBlock)
        {
            /////// Build Mix Pass Functions ///////

            // Load_Revert_Mix_Pass
            processingBlock.StoreAssignerFunction(mAudLoadMixPass =
                new LedEventTriggerSwitchAssignerFunction("LoadRevertMixPass", AssignerRegularity.PerConsole, 0, 0,
                                                          new[] {"Rvrt", "Revert"}, ExtractControl));
            // Runs right after mAudLoadMixPass is assigned and while mRevertMixPass is still null,
            // so the revert-load switch starts out invalid.
            ConnectPath();


            // Store_Mix
            processingBlock.StoreAssignerFunction(mAudStoreCurrentMixPass =
                new LedEventTriggerSwitchAssignerFunction("StoreMix", AssignerRegularity.PerConsole, 0, 0,
                                                          new[] {"Str", "Store", "Store Mix"}, DeploySymbol));

            // Store_Mix_As
            processingBlock.StoreAssignerFunction(mAudStoreCurrentMixPassAs =
                new PaneCollection("StoreMixAs", AssignerRegularity.PerConsole, 0, 0,
                                   new[] {"StrA", "Store As", "Store Mix As"}, DetachAction));

            // Read_Only_Mix_Pass_List
            processingBlock.StoreAssignerFunction(mAudReadOnlyMixPassList =
                new ReadonlyMixPassListAssignerFunction("MixPassList", AssignerRegularity.PerConsole, 0, 0,
                                                        new[] {"MxPs", "Mix Passes"}));

            // Read_Only_Revert_Mix_Pass_Name_Date
            processingBlock.StoreAssignerFunction(mAudReadOnlyRevertMixPassNameDate =
                new ReadonlyMixPassIdNameAndDateAssignerFunction("RevertPassInfo",
                                                                 AssignerRegularity.PerConsole, 0, 0,
                                                                 new[] {"RvPs", "Revert Pass"}));

            // Read_Only_Current_Mix_Pass_Name_Date
            processingBlock.StoreAssignerFunction(mAudReadOnlyCurrentMixPassNameDate =
                new ReadonlyMixPassIdNameAndDateAssignerFunction("CurrentPassInfo",
                                                                 AssignerRegularity.PerConsole, 0, 0,
                                                                 new[] {"CrPs", "Current Pass"}));

            // Rename_Mix_Pass
            processingBlock.StoreAssignerFunction(mAudRenameMixPass =
                new PartitionType("RenameMixPass",
                                  AssignerRegularity.PerConsole, 0, 0,
                                  new[] {"RnPs", "Rename Pass"}, DisconnectFunction));

            // Load_Mix_Pass
            processingBlock.StoreAssignerFunction(mAudLoadMixPassFromStore =
                new SolutionResolver("LoadMixPass", AssignerRegularity.PerConsole, 0, 0,
                                     new[] {"LdPs", "Load Pass"}, ToggleDirectory));

            // Remove_Mix_Pass
            processingBlock.StoreAssignerFunction(mAudRemoveMixPass =
                new EditorContext("RemoveMixPass",
                                  AssignerRegularity.PerConsole, 0, 0,
                                  new[] {"RmPs", "Remove Pass"}, AddTemplate));

            // Mix_Pass_Notes
            processingBlock.StoreAssignerFunction(mAudMixPassNotes =
                new MixPassNotesAssignerFunction("MixPassNotes",
                                                  AssignerRegularity.PerConsole, 0, 0,
                                                  new[] {"Note", "Mix Pass Notes"}, CheckEmulator));

            // Mix_Pass_Counter
            processingBlock.StoreAssignerFunction(mAudMixPassCounter =
                new ReadonlyIntAssignerFunction("MixPassCounter",
                                                AssignerRegularity.PerConsole, 0, 0, 0,
                                                LedColourType.NotSet, new[] {"PCtr", "Pass Count", "Mix Pass Counter"}));
        }

        #endregion Create Assigner Functions

        #endregion Private Methods to Build Presentation Layer

        #region Assigner Function Handlers

        /// <summary>
        /// Handler for the revert switch; it applies the revert MixPass without restoring its
        /// stored modes or protect states.
        /// </summary>
        private void ExtractControl()
        {
            UncheckBitmap();
        }

        #endregion Assigner Function Handlers

        #region Update Assigner Functions

        /// <summary>
        /// Validity follows whether a revert MixPass exists. ViewControl calls this after each
        /// revert change so the switch keeps matching mRevertMixPass.
        /// </summary>
        private void ConnectPath()
        {
            // Mix_Pass_Pair_Load_Switch
            mAudLoadMixPass.SetValidity(mRevertMixPass != null);
        }

        /// <summary>
        /// Copies the values under the lock and sends them after releasing it, so the assigner
        /// function never runs while the lock is held. The order sent is the dictionary's
        /// enumeration order.
        /// </summary>
        private void SearchVector()
        {
            List<DiskConverter> mixPasses;

            lock (mGraphicsState)
            {
                // ToList makes a separate list, so later changes to the dictionary do not affect
                // what is sent.
                mixPasses = mStoredMixPasses.Values.ToList();
            }

            // Read_Only_Mix_Pass_List
            mAudReadOnlyMixPassList.SendMixPasses(mixPasses);
        }

        /// <summary>
        /// Sends notes for stored, current and revert MixPasses together, keyed by Uid.
        /// CloseBookmark merges entries that are equal as MixPasses, so a MixPass that is both
        /// stored and current contributes its notes once.
        /// </summary>
        private void EditSymbol()
        {
            var notesByUid = new Dictionary<int, string>();
            foreach (DiskConverter mixPass in CloseBookmark())
                notesByUid.Add(mixPass.Uid, mixPass.UserNotes);

            // Mix_Pass_Notes
            mAudMixPassNotes.SendNotes(notesByUid);
        }

        #endregion Update Assigner Functions

        #region Service user requests from Assigner Functions

        /// <summary>
        /// Store handler. It re-stores the current MixPass object itself, capturing live automation
        /// modes and protect states, and does nothing when there is no current. If that object's
        /// Uid is already stored, ExtractSolution skips the add, but the MixPass is still restamped
        /// with the new date and snapshot and its rollback count is reset.
        /// </summary>
        private void DeploySymbol()
        {
            // redirect to the internal method
            DiskConverter mixPass = mCurrentMixPass;
            // The current MixPass is read once into a local so that the null check and the call
            // use the same reference.
            if (mixPass != null)
                ReplaceVector(mixPass, null, null);
        }

        /// <summary>
        /// Store-As handler. It clones the current MixPass, names the clone, stores it and then
        /// applies the clone. The original current MixPass is left untouched, and nothing happens
        /// when there is no current.
        /// </summary>
        private void DetachAction(string name)
        {
            // Blank names are asserted against here, whereas the rename handler logs them and
            // ignores the request.
            PriroraAssert.Assert(!string.IsNullOrWhiteSpace(name));

            // see if there is already a Current MixPass
            DiskConverter mixPass = mCurrentMixPass;
            // activeNames, used for the apply below, is one of the two origins for which
            // CloseReference does not move the old current into the revert.
            if (mixPass != null)
            {
                // copy the Current MixPass
                DiskConverter copyMixPass = mixPass.Clone();

                // rename it
                copyMixPass.SetName(name);

                // store the copy
                ReplaceVector(copyMixPass, null, null);

                // set it to be the current MixPass
                ReplaceResource(copyMixPass, NodeContext.activeNames);
            }
        }

        /// <summary>
        /// Rename handler. It searches the stored set, then the revert, then the current MixPass by
        /// Uid, and renames the match in place. A blank name or an unknown Uid is logged and the
        /// request is dropped.
        /// </summary>
        private void DisconnectFunction(int uid, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                sSlimShell.TraceEvent(TraceEventType.Error, 0,
                                      "RenameMixAction given blank name - ignoring rename request.");
                return;
            }

            // Passing false lets the rename also reach a revert or current MixPass that is not in
            // the stored set.
            DiskConverter mixPass = ShowBitmap(uid, false);

            if (mixPass == null)
            {
                sSlimShell.TraceEvent(TraceEventType.Warning, 0,
                                      "RenameMixAction failed to find MixPass with UID {0}", uid);
                return;
            }

            mixPass.SetName(name);
        }

        /// <summary>
        /// Notes handler. It uses the same stored-then-revert-then-current lookup as rename, and an
        /// unknown Uid is logged and ignored.
        /// </summary>
        private void CheckEmulator(int uid, string notes)
        {
            DiskConverter mixPass = ShowBitmap(uid, false);

            if (mixPass == null)
            {
                sSlimShell.TraceEvent(TraceEventType.Warning, 0,
                                      "SetNotesAction failed to find MixPass with UID {0}", uid);
                return;
            }

            mixPass.SetUserNotes(notes);
        }

        /// <summary>
        /// Load handler. Only the stored set is searched, and both the stored automation modes and
        /// the protect states are restored.
        /// </summary>
        private void ToggleDirectory(int uid)
        {
            ViewActivator(uid, true, true);
        }

        /// <summary>
        /// Remove handler for a single stored MixPass chosen by Uid.
        /// </summary>
        private void AddTemplate(int uid)
        {
            HideTreeNode(uid);
        }

        #endregion Service user requests from Assigner Functions

        #region Service Service To Testing From Assigner Functions

        /// <summary>
        /// Pushes a value to Mix_Pass_Counter.
        /// </summary>
        private void CloneStub(int count)
        {
            // Mix_Pass_Counter
            mAudMixPassCounter.SendValue(count);
        }

        /// <summary>
        /// Sends the current MixPass's UnstoredRollbackPassCount, or 0 when there is no current.
        /// </summary>
        private void CloneStub()
        {
            DiskConverter mixPass = mCurrentMixPass;

            CloneStub(mixPass?.UnstoredRollbackPassCount ?? 0);
        }

        #endregion Service To Testing From Assigner Functions

        #region Public Methods

        /// <summary>
        /// Stamps the MixPass with the local time and captures automation modes and protect states.
        /// Each comes from its argument, or, when that argument is null, live from the hub or
        /// TextFileResolver. It then stores the MixPass, resets its unstored rollback count to 0
        /// and refreshes the counter. mixPass must not be null, because it is used before any
        /// check.
        /// </summary>
        public void ReplaceVector(DiskConverter mixPass, IReadOnlyDictionary<AutoBlock, AutomationMode> autoPackets = null, IReadOnlyDictionary<AssignerRegularity, bool[]> palSettings = null)
        {
            // set the MixPass's timestamp
            mixPass.SetCreationDateTime(DateTime.Now);

            // encode the requested/current scene
            mixPass.SetStoredAutomationModes(autoPackets ?? mHub.AutomationModeManager.GetModesForBlocks());

            // encode the PAL settings
            mixPass.SetStoredProtectStates(palSettings ?? TextFileResolver.DisconnectFunction());

            // store it
            ExtractSolution(new[] {mixPass});

            // set the mixes
            mixPass.SetUnstoredRollbackPassCount( 0);

            // update Mix_Pass_Counter on FADERS
            CloneStub();
        }

        /// <summary>
        /// Adds each MixPass under its own short lock: null entries are logged as errors, and a Uid
        /// that is already present is logged and skipped. List and notes are refreshed once for the
        /// whole batch. Example: storing [A with Uid 5, null, B with Uid 5] adds only A.
        /// UnsavedProjectData is set even if nothing was added.
        /// </summary>
        public void ExtractSolution(IReadOnlyList<DiskConverter> listOfMixPasses)
        {
            // add it to the stored mix passes
            foreach (DiskConverter mixPass in listOfMixPasses)
            {
                if (mixPass == null)
                {
                    sSlimShell.TraceEvent(TraceEventType.Error, 0, "Request to store null MixPass.");
                    continue;
                }

                // The lock is taken per item, so another thread can add between items; the
                // ContainsKey test and the Add share one lock, so a duplicate Uid cannot slip in
                // between them.
                lock (mGraphicsState)
                {
                    if (mStoredMixPasses.ContainsKey(mixPass.Uid))
                    {
                        sSlimShell.TraceEvent(TraceEventType.Information, 0,
                                              "Request to store MixPass {0}, but it's already stored.",
                                              mixPass);
                        continue;
                    }

                    mStoredMixPasses.Add(mixPass.Uid, mixPass);
                }
            }

            // Marked before the refreshes, so the flag is already set when the assigner functions
            // receive the new list.
            UnsavedProjectData = true;

            // update Read_Only_Mix_Pass_List on FADERS
            SearchVector();

            // update Mix_Pass_Notes on FADERS
            EditSymbol();
        }

        /// <summary>
        /// Applies a MixPass by passing it and its origin to AutomationPlayer inside a
        /// SymbolSettings. With sendNext or sendPal set, it first restores the stored automation
        /// modes or protect states, skipping either one the MixPass never captured. A null MixPass
        /// asserts and returns without applying anything.
        /// </summary>
        public void ReplaceResource(DiskConverter mixPass, NodeContext type, bool sendNext = false,
                                    bool sendPal = false)
        {
            if (mixPass == null)
            {
                PriroraAssert.Assert(false, "MixPassStore.ApplyAsCurrentMixPass given null MixPass");
                return;
            }

            sSlimShell.TraceEvent(TraceEventType.Information, 0,
                                  "Applying MixPass \"{0}\" (origin {1})",
                                  mixPass.MixPassName, type.ToDescription());

            // Modes and protect states are restored before the player receives the MixPass.
            if (sendNext && (mixPass.StoredAutomationModes != null))
                mHub.AutomationModeManager.SetAutomationModes(mixPass.StoredAutomationModes);

            if (sendPal && (mixPass.StoredProtectStates != null))
                TextFileResolver.CheckEmulator(mixPass.StoredProtectStates);

            mHub.AutomationPlayer.ConnectPath(new SymbolSettings(mixPass, type));
        }

        /// <summary>
        /// Replaces the revert MixPass (null clears it). It then refreshes the revert name and
        /// date, the notes and the revert switch, in that order. The MixPass is not added to the
        /// stored set.
        /// </summary>
        public void ViewControl(DiskConverter mixPass)
        {
            lock (mGraphicsState)
            {
                mRevertMixPass = mixPass;
            }

            UnsavedProjectData = true;

            // update Revert_Mix_Pass_Id to new Revert Mix Pass Uid on FADERS
            ExitGroup();

            // update Mix_Pass_Notes on FADERS - since they have a Uid dependency
            EditSymbol();

            // update Revert_Mix_Pass_Load_Switch to correctly hide/unhide button
            ConnectPath();
        }

        /// <summary>
        /// Records a change of current MixPass. For any origin other than syncObjectLength and
        /// activeNames, when the new MixPass differs from the current one, the old current becomes
        /// the revert first. Example: with A current, CloseReference(B, reasonCount) makes A the
        /// revert and B the current, while CloseReference(B, activeNames) only makes B current. An
        /// old current of null clears the revert.
        /// </summary>
        public void CloseReference(DiskConverter mixPass, NodeContext type)
        {
            // if the change in Current Mix is not triggered by the device loading a MixPass, then set the revert
            // to the old Current
            if ((type != NodeContext.syncObjectLength) &&
                (type != NodeContext.activeNames) &&
                (mixPass != mCurrentMixPass))
                ViewControl(mCurrentMixPass); // this will update the FADERS Revert Mix button and Revert Mix Pass Date/Name

            // update the Current Mix Pass
            lock (mGraphicsState)
            {
                mCurrentMixPass = mixPass;
            }

            UnsavedProjectData = true;

            // update Current_Mix_Pass_Id, Current_Pass_Name and Current_Pass_Date on FADERS
            EditProject();

            // update Mix_Pass_Notes on FADERS - since they have a Uid dependency
            EditSymbol();

            CloneStub();
        }

        /// <summary>
        /// Sends the current MixPass, which may be null, to the current-pass name and date display.
        /// </summary>
        private void EditProject()
        {
            DiskConverter mixPass = mCurrentMixPass;

            // Current_Mix_Pass_Id
            mAudReadOnlyCurrentMixPassNameDate.SendMixPass(mixPass);
        }

        /// <summary>
        /// Sends the revert MixPass, which may be null, to the revert-pass name and date display.
        /// </summary>
        private void ExitGroup()
        {
            // this is updating Revert_Mix_Pass_Id
            mAudReadOnlyRevertMixPassNameDate.SendMixPass(mRevertMixPass);
        }

        /// <summary>
        /// Looks up the Uid under the lock and applies outside it, so ReplaceResource never runs
        /// while mGraphicsState is held. A missing Uid is logged and nothing is applied.
        /// </summary>
        private void ViewActivator(int uid, bool sendNext, bool sendPal)
        {
            DiskConverter mixPass = null;
            lock (mGraphicsState)
            {
                if (!mStoredMixPasses.TryGetValue(uid, out mixPass))
                {
                    sSlimShell.TraceEvent(TraceEventType.Error, 0,
                                          "ApplyStoredMixPass failed to find MixPass with UID {0}.", uid);
                }
            }

            // Loads pass reasonCount as their origin, which CloseReference treats as a change that
            // moves the old current into the revert.
            if (mixPass != null)
                ReplaceResource(mixPass, NodeContext.reasonCount, sendNext, sendPal);
        }

        /// <summary>
        /// Applies the revert MixPass with both restore flags left false, so its stored modes and
        /// protect states are not applied, unlike a load from the stored set.
        /// </summary>
        private void UncheckBitmap()
        {
            // make local copy of Revert MixPass in case it changes whilst executing
            DiskConverter mixPass;
            lock (mGraphicsState)
            {
                mixPass = mRevertMixPass;
            }

            if (mixPass != null)
                ReplaceResource(mixPass, NodeContext.reasonCount);
            else
                sSlimShell.TraceEvent(TraceEventType.Warning, 0, "No Revert MixPass to apply.");
        }

        /// <summary>
        /// With null, it empties the whole stored set without touching rollback counts or the
        /// counter. With a Uid, it removes that one entry, sets that MixPass's unstored rollback
        /// count to 1 and refreshes the counter. Either way, including an unknown Uid, it marks
        /// unsaved data and refreshes the list; the notes are not refreshed here.
        /// </summary>
        private void HideTreeNode(int? uid)
        {
            lock (mGraphicsState)
            {
                if (uid != null)
                {
                    DiskConverter mixPass;
                    if (!mStoredMixPasses.TryGetValue(uid.Value, out mixPass))
                        sSlimShell.TraceEvent(TraceEventType.Error, 0,
                                              "RemoveStoredMixPass failed to find mix pass to remove with UID {0}.",
                                              uid);
                    else
                    {
                        // The MixPass object is only dropped from the dictionary; if it is also
                        // the current or the revert, it stays in that role.
                        mStoredMixPasses.Remove(uid.Value);
                        // handle the mix pass' mix removal
                        mixPass.SetUnstoredRollbackPassCount( 1);

                        // update Mix_Pass_Counter on FADERS
                        CloneStub();
                    }
                }
                else
                    mStoredMixPasses.Clear();
            }

            // Reached even when the Uid was not found, so a failed removal still marks the project
            // as unsaved.
            UnsavedProjectData = true;
            // update Read_Only_Mix_Pass_List on FADERS
            SearchVector();
        }

        /// <summary>
        /// Returns a new set holding the stored MixPasses plus the current and revert ones when
        /// set. It is built under the lock, so the caller can enumerate it freely afterwards.
        /// </summary>
        private HashSet<DiskConverter> CloseBookmark()
        {
            HashSet<DiskConverter> mixPasses;
            lock (mGraphicsState)
            {
                mixPasses = new HashSet<DiskConverter>(mStoredMixPasses.Values);

                if (mCurrentMixPass != null)
                    mixPasses.Add(mCurrentMixPass);

                if (mRevertMixPass != null)
                    mixPasses.Add(mRevertMixPass);
            }

            return mixPasses;
        }

        /// <summary>
        /// Searches the stored set first. Only when that misses and activeKeywords is false are the
        /// revert and then the current checked by Uid. Example: Uid 7 is not stored and the revert
        /// has Uid 7, so the revert is returned even if the current also has Uid 7.
        /// </summary>
        private DiskConverter ShowBitmap(int uid, bool activeKeywords = false)
        {
            DiskConverter mixPass;

            lock (mGraphicsState)
            {
                mStoredMixPasses.TryGetValue(uid, out mixPass);

                // The revert is checked before the current, so when both share a Uid the revert
                // wins.
                if ((mixPass == null) && !activeKeywords)
                {
                    if ((mRevertMixPass != null) && (mRevertMixPass.Uid == uid))
                        mixPass = mRevertMixPass;
                    else if ((mCurrentMixPass != null) && (mCurrentMixPass.Uid == uid))
                        mixPass = mCurrentMixPass;
                }
            }

            return mixPass;
        }

        /// <summary>
        /// Refreshes whichever displays show the given MixPass: the list when its Uid is stored,
        /// the current info when it is the current, and the revert info when it is the revert. It
        /// changes no state.
        /// </summary>
        public void RemoveResource(DiskConverter mixPass)
        {
            PriroraAssert.Assert(mixPass != null);

            bool isStored;
            lock (mGraphicsState)
            {
                isStored = mStoredMixPasses.ContainsKey(mixPass.Uid);
            }

            // if this is getting unloaded then tell FADERS
            if (isStored)
                SearchVector();

            // Compares object references, which is what decides whether the current display is
            // refreshed.
            if (mixPass == mCurrentMixPass)
                EditProject();

            if (mixPass == mRevertMixPass)
                ExitGroup();
        }

        /// <summary>
        /// Refreshes the notes only when the MixPass is stored, current or revert, so edits to
        /// unrelated MixPasses send nothing.
        /// </summary>
        public void RebuildBookmark(DiskConverter mixPass)
        {
            if (CloseBookmark().Contains(mixPass))
            {
                // update Mix_Pass_Notes on FADERS
                EditSymbol();
            }
        }

        #region System Console

        /// <summary>
        /// Builds a MixPassStore console level with six commands and adds it under the parent
        /// level. The LOAD and INfo commands read their Uid from the command interpreter, and
        /// SToreAs reads its name from it.
        /// </summary>
        private void SearchPath(CmdLevel parentCmdLevel)
        {
            CmdLevel mixPassStoreLevel = new CmdLevel("MixPassStore", "Stored MixPass diagnostics")
                .AddCmd(new Cmd("SHOw", "Lists all stored MixPasses", RemoveXmlFile))
                .AddCmd(new Cmd("LOAD", "<MixPass UID> Loads the specified MixPass", BatchBuildGroup))
                .AddCmd(new Cmd("STOre", "Stores the current MixPass in the list of stored MixPasses",
                                 SaveStub))
                .AddCmd(new Cmd("SToreAs", "<Name> Clones the current MixPass, renames clone, then Loads it and Stores it",
                                 FindToolbox))
                .AddCmd(new Cmd("REVert", "Loads the Revert MixPass", ViewBuilder))
                .AddCmd(new Cmd("INfo", "<MixPass UID> shows info for the specified MixPass", TestRegistry));

            parentCmdLevel.AddCmd(mixPassStoreLevel);
        }

        /// <summary>
        /// Holds the lock through all the printing, so the stored, revert and current sections
        /// reflect one consistent moment.
        /// </summary>
        private void RemoveXmlFile()
        {
            lock (mGraphicsState)
            {
                Console.WriteLine("Stored MixPasses:");
                foreach (DiskConverter mixPass in mStoredMixPasses.Values)
                    PrintMixPass("- ", mixPass);
                Console.WriteLine();

                Console.WriteLine("Revert MixPass:");
                PrintMixPass("- ", mRevertMixPass);
                Console.WriteLine();

                Console.WriteLine("Current MixPass:");
                PrintMixPass("- ", mCurrentMixPass);
            }
        }

        private void PrintMixPass(string prefixString, DiskConverter mixPass)
        {
            if (mixPass != null)
                Console.WriteLine("{0}UID {1}: \"{2}\"", prefixString, mixPass.Uid, mixPass.MixPassName);
            else
                Console.WriteLine("{0}None", prefixString);
        }

        /// <summary>
        /// Reads the Uid from the interpreter. It checks stored membership first so that a bad Uid
        /// gets a console hint, and a found MixPass is loaded with its modes and protect states
        /// restored.
        /// </summary>
        private void BatchBuildGroup()
        {
            int uid = Singleton<Interp>.Instance.GetInt();

            bool found;
            lock (mGraphicsState)
            {
                found = mStoredMixPasses.ContainsKey(uid);
            }

            if (found)
                ViewActivator(uid, true, true);
            else
                Console.WriteLine("No MixPass with UID {0} in main stored MixPass list. Use SHOW command to check valid UIDs.", uid);
        }

        /// <summary>
        /// Console form of Store; the null check gives a console message instead of DeploySymbol
        /// silently doing nothing.
        /// </summary>
        private void SaveStub()
        {
            if (mCurrentMixPass != null)
                DeploySymbol();
            else
                Console.WriteLine("There's no stored Current MixPass, so not storing.");
        }

        /// <summary>
        /// The name token is read only when a current MixPass exists, and DetachAction asserts that
        /// it is not blank.
        /// </summary>
        private void FindToolbox()
        {
            if (mCurrentMixPass != null)
            {
                string name = Singleton<Interp>.Instance.GetToken();
                DetachAction(name);
            }
            else
                Console.WriteLine("There's no stored Current MixPass, so not storing.");
        }

        /// <summary>
        /// Console form of the revert switch, with a message when there is no revert MixPass.
        /// </summary>
        private void ViewBuilder()
        {
            if (mRevertMixPass != null)
                UncheckBitmap();
            else
                Console.WriteLine("There's no stored Revert MixPass, so not reverting.");
        }

        /// <summary>
        /// Searches the stored, current and revert MixPasses by Uid, unlike LOAD, which accepts
        /// only stored ones. When several match, the first in set enumeration order is printed.
        /// </summary>
        private void TestRegistry()
        {
            int uid = Singleton<Interp>.Instance.GetInt();
            DiskConverter mixpass = null;
            bool found = false;

            // CloseBookmark gives a snapshot, so the search runs without holding the lock.
            foreach (var mix in CloseBookmark())
            {
                if (mix.Uid == uid)
                {
                    mixpass = mix;
                    found = true;
                    break;
                }
            }

            if (found)
            {
                mixpass.PrintSummary();
                Console.WriteLine("\nUserNotes:\n{0}", mixpass.UserNotes);
            }
            else
                Console.WriteLine("No MixPass with UID {0} in main stored MixPass list. Use SHOW command to check valid UIDs.", uid);
        }
        #endregion System Console

        #region Properties

        /// <summary>
        /// Set to true by storing, removal, changes of revert or current, and AllocateToolbar; only
        /// AllocateMemory sets it back to false.
        /// </summary>
        public bool UnsavedProjectData
        {
            get { return mUnsavedProjectData; }
            private set { mUnsavedProjectData = value; }
        }

        #endregion Properties

        #endregion Public Methods

        #region Project Loading and Saving

        /// <summary>
        /// Meant to be applied to the RuntimeTypeModel before RegistryInfo is serialized or
        /// deserialized. It lets field 1, TournamentFunctionIds, keep the null entries that mark
        /// discarded positions.
        /// </summary>
        public static void ListXmlFile(RuntimeTypeModel model)
        {
            model[typeof(RegistryInfo)][1].SupportNull = true;
        }

        /// <summary>
        /// Resets to an empty project. It clears the stored set and the revert, then clears the
        /// current using the syncObjectLength origin so the just-cleared revert is not repopulated.
        /// It then empties the Tournament and applies the hub's default MixPass. Afterwards the
        /// Tournament and store are empty, as LoadTextFile requires.
        /// </summary>
        public void NavigateTextFile()
        {
            // remove all MixPasses
            HideTreeNode(null);

            // remove the revert
            ViewControl(null);

            // remove the current
            CloseReference(null, NodeContext.syncObjectLength);

            // remove the tournament entries
            mHub.Tournament.Clear();

            // load the default mix pass
            ReplaceResource(AutomationSystem.DisableQueue(), NodeContext.syncObjectLength);
        }

        /// <summary>
        /// Builds a RegistryInfo from a snapshot taken under the lock. It gives each distinct
        /// MixPass an index in first-seen order and records Tournament FunctionIds, with null for
        /// discarded positions. It then flattens the distinct packet chains and writes one memento
        /// per MixPass. Example: stored {A, B}, revert B and current C give A=0, B=1, C=2,
        /// StoredMixPasses [0, 1], RevertMixPass 1 and CurrentMixPass 2.
        /// </summary>
        public RegistryInfo DisableIcon()
        {
            //////////////////////
            // Prepare the data //
            //////////////////////

            List<DiskConverter> storedAndSavedAndCurrentMixPasses;
            DiskConverter revertMixPass;
            DiskConverter currentMixPass;
            lock (mGraphicsState)
            {
                storedAndSavedAndCurrentMixPasses = mStoredMixPasses.Values.ToList();
                revertMixPass = mRevertMixPass;
                currentMixPass = mCurrentMixPass;
            }

            // Revert and current are appended after the stored MixPasses, so stored ones get the
            // lowest indices. A null revert or current is dropped here and later saved as -1.
            List<DiskConverter> allMixPasses =
                storedAndSavedAndCurrentMixPasses.Concat(new[] {revertMixPass, currentMixPass}).WhereNotNull().ToList();

            List<FunctionId> orderedTournamentIds;
            HashSet<int> indicesOfDiscarded;
            // The discarded Tournament positions are passed on so that packet flattening and every
            // memento skip them.
            orderedTournamentIds = CloseXmlFile(out indicesOfDiscarded);

            // Keyed by MixPass equality, so a MixPass that is both stored and revert, or revert
            // and current, is saved once and its roles share one index.
            var mixPassUniqueIndices = new Dictionary<DiskConverter, int>();
            int index = 0;
            foreach (DiskConverter mixPass in allMixPasses)
            {
                if (!mixPassUniqueIndices.ContainsKey(mixPass))
                {
                    mixPassUniqueIndices.Add(mixPass, index++);
                }
            }

            // autoPacketStartHeads maps each distinct chain head to its index in autoPacketLists;
            // GenerateMemento uses it to refer to chains by index.
            var autoPacketLists = IncreaseNode(mixPassUniqueIndices.Keys.ToList(), indicesOfDiscarded, out var autoPacketStartHeads);

            var mixPasses = new DiskConverter.Memento[mixPassUniqueIndices.Count];
            foreach (var item in mixPassUniqueIndices)
            {
                DiskConverter mixPass = item.Key;
                int mixPassUniqueIndex = item.Value;
                // Each memento goes to its MixPass's index, so the array order matches the indices
                // used for stored, revert and current.
                DiskConverter.Memento memento = mixPass.GenerateMemento(autoPacketStartHeads, indicesOfDiscarded);
                mixPasses[mixPassUniqueIndex] = memento;
            }

            var storedMixPassIndices = new List<int>(storedAndSavedAndCurrentMixPasses.Count);
            foreach (DiskConverter mixPass in storedAndSavedAndCurrentMixPasses)
            {
                int mixPassUniqueIndex;
                // Every stored MixPass was put into allMixPasses above, so a failed lookup means
                // the data is inconsistent and the save is aborted.
                if (!IncreaseResource(mixPass, mixPassUniqueIndices, out mixPassUniqueIndex))
                {
                    sSlimShell.TraceEvent(TraceEventType.Error, 0,
                                          "GenerateMixPassStoreMemento failed to find stored MixPass {0} in internal data",
                                          mixPass.MixPassName);
                    throw new Exception("MixPassStore Project save internal error: can't find stored MixPass.");
                }

                storedMixPassIndices.Add(mixPassUniqueIndex);
            }

            int revertMixPassUniqueIndex;
            int currentMixPassUniqueIndex;
            // IncreaseResource reports success for null, so a missing revert or current becomes -1
            // instead of an error.
            if (!IncreaseResource(revertMixPass, mixPassUniqueIndices, out revertMixPassUniqueIndex) ||
                !IncreaseResource(currentMixPass, mixPassUniqueIndices, out currentMixPassUniqueIndex))
            {
                sSlimShell.TraceEvent(TraceEventType.Error, 0,
                                      "GenerateMixPassStoreMemento failed to find revert and current MixPasses \"{0}\" and \"{1}\" in internal data",
                                      revertMixPass.MixPassName, currentMixPass.MixPassName);
                throw new Exception("MixPassStore Project save internal error: can't find revert/current MixPass.");
            }

            // Guarded so the message is only built when Information tracing is on.
            if (sSlimShell.Switch.ShouldTrace(TraceEventType.Information))
            {
                sSlimShell.TraceEvent(TraceEventType.Information, 0,
                                      "Generated memento with {0} unique MixPasses (from {1} total), {2} unique AutoPacket lists and {3} Tournament elements.",
                                      mixPasses.Length, allMixPasses.Count, autoPacketLists.Length, orderedTournamentIds.Count);
            }
            
            return new RegistryInfo(orderedTournamentIds, autoPacketLists, mixPasses, storedMixPassIndices,
                                    revertMixPassUniqueIndex, currentMixPassUniqueIndex);
        }

        /// <summary>
        /// Restores from a RegistryInfo. It resolves FunctionIds into Tournament elements, relinks
        /// packet chains and rebuilds the MixPasses. Positions that failed to resolve or that have
        /// no packet in any MixPass are then removed from both the elements and every packet list.
        /// Finally it fills the Tournament, stores the stored set, sets the revert and applies the
        /// current with the syncObjectLength origin. currentResolver returns the applied current,
        /// which is the hub default when none was saved.
        /// </summary>
        public void LoadTextFile(RegistryInfo memento, out DiskConverter currentResolver)
        {
            /////////////
            // Tournament
            List<int> invalidTournamentIndices;
            // Unresolved positions stay as null elements, and their indices are collected for the
            // removal step.
            var createdTournamentElements = ReduceSelection(memento.TournamentFunctionIds, out invalidTournamentIndices);

            //////////////////////
            // create Autopackets
            DockingPaneProvider[] autoPacketStartHeads = UpdateClient(memento.AutoPacketLists);

            ///////////////
            // create MixPasses
            DiskConverter.Memento[] allMixPassMementos = memento.MixPasses;
            var mixPasses = new List<DiskConverter>(allMixPassMementos.Length);
            foreach (DiskConverter.Memento mixPassMemento in allMixPassMementos)
                mixPasses.Add(DiskConverter.BuildMixPassFromMemento(mixPassMemento, autoPacketStartHeads));

            /////////////

            // get rid of Tournament entries for mixes that don't exist, or vice versa (if loading e.g. Project files from old Legacy device into Genesis-H this can happen)
            List<int> discardedIndices = FreeNode(createdTournamentElements.Length, mixPasses);
            AutomatedEntity[] validTournamentElements = createdTournamentElements;
            List<DiskConverter> newMixPasses = mixPasses;

            // Removal runs only when there is something to remove, so a clean file keeps the
            // arrays exactly as built.
            if (invalidTournamentIndices.Count > 0 || discardedIndices.Count > 0)
            {
                // for use of ExtractResource, need an ordered HashSet
                var indicesToRemove = new HashSet<int>(discardedIndices);
                // Both sources only produce indices below the Tournament element count, which
                // ReplaceProcess relies on when it sizes its output as count minus set size. The
                // union also stops an index found by both sources from being counted twice.
                indicesToRemove.UnionWith(invalidTournamentIndices);

                sSlimShell.TraceEvent(TraceEventType.Information, 0,
                                      "LoadMixPassStoreMemento found {0} stored entries with no corresponding Function, {1} with no MixPass Data giving {2} to remove.",
                                      invalidTournamentIndices.Count, discardedIndices.Count, indicesToRemove.Count);

                // TickCount is in milliseconds, so the difference is divided by 1000 to report
                // seconds.
                int startTickCount = Environment.TickCount;
                ReplaceProcess(createdTournamentElements, mixPasses, indicesToRemove, out validTournamentElements, out newMixPasses);
                sSlimShell.TraceEvent(TraceEventType.Information, 0,
                                      "Removing {0} unnecessary Tournament/MixPass entries took {1}s.",
                                      indicesToRemove.Count, (Environment.TickCount - startTickCount) / 1000.0);
            }

            // Loading refuses to add to a non-empty Tournament; NavigateTextFile is what empties
            // it.
            if (mHub.Tournament.Count != 0)
            {
                sSlimShell.TraceEvent(TraceEventType.Error, 0,
                                      "LoadMixPassStoreMemento: Tournament isn't empty before adding loaded elements.");
                throw new Exception("MixPassStore project load error: Tournament isn't empty");
            }

            // Any duplicate reported while adding the elements aborts the load with an exception.
            mHub.Tournament.AddElements(validTournamentElements, out var numDuplicates);
            if (numDuplicates != 0)
            {
                sSlimShell.TraceEvent(TraceEventType.Error, 0,
                                      "LoadMixPassStoreMemento: Tournament.AddElements reported {0} duplicate AutomatedEntity(s).",
                                      numDuplicates);
                throw new Exception("MixPassStore project load error: Tournament.AddElements found duplicates");
            }

            ////
            //// retrieve stored, revert and current mix passes
            ////
            List<DiskConverter> storedMixPasses = new List<DiskConverter>(memento.StoredMixPasses.Count);
            // Indices refer to the memento's MixPass order. ReplaceProcess keeps one MixPass per
            // original in the same order, only with shorter packet lists, so these indices stay
            // valid after removal.
            foreach (int storedMixPassUniqueIndex in memento.StoredMixPasses)
            {
                DiskConverter storedMixPass;
                if (!UpdateBuilder(storedMixPassUniqueIndex, newMixPasses, out storedMixPass))
                {
                    sSlimShell.TraceEvent(TraceEventType.Error, 0,
                                          "LoadMixPassStoreMemento: Loaded stored MixPass index {0}, but no corresponding MixPass was loaded.",
                                          storedMixPassUniqueIndex);
                    throw new Exception("MixPassStore project load internal error: Can't find loaded stored MixPass " +
                                        storedMixPassUniqueIndex);
                }

                // any null mix passes might have been removed, so check before storing it
                if (storedMixPass != null)
                    storedMixPasses.Add(storedMixPass);
            }

            // Only an assertion. If the store were not empty, ExtractSolution would skip any
            // loaded MixPass whose Uid is already present.
            PriroraAssert.Assert(mStoredMixPasses.Count == 0, "LoadMixPassStoreMemento: MixPass store isn't empty.");
            // Storing marks the project unsaved and refreshes the list and notes.
            ExtractSolution(storedMixPasses);

            // get the actual revert mix pass for the revert and current mix pass index (which may be the empty mix)
            int revertMixPassUniqueIndex = memento.RevertMixPass;
            int currentMixPassUniqueIndex = memento.CurrentMixPass;
            DiskConverter revertMixPass;
            DiskConverter currentMixPass;
            // An index of -1 gives a null MixPass and counts as found; an index outside the loaded
            // list aborts the load.
            if (!UpdateBuilder(revertMixPassUniqueIndex, newMixPasses, out revertMixPass) ||
                !UpdateBuilder(currentMixPassUniqueIndex, newMixPasses, out currentMixPass))
            {
                sSlimShell.TraceEvent(TraceEventType.Error, 0,
                                      "LoadMixPassStoreMemento: Loaded revert/current MixPass index {0}/{1}, but missing corresponding loaded MixPass.",
                                      revertMixPassUniqueIndex, currentMixPassUniqueIndex);
                throw new Exception("MixPassStore project load internal error: Can't find loaded revert/current MixPass");
            }

            if (currentMixPass == null)
            {
                // if the current MixPass was null, then the empty mix pass wasn't stored, so use the internal default
                currentMixPass = AutomationSystem.DisableQueue();
            }

            // The revert is set directly, before the current is applied. The apply passes false
            // for both restore flags, so the current's stored modes and protect states are not
            // applied here.
            ViewControl(revertMixPass);
            // syncObjectLength is one of the origins that CloseReference excludes, so applying the
            // current does not overwrite the revert just set.
            ReplaceResource(currentMixPass, NodeContext.syncObjectLength);

            if (sSlimShell.Switch.ShouldTrace(TraceEventType.Information))
            {
                sSlimShell.TraceEvent(TraceEventType.Information, 0,
                                      "LoadMixPassStoreMemento loaded {0} unique MixPasses, {1} unique packet lists, {2} Tournament elements ({3} stored).",
                                      newMixPasses.Count, autoPacketStartHeads.Length, validTournamentElements.Length, createdTournamentElements.Length);
                sSlimShell.TraceEvent(TraceEventType.Information, 0,
                                      "{0} stored MixPasses, Revert = \"{1}\", Current = \"{2}\".",
                                      storedMixPasses.Count, revertMixPass?.MixPassName ?? "None", currentMixPass?.MixPassName ?? "None");
            }

            // The same MixPass that was applied, including the default when none was saved.
            currentResolver = currentMixPass;
        }

        /// <summary>
        /// The only place the unsaved flag is cleared.
        /// </summary>
        public void AllocateMemory()
        {
            UnsavedProjectData = false;
        }

        /// <summary>
        /// Marks the project as having unsaved changes.
        /// </summary>
        public void AllocateToolbar(DiskConverter mixPass)
        {
            UnsavedProjectData = true;
        }

        #endregion Project Loading and Saving

        #region Helper Methods
        /// <summary>
        /// Finds Tournament positions where no MixPass has a non-null packet. Packet lists are
        /// first deduplicated by reference, so MixPasses sharing a list are checked once. Example:
        /// lists X=[p, null, null] and Y=[null, q]. Position 0 is used by X and position 1 by Y. At
        /// position 2, X holds null and Y is too short, so position 2 is unused and Y is dropped
        /// from later checks.
        /// </summary>
        private List<int> FreeNode(int numTournamentElements, IReadOnlyList<DiskConverter> mixPasses)
        {
            int tickStartCount = Environment.TickCount;
            var unusedTournamentIndices = new List<int>();
            // A list is tested only once however many MixPasses hold it.
            HashSet<IReadOnlyList<DockingPaneProvider>> mixPassPacketLists = new HashSet<IReadOnlyList<DockingPaneProvider>>(mixPasses.Select(mixPass => mixPass.MixData));
            List<IReadOnlyList<DockingPaneProvider>> mixPassesToRemove = new List<IReadOnlyList<DockingPaneProvider>>();
            for (int tournamentIndex = 0; tournamentIndex < numTournamentElements; tournamentIndex++)
            {
                bool validForSomeMixPass = false;
                foreach (var mixPassPacketList in mixPassPacketLists)
                {
                    // A list shorter than the position can hold no packet there or at later
                    // positions, so it is queued for removal. The removal happens after the loop,
                    // because the set cannot change while it is being enumerated.
                    if (tournamentIndex >= mixPassPacketList.Count)
                    {
                        mixPassesToRemove.Add(mixPassPacketList);
                        continue;
                    }

                    // unused Tournament elements are marked with a null packet in all mix passes
                    if (mixPassPacketList[tournamentIndex] != null)
                    {
                        validForSomeMixPass = true;
                        break;
                    }
                }

                // in one of the MixPasses, the packet is null, so not valid (unless the packet was null in all MixPasses --
                //  that can happen when the Tournament has blank entries in it)
                if (!validForSomeMixPass)
                    unusedTournamentIndices.Add(tournamentIndex);

                // Queued short lists leave the set before the next position is checked.
                if (mixPassesToRemove.Count > 0)
                {
                    // there are MixPass PacketList heads that are actually shorter than hte Tournament total - this can 
                    //  be caused by Load Tournament when it splices in the PacketList of a MixPass
                    foreach (var mixPassToRemove in mixPassesToRemove)
                    {
                        mixPassPacketLists.Remove(mixPassToRemove);
                    }
                }
            }

            sSlimShell.TraceEvent(TraceEventType.Information, 0,
                                  "CheckForUnusedTournamentEntries took {0}s and found {1} entries.",
                                  (Environment.TickCount - tickStartCount) / 1000.0, unusedTournamentIndices.Count);

            return unusedTournamentIndices;
        }

        /// <summary>
        /// Builds new arrays with the given positions taken out. The Tournament element array is
        /// compacted, and each MixPass is rebuilt through the DiskConverter(packets, source)
        /// constructor with the same positions removed. Packet i therefore still lines up with
        /// element i. Example: removing {1} from elements [e0, e1, e2] and packets [p0, p1, p2]
        /// gives [e0, e2] and [p0, p2]. The count and order of MixPasses are kept.
        /// </summary>
        private void ReplaceProcess(IReadOnlyList<AutomatedEntity> oldTournamentElements,
                                            IReadOnlyList<DiskConverter> oldMixPasses,
                                            HashSet<int> indicesToRemove,
                                            out AutomatedEntity[] newTournamentElements,
                                            out List<DiskConverter> newMixPasses)
        {
            int countToRemove = indicesToRemove.Count;
            // Exact size, which relies on every index in indicesToRemove being below the old
            // element count.
            newTournamentElements = new AutomatedEntity[oldTournamentElements.Count - countToRemove];
            int totalElementsToScan = oldTournamentElements.Count;
            int newElementIndex = 0;
            for (int oldElementIndex = 0; oldElementIndex < totalElementsToScan; oldElementIndex++)
            {
                if (!indicesToRemove.Contains(oldElementIndex))
                {
                    newTournamentElements[newElementIndex] = oldTournamentElements[oldElementIndex];
                    newElementIndex++;
                }
            }

            newMixPasses = new List<DiskConverter>(oldMixPasses.Count);
            for (var mixPassIndex = 0; mixPassIndex < oldMixPasses.Count; mixPassIndex++)
            {
                var mixPass = oldMixPasses[mixPassIndex];
                var oldPacketList = mixPass.MixData;
                // The capacity is only a size hint; a packet list shorter than the Tournament
                // simply loses whichever removed positions it contains.
                var newPacketList = new List<DockingPaneProvider>(Math.Min(mixPass.MixData.Count, newTournamentElements.Length));
                int numOldPackets = oldPacketList.Count; 
                for (int oldPacketIndex = 0; oldPacketIndex < numOldPackets; oldPacketIndex++)
                {
                    if (!indicesToRemove.Contains(oldPacketIndex))
                    {
                        newPacketList.Add(oldPacketList[oldPacketIndex]);
                    }
                }

                var newPacketListArray = newPacketList.ToArray();
                // A new MixPass is built per original, even when no position fell inside its
                // packet list.
                newMixPasses.Add(new DiskConverter(newPacketListArray, mixPass));
            }
        }

        /// <summary>
        /// Walks Tournament indices 0 to MaxIndex inclusive, so the list has MaxIndex+1 entries. A
        /// discarded element keeps a null placeholder so that later positions keep their indices,
        /// and its position is returned in indicesOfDiscarded. Example: MaxIndex 2 with index 1
        /// discarded gives [id0, null, id2] and {1}.
        /// </summary>
        private List<FunctionId> CloseXmlFile(out HashSet<int> indicesOfDiscarded)
        {
            FormSite tournament = mHub.Tournament;

            int numElements = tournament.MaxIndex;

            var orderedTournamentIds = new List<FunctionId>(numElements + 1);
            indicesOfDiscarded = new HashSet<int>();
            // The loop uses <= because MaxIndex is the last valid index, not a count.
            for (int i = 0; i <= numElements; i++)
            {
                AutomatedEntity tournamentElement = tournament.GetElement(i, out var discarded);

                if (!discarded)
                    orderedTournamentIds.Add(tournamentElement.GetFunctionId());
                else
                {
                    // The null placeholder is why SupportNull is needed on field 1.
                    orderedTournamentIds.Add(null);
                    indicesOfDiscarded.Add(i);
                    if (sSlimShell.Switch.ShouldTrace(TraceEventType.Verbose))
                        sSlimShell.TraceEvent(TraceEventType.Verbose, 0,
                                              "BuildTournamentFunctionIdList skipping Function {0} at index {1} as it's Discarded.",
                                              tournamentElement.GetFunctionId(), i);
                }
            }

            return orderedTournamentIds;
        }

        /// <summary>
        /// Resolves each FunctionId through WindowTable.OrderResource into an element at the same
        /// position, so the result has one entry per memento entry. A null id or an id that cannot
        /// be resolved leaves a null element and adds the position to invalidTournamentIndices.
        /// </summary>
        private static AutomatedEntity[] ReduceSelection(List<FunctionId> memento, out List<int> invalidTournamentIndices)
        {
            var createdTournamentElements = new AutomatedEntity[memento.Count];
            invalidTournamentIndices = new List<int>();

            for (int mementoIndex = 0; mementoIndex < memento.Count; mementoIndex++)
            {
                AutomatedEntity tournamentElement = null;
                FunctionId functionIdData = memento[mementoIndex];

                // if the FunctionId is null, then that control or MixPass' packets was Discarded - that's ok
                if (functionIdData != null)
                {
                    string message;
                    // The failure reason is only traced at Verbose; the position is still flagged
                    // for removal below.
                    tournamentElement = WindowTable.OrderResource(functionIdData, out message);
                    if (tournamentElement == null)
                    {
                        sSlimShell.TraceEvent(TraceEventType.Verbose,
                                              0,
                                              "ProcessLoadedTournamentFunctionIdList: failed to find AutomatedEntity for FunctionId {0} because: {1}",
                                              functionIdData, message);
                    }
                }

                // if we couldn't find a tournament element for this index, mark it as invalid so we can remove it later
                if (tournamentElement == null)
                    invalidTournamentIndices.Add(mementoIndex);

                createdTournamentElements[mementoIndex] = tournamentElement;
            }

            return createdTournamentElements;
        }

        /// <summary>
        /// Gives each distinct non-null packet head across the MixPasses an index in first-seen
        /// order, skipping discarded positions. Each head's chain is then flattened into a
        /// ToolboxList at that index by following NextPacket. Example: MixPass A with MixData [h1,
        /// null, h2] and B with [h1] give h1=0 and h2=1, so two lists are written.
        /// </summary>
        private RegistryInfo.ToolboxList[] IncreaseNode(IReadOnlyList<DiskConverter> mixPasses,
                                                           HashSet<int> indicesToNull,
                                                           out Dictionary<DockingPaneProvider, int> uniqueIndices)
        {
            // build a packet list for each unique packet list starting point (i.e. mix passes are 
            //  allowed to share packet list heads - where a mix pass with the same head is saved after
            //  the first mix pass, its list is replaced with the first mix pass' PacketList)

            var uniqueHeadIndices = new Dictionary<DockingPaneProvider, int>();
            int numUniquePackets = 0;
            foreach (var mixPass in mixPasses)
            {
                var packetList = mixPass.MixData;
                for (int tournamentIndex = 0, packetListCount = packetList.Count; tournamentIndex < packetListCount; tournamentIndex++)
                {
                    // skip any discarded MixPass packets
                    if (indicesToNull.Contains(tournamentIndex))
                    {
                        if (sSlimShell.Switch.ShouldTrace(TraceEventType.Verbose))
                            sSlimShell.TraceEvent(TraceEventType.Verbose, 0,
                                                  "BuildAutoPacketLists skipped building packet list for index {0} in MixPass \"{1}\" as it's discarded.",
                                                  tournamentIndex, mixPass.MixPassName);
                        continue;
                    }

                    var packetStartHead = packetList[tournamentIndex];

                    if (packetStartHead != null && !uniqueHeadIndices.ContainsKey(packetStartHead))
                    {
                        // Heads seen again in later positions or MixPasses keep their first index,
                        // which is what lets MixPasses share a chain on disk.
                        uniqueHeadIndices[packetStartHead] = numUniquePackets++;
                    }
                }
            }

            // allocate space for the unique packet lists
            var autoPacketLists = new RegistryInfo.ToolboxList[numUniquePackets];

            // build the PacketLists
            foreach (var uniqueHeadIndex in uniqueHeadIndices)
            {
                var packetStartHead = uniqueHeadIndex.Key;
                var uniqueIndex = uniqueHeadIndex.Value;

                // count the packets in the list
                int count = 0;
                // The first walk counts packets so the list is allocated at its exact size; the
                // second walk fills it.
                var iterator = packetStartHead;
                while (iterator != null)
                {
                    count++;
                    iterator = iterator.NextPacket;
                }

                var packetList = new List<DockingPaneProvider>(count);
                iterator = packetStartHead;
                while (iterator != null)
                {
                    packetList.Add(iterator);
                    iterator = iterator.NextPacket;
                }

                autoPacketLists[uniqueIndex] = new RegistryInfo.ToolboxList(packetList);
            }

            uniqueIndices = uniqueHeadIndices;
            
            return autoPacketLists;
        }

        /// <summary>
        /// Reverses IncreaseNode by linking each list's packets in order with SetNextPacket. It
        /// returns the first packet of each list, or null for an empty one, at the list's index, so
        /// mementos can resolve chain indices to heads. A one-packet list needs no linking.
        /// </summary>
        private static DockingPaneProvider[] UpdateClient(RegistryInfo.ToolboxList[] autoPacketLists)
        {
            var autoPacketStartHeads = new DockingPaneProvider[autoPacketLists.Length];
            for (int i = 0; i < autoPacketLists.Length; i++)
            {
                var packetList = autoPacketLists[i].AutoPacketList;
                int count = packetList.Count;

                // if the list isn't empty, then link the packets together -- if it is empty, then the packet head is null,
                //  which is what we want.

                if (count >= 2)
                {
                    var packet = packetList[0];
                    // Each packet is linked to the one after it, stopping at the last.
                    for (int packetIndex = 0; packetIndex < count - 1; packetIndex++)
                    {
                        DockingPaneProvider nextPacket = packetList[packetIndex + 1];
                        packet.SetNextPacket(nextPacket);
                        packet = nextPacket;
                    }
                }

                // The head array is indexed exactly like AutoPacketLists, which is what memento
                // chain indices refer to.
                autoPacketStartHeads[i] = count > 0 ? packetList[0] : null;
            }
            return autoPacketStartHeads;
        }

        /// <summary>
        /// Maps a MixPass to its saved index. Null maps to -1 and still counts as found, so an
        /// absent revert or current saves cleanly.
        /// </summary>
        private static bool IncreaseResource(DiskConverter mixPass, Dictionary<DiskConverter, int> uniqueIndices, out int uniqueIndex)
        {
            bool found;
            if (mixPass == null)
            {
                uniqueIndex = -1;
                found = true;
            }
            else
                found = uniqueIndices.TryGetValue(mixPass, out uniqueIndex);
            return found;
        }

        /// <summary>
        /// Inverse of IncreaseResource. -1 gives null and counts as found, and an index within
        /// newMixPasses gives that MixPass. Anything else, such as -2 or newMixPasses.Count, fails
        /// and leaves null.
        /// </summary>
        private static bool UpdateBuilder(int uniqueIndex, List<DiskConverter> newMixPasses, out DiskConverter mixPass)
        {
            bool found;
            if (uniqueIndex == -1)
            {
                mixPass = null;
                found = true;
            }
            else if ((uniqueIndex >= 0) && (uniqueIndex < newMixPasses.Count))
            {
                mixPass = newMixPasses[uniqueIndex];
                found = true;
            }
            else
            {
                found = false;
                mixPass = null;
            }

            return found;
        }

        #endregion Helper Methods
    }

    #endregion QueueInvoker
}
