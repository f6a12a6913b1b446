using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;

using PRIRORA.RoutingEngine.IO;

using PRIRORA.IOActionManagement;

using PRIRORA.MidiIO;
using PRIRORA.GpiIO;

using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;

namespace IOActionManagement
{
    /// <summary>
    /// Abstract class that is base for all activated action classes, e.g. MIDI Input Actions, GPI Trigger Actions, MIDI Output Actions or GPI Output Actions
    /// </summary>
    /// <typeparam name="TLock">Type of the lock that locks the buffer object of each action type (MIDI Input Actions, GPI Trigger Actions, MIDI Output Actions or GPI Output Actions)</typeparam>
    /// <typeparam name="TActionSettings">Type of the action settings</typeparam>
    internal abstract class ActivatedActionBase<TLock, TActionSettings>
        : ActionHost<TLock, TActionSettings>
    {
        #region Constructors, Destructors

        /// <summary>
        /// Initializes the <see cref="ActivatedActionBase{TLock, TActionSettings}"/> class.
        /// </summary>
        private ActivatedActionBase()
        {
        }

        #endregion


        #region Methods
        /// <summary>
        /// Determines, if the host class processes a certain type of action settings
        /// </summary>
        /// <param name="actionSettings">Action settings to check</param>
        /// <returns>True, if the action settings are usable by the host, false otherwise</returns>
        public override bool ProcessesSettings(TActionSettings actionSettings)
        {
            // This base never accepts any settings. Because its only constructor is private, no
            // class can derive from it or create an instance of it.
            return false;
        }
        #endregion
    }


    /// <summary>
    /// Abstract class that is base for all activated action sets, e.g. MIDI Input Actions, GPI Trigger Actions, MIDI Output Actions or GPI Output Actions
    /// </summary>
    /// <typeparam name="TBufferObjType">Type of the action set to buffer</typeparam>
    internal abstract class ActivatedActionSet<TBufferObjType> where TBufferObjType : ActionBase
    {
        #region Fields

        /// <summary>
        /// Guards both collections below; every read or change of them takes this lock so the
        /// dictionary and the sorted list always hold the same actions.
        /// </summary>
        private readonly object lockObj = new object();
        /// <summary>
        /// Looks up actions by Uid. A Uid can appear only once, because Register throws on a
        /// duplicate.
        /// </summary>
        private readonly Dictionary<int, TBufferObjType> dictUidAction = new Dictionary<int, TBufferObjType>();
        /// <summary>
        /// Holds the same actions as the dictionary, kept ordered by SortOn after every Register
        /// and Unregister.
        /// </summary>
        private readonly List<TBufferObjType> listInternal = new List<TBufferObjType>();

        #endregion


        #region Properties

        /// <summary>
        /// Returns a copy taken under the lock, so callers can walk it without holding the lock.
        /// Later changes to the set do not show up in an array that was already returned.
        /// </summary>
        protected TBufferObjType[] Values
        {
            get
            {
                lock (lockObj)
                {
                    return listInternal.ToArray();
                }
            }
        }

        #endregion


        #region Constructors, Destructors        

        /// <summary>
        /// Initializes the <see cref="ActivatedActionSet{TBufferObjType}"/> class.
        /// </summary>
        protected ActivatedActionSet()
        {
        }

        #endregion


        #region Methods

        /// <summary>
        /// Registers an activated action with the host
        /// </summary>
        /// <param name="action">Reference to the activated action to register</param>
        public void Register(TBufferObjType action)
        {
            // The duplicate check, both adds and the re-sort run under one lock. Other threads
            // never see an action that is in the dictionary but missing from the list, or a list
            // that is not yet sorted.
            lock (this.lockObj)
            {
                if (dictUidAction.ContainsKey(action.Uid))
                {
                    // A second Register with the same Uid is rejected and leaves the set
                    // unchanged. OnRegistered is not called for it.
                    throw new ArgumentException("An action of provided ID has already been registered", "action");
                }
                dictUidAction.Add(action.Uid, action);
                listInternal.Add(action);
                // The whole list is re-sorted on each change, so a change costs O(n log n).
                // List.Sort is not stable, so actions with equal SortOn may change their relative
                // order.
                SortList();
            }            
            // Called after the lock is released, so overrides can take their own locks or read
            // Values without running while this set's lock is held.
            OnRegistered(action);
        }

        /// <summary>
        /// Hook for derived sets. It runs after the action is already visible through GetAction and
        /// Values.
        /// </summary>
        protected virtual void OnRegistered(TBufferObjType action)
        {
        }       
       
        /// <summary>
        /// Unregisters an activated action from the host using its identifier
        /// </summary>
        /// <param name="id">Id of the activated action to unregister</param>
        public void Unregister(int id)
        {
            TBufferObjType action;
            // The lock covers only the bookkeeping. OnUnregistered runs after it is released, as
            // in Register.
            lock (this.lockObj)
            {
                if (!dictUidAction.ContainsKey(id))
                {
                    // An unknown id is ignored. No exception is thrown and OnUnregistered is not
                    // called.
                    return;
                }
                action = dictUidAction[id];
                dictUidAction.Remove(action.Uid);
                listInternal.Remove(action);
                SortList();
            }
            // At this point the action is gone from both collections, so an override that reads
            // Values no longer sees it.
            OnUnregistered(action);
        }

        protected virtual void OnUnregistered(TBufferObjType action)
        {
        }        

        /// <summary>
        /// Returns a boolean value indicating wether an action is registered
        /// </summary>
        /// <param name="uid">Uid of the action</param>
        /// <returns>True, if the action is registered, false otherwise</returns>
        public bool IsRegistered(int uid)
        {
            lock (this.lockObj)
            {
                return this.dictUidAction.ContainsKey(uid);
            }
        }

        /// <summary>
        /// Returns a registered activated action using its identifier
        /// </summary>
        /// <param name="id">Id of the activated action</param>
        /// <returns>The registered action, or the default value if none is registered</returns>
        public TBufferObjType GetAction(int id)
        {
            lock (this.lockObj)
            {
                // Returns default (null for these reference types) when the id is unknown, instead
                // of throwing.
                return dictUidAction.ContainsKey(id)
                    ? dictUidAction[id]
                    : default(TBufferObjType);
            }
        }

        private void SortList()
        {
            // The order of the list depends only on SortOn. Derived sets that rely on the order of
            // Values depend on what SortOn compares.
            this.listInternal.Sort((item1, item2) => item1.SortOn.CompareTo(item2.SortOn));
        }

        #endregion
    }


    /// <summary>
    /// Abstract class that is base for all sets of activated input actions
    /// </summary>
    /// <typeparam name="TInputAction">Type of the input action</typeparam>
    internal abstract class InputActionSet<TInputAction>
        : ActivatedActionSet<TInputAction>
        where TInputAction : InputAction
    {
        #region Constructors, Destructors

        /// <summary>
        /// Initializes the <see cref="InputActionSet{TInputAction}"/> class.
        /// </summary>
        protected InputActionSet()
        {
        }

        #endregion


        #region Methods

        /// <summary>
        /// Unregisters an activated input action and hands out its fire handler
        /// </summary>
        /// <param name="id">Id of the activated action to unregister</param>
        /// <param name="fireHandler">Fire handler of the action, or null if no action is registered</param>
        public void Unregister(int id, out InputAction.FireHandler fireHandler)
        {
            // The handler is read while the action is still registered. After Unregister the
            // action can no longer be found by id.
            TInputAction action = GetAction(id);
            if (action == null)
            {
                // With no action for this id, the caller gets null and nothing is removed.
                fireHandler = null;
                return;
            }
            // The caller receives the fire handler, so it can still use or detach it after the
            // action has left the set.
            fireHandler = action.GetFireHandler();
            Unregister(id);
        }

        #endregion
    }


    /// <summary>
    /// Abstract class that is base for all sets of activated output actions
    /// </summary>
    /// <typeparam name="TOutputAction">Type of the output action</typeparam>
    internal abstract class OutputActionSet<TOutputAction>
        : ActivatedActionSet<TOutputAction>
        where TOutputAction : OutputAction
    {
        #region Constructors, Destructors

        /// <summary>
        /// Initializes the <see cref="OutputActionSet{TOutputAction}"/> class.
        /// </summary>
        protected OutputActionSet()
        {
        }

        #endregion
    }


    /// <summary>
    /// Activated action set for timecode actions
    /// </summary>
    internal sealed class TimecodeInputActionSet
        : InputActionSet<TimecodeInputAction>
    {
        #region Fields

        /// <summary>
        /// Cached range of actions whose timecode is the one received last, or the closest one
        /// below the received timecode. Null means unknown.
        /// </summary>
        private DomainRange currentList;
        /// <summary>
        /// Cached range of actions whose timecode comes next above the received one. Null means
        /// unknown or that no later timecode exists.
        /// </summary>
        private DomainRange currentPartition;
        /// <summary>
        /// Sorted snapshot of Values. The range logic assumes this list is ordered by timecode
        /// (Data), which holds only if SortOn orders the actions the same way.
        /// </summary>
        private List<TimecodeInputAction> actions = new List<TimecodeInputAction>();
        /// <summary>
        /// Guards actions and both cached ranges. The cached indices are only meaningful against
        /// the snapshot they were built from.
        /// </summary>
        private readonly object domainInfoLock = new object();

        #endregion


        #region Constructors, Destructors       

        /// <summary>
        /// Initializes a new instance of the <see cref="TimecodeInputActionSet"/> class.
        /// </summary>
        public TimecodeInputActionSet()
        {
        }

        #endregion


        #region Properties

        // Single instance of the director
        private static readonly Lazy<TimecodeInputActionSet> instance = new Lazy<TimecodeInputActionSet>(() => new TimecodeInputActionSet());


        // Provider for the only instance
        public static TimecodeInputActionSet Instance
        {
            get
            {
                return instance.Value;
            }
        }

        #endregion


        #region Methods

        /// <summary>
        /// Registers an activated Timecode Input Action with the host
        /// </summary>
        /// <param name="action">Reference to the activated action to register</param>
        protected override void OnRegistered(TimecodeInputAction action)
        {
            if (action == null) throw new ArgumentNullException("timecodeInputAction");

            // Collect timecode computing the sorted order

            lock (domainInfoLock)
            {
                // A fresh snapshot is taken on every change, so cached Lower and Upper indices
                // from the old list no longer apply. RebuildPartially therefore clears them.
                actions = new List<TimecodeInputAction>(Values);
                RebuildPartially();
            }

            // Attach the director to the timecode receiver event
            Singleton<TimecodePortManager>.Instance.AttachInputActionListener(TriggerAction);

            // Clearing both ranges makes the next TriggerAction take the full search path and call
            // NavigateDomain.
            RebuildPartially();

        }

        void RebuildPartially()
        {
            lock (domainInfoLock)
            {
                // With both ranges null, TriggerAction falls into the search branch on the next
                // timecode.
                currentList = null;
                currentPartition = null;
            }
        }



        /// <summary>
        /// Unregisters an activated timecode input action from the host
        /// </summary>
        /// <param name="action">Reference to the activated action that was unregistered</param>
        protected override void OnUnregistered(TimecodeInputAction action)
        {
            bool noActionsLeft;
            lock (domainInfoLock)
            {
                this.actions = new List<TimecodeInputAction>(Values);
                RebuildPartially();
                // The count is read under the same lock as the snapshot, so the listener is
                // detached only when the snapshot really is empty.
                noActionsLeft = this.actions.Count == 0;
            }
            if (noActionsLeft)
            {
                // With no actions left, received timecode no longer reaches this set.
                Singleton<TimecodePortManager>.Instance.DetachInputActionListener(this.TriggerAction);
            }

            // Remove the timecode from the sorted list

            RebuildPartially();
        }

        /// <summary>
        /// Handles a received timecode and fires the actions matching it
        /// </summary>
        /// <param name="sender">Reference to the object that raised the event</param>
        /// <param name="input">Reference to the timecode event arguments</param>
        public void TriggerAction(object sender, TimecodeInputEventArgs input)
        {
            // A missing argument or missing Data is an error. Data of a type other than Timecode
            // is ignored silently by the check below.
            if (input == null || input.Data == null) throw new ArgumentNullException("input");

            Timecode parametro = input.Data as Timecode;

            List<TimecodeInputAction> lstAcciones = null;
            lock (domainInfoLock)
            {
                // With nothing registered, or with a payload that is not a Timecode, nothing
                // fires.
                if (this.actions.Count == 0 || parametro == null)
                {
                    return;
                }

                // The cases that we know the timecode domain

                if (currentPartition != null && parametro == currentPartition.Data)
                {
                    // Hit the item

                    lstAcciones = this.actions.GetRange(currentPartition.Lower, currentPartition.Count);

                    // The range that just fired becomes the "current" range, and the partition
                    // moves one domain forward. This lets a timecode that keeps rising be served
                    // without a search. Example: timecodes [10,10,20,30,30,30], partition 20 at
                    // 2..2. Receiving 20 fires index 2, moves the list to 2..2, and builds the
                    // partition for 30 at 3..5.
                    currentList = currentPartition;

                    // The next domain starts right after the last index of the one that fired.
                    // Past the end of the list there is no successor, so the partition becomes
                    // null.
                    int timecodeIndex = currentPartition.Upper + 1;
                    currentPartition = (timecodeIndex < this.actions.Count) ? RebuildPartition(timecodeIndex, ((Timecode)this.actions.ElementAt(timecodeIndex).Data)) : null;
                }
                else
                if (currentList != null && parametro == currentList.Data)
                {
                    // Miss current successor, should be current or predecessor    

                    lstAcciones = this.actions.GetRange(currentList.Lower, currentList.Count);

                    // The same timecode was received again, or time went back to the current
                    // domain. It fires again and becomes the partition, and the list steps one
                    // domain back.
                    currentPartition = currentList;

                    // The previous domain ends just before Lower. At index 0 there is nothing
                    // earlier, so the list becomes null.
                    int timecodeIndex = currentList.Lower - 1;
                    currentList = (timecodeIndex >= 0) ? BatchBuildComponent(timecodeIndex, ((Timecode)this.actions.ElementAt(timecodeIndex).Data)) : null;
                }
                else
                    if (currentPartition == null && currentList == null || currentPartition != null && parametro > currentPartition.Data || currentList != null && parametro < currentList.Data)
                {
                    // An unknown domain or we jumped to another domain

                    lstAcciones = this.actions.FindAll(indx => ((Timecode)indx.Data) == parametro).ToList();
                    // Fires every action with an exact match, then rebuilds both ranges around the
                    // received timecode. A timecode strictly between currentList.Data and
                    // currentPartition.Data matches no action, so none of the branches runs and
                    // nothing fires.
                    NavigateDomain(parametro);
                }
            }

            // Actions are fired after domainInfoLock is released, so the lock is not held while
            // action code runs.
            if (lstAcciones != null && lstAcciones.Count > 0)
            {
                // Only the actions whose timecode equals the received one are passed on. The list
                // is never empty here.
                ActivatedActionManager(lstAcciones, input);
            }
        }

        // Determines a domain the action belongs to
        void NavigateDomain(Timecode timecode)
        {
            lock (domainInfoLock)
            {
                // Precondition: actions is not empty. TriggerAction returns early when the count
                // is zero.
                Timecode fstTimecode = (this.actions[0]).Data as Timecode;
                Timecode lastTimecode = (this.actions[this.actions.Count - 1]).Data as Timecode;

                // The first case, the timecode smaller than the smaller one

                if (timecode < fstTimecode)
                {
                    // Below the first timecode there is no predecessor, and the first domain is
                    // the next one expected.
                    currentList = null;
                    currentPartition = RebuildPartition(0, fstTimecode);
                }
                else
                // The second case, the timecode bigger than the greater one
                if (timecode > lastTimecode)
                {
                    // Above the last timecode there is no successor, and the current domain is the
                    // last one.
                    currentPartition = null;
                    currentList = BatchBuildComponent(this.actions.Count - 1, lastTimecode);
                }
                else
                // The middle case
                {
                    // Finds the first entry greater than the received timecode. Example:
                    // [10,10,20,30,30,30] and received 20 give i1 = 3, so the list covers 20 at
                    // 2..2 and the partition covers 30 at 3..5. If the received value equals the
                    // last timecode, no greater entry exists and both ranges keep their earlier
                    // values.
                    for (int i1 = 0; i1 < this.actions.Count; i1++)
                    {
                        Timecode actionTimecode = (Timecode)this.actions[i1].Data;

                        // Find the timecode

                        if (actionTimecode > timecode)
                        {
                            Timecode prevTimecode = (Timecode)this.actions[i1 - 1].Data;

                            currentList = (i1 != 0) ? BatchBuildComponent(i1 - 1, prevTimecode) : null;
                            currentPartition = RebuildPartition(i1, actionTimecode);
                            return;
                        }
                    }
                }
            }
        }

        DomainRange RebuildPartition(int timecodeIndex, Timecode timecode)
        {
            int j1 = timecodeIndex;

            // Moving to the right, find upper boundary of the timecode domain
            lock (domainInfoLock)
            {
                // Walks right from the start index while the timecode is equal. Example: start 3
                // in [10,10,20,30,30,30] stops at 6, giving Lower 3 and Count 3.
                while (j1 < this.actions.Count && ((Timecode)this.actions[j1].Data) == timecode)
                {
                    j1++;
                }
            }

            // Count is the number of equal entries, starting at timecodeIndex.
            return new DomainRange(timecodeIndex, j1 - timecodeIndex, timecode);

        }

        DomainRange BatchBuildComponent(int timecodeIndex, Timecode timecode)
        {
            int j1 = timecodeIndex;

            // Moving to the left, find low boundary of the timecode domain
            lock (domainInfoLock)
            {
                // Walks left from the end index while the timecode is equal. Example: end 5 in
                // [10,10,20,30,30,30] stops at 2, giving Lower 3 and Count 3.
                while (j1 >= 0 && ((Timecode)this.actions[j1].Data) == timecode)
                {
                    j1--;
                }
            }

            // j1 stops one before the first equal entry, so j1 + 1 is Lower and timecodeIndex - j1
            // is Count.
            return new DomainRange(j1 + 1, timecodeIndex - j1, timecode);

        }

        /// <summary>
        /// Run of adjacent actions in the sorted snapshot that share one timecode. Upper is
        /// inclusive.
        /// </summary>
        private class DomainRange
        {
            public DomainRange(int lower, int count, Timecode timecode)
            {
                Lower = lower;
                Count = count;
                // Inclusive last index. Example: Lower 3 and Count 3 give Upper 5.
                Upper = lower + count - 1;
                Data = timecode;
            }


            public int Lower { get; private set; }
            public int Upper { get; private set; }
            public int Count { get; private set; }

            public Timecode Data { get; private set; }
        }

        static void ActivatedActionManager(List<TimecodeInputAction> actions, TimecodeInputEventArgs timecodeInputEventArgs)
        {
            if (actions == null || actions.Count == 0)
            {
                return;
            }

            // Run the matching actions
            foreach (var action in actions.Where(item => item != null))
            {
                action.Fire(timecodeInputEventArgs);
            }
        }

        #endregion
    }


    /// <summary>
    /// MIDI input action host
    /// </summary>
    internal sealed class MidiInputActionHost
        : InputActionHost
    {
        #region Constructors, Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MidiInputActionHost"/> class.
        /// </summary>
        public MidiInputActionHost(int actionId, InputAction.FireHandler trigEvent)
            : base(trigEvent)
        {
            // Initialize the MIDI Selrifen
            this.MidiSignalDest = new MidiSignalDest(actionId + 1);
            // actionId + 1 picks the port, so action id 0 uses port 1.
            this.MidiSignalDest.DetectedMessage += this.DetectionMessageHandler;
        }

        #endregion


        #region Properties

        public override bool IsRoutable => true;

        private MidiSignalDest MidiSignalDest { get; set; }

        #endregion


        #region Methods


        /// <summary>
        /// Determines, if the host class processes a certain type of action settings
        /// </summary>
        /// <param name="actionSettings">Action settings to check</param>
        /// <returns>True, if the action settings are usable by the host, false otherwise</returns>
        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is MidiInputActionEventArgs;
        }

        /// <summary>
        /// Retrieves the <see cref="ITriggerSignalDest"/> used by an activated action
        /// </summary>
        /// <returns>Reference to the port that is used by an action</returns>
        internal override ITriggerSignalDest UncheckAssembly => this.MidiSignalDest;

        /// <summary>
        /// The method that the port calls whenever new data is detected
        /// </summary>
        /// <param name="sender">Reference to the port object that detected the data</param>
        /// <param name="data">Argument object containing information about the detected data</param>
        private void DetectionMessageHandler(object sender
            , MidiInputEventArgs data)
        {
            // Every detected MIDI message is passed to the base class, which decides whether the
            // action fires.
            ProcessActivity(data);
        }

        /// <summary>
        /// Handles disposing of the object when garbage collection occurs, to prevent memory leaks
        /// </summary>
        /// <param name="disposing">Indicator, if the .NET Garbage Collector is disposing the object</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                // On the finalizer path the managed port is left alone, and only base cleanup
                // runs.
                if (!disposing)
                {
                    return;
                }

                // Unsubscribing before disposing the port keeps the handler from running against a
                // disposed port.
                var midiSigDest = MidiSignalDest;
                if (midiSigDest != null)
                {
                    // Make sure that the method cannot trigger anymore
                    midiSigDest.DetectedMessage -= this.DetectionMessageHandler;
                    ((FixedConfigurationIO)midiSigDest).Dispose();

                    // Cleared so a second Dispose skips this block and later output or lookups see
                    // null.
                    MidiSignalDest = null;
                }

            }
            finally
            {
                // Runs even if disposing the port throws, so base cleanup always happens.
                base.Dispose(disposing);
            }
        }

        #endregion
    }


    /// <summary>
    /// Set of activated midi input actions
    /// </summary>
    internal sealed class MidiInputActionSet
        : InputActionSet<MidiInputAction>
    {
        #region Properties

        // Single instance of the director
        private static readonly Lazy<MidiInputActionSet> instance = new Lazy<MidiInputActionSet>(() => new MidiInputActionSet());

        // Provider for the only instance
        public static MidiInputActionSet Instance
        {
            get
            {
                return instance.Value;
            }
        }
        #endregion


        #region Constructors, Destructors

        /// <summary>
        /// Initializes the <see cref="MidiInputActionSet"/> class.
        /// </summary>
        private MidiInputActionSet()
        {
        }

        #endregion
    }


    /// <summary>
    /// MIDI output action host
    /// </summary>
    internal sealed class MidiOutputActionHost
        : OutputActionHost
    {
        #region Fields
        #endregion


        #region Constructors, Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MidiOutputActionHost"/> class.
        /// </summary>
        public MidiOutputActionHost(int actionId)
        {
            // Initialize the MIDI Selrifen
            this.MidiSelriFen = new MidiSelriFen(actionId + 1);
        }

        #endregion


        #region Properties

        public override bool IsRoutable => true;

        private MidiSelriFen MidiSelriFen { get; set; } 

        #endregion


        #region Methods


        /// <summary>
        /// Applies the action to its concrete hardware output
        /// </summary>
        /// <param name="actionSettings">Settigns that should be applied to hardware</param>
        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            var castActionSettings = actionSettings as MidiOutputActionEventArgs;

            // If the host is already disposed, the port is null and the call is skipped. Settings
            // of another type reach the port as null.
            this.MidiSelriFen?.GenerateOutput(castActionSettings);
        }

        /// <summary>
        /// Determines, if the host class processes a certain type of action settings
        /// </summary>
        /// <param name="actionSettings">Action settings to check</param>
        /// <returns>True, if the action settings are usable by the host, false otherwise</returns>
        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            return actionSettings is MidiOutputActionEventArgs;
        }

        /// <summary>
        /// Retrieves the <see cref="ITriggerSelriFen"/> used by an activated action
        /// </summary>
        /// <returns>Reference to the port that is used by an action</returns>
        internal override ITriggerSelriFen IncreaseSolution => this.MidiSelriFen;

        /// <summary>
        /// Handles disposing of the object when garbage collection occurs, to prevent memory leaks
        /// </summary>
        /// <param name="disposing">Indicator, if the .NET Garbage Collector is disposing the object</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }

                var midiSigSource = MidiSelriFen;
                if (midiSigSource != null)
                {
                    ((FixedConfigurationIO)midiSigSource).Dispose();

                    // Cleared so ApplyActionToOutput becomes a no-op after dispose, and a repeated
                    // Dispose does nothing.
                    MidiSelriFen = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }


    /// <summary>
    /// Set of activated midi output actions
    /// </summary>
    internal class MidiOutputActionSet
        : OutputActionSet<MidiOutputAction>
    {
        #region Constructors, Destructors

        /// <summary>
        /// Initializes the <see cref="MidiOutputActionSet"/> class.
        /// </summary>
        private MidiOutputActionSet()
        {
        }

        #endregion


        #region Properties

        // Single instance of the director
        private static readonly Lazy<MidiOutputActionSet> instance = new Lazy<MidiOutputActionSet>(() => new MidiOutputActionSet());

        // Provider for the only instance
        public static MidiOutputActionSet Instance
        {
            get
            {
                return instance.Value;
            }
        }

        #endregion
    }    

    
    /// <summary>
    /// GPI input action host
    /// </summary>
    internal sealed class GpiInputActionHost
        : InputActionHost
    {
        #region Fields
        /// <summary>
        /// Passed to every GPI input port as its pin argument.
        /// </summary>
        public const int fromPin = 12;
        #endregion

        #region Constructors, Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GpiInputActionHost"/> class.
        /// </summary>
        /// <param name="actionId">Id of the activated action</param>
        public GpiInputActionHost(int actionId, InputAction.FireHandler trigEvent)
            : base(trigEvent)
        {
            // Initialize the GPI Selrifen
            this.GpiSignalDest = new GpiSignalDest(actionId + 1, fromPin);
            // Every port event is passed to ProcessActivity until Dispose unsubscribes it.
            this.GpiSignalDest.DetectedActivity += this.DetectionMessageHandler;
        }

        #endregion


        #region Properties

        public override bool IsRoutable => true;

        private GpiSignalDest GpiSignalDest { get; set; } 

        #endregion
        

        #region Methods        

        /// <summary>
        /// Determines, if the host class processes a certain type of action settings
        /// </summary>
        /// <param name="actionSettings">Action settings to check</param>
        /// <returns>True, if the action settings are usable by the host, false otherwise</returns>
        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            return actionSettings is GpioInputActionEventArgs;
        }        

        /// <summary>
        /// Retrieves the <see cref="ITriggerSignalDest"/> used by an activated action
        /// </summary>
        /// <returns>Reference to the port that is used by an action</returns>
        internal override ITriggerSignalDest UncheckAssembly => this.GpiSignalDest;

        /// <summary>
        /// The method that the port calls whenever new data is detected
        /// </summary>
        /// <param name="sender">Reference to the port object that detected the data</param>
        /// <param name="data">Argument object containing information about the detected data</param>
        private void DetectionMessageHandler(object sender
            , GpiInputEventArgs data)
        {
            ProcessActivity(data);
        }

        /// <summary>
        /// Handles disposing of the object when garbage collection occurs, to prevent memory leaks
        /// </summary>
        /// <param name="disposing">Indicator, if the .NET Garbage Collector is disposing the object</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }

                // Unsubscribing comes first, so no event reaches a disposed port.
                var gpiSigDest = GpiSignalDest;
                if (gpiSigDest != null)
                {
                    // Make sure that the method cannot trigger anymore
                    gpiSigDest.DetectedActivity -= this.DetectionMessageHandler;

                    ((FixedConfigurationIO)gpiSigDest).Dispose();
                    GpiSignalDest = null;

                }

            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }


    /// <summary>
    /// Set of gpi trigger actions
    /// </summary>
    internal sealed class GpiInputActionSet
        : InputActionSet<GpiInputAction>
    {
        #region Fields
        #endregion
        

        #region Constructors, Destructors

        /// <summary>
        /// Initializes the <see cref="GpiInputActionSet"/> class.
        /// </summary>
        private GpiInputActionSet()
        {
        }

        #endregion 


        #region Properties

        // Single instance of the director
        private static readonly Lazy<GpiInputActionSet> instance = new Lazy<GpiInputActionSet>(() => new GpiInputActionSet());

        // Provider for the only instance
        public static GpiInputActionSet Instance
        {
            get
            {
                return instance.Value;
            }
        }
        #endregion

    }


    /// <summary>
    /// GPI output action host
    /// </summary>
    internal sealed class GpiOutputActionHost
        : OutputActionHost
    {
        #region Fields
        /// <summary>
        /// Passed to every GPI output port as its pin argument.
        /// </summary>
        public const int maxPinIndex = 12;
        #endregion


        #region Constructors, Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GpiOutputActionHost"/> class.
        /// </summary>
        /// <param name="actionId">Id of the activated action</param>
        public GpiOutputActionHost(int actionId)
        {
            // Initialize the GPI Selrifen
            this.GpiSelriFen = new GpiSelriFen(actionId + 1, maxPinIndex);
        }

        #endregion


        #region Properties

        public override bool IsRoutable => true;

        private GpiSelriFen GpiSelriFen { get; set; } 

        #endregion


        #region Methods


        /// <summary>
        /// Applies the action to its concrete hardware output
        /// </summary>
        /// <param name="actionSettings">Settings that should be applied to hardware</param>
        protected override void ApplyActionToOutput(OutputActionEventArgs actionSettings)
        {
            var castActionSettings = actionSettings as GpioOutputActionEventArgs;

            // If the host is already disposed, the port is null and the call is skipped.
            this.GpiSelriFen?.GenerateOutput(castActionSettings.Message);
        }

        /// <summary>
        /// Determines, if the host class processes a certain type of action settings
        /// </summary>
        /// <param name="actionSettings">Action settings to check</param>
        /// <returns>True, if the action settings are usable by the host, false otherwise</returns>
        public override bool ProcessesSettings(OutputActionEventArgs actionSettings)
        {
            return actionSettings is GpioOutputActionEventArgs;
        }

        /// <summary>
        /// Retrieves the <see cref="ITriggerSelriFen"/> used by an activated action
        /// </summary>
        /// <returns>Reference to the port that is used by an action</returns>
        internal override ITriggerSelriFen IncreaseSolution => this.GpiSelriFen;

        /// <summary>
        /// Handles disposing of the object when garbage collection occurs, to prevent memory leaks
        /// </summary>
        /// <param name="disposing">Indicator, if the .NET Garbage Collector is disposing the object</param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (!disposing)
                {
                    return;
                }

                var gpiSigSource = GpiSelriFen;
                if (gpiSigSource != null)
                {
                    ((FixedConfigurationIO)gpiSigSource).Dispose();

                    // Cleared so later outputs are skipped and a repeated Dispose does nothing.
                    GpiSelriFen = null;
                }

            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }


    /// <summary>
    /// Set of activated gpi output actions
    /// </summary>
    internal class GpiOutputActionSet
        : OutputActionSet<GpiOutputAction>
    {
        #region Constructors, Destructors

        /// <summary>
        /// Initializes the <see cref="GpiOutputActionSet"/> class.
        /// </summary>
        private GpiOutputActionSet()
        {
        }

        #endregion

        #region Properties

        // Single instance of the director
        private static readonly Lazy<GpiOutputActionSet> instance = new Lazy<GpiOutputActionSet>(() => new GpiOutputActionSet());

        // Provider for the only instance
        public static GpiOutputActionSet Instance
        {
            get
            {
                return instance.Value;
            }
        }
        #endregion        
    }


    /// <summary>
    /// Event input action host
    /// </summary>
    internal class EventInputActionHost
        : InputActionHost
    {
        #region Constructors, Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="EventInputActionHost"/> class.
        /// </summary>
        public EventInputActionHost(InputAction.FireHandler trigEvent)
            : base(trigEvent)
        {
        }

        #endregion        


        #region Properties

        /// <summary>
        /// Event actions have no hardware port. UncheckAssembly is null, so routing does not apply
        /// to them.
        /// </summary>
        public override bool IsRoutable => false;

        #endregion


        #region Methods


        /// <summary>
        /// Determines, if the host class processes a certain type of action settings
        /// </summary>
        /// <param name="actionSettings">Action settings to check</param>
        /// <returns>True, if the action settings are usable by the host, false otherwise</returns>
        public override bool ProcessesSettings(InputActionEventArgs actionSettings)
        {
            // Only event-triggered settings are accepted. MIDI and GPI settings go to their own
            // hosts.
            return actionSettings is EventInputActionEventArgs;
        }

        /// <summary>
        /// Retrieves the <see cref="ITriggerSignalDest"/> used by an activated action
        /// </summary>
        /// <returns>Reference to the port that is used by an action</returns>
        internal override ITriggerSignalDest UncheckAssembly => null;

        #endregion
    }
}
