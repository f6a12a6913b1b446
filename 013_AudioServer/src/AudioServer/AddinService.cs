using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using JetBrains.Annotations;
using ProtoBuf;
using ProtoBuf.Meta;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Automation;
using PRIRORA.AudioServer.Automation.AssignerFunctions;
using PRIRORA.AudioServer.Automation.FunctionFactory;
using PRIRORA.AudioServer.Common.Assigner;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.GenericFunction;
using PRIRORA.AudioServer.Project;
using PRIRORA.Assigner;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices.Automation;
using PRIRORA.Severity;
using PRIRORA.Utils;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// This is the main AddinService class for the MixPass functionality
    /// </summary>
    internal class AddinService
    {
        #region C'tors
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="automation"></param>
        /// <param name="processingBlock"></param>
        /// <param name="cmdInterp"></param>
        public AddinService(AutomationSystem automation, ProcessingBlock processingBlock, CmdLevel cmdInterp)
        {
            PriroraAssert.Assert(automation != null);
            _AutomationSystem = automation;
            PopulateProcessingBlock(processingBlock);
            AddInterpCommands(cmdInterp);
        }

        #endregion

        #region Declarations

        /// <summary>
        /// Severity Trace level
        /// </summary>
        private static readonly SeverityTraceSource s_categorySwitch =
            new SeverityTraceSource("MixPassStore", SourceLevels.Warning);
        
        #endregion

        #region Population Methods

        /// <summary>
        /// Populate processing block with assignable functions for setting the settings 
        /// </summary>
        /// <param name="processingBlock">The processing block the assignable functions will be added to.</param>
        private void PopulateProcessingBlock([NotNull] ProcessingBlock processingBlock)
        {
            processingBlock.StoreAssignerFunction(_LoadRevert = new LedEventTriggerSwitchAssignerFunction(nameof(LoadRevertMixPass), AssignerRegularity.Pulse, 0, 0, new[] {"Rvrt", "Revert"}, LoadRevert));

            // This must run after _LoadRevert is assigned. With no revert MixPass yet, the revert
            // function starts invalid.
            _UpdateRevertMixPassValueOnDevice();

            processingBlock.StoreAssignerFunction(_StoreMix = new LedEventTriggerSwitchAssignerFunction(nameof(StoreMix), AssignerRegularity.Pulse, 0, 0, new[] { "Str", "Store", "Store Mix" }, StoreMix));

            processingBlock.StoreAssignerFunction(_StoreMixAs = new StoreMixPassAsAssignerFunction("StoreMixAs", AssignerRegularity.Pulse, 0, 0, new[] { "StrA", "Store As", "Store Mix As" }, StoreCurrentMixPassInMainStoredListAs)); 
            processingBlock.StoreAssignerFunction(_MixPassList = new ReadonlyMixPassListAssignerFunction("MixPassList", AssignerRegularity.Pulse, 0, 0, new[] { "MxPs", "Mix Passes" }));
            processingBlock.StoreAssignerFunction(_RevertPassInfo = new ReadonlyMixPassIdNameAndDateAssignerFunction("RevertPassInfo", AssignerRegularity.Pulse, 0, 0, new[] { "RvPs", "Revert Pass" }));
            processingBlock.StoreAssignerFunction(_CurrentPassInfo = new ReadonlyMixPassIdNameAndDateAssignerFunction("CurrentPassInfo", AssignerRegularity.Pulse, 0, 0, new[] { "CrPs", "Current Pass" }));

            processingBlock.StoreAssignerFunction(_RenameMixPass = new RenameMixPassAssignerFunction(nameof(RenameMixPass), AssignerRegularity.Pulse, 0, 0, new[] { "RnPs", "Rename Pass" }, RenameMixPass));

            processingBlock.StoreAssignerFunction(_LoadMixPass = new LoadMixPassAssignerFunction("LoadMixPass", AssignerRegularity.Pulse, 0, 0, new[] { "LdPs", "Load Pass" }, LoadStoredMixPass));

            processingBlock.StoreAssignerFunction(_RemoveMixPass = new RemoveMixPassAssignerFunction("RemoveMixPass", AssignerRegularity.Pulse, 0, 0, new[] { "RmPs", "Remove Pass" }, RemoveStoredMixPass));

            processingBlock.StoreAssignerFunction(_MixPassNotes = new MixPassNotesAssignerFunction("MixPassNotes", AssignerRegularity.Pulse, 0, 0, new[] { "Note", "Mix Pass Notes"}, SetNotes));

            processingBlock.StoreAssignerFunction(_MixPassCount = new ReadonlyIntAssignerFunction("MixPassCounter", AssignerRegularity.Pulse, 0, 0, 0, LedColourType.Off, new[] { "PCtr", "Pass Count", "Mix Pass Counter" }));
        }

        #endregion

        #region Variables

        /// <summary>
        /// Configure the device to load the RevertMixPass.
        /// </summary>
        private LedEventTriggerSwitchAssignerFunction _LoadRevert;

        /// <summary>
        /// Store the current mixpass in the list of stored mixpasses.
        /// </summary>
        private LedEventTriggerSwitchAssignerFunction _StoreMix;

        /// <summary>
        /// Store the current mix to a name the device give you when you press it.
        /// </summary>
        private StoreMixPassAsAssignerFunction _StoreMixAs;

        /// <summary>
        /// Get the list of stored mixpasses for this device - used in device specific case file.
        /// </summary>
        private ReadonlyMixPassListAssignerFunction _MixPassList;

        /// <summary>
        /// Get the Revert mix pass name and the date.
        /// </summary>
        private ReadonlyMixPassIdNameAndDateAssignerFunction _RevertPassInfo;

        /// <summary>
        /// Get the current mix pass name and the date.
        /// </summary>
        private ReadonlyMixPassIdNameAndDateAssignerFunction _CurrentPassInfo;

        /// <summary>
        /// Rename a specific mixpass on the device.
        /// </summary>
        private RenameMixPassAssignerFunction _RenameMixPass;

        /// <summary>
        /// Function to allow the user to load one of the stored mixpasses they have on the device.
        /// </summary>
        private LoadMixPassAssignerFunction _LoadMixPass;

        /// <summary>
        /// Remove a stored mixpass on the device.
        /// </summary>
        private RemoveMixPassAssignerFunction _RemoveMixPass;

        /// <summary>
        /// Sets the notes for a specific stored mix pass.
        /// </summary>
        private MixPassNotesAssignerFunction _MixPassNotes;

        /// <summary>
        /// Shows the count of mix passes on the device.
        /// </summary>
        private ReadonlyIntAssignerFunction _MixPassCount;

        /// <summary>
        /// The Revert MixPass.
        /// </summary>
        private MixPass _FactoryMixPass;

        /// <summary>
        /// The Current MixPass.
        /// </summary>
        private MixPass _CurrentMixPass;

        /// <summary>
        /// The automation system.
        /// </summary>
        private readonly AutomationSystem _AutomationSystem;

        /// <summary>
        /// Backing field for UnsavedProjectData.
        /// </summary>
        private bool _UnsavedProjectData;

        /// <summary>
        /// The stored MixPasses, by UID.
        /// </summary>
        private readonly Dictionary<int, MixPass> _MixPasses = new Dictionary<int, MixPass>();

        /// <summary>
        /// Lock for the MixPass entities.
        /// </summary>
        private readonly object _lockableEntities = new object();
        #endregion

        #region Update Methods

        /// <summary>
        /// Revert is only valid while a revert MixPass exists.
        /// </summary>
        private void _UpdateRevertMixPassValueOnDevice()
        {
            _LoadRevert.SetValidity(_FactoryMixPass != null);
        }

        private void UpdateRevertMixPassNamesOnScreen()
        {
            _RevertPassInfo.Update(_FactoryMixPass);
        }

        private void _UpdateNamesOnScreen()
        {
            List<MixPass> mixPasses;
            lock (_lockableEntities)
            {
                mixPasses = _MixPasses.Values.ToList();
            }
            _MixPassList.Update(mixPasses);
        }

        /// <summary>
        /// Update the notes of a specified mix pass
        /// </summary>
        private void _UpdateNotesOnScreen()
        {
            var noteLookup = new Dictionary<int, string>();

            // A MixPass that is stored and is also current or revert appears once in the set.
            // Dictionary.Add would throw on a repeated UID from two different instances.
            foreach (var mixPass in _getPossibleMixPasses())
            {
                noteLookup.Add(mixPass.Uid, mixPass.UserNotes);
            }

            _MixPassNotes.Update(noteLookup);
        }

        /// <summary>
        /// Update the names on the screen on the device if anything changes.
        /// </summary>
        private void UpdateCurrentMixPassNamesOnScreen()
        {
            _CurrentPassInfo.Update(_CurrentMixPass);
        }
        #endregion

        #region Assigner action implementations

        /// <summary>
        /// Load the revert mix pass if one exists.
        /// </summary>
        private void LoadRevert()
        {
            LoadFactoryMix();
        }

        /// <summary>
        /// Store the current MixPass in the list of stored MixPasses.
        /// </summary>
        private void StoreMix()
        {
            var mixPass = _CurrentMixPass;
            if (mixPass != null)
            {
                StoreMixPass(mixPass, null, null);
            }
        }

        /// <summary>
        /// Store the current mix pass with a new name, gotten from the user on the device.
        /// </summary>
        /// <param name="name">The name gotten from the user on the device.</param>
        private void StoreCurrentMixPassInMainStoredListAs(string name)
        {
            PriroraAssert.Assert(!string.IsNullOrWhiteSpace(name));
            var mixPass = _CurrentMixPass;
            if (mixPass != null)
            {
                // The clone is stored and then applied with origin MixPassStored, so it becomes
                // current without the previous current MixPass becoming the revert.
                var newMixPass = mixPass.Clone();
                newMixPass.NameMixPass(name);
                StoreMixPass(newMixPass, null, null);
                ApplyStoredMixPass(newMixPass, MixPassChangeOrigin.MixPassStored, false, false);
            }
        }

        /// <summary>
        /// Rename a specified MixPass.
        /// </summary>
        /// <param name="uid">The UID of the MixPass to rename.</param>
        /// <param name="name">The new name for the MixPass.</param>
        private void RenameMixPass(int uid, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                s_categorySwitch.TraceEvent(TraceEventType.Error, 0, "RenameMixAction given blank name - ignoring rename request.");
                return;
            }

            var mixPass = _getMixPassFromUid(uid, false);
            if (mixPass == null)
            {
                s_categorySwitch.TraceEvent(TraceEventType.Warning, 0, "RenameMixAction failed to find MixPass with UID {0}", uid);
                return;
            }
            mixPass.NameMixPass(name);
        }

        /// <summary>
        /// Load the mix pass with the specified UID number.
        /// </summary>
        /// <param name="uid">UID of MixPass to load.</param>
        private void LoadStoredMixPass(int uid)
        {
            ApplyStoredMixPass(uid, true, true);
        }

        /// <summary>
        /// Remove the stored mix pass with the specified UID.
        /// </summary>
        /// <param name="uid">UID of MixPass to remove.</param>
        private void RemoveStoredMixPass(int uid)
        {
            RemoveStoredMixPassByUid(uid);
        }

        /// <summary>
        /// Set the notes on the specified mix pass with the information from the device form.
        /// </summary>
        /// <param name="uid">The UID of the MixPass to set notes on.</param>
        /// <param name="notes">The notes to set.</param>
        private void SetNotes(int uid, string notes)
        {
            MixPass mixPass = this._getMixPassFromUid(uid, false);
            if (mixPass == null)
            {
                s_categorySwitch.TraceEvent(TraceEventType.Warning, 0, "SetNotesAction failed to find MixPass with UID {0}", uid);
                return;
            }
            mixPass.SetUserNotes(notes);
        }

        #endregion

        #region MixPass methods    
        /// <summary>
        /// Send the given count to the mix pass counter on the device.
        /// </summary>
        /// <param name="count">The count to show.</param>
        private void UpdateMixPassCountOnDevice(int count)
        {
            _MixPassCount.SendValue(count);
        }

        /// <summary>
        /// Send the unstored rollback pass count of the current MixPass to the device.
        /// </summary>
        private void UpdateMixPassCountOnDevice()
        {
            var mixPass = _CurrentMixPass;
            UpdateMixPassCountOnDevice(mixPass?.UnstoredRollbackPassCount ?? 0);
        }

        /// <summary>
        /// Timestamp the given MixPass, set its values to the current ones and store it
        /// in the main list of stored mix passes.
        /// </summary>
        /// <param name="mixPass">The MixPass to store.</param>
        /// <param name="automatedFunctions">Automated functions to use, or null for the current ones.</param>
        /// <param name="packetLists">Packet lists to use, or null for the current ones.</param>
        public void StoreMixPass([NotNull] MixPass mixPass, IReadOnlyDictionary<AutoBlock, AutomationMode> automatedFunctions = null, IReadOnlyDictionary<AssignerRegularity, bool[]> packetLists = null)
        {
            // The time and function state are set before the MixPass enters the list, so the list
            // never shows it with stale values.
            mixPass.ApplyTime(DateTime.Now);
            mixPass.SetFunctionIdToCurrentValueForKeysInDictionary(automatedFunctions ?? _AutomationSystem.AutomationModeManager.GetAutomatedFunctions());
            mixPass.SetPacketListToCurrentValueForKeysInDictionary(packetLists ?? GenericFunctionFactory.GetGenericFunctionIdReferences());
            StoreMixPass(new[] { mixPass });
            // Stored MixPasses are given state 0 here and removed ones are given state 1 in
            // RemoveStoredMixPassByUid.
            mixPass.OnStoreStateChanged(0);
            UpdateMixPassCountOnDevice();
        }

        /// <summary>
        /// Store the given mix passes in the main list of stored mix passes.
        /// </summary>
        /// <param name="mixPasses">The mixpasses to store.</param>
        public void StoreMixPass(IReadOnlyList<MixPass> mixPasses)
        {
            foreach (MixPass item in mixPasses)
            {
                if (item == null)
                {
                    s_categorySwitch.TraceEvent(TraceEventType.Error, 0, "Request to store null MixPass.");
                    continue;
                }

                // The lock is taken once per item, so other threads can read the store partway
                // through a batch. A UID that is already present is kept as it is and not
                // replaced.
                lock (_lockableEntities)
                {
                    if (_MixPasses.ContainsKey(item.Uid))
                    {
                        s_categorySwitch.TraceEvent(TraceEventType.Information, 0, "Request to store MixPass {0}, but it's already stored.", item);
                        continue;
                    }
                    _MixPasses.Add(item.Uid, item);
                }
            }    
            
            // The project is marked unsaved and the screens are refreshed even if every item was
            // null or already stored.
            UnsavedProjectData = true;
            _UpdateNamesOnScreen();
            _UpdateNotesOnScreen();   
        }

        /// <summary>
        /// Apply a MixPass to the device.
        /// </summary>
        /// <param name="mixPass">The MixPass to be applied.</param>
        /// <param name="origin">Origin of MixPass.</param>
        /// <param name="clearCurrentState">True to clear the current state indicators (e.g. which AutomatedEntity is Automated etc).</param>
        /// <param name="discardAutomation">True to apply the discardable automated functions of the MixPass.</param>
        public void ApplyStoredMixPass([NotNull] MixPass mixPass, MixPassChangeOrigin origin, bool clearCurrentState = false, bool discardAutomation = false)
        {
            if (mixPass == null)
            {
                PriroraAssert.Assert(false, "MixPassStore.ApplyAsCurrentMixPass given null MixPass");
                return;
            }

            s_categorySwitch.TraceEvent(TraceEventType.Information, 0, "Applying MixPass \"{0}\" (origin {1})", mixPass.MixPassName, origin.ToDescription());

            if (clearCurrentState)
            {
                var currentAutomatedFunctions = mixPass.AutomatedFunctions;
                if (currentAutomatedFunctions != null)
                {
                    _AutomationSystem.AutomationModeManager.SetAutomatedFunctions(currentAutomatedFunctions);
                }
            }

            if (discardAutomation)
            {
                var currentDiscardableAutomatedFunctions = mixPass.DiscardableAutomatedFunctions;
                if (currentDiscardableAutomatedFunctions != null)
                {
                    GenericFunctionFactory.SetDiscardableAutomatedFunctions(currentDiscardableAutomatedFunctions);
                }
            }

            _AutomationSystem.AutomationPlayer.ApplyMixPass(new AudioServerMixPass(mixPass, origin));
        }

        /// <summary>
        /// Set the passed mix pass as the Revert MixPass.
        /// </summary>
        /// <param name="mixPass">New Revert MixPass.</param>
        public void SetRevertMixPass(MixPass mixPass)
        {
            lock (this._lockableEntities)
            {
                this._FactoryMixPass = mixPass;
            }

            this.UnsavedProjectData = true;
            this.UpdateRevertMixPassNamesOnScreen();
            this._UpdateNotesOnScreen();
            this._UpdateRevertMixPassValueOnDevice();
        }

        /// <summary>
        /// Set the passed mix pass as the current MixPass.
        /// The previous current MixPass becomes the Revert MixPass unless the change comes from a project load or a store.
        /// </summary>
        /// <param name="mixPass">New current MixPass.</param>
        /// <param name="origin">Origin of the change.</param>
        public void SetCurrentMixPass(MixPass mixPass, MixPassChangeOrigin origin)
        {
            // A project load or a store doesn't change the revert MixPass. Any other change makes
            // the previous current MixPass the revert, unless the same instance is set again.
            switch (origin)
            {
                case MixPassChangeOrigin.ProjectLoaded:
                    break;
                case MixPassChangeOrigin.MixPassStored:
                    break;
                default:
                    // Setting the same instance again would make it its own revert.
                    if (!ReferenceEquals(mixPass, this._CurrentMixPass))
                    {
                        this.SetRevertMixPass(this._CurrentMixPass);
                    }
                    break;
            }

            lock (this._lockableEntities)
            {
                this._CurrentMixPass = mixPass;
            }

            this.UnsavedProjectData = true;
            // Update the names on screen
            this.UpdateCurrentMixPassNamesOnScreen();
            this._UpdateNotesOnScreen();
            this.UpdateMixPassCountOnDevice();
        }  

        #endregion

        #region Private methods

        /// <summary>
        /// Apply the stored mix pass with the given UID.
        /// </summary>
        /// <param name="uid">UID of the stored MixPass.</param>
        /// <param name="clearCurrentState">True to clear the current state indicators.</param>
        /// <param name="discardAutomation">True to apply the discardable automated functions.</param>
        private void ApplyStoredMixPass(int uid, bool clearCurrentState, bool discardAutomation)
        {
            MixPass mixPass;
            lock (_lockableEntities)
            {
                if (!_MixPasses.TryGetValue(uid, out mixPass))
                {
                    s_categorySwitch.TraceEvent(TraceEventType.Error, 0, "ApplyStoredMixPass failed to find MixPass with UID {0}.", uid);
                }
            }

            if (mixPass != null)
            {
                ApplyStoredMixPass(mixPass, MixPassChangeOrigin.MixPassLoaded, clearCurrentState, discardAutomation);
            }
        }

        /// <summary>
        /// Apply the revert mix pass to the device.
        /// Only applies the revert MixPass if it is not null.
        /// </summary>
        private void LoadFactoryMix()
        {
            // Apply the revert mix pass if one exists.
            MixPass mixPass;
            lock (this._lockableEntities)
            {
                mixPass = this._FactoryMixPass;
            }
            if (mixPass != null)
            {
                this.ApplyStoredMixPass(mixPass, MixPassChangeOrigin.MixPassLoaded, false, false);
            }
            else
            {
                s_categorySwitch.TraceEvent(TraceEventType.Warning, 0, "No Revert MixPass to apply.");
            }
        }

        /// <summary>
        /// Remove the specified mixpass from the stored mixpass list
        /// </summary>
        /// <param name="uid">UID of mixpass to remove, null to remove all</param>
        private void RemoveStoredMixPassByUid(int? uid)
        {
            lock (_lockableEntities)
            {
                if (uid == null)
                {
                    // Clearing all MixPasses skips the per-item store-state and device counter
                    // updates that a single removal makes.
                    _MixPasses.Clear();
                }
                else if (_MixPasses.TryGetValue(uid.Value, out MixPass mixPass))
                {
                    _MixPasses.Remove(uid.Value);
                    // This and the counter update run while the lock is held.
                    mixPass.OnStoreStateChanged(1);
                    UpdateMixPassCountOnDevice();
                }
                else
                {
                    s_categorySwitch.TraceEvent(TraceEventType.Error, 0, "RemoveStoredMixPass failed to find mix pass to remove with UID {0}.", uid);
                }
            }
            UnsavedProjectData = true;
            _UpdateNamesOnScreen();
        }

        /// <summary>
        /// Gets all known MixPasses: the stored ones, the current and the revert MixPass.
        /// </summary>
        /// <returns>The set of MixPasses.</returns>
        private HashSet<MixPass> _getPossibleMixPasses()
        {
            HashSet<MixPass> mixPasses;
            lock (_lockableEntities)
            {
                mixPasses = new HashSet<MixPass>(_MixPasses.Values);
                if (_CurrentMixPass != null)
                {
                    mixPasses.Add(_CurrentMixPass);
                }
                if (_FactoryMixPass != null)
                {
                    mixPasses.Add(_FactoryMixPass);
                }
            }
            return mixPasses;
        }
        #endregion

        #region Public interface

        /// <summary>
        /// Gets a MixPass given it's UID
        /// </summary>
        /// <param name="uid">The UID of the MixPass.</param>
        /// <param name="storedOnly">True to search only the stored MixPasses.</param>
        /// <returns>The MixPass, or null if not found.</returns>
        private MixPass _getMixPassFromUid(int uid, bool storedOnly = false)
        {
            MixPass mixPass;
            lock (_lockableEntities)
            {
                // Stored MixPasses are found first. The revert MixPass is checked before the
                // current one when both have the same UID.
                _MixPasses.TryGetValue(uid, out mixPass);
                if (mixPass == null && !storedOnly)
                {
                    if (_FactoryMixPass != null && _FactoryMixPass.Uid == uid)
                    {
                        mixPass = _FactoryMixPass;
                    }
                    else if (_CurrentMixPass != null && _CurrentMixPass.Uid == uid)
                    {
                        mixPass = _CurrentMixPass;
                    }
                }
            }
            return mixPass;
        }

        /// <summary>
        /// Updates the names shown for the given MixPass after it was renamed.
        /// </summary>
        /// <param name="mixPass">The renamed MixPass.</param>
        public void MixPassRenamed(MixPass mixPass)
        {
            PriroraAssert.Assert(mixPass != null);
            bool isStored;
            lock (_lockableEntities)
            {
                isStored = _MixPasses.ContainsKey(mixPass.Uid);
            }

            if (isStored)
            {
                _UpdateNamesOnScreen();
            }
            if (ReferenceEquals(mixPass, _CurrentMixPass))
            {
                UpdateCurrentMixPassNamesOnScreen();
            }
            if (ReferenceEquals(mixPass, _FactoryMixPass))
            {
                UpdateRevertMixPassNamesOnScreen();
            }
        }

        /// <summary>
        /// Updates the notes shown if the given MixPass is known.
        /// </summary>
        /// <param name="mixPass">The MixPass whose notes changed.</param>
        public void MixPassNotesChanged(MixPass mixPass)
        {
            // Notes changes on MixPasses this class doesn't hold don't refresh the screen.
            if (_getPossibleMixPasses().Contains(mixPass))
            {
                _UpdateNotesOnScreen();
            }
        }

        /// <summary>
        /// Marks the project data as unsaved after a MixPass changed.
        /// </summary>
        /// <param name="mixPass">The changed MixPass.</param>
        public void MixPassChanged(MixPass mixPass)
        {
            UnsavedProjectData = true;
        }

        /// <summary>
        /// Marks the project data as saved.
        /// </summary>
        public void ProjectSaved()
        {
            UnsavedProjectData = false;
        }

        /// <summary>
        /// Removes all MixPasses, clears the tournament and applies a default MixPass.
        /// </summary>
        public void Reset()
        {
            // The order matters. The current MixPass is cleared with origin ProjectLoaded so the
            // old one isn't turned into the revert that was just cleared.
            RemoveStoredMixPassByUid(null);
            SetRevertMixPass(null);
            SetCurrentMixPass(null, MixPassChangeOrigin.ProjectLoaded);
            _AutomationSystem.Tournament.Clear();
            // A default MixPass is applied so that the device always has a current MixPass after a
            // reset.
            ApplyStoredMixPass(AutomationSystem.CreateDefaultMixPass(), MixPassChangeOrigin.ProjectLoaded, false, false);
        }

        /// <summary>
        /// Should be called whenever MixPassStore data is changed by the code, i.e. _CurrentMixPass or _MixPasses
        /// </summary>
        public bool UnsavedProjectData
        {
            get
            {
                return _UnsavedProjectData;
            }
            private set
            {
                _UnsavedProjectData = value;
            }
        }
        #endregion

        #region Project persistence

        /// <summary>
        /// Allows null entries in the tournament function id list when serializing.
        /// </summary>
        /// <param name="model">The protobuf type model.</param>
        public static void ConfigureSerializationModel(RuntimeTypeModel model)
        {
            // Member 1 is TournamentFunctionIds. Without SupportNull, protobuf-net can't write the
            // null entries that mark discarded indexes.
            model[typeof(MixPassStoreMemento)][1].SupportNull = true;
        }

        /// <summary>
        /// Builds the memento holding all MixPasses for saving in the project.
        /// </summary>
        /// <returns>The memento.</returns>
        public MixPassStoreMemento GenerateMixPassStoreMemento()
        {
            List<MixPass> storedMixPasses;
            MixPass revertMixPass;
            MixPass currentMixPass;
            lock (_lockableEntities)
            {
                storedMixPasses = _MixPasses.Values.ToList();
                revertMixPass = _FactoryMixPass;
                currentMixPass = _CurrentMixPass;
            }

            // The stored list, the revert and the current MixPass can share instances, so each
            // distinct MixPass gets one index and is written once. For example, with three stored
            // MixPasses where the current one is also stored, there are four references, three
            // indexes and three mementos.
            List<MixPass> allMixPasses = storedMixPasses.Concat(new[] { revertMixPass, currentMixPass }).WhereNotNull().ToList();
            // Discarded tournament indexes are collected here so that both the packet lists and
            // the MixPass mementos can skip them in the same way.
            List<FunctionId> tournamentFunctionIds = BuildTournamentFunctionIdList(out HashSet<int> discardedIndexes);

            var mixPassIndexes = new Dictionary<MixPass, int>();
            int nextIndex = 0;
            foreach (MixPass mixPass in allMixPasses)
            {
                if (!mixPassIndexes.ContainsKey(mixPass))
                {
                    mixPassIndexes.Add(mixPass, nextIndex++);
                }
            }

            // Each packet is written once as the head of its chain, even when several MixPasses
            // point to it, and packetIndexes maps each head packet to its position in the returned
            // array.
            MixPassStoreMemento.AutoPacketListMemento[] autoPacketLists = BuildAutoPacketLists(mixPassIndexes.Keys.ToList(), discardedIndexes, out Dictionary<AutoPacket, int> packetIndexes);

            var mixPassMementos = new MixPass.MixPassMemento[mixPassIndexes.Count];
            foreach (KeyValuePair<MixPass, int> entry in mixPassIndexes)
            {
                // A memento goes into the slot given by its MixPass's index, so on load the
                // position in MixPasses matches the index used by StoredMixPasses, RevertMixPass
                // and CurrentMixPass.
                mixPassMementos[entry.Value] = entry.Key.GenerateMemento(packetIndexes, discardedIndexes);
            }

            var storedIndexes = new List<int>(storedMixPasses.Count);
            foreach (MixPass mixPass in storedMixPasses)
            {
                if (!TryGetMixPassIndex(mixPass, mixPassIndexes, out int index))
                {
                    s_categorySwitch.TraceEvent(TraceEventType.Error, 0, "GenerateMixPassStoreMemento failed to find stored MixPass {0} in internal data", mixPass.MixPassName);
                    throw new Exception("MixPassStore Project save internal error: can't find stored MixPass.");
                }
                storedIndexes.Add(index);
            }

            // A null revert or current MixPass is written as NoMixPassIndex. Only a non-null
            // MixPass missing from mixPassIndexes reaches the throw.
            if (!TryGetMixPassIndex(revertMixPass, mixPassIndexes, out int revertIndex) || !TryGetMixPassIndex(currentMixPass, mixPassIndexes, out int currentIndex))
            {
                s_categorySwitch.TraceEvent(TraceEventType.Error, 0, "GenerateMixPassStoreMemento failed to find revert and current MixPasses \"{0}\" and \"{1}\" in internal data", revertMixPass.MixPassName, currentMixPass.MixPassName);
                throw new Exception("MixPassStore Project save internal error: can't find revert/current MixPass.");
            }

            if (s_categorySwitch.Switch.ShouldTrace(TraceEventType.Information))
            {
                s_categorySwitch.TraceEvent(TraceEventType.Information, 0, "Generated memento with {0} unique MixPasses (from {1} total), {2} unique AutoPacket lists and {3} Tournament elements.", mixPassMementos.Length, allMixPasses.Count, autoPacketLists.Length, tournamentFunctionIds.Count);
            }

            return new MixPassStoreMemento(tournamentFunctionIds, autoPacketLists, mixPassMementos, storedIndexes, revertIndex, currentIndex);
        }

        /// <summary>
        /// Restores all MixPasses from a project memento.
        /// </summary>
        /// <param name="memento">The memento to load.</param>
        /// <param name="currentMixPass">The loaded current MixPass.</param>
        public void LoadMixPassStoreMemento(MixPassStoreMemento memento, out MixPass currentMixPass)
        {
            // Tournament indexes with no AutomatedEntity, whether their id is null or their
            // function can't be found, are collected so they can be removed together with the
            // indexes no MixPass uses.
            AutomatedEntity[] loadedEntities = ProcessLoadedTournamentFunctionIdList(memento.TournamentFunctionIds, out List<int> missingFunctionIndexes);
            AutoPacket[] autoPackets = ProcessLoadedAutoPacketLists(memento.AutoPacketLists);
            MixPass.MixPassMemento[] mixPassMementos = memento.MixPasses;
            var loadedMixPasses = new List<MixPass>(mixPassMementos.Length);
            foreach (MixPass.MixPassMemento mixPassMemento in mixPassMementos)
            {
                loadedMixPasses.Add(MixPass.FromMemento(mixPassMemento, autoPackets));
            }

            // This check runs on the MixPasses as loaded, before any removal, so the indexes it
            // finds line up with loadedEntities.
            List<int> unusedIndexes = CheckForUnusedTournamentEntries(loadedEntities.Length, loadedMixPasses);
            AutomatedEntity[] entities = loadedEntities;
            List<MixPass> mixPasses = loadedMixPasses;
            if (missingFunctionIndexes.Count > 0 || unusedIndexes.Count > 0)
            {
                var indexesToRemove = new HashSet<int>(unusedIndexes);
                indexesToRemove.UnionWith(missingFunctionIndexes);
                s_categorySwitch.TraceEvent(TraceEventType.Information, 0, "LoadMixPassStoreMemento found {0} stored entries with no corresponding Function, {1} with no MixPass Data giving {2} to remove.", missingFunctionIndexes.Count, unusedIndexes.Count, indexesToRemove.Count);
                int startTime = Environment.TickCount;
                // Removing indexes moves every later entry down, so the tournament entries and
                // each MixPass's packet list are rebuilt together. This keeps packet position i
                // pointing at tournament entry i.
                RemoveUnusedEntries(loadedEntities, loadedMixPasses, indexesToRemove, out entities, out mixPasses);
                s_categorySwitch.TraceEvent(TraceEventType.Information, 0, "Removing {0} unnecessary Tournament/MixPass entries took {1}s.", indexesToRemove.Count, (Environment.TickCount - startTime) / 1000d);
            }

            // The loaded entities are added from index 0, so any element already in the tournament
            // would shift them away from the packet positions. Reset clears the tournament before
            // a project load.
            if (_AutomationSystem.Tournament.ElementCount != 0)
            {
                s_categorySwitch.TraceEvent(TraceEventType.Error, 0, "LoadMixPassStoreMemento: Tournament isn't empty before adding loaded elements.");
                throw new Exception("MixPassStore project load error: Tournament isn't empty");
            }

            // Duplicates would also break the link between position and entry, so the load stops
            // rather than going on with mismatched data.
            _AutomationSystem.Tournament.AddElements(entities, out int duplicateCount);
            if (duplicateCount != 0)
            {
                s_categorySwitch.TraceEvent(TraceEventType.Error, 0, "LoadMixPassStoreMemento: Tournament.AddElements reported {0} duplicate AutomatedEntity(s).", duplicateCount);
                throw new Exception("MixPassStore project load error: Tournament.AddElements found duplicates");
            }

            var storedMixPasses = new List<MixPass>(memento.StoredMixPasses.Count);
            foreach (int index in memento.StoredMixPasses)
            {
                if (!TryGetMixPassFromIndex(index, mixPasses, out MixPass mixPass))
                {
                    s_categorySwitch.TraceEvent(TraceEventType.Error, 0, "LoadMixPassStoreMemento: Loaded stored MixPass index {0}, but no corresponding MixPass was loaded.", index);
                    throw new Exception("MixPassStore project load internal error: Can't find loaded stored MixPass " + index.ToString());
                }
                // A stored index of NoMixPassIndex gives null and is skipped rather than stored.
                if (mixPass != null)
                {
                    storedMixPasses.Add(mixPass);
                }
            }

            // StoreMixPass skips UIDs that are already present, so a store that wasn't empty would
            // quietly keep the old MixPasses in place of the loaded ones.
            PriroraAssert.Assert(_MixPasses.Count == 0, "LoadMixPassStoreMemento: MixPass store isn't empty.");
            StoreMixPass(storedMixPasses);

            int revertIndex = memento.RevertMixPass;
            int currentIndex = memento.CurrentMixPass;
            if (!TryGetMixPassFromIndex(revertIndex, mixPasses, out MixPass revertMixPass) || !TryGetMixPassFromIndex(currentIndex, mixPasses, out MixPass loadedCurrentMixPass))
            {
                s_categorySwitch.TraceEvent(TraceEventType.Error, 0, "LoadMixPassStoreMemento: Loaded revert/current MixPass index {0}/{1}, but missing corresponding loaded MixPass.", revertIndex, currentIndex);
                throw new Exception("MixPassStore project load internal error: Can't find loaded revert/current MixPass");
            }

            // A project saved with no current MixPass still loads with a current one, built from
            // the default.
            loadedCurrentMixPass = loadedCurrentMixPass ?? AutomationSystem.CreateDefaultMixPass();
            SetRevertMixPass(revertMixPass);
            // The current MixPass is applied, not set directly. ProjectLoaded is the origin, so
            // SetCurrentMixPass doesn't turn the old current MixPass into the revert and overwrite
            // the revert that was just loaded.
            ApplyStoredMixPass(loadedCurrentMixPass, MixPassChangeOrigin.ProjectLoaded, false, false);

            if (s_categorySwitch.Switch.ShouldTrace(TraceEventType.Information))
            {
                s_categorySwitch.TraceEvent(TraceEventType.Information, 0, "LoadMixPassStoreMemento loaded {0} unique MixPasses, {1} unique packet lists, {2} Tournament elements ({3} stored).", mixPasses.Count, autoPackets.Length, entities.Length, loadedEntities.Length);
                s_categorySwitch.TraceEvent(TraceEventType.Information, 0, "{0} stored MixPasses, Revert = \"{1}\", Current = \"{2}\".", storedMixPasses.Count, revertMixPass?.MixPassName ?? "None", loadedCurrentMixPass?.MixPassName ?? "None");
            }

            currentMixPass = loadedCurrentMixPass;
        }

        /// <summary>
        /// Finds the tournament indexes that no MixPass holds a packet for.
        /// </summary>
        /// <param name="entryCount">Number of tournament entries.</param>
        /// <param name="mixPasses">The loaded MixPasses.</param>
        /// <returns>The unused indexes.</returns>
        private List<int> CheckForUnusedTournamentEntries(int entryCount, IReadOnlyList<MixPass> mixPasses)
        {
            int startTime = Environment.TickCount;
            var unusedIndexes = new List<int>();
            // A HashSet holds each packet list that several MixPasses share only once. Lists are
            // dropped once the index passes their length, so later indexes check fewer lists.
            var packetLists = new HashSet<IReadOnlyList<AutoPacket>>(mixPasses.Select(mixPass => mixPass.PacketList));
            var exhaustedLists = new List<IReadOnlyList<AutoPacket>>();
            for (int index = 0; index < entryCount; index++)
            {
                bool used = false;
                foreach (IReadOnlyList<AutoPacket> packetList in packetLists)
                {
                    // A list shorter than the tournament can't use this index or any later one.
                    if (index >= packetList.Count)
                    {
                        exhaustedLists.Add(packetList);
                    }
                    else if (packetList[index] != null)
                    {
                        used = true;
                        break;
                    }
                }

                if (!used)
                {
                    unusedIndexes.Add(index);
                }

                if (exhaustedLists.Count > 0)
                {
                    foreach (IReadOnlyList<AutoPacket> packetList in exhaustedLists)
                    {
                        packetLists.Remove(packetList);
                    }
                }
            }

            s_categorySwitch.TraceEvent(TraceEventType.Information, 0, "CheckForUnusedTournamentEntries took {0}s and found {1} entries.", (Environment.TickCount - startTime) / 1000d, unusedIndexes.Count);
            return unusedIndexes;
        }

        /// <summary>
        /// Removes the given indexes from the tournament entries and from the packet lists of the MixPasses.
        /// </summary>
        private void RemoveUnusedEntries(IReadOnlyList<AutomatedEntity> entities, IReadOnlyList<MixPass> mixPasses, HashSet<int> indexesToRemove, out AutomatedEntity[] remainingEntities, out List<MixPass> remainingMixPasses)
        {
            int removeCount = indexesToRemove.Count;
            // Assumes every index in indexesToRemove is below entities.Count. Otherwise the size
            // would be too small.
            remainingEntities = new AutomatedEntity[entities.Count - removeCount];
            int entityCount = entities.Count;
            int nextIndex = 0;
            for (int index = 0; index < entityCount; index++)
            {
                if (!indexesToRemove.Contains(index))
                {
                    remainingEntities[nextIndex] = entities[index];
                    nextIndex++;
                }
            }

            remainingMixPasses = new List<MixPass>(mixPasses.Count);
            for (int mixPassIndex = 0; mixPassIndex < mixPasses.Count; mixPassIndex++)
            {
                MixPass mixPass = mixPasses[mixPassIndex];
                IReadOnlyList<AutoPacket> packetList = mixPass.PacketList;
                var remainingPackets = new List<AutoPacket>(Math.Min(mixPass.PacketList.Count, remainingEntities.Length));
                int packetCount = packetList.Count;
                for (int index = 0; index < packetCount; index++)
                {
                    // A packet list may be shorter than the tournament, and only the positions it
                    // has are filtered.
                    if (!indexesToRemove.Contains(index))
                    {
                        remainingPackets.Add(packetList[index]);
                    }
                }
                // Each MixPass is rebuilt with its filtered packets. The caller then uses these
                // new instances, not the loaded ones.
                remainingMixPasses.Add(new MixPass(remainingPackets.ToArray(), mixPass));
            }
        }

        /// <summary>
        /// Builds the list of function ids of the tournament, with null for discarded entries.
        /// </summary>
        /// <param name="discardedIndexes">The indexes of discarded entries.</param>
        /// <returns>The function id list.</returns>
        private List<FunctionId> BuildTournamentFunctionIdList(out HashSet<int> discardedIndexes)
        {
            var tournament = _AutomationSystem.Tournament;
            int highestIndex = tournament.HighestIndex;
            // Indexes run from 0 to HighestIndex inclusive, so there are HighestIndex + 1 entries.
            // For example, a HighestIndex of 4 gives five ids.
            var functionIds = new List<FunctionId>(highestIndex + 1);
            discardedIndexes = new HashSet<int>();
            for (int index = 0; index <= highestIndex; index++)
            {
                AutomatedEntity entity = tournament.GetElement(index, out bool isDiscarded);
                if (!isDiscarded)
                {
                    functionIds.Add(entity.GetFunctionId());
                }
                else
                {
                    functionIds.Add(null);
                    discardedIndexes.Add(index);
                    if (s_categorySwitch.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        s_categorySwitch.TraceEvent(TraceEventType.Verbose, 0, "BuildTournamentFunctionIdList skipping Function {0} at index {1} as it's Discarded.", entity.GetFunctionId(), index);
                    }
                }
            }
            return functionIds;
        }

        /// <summary>
        /// Looks up the AutomatedEntity for each loaded function id.
        /// </summary>
        /// <param name="functionIds">The loaded function ids.</param>
        /// <param name="missingIndexes">The indexes with no AutomatedEntity.</param>
        /// <returns>The AutomatedEntities, null where missing.</returns>
        private static AutomatedEntity[] ProcessLoadedTournamentFunctionIdList(List<FunctionId> functionIds, out List<int> missingIndexes)
        {
            var entities = new AutomatedEntity[functionIds.Count];
            missingIndexes = new List<int>();
            for (int index = 0; index < functionIds.Count; index++)
            {
                AutomatedEntity entity = null;
                FunctionId functionId = functionIds[index];
                if ((object)functionId != null)
                {
                    entity = AutomatedEntityFactory.FindAutomatedEntity(functionId, out string failureReason);
                    if (entity == null)
                    {
                        s_categorySwitch.TraceEvent(TraceEventType.Verbose, 0, "ProcessLoadedTournamentFunctionIdList: failed to find AutomatedEntity for FunctionId {0} because: {1}", functionId, failureReason);
                    }
                }

                if (entity == null)
                {
                    missingIndexes.Add(index);
                }
                entities[index] = entity;
            }
            return entities;
        }

        /// <summary>
        /// Builds the unique packet chains of the given MixPasses.
        /// </summary>
        /// <param name="mixPasses">The MixPasses.</param>
        /// <param name="discardedIndexes">Tournament indexes to skip.</param>
        /// <param name="packetIndexes">The index of each chain's first packet.</param>
        /// <returns>The packet chains.</returns>
        private MixPassStoreMemento.AutoPacketListMemento[] BuildAutoPacketLists(IReadOnlyList<MixPass> mixPasses, HashSet<int> discardedIndexes, out Dictionary<AutoPacket, int> packetIndexes)
        {
            packetIndexes = new Dictionary<AutoPacket, int>();
            int nextIndex = 0;
            foreach (MixPass mixPass in mixPasses)
            {
                IReadOnlyList<AutoPacket> packetList = mixPass.PacketList;
                // Packets at discarded indexes are left out of the packet lists, to match the null
                // function ids written for those tournament indexes.
                for (int count = packetList.Count, index = 0; index < count; index++)
                {
                    if (!discardedIndexes.Contains(index))
                    {
                        AutoPacket packet = packetList[index];
                        // A packet reachable from more than one MixPass gets a single index, which
                        // keeps the file deduplicated.
                        if (packet != null && !packetIndexes.ContainsKey(packet))
                        {
                            packetIndexes[packet] = nextIndex++;
                        }
                    }
                    else if (s_categorySwitch.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        s_categorySwitch.TraceEvent(TraceEventType.Verbose, 0, "BuildAutoPacketLists skipped building packet list for index {0} in MixPass \"{1}\" as it's discarded.", index, mixPass.MixPassName);
                    }
                }
            }

            var autoPacketLists = new MixPassStoreMemento.AutoPacketListMemento[nextIndex];
            foreach (KeyValuePair<AutoPacket, int> entry in packetIndexes)
            {
                int length = 0;
                // The chain length is counted first so the list can be sized exactly before the
                // walk along NextPacket is repeated to fill it.
                for (AutoPacket packet = entry.Key; packet != null; packet = packet.NextPacket)
                {
                    length++;
                }

                var chain = new List<AutoPacket>(length);
                for (AutoPacket packet = entry.Key; packet != null; packet = packet.NextPacket)
                {
                    chain.Add(packet);
                }
                autoPacketLists[entry.Value] = new MixPassStoreMemento.AutoPacketListMemento(chain);
            }
            return autoPacketLists;
        }

        /// <summary>
        /// Links the loaded packet chains and returns the first packet of each.
        /// </summary>
        /// <param name="autoPacketLists">The loaded packet chains.</param>
        /// <returns>The first packet of each chain, null for empty chains.</returns>
        private static AutoPacket[] ProcessLoadedAutoPacketLists(MixPassStoreMemento.AutoPacketListMemento[] autoPacketLists)
        {
            var firstPackets = new AutoPacket[autoPacketLists.Length];
            for (int index = 0; index < autoPacketLists.Length; index++)
            {
                List<AutoPacket> chain = autoPacketLists[index].AutoPacketList;
                int count = chain.Count;
                // A chain of zero or one packet has no links to restore. An empty chain yields a
                // null head.
                if (count >= 2)
                {
                    AutoPacket packet = chain[0];
                    for (int chainIndex = 0; chainIndex < count - 1; chainIndex++)
                    {
                        AutoPacket nextPacket = chain[chainIndex + 1];
                        // Only the links between packets are written, through the list order, so
                        // each packet is linked to the one after it again here. For a chain [a, b,
                        // c] this sets a to b and b to c, and c keeps its own next packet.
                        packet.SetNextPacket(nextPacket);
                        packet = nextPacket;
                    }
                }
                firstPackets[index] = count > 0 ? chain[0] : null;
            }
            return firstPackets;
        }

        /// <summary>
        /// Gets the memento index of a MixPass, -1 for a null MixPass.
        /// </summary>
        private static bool TryGetMixPassIndex(MixPass mixPass, Dictionary<MixPass, int> mixPassIndexes, out int index)
        {
            if (mixPass == null)
            {
                index = MixPassStoreMemento.NoMixPassIndex;
                return true;
            }
            return mixPassIndexes.TryGetValue(mixPass, out index);
        }

        /// <summary>
        /// Gets the loaded MixPass at a memento index, null for -1.
        /// </summary>
        private static bool TryGetMixPassFromIndex(int index, List<MixPass> mixPasses, out MixPass mixPass)
        {
            if (index == MixPassStoreMemento.NoMixPassIndex)
            {
                mixPass = null;
                return true;
            }
            if (index >= 0 && index < mixPasses.Count)
            {
                mixPass = mixPasses[index];
                return true;
            }
            mixPass = null;
            return false;
        }
        #endregion

        #region Interp Commands
        /// <summary>
        /// Interp commands for the mix pass logic.
        /// </summary>
        /// <param name="parentCmdLevel">Parent cmd level.</param>
        private void AddInterpCommands(CmdLevel parentCmdLevel)
        {
            CmdLevel mixPassStoreCmdGroup = new CmdLevel("MixPassStore", "Stored MixPass diagnostics");

            mixPassStoreCmdGroup.AddCmd(new Cmd(
                "SHOw",
                "Lists all stored MixPasses",
                ShowStoredMixPasses));
            mixPassStoreCmdGroup.AddCmd(new Cmd(
                "LOAD",
                "<MixPass UID> Loads the specified MixPass",
                LoadStoredMixPassFromCmd));
            mixPassStoreCmdGroup.AddCmd(new Cmd(
                "STOre",
                "Stores the current MixPass in the list of stored MixPasses",
                StoreCurrentMixPassInMainStoredList));

            mixPassStoreCmdGroup.AddCmd(new Cmd(
                "SToreAs",
                "<Name> Clones the current MixPass, renames clone, then Loads it and Stores it",
                StoreCurrentMixPassInMainStoredListAsViaCmd));

            mixPassStoreCmdGroup.AddCmd(new Cmd(
                "REVert",
                "Loads the Revert MixPass",
                LoadRevertMixPass));
            
            mixPassStoreCmdGroup.AddCmd(new Cmd(
                "INfo",
                "<MixPass UID> shows info for the specified MixPass",
                ShowInfoForSpecifiedMixPassInMainStoredList));

            parentCmdLevel.AddCmd(mixPassStoreCmdGroup);
        }

        /// <summary>
        /// Loops over MixPasses, printing each one and it's name to the Console via Writeline
        /// </summary>
        private void ShowStoredMixPasses()
        {
            lock (_lockableEntities)
            {
                Console.WriteLine("Stored MixPasses:");
                foreach (var mixPass in _MixPasses.Values)
                {
                    showMixPassDetailInCmd("- ", mixPass);
                }
                Console.WriteLine();
                Console.WriteLine("Revert MixPass:");
                showMixPassDetailInCmd("- ", _FactoryMixPass);
                Console.WriteLine();
                Console.WriteLine("Current MixPass:");
                showMixPassDetailInCmd("- ", _CurrentMixPass);
            }
        }

        /// <summary>
        /// Prints the name of a MixPass to Console as a Writeline or None if the MixPass is null.
        /// </summary>
        /// <param name="prefix">The prefix to show before description.</param>
        /// <param name="mixPass">The MixPass to print description of.</param>
        private void showMixPassDetailInCmd(string prefix, MixPass mixPass)
        {
            if (mixPass != null)
            {
                Console.WriteLine("{0}UID {1}: \"{2}\"", prefix, mixPass.Uid, mixPass.MixPassName);
            }
            else
            {
                Console.WriteLine("{0}None", prefix);
            }
        }

        /// <summary>
        /// Loads the specified MixPass using it's UID retrieved from Interp as an integer.
        /// </summary>
        private void LoadStoredMixPassFromCmd()
        {
            // Get UID from cmd
            int uid = Singleton<Interp>.Instance.GetInt();

            bool match;
            lock (_lockableEntities)
            {
                match = _MixPasses.ContainsKey(uid);
            }

            if (match)
            {
                // The console load clears the current state and applies the discardable
                // automation, the same as LoadMixPass on the device.
                ApplyStoredMixPass(uid, true, true);
            }
            else
            {
                Console.WriteLine(
                    "No MixPass with UID {0} in main stored MixPass list. Use SHOW command to check valid UIDs.",
                    uid);
            }
        }

        /// <summary>
        /// Store the current MixPass in the main list of stored MixPasses.
        /// </summary>
        private void StoreCurrentMixPassInMainStoredList()
        {
            // _CurrentMixPass is read again inside StoreMix, so a change between the two reads
            // makes it do nothing.
            if (_CurrentMixPass != null)
            {
                // Trigger the same call the user triggers from the device.
                StoreMix();
            }
            else
            {
                Console.WriteLine("There's no stored Current MixPass, so not storing.");
            }
        }

        /// <summary>
        /// Store the current MixPass to the main list of stored MixPasses
        /// Gets new name for the MixPass using Interp.
        /// </summary>
        private void StoreCurrentMixPassInMainStoredListAsViaCmd()
        {
            if (_CurrentMixPass != null)
            {
                string newName = Singleton<Interp>.Instance.GetToken();
                // Trigger the same call the user triggers from the device.
                StoreCurrentMixPassInMainStoredListAs(newName);
            }
            else
            {
                Console.WriteLine("There's no stored Current MixPass, so not storing.");
            }
        }

        /// <summary>
        /// Load the revert MixPass using Interp.
        /// </summary>
        private void LoadRevertMixPass()
        {
            if (_FactoryMixPass != null)
            {
                LoadFactoryMix();
            }
            else
            {
                Console.WriteLine("There's no stored Revert MixPass, so not reverting.");
            }
        }

        /// <summary>
        /// Show information about a specific MixPass in the stored mix pass list.
        /// </summary>
        private void ShowInfoForSpecifiedMixPassInMainStoredList()
        {
            int uid = Singleton<Interp>.Instance.GetInt();

            MixPass mixPassFound = null;
            bool match = false;
            // The lookup covers the current and revert MixPasses as well as the stored ones.
            foreach (MixPass mixPass in _getPossibleMixPasses())
            {
                if (mixPass.Uid == uid)
                {
                    mixPassFound = mixPass;
                    match = true;
                    break;
                }
            }

            if (match)
            {
                mixPassFound.ShowInfoInMainStoredList();
                Console.WriteLine($"\nUserNotes:\n{mixPassFound.UserNotes}");
            }
            else
            {
                Console.WriteLine(
                    "No MixPass with UID {0} in main stored MixPass list. Use SHOW command to check valid UIDs.",
                    uid);
            }
        }
        #endregion

        #region Memento

        /// <summary>
        /// Project data of the MixPass store.
        /// </summary>
        [ProtoContract]
        public class MixPassStoreMemento
        {
            /// <summary>
            /// Index used when there is no MixPass.
            /// </summary>
            public const int NoMixPassIndex = -1;

            /// <summary>
            /// protobuf-net uses this constructor when reading, and the empty collections stand in
            /// for members that are absent from the data.
            /// </summary>
            public MixPassStoreMemento()
            {
                TournamentFunctionIds = new List<FunctionId>(0);
                AutoPacketLists = new AutoPacketListMemento[0];
                MixPasses = new MixPass.MixPassMemento[0];
                StoredMixPasses = new List<int>(0);
            }

            public MixPassStoreMemento(List<FunctionId> tournamentFunctionIds, AutoPacketListMemento[] autoPacketLists, MixPass.MixPassMemento[] mixPasses, List<int> storedMixPasses, int revertMixPass, int currentMixPass)
            {
                TournamentFunctionIds = tournamentFunctionIds;
                AutoPacketLists = autoPacketLists;
                MixPasses = mixPasses;
                StoredMixPasses = storedMixPasses;
                RevertMixPass = revertMixPass;
                CurrentMixPass = currentMixPass;
            }

            /// <summary>
            /// These member numbers make up the saved file format. Changing or reusing them would
            /// stop older project files from loading.
            /// </summary>
            [ProtoMember(1)]
            public List<FunctionId> TournamentFunctionIds { get; private set; }

            [ProtoMember(2)]
            public AutoPacketListMemento[] AutoPacketLists { get; private set; }

            [ProtoMember(3)]
            public MixPass.MixPassMemento[] MixPasses { get; private set; }

            [ProtoMember(4)]
            public List<int> StoredMixPasses { get; private set; }

            [ProtoMember(5)]
            public int RevertMixPass { get; private set; }

            [ProtoMember(6)]
            public int CurrentMixPass { get; private set; }

            /// <summary>
            /// A chain of AutoPackets.
            /// </summary>
            [ProtoContract]
            public class AutoPacketListMemento
            {
                public AutoPacketListMemento()
                {
                    AutoPacketList = new List<AutoPacket>();
                }

                public AutoPacketListMemento(List<AutoPacket> autoPacketList)
                {
                    AutoPacketList = autoPacketList;
                }

                [ProtoMember(1)]
                public List<AutoPacket> AutoPacketList { get; private set; }
            }
        }
        #endregion
    }
}
