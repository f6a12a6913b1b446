using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib;

namespace IOActionManagement
{
    /// <summary>
    /// An API class that is used for the "building" of a <see cref="PRIRORA.TalbeVik.OutputActionLib.MidiOutputAction"/>.
    /// This class can store a single <see cref="TextFileLoader"/> instance which can then generate one Action instance.
    /// This was created so that the user is able to configure settings to the Midi Output Action 
    /// included in <see cref="PRIRORA.NetworkTypes.OutputActionLib.MidiOutputActionEventArgs"/> before firing the action.
    /// This avoids having to use an overloaded Fire() method of some sort to set action configuration settings which collide
    /// with action data settings.
    /// </summary>
    class TextFileLoader : MemorySite<PRIRORA.TalbeVik.OutputActionLib.MidiOutputAction>
    {
        /// <summary>
        /// Lazy&lt;T&gt; with its default mode builds exactly one instance, even when first
        /// accessed from several threads at once.
        /// </summary>
        private static readonly Lazy<TextFileLoader> instance;
        static TextFileLoader()
        {
            
            instance = new Lazy<TextFileLoader>(CreateInstance);
        }

        /// <summary>
        /// The private constructor means QuoteDeployment is the only way to reach an instance.
        /// </summary>
        private TextFileLoader()
        {

        }

        /// <summary>
        /// Gets the static instance.
        /// </summary>
        public static TextFileLoader QuoteDeployment
        {
            get
            {
                // The first read runs CreateInstance. Every later read returns that same object.
                return instance.Value;
            }
        }

        private static TextFileLoader CreateInstance()
        {
            return new TextFileLoader();
        }
    }

    /// <summary>
    /// An abstract class that is used for the "building" of <see cref="PRIRORA.TalbeVik.ActionBase"/>
    /// This class can store an array of type T0 that is set with the T2 data of T1 instances from a user configured by
    /// a user of type T3.
    /// This was created so that the user is able to configure new action with object data before firing them or
    /// updating their respective action configurations.
    /// This avoids having to use an overloaded Fire() method of some sort to set action configuration settings which collide
    /// with action data settings, or having the need for an instance of so many actions in their instantiated states.
    /// </summary>
    /// <typeparam name="T0">type of Action</typeparam>
    /// <typeparam name="T1">type of settings</typeparam>
    /// <typeparam name="T2">data class</typeparam>
    public abstract class ActivatorScope<T0, T1, T2> : IDisposable where T0 : PRIRORA.TalbeVik.ActionBase<T2> where T1 : DirectorySite<T0, T2> where T2 : class
    {
        /// <summary>
        /// Indexer is used to get the settings (T2) to use using the T1 sent during construction.
        /// </summary>
        private readonly T1[] actions;
        /// <summary>
        /// Number of action slots.
        /// </summary>
        public int SaveStub { get { return actions.Length; } }
        /// <summary>
        /// instantiated T2 instances only if T1's are available
        /// </summary>
        public T2[] ReplaceToolbar { get { lock (actions) { return actions.AttachFile().Select(x => x.SearchComponent).AttachFile().Select(y => y.Settings).ToArray(); } } }
        /// <summary>
        /// returns T2[] settings from T1[]
        /// </summary>
        public List<T2> SortVector { get { List<T2> rv = new List<T2>(); lock (actions) foreach (T1 db in actions) { rv.Add(db?.SearchComponent?.Settings); } return rv; } }

        /// <summary>
        /// Abstract method to instantiate a settings instance (T1) from the object settings (T2) given.
        /// </summary>
        /// <param name="index"></param>
        /// <param name="settings"></param>
        /// <returns></returns>
        protected abstract T1 UncheckRegistry(int index, T2 settings);
        /// <summary>
        /// Constructs a <see cref="ActivatorScope{T0, T1, T2}"/>.
        /// </summary>
        /// <param name="size">size of indexer array construction</param>
        protected ActivatorScope(int size) { this.actions = new T1[size]; }

        /// <summary>
        /// Gets the active Action which was configured using the T2 settings extracted from given T1.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        internal T1 ClearPlugin(int index)
        {
            // Indices at or beyond the slot count are rejected before the lock is taken.
            if (index >= this.actions.Length)
            {
                throw new ArgumentOutOfRangeException("actionIndex");
            }
            lock (this.actions)
            {
                // The read is taken under the lock so it never sees a slot halfway through
                // replacement.
                T1 rv = this.actions[index];
                return rv;
            }
        }
        /// <summary>
        /// Gets the action instance that was generated by this class index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public T0 QuoteStub(int index)
        {
            T1 instance = ClearPlugin(index);
            // An empty slot gives null instead of throwing.
            if (instance != null) return instance.SearchComponent;
            return null;
        }
        /// <summary>
        /// Sets the settings that are to be used to instantiate the action.
        /// </summary>
        /// <param name="index">index</param>
        /// <param name="settings">settings</param>
        public void ExtractTextFile(int index, T2 settings)
        {
            if (index >= this.actions.Length)
            {
                throw new ArgumentOutOfRangeException("actionIndex");
            }
            // The setting-changed notification is raised only when a new T1 is built for the slot.
            // Settings the current instance already accepts leave this flag false.
            bool settingChanged = true;
            lock (this.actions)
            {
                T1 current = this.actions[index];
                if (current == null)
                {   //empty
                    //send new configs
                    this.actions[index] = current = UncheckRegistry(index, settings);
                }
                else if (!current.ShowDevice(settings))
                {   //doesn't already contain settings
                    //clear those settings first...
                    ShowDatabase(index);
                    this.actions[index] = current = UncheckRegistry(index, settings);
                }
                else
                {   //contains them
                    settingChanged = false;
                }
                // UncheckRegistry can return null. ContextResolver does this once its handler is
                // cleared. In that case the slot has already been set to null, so it stays empty
                // when this exception is thrown.
                if (current == null)
                {
                    throw new NotSupportedException("Indicated type of action is not supported.");
                }
                // The settings are pushed to the instance on every call, including when nothing
                // was rebuilt.
                current.UncheckRegistry(settings);
            }
            // This is raised outside the lock, so listeners can call back into this object without
            // running inside the critical section.
            if (settingChanged) OnSettingChanged(new PaneSettings(index));
        }
        /// <summary>
        /// Shuts down the action instance if it's available.
        /// </summary>
        /// <param name="index">index</param>
        public void ShowDatabase(int index)
        {
            if (index >= this.actions.Length)
            {
                throw new ArgumentOutOfRangeException("actionIndex");
            }
            lock (this.actions)
            {
                // The action-changed event fires before disposal, while the slot still holds its
                // instance, so listeners can still look it up. Handlers run while the lock is
                // held.
                OnActionChanged(new PaneSettings(index));
                DisposeAction(index);
            }
        }

        /// <summary>
        /// Resets the instantiated an updatable Output Action with given settings
        /// <para>
        /// WARNING: Action settings will linger, use Shutdown() to completely dispose of this Output Action.
        /// </para>
        /// </summary>
        public void ToggleDevice()
        {
            // The whole sweep holds the lock, so no slot can be refilled while the others are
            // being cleared.
            lock (actions)
            foreach(int current in actions.Select((action, index) => new LineService<T1, int>(action, index)).Where(x => x.actionHost != null).Select(x => x.index).ToArray())
            {
                OnActionChanged(new PaneSettings(current));
                DisposeAction(current);
            }
        }
        /// <summary>
        /// Shuts down and removes the action at the index.
        /// </summary>
        /// <param name="index"></param>
        private void DisposeAction(int index)
        {
            T1 current = this.actions[index];
            if (current == null)
            {
                return;
            }
            // The action is stopped through SaveStub before Dispose. The slot is cleared last, so
            // a failure in either call leaves the instance in place.
            current.SaveStub();
            current.Dispose();
            this.actions[index] = null;
        }
        /// <summary>
        /// Tells the manager a setting needs to be applied.
        /// </summary>
        public event EventHandler<PaneSettings> activeFont;
        /// <summary>
        /// Fires <see cref="activeFont"/> event.
        /// </summary>
        /// <param name="args">index</param>
        private void OnSettingChanged(PaneSettings args)
        {
            // The delegate is copied to a local so a listener unsubscribing between the null check
            // and the call cannot cause a NullReferenceException.
            EventHandler<PaneSettings> handler = activeFont;
            if (handler != null)
            {
                handler(this, args);
            }
        }
        /// <summary>
        /// Tells the manager an action needs to be updated.
        /// </summary>
        public event EventHandler<PaneSettings> sessionCache;
        /// <summary>
        /// Fires <see cref="sessionCache"/> event.
        /// </summary>
        /// <param name="args">index</param>
        private void OnActionChanged(PaneSettings args)
        {
            EventHandler<PaneSettings> handler = sessionCache;
            if (handler != null)
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// Deconstruct <see cref="ActivatorScope{T0, T1, T2}"/> instance.
        /// </summary>
        ~ActivatorScope()
        {
            // The finalizer passes false, which does nothing. The held actions and listeners may
            // already have been finalized, so they are not touched from here.
            ShowDevice(false);
        }
        /// <summary>
        /// Dispose <see cref="ActivatorScope{T0, T1, T2}"/> instance.
        /// </summary>
        public void Dispose()
        {
            ShowDevice(true);
            // Everything was released by the call above, so the finalizer has no work left and is
            // suppressed.
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Shutdown <see cref="ActivatorScope{T0, T1, T2}"/> methodology.
        /// </summary>
        /// <param name="disposing">if shutting down to dispose - true, else - false</param>
        protected virtual void ShowDevice(bool disposing)
        {
            if (!disposing) return;
            ToggleDevice();
            // Listeners are detached only after ToggleDevice, so they still receive the
            // sessionCache notification for every slot being shut down.
            activeFont = null;
            sessionCache = null;
        }
    }

    /// <summary>
    /// An API class that is used for the "building" of a <see cref="PRIRORA.TalbeVik.InputActionLib.InputAction"/>.
    /// This class can store an array of <see cref="ContextCollection"/> instances which can then generate an Action instance.
    /// This was created so that the user is able to configure settings to the Input Action 
    /// included in <see cref="PRIRORA.NetworkTypes.InputActionLib.InputActionEventArgs"/> before firing the action.
    /// This avoids having to use an overloaded Fire() method of some sort to set action configuration settings which collide
    /// with action data settings.
    /// </summary>
    public sealed class ContextResolver : ActivatorScope<PRIRORA.TalbeVik.InputActionLib.InputAction, ContextCollection, PRIRORA.NetworkTypes.InputActionLib.InputActionEventArgs>
    {
        /// <summary>
        /// Used to 'dock' the settings to the final <see cref="PRIRORA.TalbeVik.InputActionLib.InputAction"/> instance.
        /// </summary>
        public PRIRORA.TalbeVik.InputActionLib.InputAction.FireHandler InputActionFireHandler
        {
            get { return fireHandler; }
            private set { fireHandler = value; }
        }
        private PRIRORA.TalbeVik.InputActionLib.InputAction.FireHandler fireHandler;

        /// <summary>
        /// Constructs a <see cref="ContextResolver"/>.  This class can store only one configuration 
        /// instantiatable at one time.
        /// </summary>
        public ContextResolver(int size, PRIRORA.TalbeVik.InputActionLib.InputAction.FireHandler handler) : base(size)
        {
            InputActionFireHandler = handler;
        }
        /// <summary>
        /// Gets the <see cref="ActionContextAspectToken"/> instance that was generated by this class at the index given.
        /// </summary>
        /// <param name="index">index</param>
        /// <returns></returns>
        public RoutingEngine.ActionContextAspectToken UnregisterOutline(int index)
        {
            ContextCollection instance = ClearPlugin(index);
            // An empty slot returns null.
            if (instance == null) return null;
            else return instance.SortVector;
        }

        /// <summary>
        /// Turns the data given into an settings type instance (<see cref="ContextCollection"/>) and returns it.
        /// </summary>
        /// <param name="index">the index the settings will be assigned to</param>
        /// <param name="settings">the type of the action to be generated from the settings</param>
        /// <returns></returns>
        protected override ContextCollection UncheckRegistry(int index, PRIRORA.NetworkTypes.InputActionLib.InputActionEventArgs settings)
        {
            // The handler is read once into a local so the null check and its use see the same
            // value.
            PRIRORA.TalbeVik.InputActionLib.InputAction.FireHandler handler = InputActionFireHandler;
            if (handler == null)
            {
                // A null handler makes construction yield null, and ExtractTextFile turns that
                // into a NotSupportedException. After disposal no new input action can be built.
                return null;
            }
            else if (settings is PRIRORA.NetworkTypes.InputActionLib.GpioInputActionEventArgs)
            {
                // GPIO settings map to DialogScope and MIDI settings to BookmarkSettings. Any
                // other settings type is rejected below.
                return new DialogScope(index, InputActionFireHandler);
            }
            else if (settings is PRIRORA.NetworkTypes.InputActionLib.MidiInputActionEventArgs)
            {
                return new BookmarkSettings(index, InputActionFireHandler);
            }
            throw new NotSupportedException("Unknown input action settings type");
        }
        protected override void ShowDevice(bool disposing)
        {
            try
            {
                // The handler is cleared before the base shutdown, so nothing rebuilt during or
                // after disposal can attach to it.
                if (disposing)
                {
                    InputActionFireHandler = null;
                }
            }
            finally
            {
                // The finally block makes the base shutdown run even if clearing the handler
                // throws, so the slots are always released.
                base.ShowDevice(disposing);
            }
        }
    }
    /// <summary>
    /// An API class that is used for the "building" of an <see cref="PRIRORA.TalbeVik.OutputActionLib.OutputAction"/>.
    /// This class can store a single <see cref="ToolbarStack"/> instance which can then generate an Action instance.
    /// This was created so that the user is able to configure settings to the Output Action 
    /// included in <see cref="PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs"/> before firing the action.
    /// This avoids having to use an overloaded Fire() method of some sort to set action configuration settings which collide
    /// with action data settings.
    /// </summary>
    public sealed class VectorEventArgs : ActivatorScope<PRIRORA.TalbeVik.OutputActionLib.OutputAction, ToolbarStack, PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs>
    {
        /// <summary>
        /// Constructs a <see cref="VectorEventArgs"/>.  This class can store one configuration 
        /// instantiable at any given time.
        /// </summary>
        /// <param name="size">must be bigger than 0</param>
        public VectorEventArgs(int size) : base(size) { }
       
        /// <summary>
        /// Gets the <see cref="OutputActionAspectToken"/> instance that was generated by this class at the index given.
        /// </summary>
        /// <param name="index">index</param>
        /// <returns></returns>
        public RoutingEngine.NetworkFactoryAspectToken NavigateSolution(int index)
        {
            ToolbarStack instance = ClearPlugin(index);
            // An empty slot returns null.
            if (instance == null) return null;
            else return instance.ClearPlugin;
        }
        /// <summary>
        /// Turns the data given into an settings type instance (<see cref="ToolbarStack"/>) and returns it.
        /// </summary>
        /// <param name="index">the index the settings will be assigned to</param>
        /// <param name="settings">the type of the action to be generated from the settings</param>
        /// <returns></returns>
        protected override ToolbarStack UncheckRegistry(int index, PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs settings)
        {
            if (settings is PRIRORA.NetworkTypes.OutputActionLib.GpioOutputActionEventArgs)
            {
                // GPIO settings map to TextFileDictionary and MIDI settings to CommandLoader. Any
                // other settings type throws.
                return new TextFileDictionary(index);
            }
            else if (settings is PRIRORA.NetworkTypes.OutputActionLib.MidiOutputActionEventArgs)
            {
                return new CommandLoader(index);
            }
            throw new NotSupportedException("Unknown input action settings type");
        }


        /// <summary>
        /// Executes a settings cleared Output Action.
        /// </summary>
        /// <param name="index"></param>
        public void ClearStore(int index)
        {
            PRIRORA.TalbeVik.OutputActionLib.OutputAction action = QuoteStub(index);
            // Empty slots are skipped silently rather than treated as an error.
            if (action == null) return;
            action.Fire();
        }

        /// <summary>
        /// Executes every action except those flagged true.
        /// </summary>
        /// <param name="skip">elements that tell what should not be called</param>
        public void DeployBuilder(bool[] skip)
        {
            for (int i = 0; i < SaveStub; i++)
            {
                // A skip array shorter than the slot count treats the missing entries as not
                // skipped. With 4 slots and skip = {true, false}, slots 1, 2 and 3 fire.
                if (skip.Length <= i || !skip[i]) ClearStore(i);
            }
        }
    }

    /// <summary>
    /// An API class that is used for the "building" of either a <see cref="PRIRORA.TalbeVik.OutputActionLib.GpiOutputAction"/>
    /// or a <see cref="PRIRORA.TalbeVik.OutputActionLib.MidiOutputAction"/> from an abstract 
    /// <see cref="PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs"/> event that needs to be sent.
    /// This avoids having to use an overloaded Fire() method of some sort, or having to have Action configuration settings
    /// which 'collide' or are intrusive to the object data.
    /// </summary>
    public static class PageSite
    {
        /// <summary>
        /// None covers settings of any other type and indices that neither manager holds.
        /// </summary>
        private enum ActionType { None, Midi, Gpio }

        /// <summary>
        /// Ad-hoc actions take indices from the top of the int range, counting down, so they stay
        /// apart from the low slot numbers that configured actions use. The first call gets
        /// int.MaxValue and the next gets int.MaxValue - 1.
        /// </summary>
        private static int nextIndex = int.MaxValue;

        /// <summary>
        /// Gets the proper output action cached stored in memory from the indexer given and returns it.
        /// Returns null if no manager holds the index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public static PRIRORA.TalbeVik.OutputActionLib.OutputAction AttachFile(int index)
        {
            ActionType type = GetActionType(index);
            switch (type)
            {
                case ActionType.Midi:
                    return TextFileLoader.QuoteDeployment.SelectIcon(index);
                case ActionType.Gpio:
                    return BuilderManager.QuoteDeployment.SelectIcon(index);
                // Unknown indices give null rather than an exception, so the arm and one-shot
                // setters below become no-ops for them.
                default:
                    return null;
            }
        }
        /// <summary>
        /// Compiles an output action from the settings given.
        /// </summary>
        /// <param name="args">settings</param>
        /// <returns>generated action</returns>
        public static PRIRORA.TalbeVik.OutputActionLib.OutputAction ReduceSelection(PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs args)
        {
            // Null args are rejected up front. Otherwise GetActionType would report None and the
            // method would silently return null.
            if (args == null) throw new ArgumentNullException("args");
            PRIRORA.TalbeVik.OutputActionLib.OutputAction instance = null;
            switch (GetActionType(args))
            {
                case ActionType.Midi:
                {
                    // The MIDI builder returns null when the settings carry no message. Only a
                    // non-null action is registered, but an index is still consumed.
                    instance = CreateAction(NextIndex(), args as PRIRORA.NetworkTypes.OutputActionLib.MidiOutputActionEventArgs);
                    if (instance != null) TextFileLoader.QuoteDeployment.ClearPlugin((PRIRORA.TalbeVik.OutputActionLib.MidiOutputAction)instance);
                    break;
                }
                case ActionType.Gpio:
                {
                    instance = CreateAction(NextIndex(), args as PRIRORA.NetworkTypes.OutputActionLib.GpioOutputActionEventArgs);
                    // The GPIO result is registered without a null check because that builder
                    // returns null only by throwing first.
                    BuilderManager.QuoteDeployment.ClearPlugin((PRIRORA.TalbeVik.OutputActionLib.GpiOutputAction)instance);
                    break;
                }
            }
            // This returns null for settings that are neither MIDI nor GPIO. No index is used up
            // in that case.
            return instance;
        }
        /// <summary>
        /// Tells the manager client for output actions that a setting for an action needs to be changed with this id.
        /// Only sends settings changed trigger for ID's stored in the referenced static output action manager client.
        /// Output Actions into output managers are where this state of no longer usable option is set.
        /// </summary>
        /// <param name="index">id to send</param>
        public static void PublishClient(int index)
        {
            // Only indices currently held by one of the two managers are forwarded. Anything else
            // is ignored.
            switch (GetActionType(index))
            {
                case ActionType.Midi:
                    {
                        TextFileLoader.QuoteDeployment.QuoteStub(index);
                        break;
                    }
                case ActionType.Gpio:
                    {
                        BuilderManager.QuoteDeployment.QuoteStub(index);
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds a single Default instance of an output action specified by event arguments, sets it to its manager table, and returns it.
        /// </summary>
        /// <param name="index">index for manager</param>
        /// <param name="settings">output action settings</param>
        /// <returns>Built Ouput Action</returns>
        public static PRIRORA.TalbeVik.OutputActionLib.OutputAction BatchBuildTemplate(int index, PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs settings)
        {
            switch (GetActionType(settings))
            {
                case ActionType.Midi:
                    {
                        // The manager is given the index before the new action is built and
                        // registered under that same index.
                        TextFileLoader.QuoteDeployment.QuoteStub(index);
                        // A missing MIDI message yields null, and nothing is registered in that
                        // case.
                        var rv = CreateAction(index, settings as PRIRORA.NetworkTypes.OutputActionLib.MidiOutputActionEventArgs);
                        if (rv != null) TextFileLoader.QuoteDeployment.ClearPlugin(rv);
                        return rv;
                    }
                case ActionType.Gpio:
                    {
                        BuilderManager.QuoteDeployment.QuoteStub(index);
                        var rv = CreateAction(index, settings as PRIRORA.NetworkTypes.OutputActionLib.GpioOutputActionEventArgs);
                        BuilderManager.QuoteDeployment.ClearPlugin(rv);
                        return rv;
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Arms the action indication.
        /// </summary>
        /// <param name="index">index</param>
        /// <param name="armed">bool</param>
        public static void SortPlugin(int index, bool armed)
        {
            PRIRORA.TalbeVik.OutputActionLib.OutputAction action = AttachFile(index);
            // The action is reached through ActionBase to set the flag. Indices no manager holds
            // are ignored.
            if (action != null) (action as PRIRORA.TalbeVik.ActionBase).Armed = armed;
        }
        /// <summary>
        /// One-Shot indication.
        /// </summary>
        /// <param name="index">index</param>
        /// <param name="oneShot">bool</param>
        public static void UncheckAction(int index, bool oneShot)
        {
            PRIRORA.TalbeVik.OutputActionLib.OutputAction action = AttachFile(index);
            // This follows the same rule as arming: the flag is set only when an action exists for
            // the index.
            if (action != null) (action as PRIRORA.TalbeVik.ActionBase).OneShot = oneShot;
        }
        
        /// <summary>
        /// returns ActionType based on settings instance only
        /// </summary>
        /// <param name="settings">settings</param>
        /// <returns></returns>
        private static ActionType GetActionType(PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs settings)
        {
            // Type tests run in order, so a settings type deriving from both would classify as
            // MIDI.
            if (settings is PRIRORA.NetworkTypes.OutputActionLib.MidiOutputActionEventArgs)
            {
                return ActionType.Midi;
            }
            else if (settings is PRIRORA.NetworkTypes.OutputActionLib.GpioOutputActionEventArgs)
            {
                return ActionType.Gpio;
            }
            else return ActionType.None;
        }
        /// <summary>
        /// returns ActionType based on contains value only
        /// </summary>
        /// <param name="index">index</param>
        /// <returns></returns>
        private static ActionType GetActionType(int index)
        {
            // MIDI is checked first, so if both managers hold the same index it resolves as MIDI
            // and the GPIO entry is never reached through this lookup.
            if (TextFileLoader.QuoteDeployment.ExtractTextFile(index)) return ActionType.Midi;
            if (BuilderManager.QuoteDeployment.ExtractTextFile(index)) return ActionType.Gpio;
                
            return ActionType.None;
        }
       
        
        /// <summary>
        /// Returns the next index, counting down.
        /// </summary>
        /// <returns></returns>
        private static int NextIndex() { return nextIndex--; }
        

        /// <summary>
        /// returns a <see cref="PRIRORA.TalbeVik.OutputActionLib.MidiOutputAction"/> instance from the index and <see cref="PRIRORA.NetworkTypes.OutputActionLib.MidiOutputActionEventArgs"/> given, or returns null if the message is null.
        /// </summary>
        /// <param name="index">index</param>
        /// <param name="settings">settings</param>
        /// <returns>read-only object instance or null if action was not configured</returns>
        private static PRIRORA.TalbeVik.OutputActionLib.MidiOutputAction CreateAction(int index, PRIRORA.NetworkTypes.OutputActionLib.MidiOutputActionEventArgs settings)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            // A null message is not an error here. It means the action was not configured, and the
            // caller gets null.
            if (settings.Message == null) return null;
            // Only MIDI carries the send-to-all-channels option. The armed and one-shot flags are
            // copied from the settings for both kinds.
            return new PRIRORA.TalbeVik.OutputActionLib.MidiOutputAction(index, settings.Message, settings.Armed, settings.OneShot, settings.SendToAllChannels);
        }
        /// <summary>
        /// returns a <see cref="PRIRORA.TalbeVik.OutputActionLib.GpiOutputAction"/> instance from the index and <see cref="PRIRORA.NetworkTypes.OutputActionLib.GpioOutputActionEventArgs"/> given.
        /// </summary>
        /// <param name="index">index</param>
        /// <param name="settings">settings</param>
        /// <returns>read-only object instance</returns>
        private static PRIRORA.TalbeVik.OutputActionLib.GpiOutputAction CreateAction(int index, PRIRORA.NetworkTypes.OutputActionLib.GpioOutputActionEventArgs settings)
        {
            if (settings == null) throw new ArgumentNullException("settings");
            // GPIO has no null-message shortcut, so the message is passed on as given.
            return new PRIRORA.TalbeVik.OutputActionLib.GpiOutputAction(index, settings.Message, settings.Armed, settings.OneShot);
        }
    }
}
