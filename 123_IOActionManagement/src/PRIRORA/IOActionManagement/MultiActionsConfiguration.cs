/*
 * Keeps a fixed number of action slots, each empty or holding a host that owns one input or output
 * action built from a settings object. ConfigureAction, DeconfigureAction and
 * DeconfigureAllActions hold the upgradeable read lock for their whole run, so only one of them
 * runs at a time while readers continue. They move to the write lock only to swap or clear a slot.
 * DestroyingAction is raised before a host is torn down and BuiltAction after a host is newly
 * built. The input and output subclasses choose the host type from the runtime type of the
 * settings, and OutputActionHost links an output action's fire delegate to its concrete output.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes.EventLib;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using System;
using IOActionManagement;

namespace PRIRORA.IOActionManagement
{
    public abstract class MultiActionsConfiguration<TAction, TActionHost, TActionSettings> : IDisposable where TAction : ActionBase<TActionSettings> where TActionHost : ActionHost<TAction, TActionSettings> where TActionSettings : class
    {
        #region Fields

        /// <summary>
        /// One slot per action index; the length is fixed at construction and a null slot means
        /// nothing is configured there.
        /// </summary>
        private readonly TActionHost[] _actions;
        /// <summary>
        /// Guards reads and writes of the slots; the host objects themselves use their own locking.
        /// </summary>
        private readonly ReaderWriterLockSlim _readerWriterLockSlim = new ReaderWriterLockSlim();

        #endregion

        #region Constructors

        protected MultiActionsConfiguration(int actionCount)
        {
            _actions = new TActionHost[actionCount];
        }

        #endregion

        #region Non-Event Public Members

        public int ActionCount
        {
            get
            {
                return _actions.Length;
            }
        }

        public TActionHost[] ActionHosts
        {
            get
            {
                // Clone gives a shallow copy of the slot array made without taking the lock, so
                // callers can loop over it while slots change, but the hosts in it may be
                // destroyed afterwards.
                return (TActionHost[]) _actions.Clone();
            }
        }

        public TActionSettings[] ValidSettings
        {
            get
            {
                using (_readerWriterLockSlim.Read())
                {
                    // Unlike Settings, this leaves out empty slots and hosts with no action, so
                    // positions in the result do not match action indexes.
                    return _actions.WhereNotNull().Select(h => h.Action).WhereNotNull().Select(a => a.Settings).ToArray();
                }
            }
        }

        /// <summary>
        /// Returns one entry per slot in index order, with null for an empty slot or a host without
        /// an action, so list index equals action index; for three slots with only slot 1
        /// configured the result is {null, s1, null}.
        /// </summary>
        public List<TActionSettings> Settings
        {
            get
            {
                List<TActionSettings> actionSettings = new List<TActionSettings>();

                using (_readerWriterLockSlim.Read())
                {
                    foreach (TActionHost actionHost in _actions)
                    {
                        if (actionHost == null)
                        {
                            actionSettings.Add(null);
                            continue;
                        }
                        TAction action = actionHost.Action;
                        actionSettings.Add(action != null ? action.Settings : default(TActionSettings));
                    }
                }

                return actionSettings;
            }
        }

        /// <summary>
        /// Returns null for an unconfigured slot rather than throwing; only an index at or past the
        /// slot count raises ArgumentOutOfRangeException here.
        /// </summary>
        internal TActionHost GetActionHost(int actionIndex)
        {
            if (actionIndex >= _actions.Length)
            {
                throw new ArgumentOutOfRangeException("actionIndex");
            }

            using (_readerWriterLockSlim.Read())
            {
                return _actions[actionIndex];
            }
        }

        public TAction GetAction(int actionIndex)
        {
            TActionHost actionChannel = GetActionHost(actionIndex);

            return actionChannel != null ? actionChannel.Action : null;
        }

        public TAction GetActionByUid(int actionUid)
        {
            // Scans the slots in index order and returns the first action with the given Uid, or
            // null if none matches; this scan runs without the lock.
            TAction action = _actions.WhereNotNull().Select(h => h.Action).FirstOrDefault(a => a != null && a.Uid == actionUid);

            return action;
        }

        /// <summary>
        /// Three cases: an empty slot gets a new host, a host whose ProcessesSettings rejects the
        /// settings is destroyed and replaced, and a host that accepts them is kept and edited in
        /// place. BuiltAction is raised only in the first two cases.
        /// </summary>
        public void ConfigureAction(int actionIndex, TActionSettings actionSettings)
        {
            if (actionIndex >= _actions.Length)
            {
                throw new ArgumentOutOfRangeException("actionIndex");
            }

            bool newCreated = true;

            // The upgradeable lock lets readers continue while keeping other configure or
            // deconfigure calls out until this one finishes.
            _readerWriterLockSlim.EnterUpgradeableReadLock();
            try
            {
                TActionHost actionChannel = _actions[actionIndex];
                if (actionChannel == null)
                {
                    using (_readerWriterLockSlim.Write())
                    {
                        _actions[actionIndex] = actionChannel = BuildActionHost(actionIndex, actionSettings);
                    }
                }
                else if (actionChannel.ProcessesSettings(actionSettings) == false)
                {
                    // Raised before the write lock is taken, while the old host and its action are
                    // still in the slot, so handlers can read them.
                    OnDestroyingAction(new ActionConfigurationEventArgs(actionIndex));

                    using (_readerWriterLockSlim.Write())
                    {
                        DestroyActionHost(actionIndex);
                        _actions[actionIndex] = actionChannel = BuildActionHost(actionIndex, actionSettings);
                    }
                }
                else
                {
                    newCreated = false;
                }

                // BuildActionHost may return null (the input subclass does so when it has no fire
                // handler); the slot is already null by then, so it is left empty.
                if (actionChannel == null)
                {
                    throw new NotSupportedException("Indicated type of action is not supported.");
                }

                // Runs after the write lock is released but still under the upgradeable lock, so
                // readers may already see the new host before its action exists.
                actionChannel.BuildOrEditAction(actionSettings);
            }
            finally
            {
                _readerWriterLockSlim.ExitUpgradeableReadLock();
            }

            // Raised after all locks are released, so handlers may call back into this object.
            if (newCreated)
            {
                OnActionConfigured(new ActionConfigurationEventArgs(actionIndex));
            }
        }

        /// <summary>
        /// Confirms both that the slot is configured and that its action is the one with the given
        /// Uid, so a rebuilt action with a new Uid reads as not configured.
        /// </summary>
        public bool ActionIsConfigured(int actionIndex, int actionUid)
        {
            if (actionIndex >= _actions.Length)
            {
                throw new ArgumentOutOfRangeException("actionIndex");
            }

            using (_readerWriterLockSlim.Read())
            {
                TActionHost actionHost = _actions[actionIndex];
                if (actionHost == null)
                {
                    return false;
                }
                TAction action = actionHost.Action;

                return action != null && action.Uid == actionUid;
            }
        }

        public void DeconfigureAction(int actionIndex)
        {
            if (actionIndex >= _actions.Length)
            {
                throw new ArgumentOutOfRangeException("actionIndex");
            }

            _readerWriterLockSlim.EnterUpgradeableReadLock();
            try
            {
                // An empty slot is a no-op and raises no DestroyingAction event.
                if (_actions[actionIndex] == null)
                {
                    return;    
                }

                OnDestroyingAction(new ActionConfigurationEventArgs(actionIndex));

                _readerWriterLockSlim.EnterWriteLock();
                try
                {
                    DestroyActionHost(actionIndex);
                }
                finally
                {
                    _readerWriterLockSlim.ExitWriteLock();
                }
            }
            finally
            {
                _readerWriterLockSlim.ExitUpgradeableReadLock();
            }
        }

        public void DeconfigureAllActions()
        {
            _readerWriterLockSlim.EnterUpgradeableReadLock();
            try
            {
                // Collects the indexes of non-empty slots, for example {0, 2} when only slots 0
                // and 2 hold hosts.
                int[] indexesConfigured = _actions.Select((actionHost, index) => new { actionIndex = index, actionHost }).Where(t => t.actionHost != null).Select(t => t.actionIndex).ToArray();
            
                if (indexesConfigured.Length == 0)
                {
                    return;
                }

                // Every DestroyingAction event is raised first, while all hosts are still in
                // place; they are then destroyed together under one write lock.
                foreach (int actionIndex in indexesConfigured)
                {
                    OnDestroyingAction(new ActionConfigurationEventArgs(actionIndex));
                }

                _readerWriterLockSlim.EnterWriteLock();
                try
                {
                    foreach (int actionIndex in indexesConfigured)
                    {
                        DestroyActionHost(actionIndex);
                    }
                }
                finally
                {
                    _readerWriterLockSlim.ExitWriteLock();
                }
            }
            finally
            {
                _readerWriterLockSlim.ExitUpgradeableReadLock();
            }
        }

        #endregion

        #region Management of Child Action Hosts

        /// <summary>
        /// Must be called with the write lock held. It destroys the action, disposes the host and
        /// clears the slot, in that order.
        /// </summary>
        private void DestroyActionHost(int actionIndex)
        {
            TActionHost actionHost = _actions[actionIndex];
            if (actionHost == null)
            {
                return;
            }

            actionHost.DestroyAction();

            actionHost.Dispose();

            _actions[actionIndex] = null;
        }

        protected abstract TActionHost BuildActionHost(int actionIndex, TActionSettings actionSettings);

        #endregion

        #region Methods/Handlers for Events

        public event EventHandler<ActionConfigurationEventArgs> BuiltAction;

        private void OnActionConfigured(ActionConfigurationEventArgs e)
        {
            EventHandler<ActionConfigurationEventArgs> configuredAction = BuiltAction;
            if (configuredAction != null) configuredAction(this, e);
        }

        public event EventHandler<ActionConfigurationEventArgs> DestroyingAction;

        private void OnDestroyingAction(ActionConfigurationEventArgs e)
        {
            EventHandler<ActionConfigurationEventArgs> deconfiguringAction = DestroyingAction;
            if (deconfiguringAction != null) deconfiguringAction(this, e);
        }

        #endregion

        #region Wrap up

        /// <summary>
        /// Subscribers still get DestroyingAction for each configured slot because the events are
        /// cleared only after DeconfigureAllActions.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DeconfigureAllActions();

                BuiltAction = null;
                DestroyingAction = null;
            }
        }

        #endregion
    }

    public sealed class MultiInputActionsConfiguration : MultiActionsConfiguration<InputAction, InputActionHost, InputActionEventArgs>
    {
        #region Constructors

        public MultiInputActionsConfiguration(int actionCount, InputAction.FireHandler inputActionFireHandler) : base(actionCount)
        {
            InputActionFireHandler = inputActionFireHandler;
        }

        #endregion

        #region Non-Event Public Members

        /// <summary>
        /// Returns the lowest index whose action data is an EventInfo with the given event id; a
        /// null module id matches only data that is not an EventModuleInfo, and a non-null module
        /// id matches only an EventModuleInfo with that module id. For id 5 and module null, a
        /// plain EventInfo with id 5 matches but an EventModuleInfo with id 5 does not. Returns -1
        /// when nothing matches.
        /// </summary>
        public int GetActionIndexFromEventModuleInfo(int eventUniqueId, int? eventModuleUniqueId)
        {
            int actionIndex = -1;

            // ActionHosts returns a new copy on every access, so it is read once before this loop.
            InputActionHost[] actionHosts = ActionHosts;
            for (int i = 0; i < actionHosts.Length; i++)
            {
                InputAction action = actionHosts[i] != null ? actionHosts[i].Action : null;
                if (action != null)
                {
                    EventInfo eventInfo = action.Data as EventInfo;
                    EventModuleInfo eventModuleInfo = eventInfo as EventModuleInfo;
                    if (eventInfo != null && eventInfo.EventUniqueId == eventUniqueId && ((eventModuleInfo == null && eventModuleUniqueId == null) || (eventModuleInfo != null && eventModuleInfo.EventModuleUniqueId == eventModuleUniqueId)))
                    {
                        actionIndex = i;
                        break;
                    }
                }
            }
            return actionIndex;
        }

        public bool GetActionIsRoutable(int actionIndex)
        {
            InputActionHost actionChannel = GetActionHost(actionIndex);

            return actionChannel != null && actionChannel.IsRoutable;
        }

        public ITriggerSignalDest GetRoutableDest(int actionIndex)
        {
            InputActionHost actionChannel = GetActionHost(actionIndex);

            return actionChannel == null ? null : actionChannel.Dest;
        }

        #endregion

        #region Management of Child Action Hosts

        /// <summary>
        /// Handed to every input host this object builds; it is cleared on dispose, after which
        /// BuildActionHost returns null and ConfigureAction throws NotSupportedException.
        /// </summary>
        public InputAction.FireHandler InputActionFireHandler { get; private set; }

        /// <summary>
        /// Chooses the host type from the runtime type of the settings; GPIO and MIDI hosts also
        /// receive the slot index, event hosts do not.
        /// </summary>
        protected override InputActionHost BuildActionHost(int actionIndex, InputActionEventArgs actionSettings)
        {
            InputAction.FireHandler inputActionFireHandler = InputActionFireHandler;
            if (inputActionFireHandler == null)
            {
                return null;
            }

            if (actionSettings is GpioInputActionEventArgs)
            {
                return new GpiInputActionHost(actionIndex, inputActionFireHandler);
            }
            if (actionSettings is MidiInputActionEventArgs)
            {
                return new MidiInputActionHost(actionIndex, inputActionFireHandler);
            }
            if (actionSettings is EventInputActionEventArgs)
            {
                return new EventInputActionHost(inputActionFireHandler);
            }
            throw new NotSupportedException("Unknown input action settings type");
        }

        #endregion

        #region Wrap up

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // The handler is cleared before the base class tears down the hosts; this is
                    // not an issue because destroying hosts does not build new ones.
                    InputActionFireHandler = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }

    public sealed class MultiOutputActionsConfiguration : MultiActionsConfiguration<OutputAction, OutputActionHost, OutputActionEventArgs>
    {
        #region Constructors

        public MultiOutputActionsConfiguration(int actionCount) : base(actionCount)
        {
        }

        #endregion

        #region Non-Event Public Members

        /// <summary>
        /// Same matching rules as the input version: the first index whose event id and optional
        /// module id both match, or -1.
        /// </summary>
        public int GetActionIndexFromEventModuleInfo(int eventUniqueId, int? eventModuleUniqueId)
        {
            int actionIndex = -1;

            OutputActionHost[] actionHosts = ActionHosts;
            for (int i = 0; i < actionHosts.Length; i++)
            {
                OutputAction action = actionHosts[i] != null ? actionHosts[i].Action : null;
                if (action != null)
                {
                    EventInfo eventInfo = action.Data as EventInfo;
                    EventModuleInfo eventModuleInfo = eventInfo as EventModuleInfo;
                    if (eventInfo != null && eventInfo.EventUniqueId == eventUniqueId && ((eventModuleInfo == null && eventModuleUniqueId == null) || (eventModuleInfo != null && eventModuleInfo.EventModuleUniqueId == eventModuleUniqueId)))
                    {
                        actionIndex = i;
                        break;
                    }
                }
            }

            return actionIndex;
        }

        public bool GetActionIsRoutable(int actionIndex)
        {
            OutputActionHost actionChannel = GetActionHost(actionIndex);

            return actionChannel != null && actionChannel.IsRoutable;
        }

        public ITriggerSelriFen GetRoutableSource(int actionIndex)
        {
            OutputActionHost actionChannel = GetActionHost(actionIndex);

            return actionChannel == null ? null : actionChannel.Source;
        }

        #endregion

        #region Management of Child Action Hosts

        /// <summary>
        /// Picks the host class from the runtime type of the settings, the same way the input
        /// subclass does, but needs no fire handler.
        /// </summary>
        protected override OutputActionHost BuildActionHost(int actionIndex, OutputActionEventArgs actionSettings)
        {
            if (actionSettings is GpioOutputActionEventArgs)
            {
                return new GpioOutputActionHost(actionIndex);
            }
            if (actionSettings is MidiOutputActionEventArgs)
            {
                return new MidiOutputActionHost(actionIndex);
            }
            if (actionSettings is EventOutputActionEventArgs)
            {
                return new EventOutputActionHost();
            }
            throw new NotSupportedException("Unknown input action settings type");
        }

        #endregion

        #region Additional Non-Event Public Members

        /// <summary>
        /// An empty slot or a host with no action is silently skipped.
        /// </summary>
        public void FireAction(int actionIndex)
        {
            OutputAction action = GetAction(actionIndex);

            if (action != null)
            {
                action.Fire();
            }
        }

        /// <summary>
        /// Index i is skipped only when bypass has an entry at i that is true; indexes past the end
        /// of bypass always fire. With 4 actions and bypass {false, true}, actions 0, 2 and 3 fire.
        /// </summary>
        public void FireAllActions(bool[] bypass)
        {
            for (int i = 0; i < ActionCount; i++)
            {
                if (bypass.Length <= i || !bypass[i])
                {
                    FireAction(i);
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Holds at most one OutputAction, created or edited through OutputActionManager. When the
    /// action is created, its DoFire delegate is pointed at this host's own firing method, and
    /// ApplyActionToOutput in the subclass drives the output.
    /// </summary>
    public abstract class OutputActionHost : ActionHost<OutputAction, OutputActionEventArgs>
    {
        #region Fields

        private OutputAction _action;
        /// <summary>
        /// Serialises building, editing, destroying and the settings read in the firing path.
        /// </summary>
        private readonly object _lockObject = new object();

        #endregion

        #region Non-Event Public Members

        public sealed override OutputAction Action
        {
            get
            {
                return _action;
            }
        }
        /// <summary>
        /// Read by MultiOutputActionsConfiguration.GetRoutableSource.
        /// </summary>
        internal abstract ITriggerSelriFen Source { get; }

        #endregion

        #region Management of Output Action

        private void SetOutputAction(OutputAction outputAction)
        {
            _action = outputAction;
        }

        /// <summary>
        /// Throws on null or unprocessable settings and otherwise returns true. An existing action
        /// is edited by its Uid and keeps the DoFire and ExternalActionFire delegates it had
        /// before; a new action gets DoFire pointing at PlayFullModeSequentialPortion and no
        /// ExternalActionFire.
        /// </summary>
        public sealed override bool BuildOrEditAction(OutputActionEventArgs outputActionEventArgs)
        {
            if (outputActionEventArgs == null)
            {
                throw new ArgumentNullException("outputActionEventArgs");
            }
            if (!ProcessesSettings(outputActionEventArgs))
            {
                throw new ArgumentException("Can not process " + outputActionEventArgs.GetType());
            }

            lock (_lockObject)
            {
                bool existing = (Action != null);

                // The delegates are captured before the call because the action returned by Edit
                // is reassigned to the field and the delegates are then written back onto it.
                OutputAction.DoFireFn existingDoFireDelegate = existing ? Action.DoFire : null;
                OutputAction.DoFireFn existingExternalFireDelegate = existing ? Action.ExternalActionFire : null;

                SetOutputAction(existing ? OutputActionManager.Edit(Action.Uid, outputActionEventArgs) : OutputActionManager.Create(outputActionEventArgs));

                // Create or Edit may return null, which leaves the host with no action and no
                // delegates set.
                if (Action != null)
                {
                    Action.DoFire = existing ? existingDoFireDelegate : PlayFullModeSequentialPortion;
                    Action.ExternalActionFire = existing ? existingExternalFireDelegate : null;
                }
                return true;
            }
        }

        #endregion

        #region Methods/Handlers for Input Handling

        protected abstract void ApplyActionToOutput(OutputActionEventArgs actionSettings);

        /// <summary>
        /// Reads the current settings under the lock and returns early if the action or its
        /// settings are gone. The output is then driven outside the lock.
        /// </summary>
        private void PlayFullModeSequentialPortion(int fireCount)
        {
            OutputActionEventArgs actionSettings;

            lock (_lockObject)
            {
                OutputAction action = Action;
                if (action == null)
                {
                    return;
                }

                actionSettings = action.Settings;
                if (actionSettings == null)
                {
                    return;
                }
            }

            // Maybe shouldn't have a lock while we're doing this, since the action executed may in-turn cause some other action to get deconfigured 
            ApplyActionToOutput(actionSettings);
        }

        #endregion
        
        #region Wrap up

        /// <summary>
        /// Returns false if there is no action. The fire delegates are detached before the action
        /// is deleted from OutputActionManager.
        /// </summary>
        public override bool DestroyAction()
        {
            lock (_lockObject)
            {
                if (Action == null)
                {
                    return false;
                }

                Action.ExternalActionFire = null;
                Action.DoFire = null;

                OutputActionManager.Delete(Action.Uid);
                SetOutputAction(null);
                return true;
            }
        }

        /// <summary>
        /// DestroyActionHost has already destroyed the action before it disposes the host, so this
        /// call then finds no action and returns false.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if(disposing)
                {
                    DestroyAction();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
