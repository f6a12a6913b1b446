using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.GpiIO;
using MidiIO;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.OutputActionLib;



namespace IOActionManagement
{
    #region event argument

    /// <summary>
    /// Memory event arguments for memory event handler
    /// </summary>
    public class MemoryEventArgsServerLayout : EventArgs
    {
        private readonly Int32 _loadPage;

        public MemoryEventArgsServerLayout(Int32 loadPage)
        {
            _loadPage = loadPage;
        }

        public Int32 LoadPage
        {
            get { return _loadPage; }
        }
    }

    #endregion




    /// <summary>
    /// A node to handle a specific action of a specific type.
    /// </summary>
    public abstract class DeviceAttributeServerLayout<TAction, TActionEventArgs> : IDisposable
    {
        /// <summary>
        /// Currently handled action
        /// </summary>
        public abstract TAction QuoteReference { get; }


        public abstract bool UncheckMethod { get; }

        public abstract bool GenerateDockingPane(TActionEventArgs outputActionEventArgs);

        /// <summary>
        /// Tests if the handler can take responsibility on the specified node's
        /// action.
        /// </summary>
        /// <param name="node"></param>
        /// <returns>true if node can be taken</returns>
        public abstract bool DisableWindow(TActionEventArgs node);

        public abstract bool ExitActivator();

        protected DeviceAttributeServerLayout()
        {
        }

        /// <summary>
        /// The finalizer passes false, so overrides must skip managed cleanup on that path.
        /// </summary>
        ~DeviceAttributeServerLayout()
        {
            SortReference(false);
        }

        /// <summary>
        /// Releases all unmanaged resources and detaches all event handlers.
        /// </summary>
        public void Dispose()
        {
            SortReference(true);
            // After an explicit Dispose there is no need for finalization, because all cleanup has
            // already run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Implementation of pattern for releasing unmanaged resources. The consumer of the
        /// class should not call disposing method, they should call Dispose instead.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void SortReference(bool disposing)
        {

        }
    }

    /// <summary>
    /// Handler that takes no actions
    /// </summary>
    internal abstract class DirectoryContextServerLayout<TAction, TActionEventArgs> : DeviceAttributeServerLayout<TAction, TActionEventArgs>
    {

        /// <summary>
        /// With a private constructor, no type outside this class can derive from it.
        /// </summary>
        private DirectoryContextServerLayout()
        {
        }

        /// <summary>
        /// Doesn't take elements
        /// </summary>
        /// <param name="inputNode"></param>
        /// <returns></returns>
        public override bool DisableWindow(TActionEventArgs inputNode)
        {
            // Never accepts any settings, so GenerateDockingPane always throws for this handler.
            return false;
        }
    }

    /// <summary>
    /// Organises proper handling, un-handling, and getting of registered actions
    /// of specific type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal abstract class ActivatorServerLayout<T> where T : ActionBase
    {
        private readonly object _syncRoot = new object();
        private readonly Dictionary<Int32, T> _actionsDictionary = new Dictionary<Int32, T>();
        private readonly List<T> _actionsList = new List<T>();
        private static Comparison<T> _actionComparison;

        protected ActivatorServerLayout()
        {
        }

        /// <summary>
        /// Array of currently registered actions. It's sorted in order specified to action
        /// </summary>
        protected T[] SortReference
        {
            get
            {
                // Each call returns a new array copied under the lock. Callers can iterate it
                // while other threads register or unregister, and changes to the array never reach
                // the registry.
                var inputActions = new T[0];

                lock (_syncRoot)
                {
                    inputActions = _actionsList.ToArray();
                }
                return inputActions;
            }
        }

        /// <summary>
        /// Registers action
        /// </summary>
        /// <param name="action"></param>
        public void CleanAddin(T action)
        {
            // The duplicate check and both inserts happen under one lock, so the dictionary and
            // the list always hold the same set of actions. A second action with an existing Uid
            // throws and leaves both collections unchanged.
            lock (_syncRoot)
            {
                if (_actionsDictionary.ContainsKey(action.Uid))
                    throw new ArgumentException(
                        "An action of provided ID has already been registered", "action");
                _actionsDictionary.Add(action.Uid, action);
                _actionsList.Add(action);
                ClickMenuItem();
            }
            // The hook runs outside the lock, so an override may call back into the registry
            // without deadlocking. It may also run after another thread has already changed the
            // registry.
            DisableWindow(action);
        }

        /// <summary>
        /// Can be overridden in a concrete factory class. Is invoked when action is registered.
        /// </summary>
        /// <param name="action"></param>
        protected virtual void DisableWindow(T action)
        {

        }

        /// <summary>
        /// Unregister action by its unique id
        /// </summary>
        /// <param name="id"></param>
        public void AttachNode(Int32 id)
        {
            // Unregistering an id that is not present is a silent no-op, and the hook is not
            // called.
            T action;
            lock (_syncRoot)
            {
                if (!_actionsDictionary.ContainsKey(id))
                    return;
                action = _actionsDictionary[id];
                _actionsDictionary.Remove(action.Uid);
                _actionsList.Remove(action);
                ClickMenuItem();
            }
            // Like the register hook, the unregister hook runs after the lock is released.
            ExitActivator(action);
        }

        /// <summary>
        /// Can be overridden in a concrete factory class. Is invoked when action is unregistered.
        /// </summary>
        /// <param name="action"></param>
        protected virtual void ExitActivator(T action)
        {

        }

        /// <summary>
        /// Test if action with specified id has already been registered
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool InsertSymbol(Int32 id)
        {
            bool output;
            lock (_syncRoot)
            {
                output = _actionsDictionary.ContainsKey(id);
            }
            return output;
        }

        /// <summary>
        /// Gets registered action by its unique id. Returns null if action doesn't exist
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public T CheckMenuItem(Int32 id)
        {
            // Returns null for unknown ids; T is constrained to a reference type, so this
            // compiles.
            lock (_syncRoot)
                return _actionsDictionary.ContainsKey(id) ? _actionsDictionary[id] : null;
        }

        /// <summary>
        /// Sorts actions
        /// </summary>
        void ClickMenuItem()
        {
            // Sorts the whole list on every register and unregister, so readers of the snapshot
            // always see actions ordered by SortOn. List.Sort is not stable, so actions with equal
            // SortOn may swap places between calls. The comparison is cached in a static field,
            // and each closed generic type gets its own copy.
            _actionsList.Sort(_actionComparison ??
                (_actionComparison = (action1, action2) =>
                    action1.SortOn.CompareTo(action2.SortOn)));
        }
    }

    /// <summary>
    /// Generic node for calling fire functions and getting data from
    /// proper nodes
    /// </summary>
    public abstract class NodeFactoryServerLayout : DeviceAttributeServerLayout<InputAction, InputActionEventArgs>
    {
        private InputAction _action;
        private readonly Object _syncRoot = new Object();
        // this handler does the job for this activator
        // this handler should be specified in derived class constructor
        private InputAction.FireHandler _fireHandler;
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
            MessageId = "1")]
        [SuppressMessage("Microsoft.Performance", "CA1805:DoNotInitializeUnnecessarily")]
        protected NodeFactoryServerLayout(InputAction.FireHandler fireHandler)
        {
            FireHandler = fireHandler;
        }

        /// <summary>
        /// Input stream of the handler
        /// </summary>
        internal abstract PathLayoutServerLayout CleanAddin { get; }

        /// <summary>
        /// Sets handler for processing fire request
        /// </summary>
        private InputAction.FireHandler FireHandler
        {
            get
            {
                return _fireHandler;
            }
            set
            {
                _fireHandler = value;
            }
        }

        /// <summary>
        /// Currently handled action
        /// </summary>
        public sealed override InputAction QuoteReference
        {
            get { return _action; }
        }

        /// <summary>
        /// Organize registration of input action
        /// </summary>
        /// <param name="action"></param>
        private void CheckMenuItem(InputAction action)
        {
            _action = action;
        }

        /// <summary>
        /// Take responsibility for specified input action
        /// </summary>
        /// <param name="inputActionEventArgs"></param>
        /// <returns>Returns true if handler has taken responsibility to process
        /// the action</returns>
        public sealed override bool GenerateDockingPane(InputActionEventArgs inputActionEventArgs)
        {
            // The parameter name in the exception does not match the argument's real name.
            if (inputActionEventArgs == null)
                throw new ArgumentNullException("inputActionSettings");

            // Passing arguments of a type the handler does not accept is a caller error, not a
            // false return. Check DisableWindow first when the type is unknown.
            if (!DisableWindow(inputActionEventArgs))
                throw new ArgumentException("Can not process " + inputActionEventArgs.GetType());
            lock (_syncRoot)
            {
                // Once disposal has cleared the fire handler, the handler refuses to take any more
                // actions and returns false.
                if (FireHandler == null)
                    return false;
                // The first call creates a new action bound to this handler's fire handler. Later
                // calls update the existing action under its current Uid, so the Uid and the bound
                // fire handler stay the same across settings changes.
                CheckMenuItem(QuoteReference == null ? WindowEditorServerLayout.DeployIcon(inputActionEventArgs, FireHandler) :
                    WindowEditorServerLayout.DisconnectAspect(QuoteReference.Uid, inputActionEventArgs));
            }
            return true;
        }

        /// <summary>
        /// Unload the specified action
        /// </summary>
        /// <returns></returns>
        public override bool ExitActivator()
        {
            bool returnValue;
            lock (_syncRoot)
            {
                returnValue = SearchPartition();
            }
            return returnValue;
        }

        /// <summary>
        /// Unloads currently registered action
        /// </summary>
        /// <returns></returns>
        private bool SearchPartition()
        {
            // Returns false when nothing is loaded, so repeated unload or dispose calls are
            // harmless.
            if (QuoteReference == null) return false;
            WindowEditorServerLayout.PrintStub(QuoteReference.Uid);
            CheckMenuItem(null);
            return true;
        }

        protected void CopyEmulator(InputDataEventArgs args)
        {
            // Only the reference is read under the lock. ShouldFire and Fire run outside it, so a
            // slow fire cannot block registration, and an action unloaded at the same moment may
            // still fire once.
            InputAction inputAction;
            lock (_syncRoot)
                inputAction = _action;
            if (inputAction != null && inputAction.ShouldFire(args.Data))
                inputAction.Fire(args);
        }

        protected override void SortReference(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    // The fire handler is cleared before the action is unloaded. This way a
                    // concurrent GenerateDockingPane that gets the lock afterwards returns false
                    // and cannot register a new action.
                    lock (_syncRoot)
                    {
                        FireHandler = null;
                        SearchPartition();
                    }
                }
            }
            finally
            {
                // The base cleanup always runs, even if unloading throws.
                base.SortReference(disposing);
            }
        }
    }

    /// <summary>
    /// Handler of event input actions. It has no input stream.
    /// </summary>
    internal class IconLayoutServerLayout : NodeFactoryServerLayout
    {
        public IconLayoutServerLayout(InputAction.FireHandler fireHandler)
            : base(fireHandler)
        {
        }

        public override Boolean UncheckMethod
        {
            get { return false; }
        }

        public override Boolean DisableWindow(InputActionEventArgs inputActionEventArgs)
        {
            // Accepts only event input settings. Gpio settings are handled by the gpi input
            // handler.
            return inputActionEventArgs is EventInputActionEventArgs;
        }



        internal override PathLayoutServerLayout CleanAddin
        {
            get { return null; }
        }
    }

    /// <summary>
    /// Controls lifetime (e.g. registration and unregistration) of input actions
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal abstract class AssemblyTreeServerLayout<T> : ActivatorServerLayout<T> where T : InputAction
    {
        protected AssemblyTreeServerLayout()
        {
        }

        /// <summary>
        /// Unload action with specified unique id
        /// </summary>
        /// <param name="id"></param>
        /// <param name="fireHandler"></param>
        public void AttachNode(Int32 id, out InputAction.FireHandler fireHandler)
        {
            // The fire handler is read before the action is unregistered, so the caller gets it
            // back and can attach it to a replacement action. Unknown ids give a null handler and
            // change nothing.
            var action = CheckMenuItem(id);
            if (action == null)
            {
                fireHandler = null;
                return;
            }
            // get fire handler of the action
            fireHandler = action.GetFireHandler();
            // call base class handler
            AttachNode(id);
        }


    }

    /// <summary>
    /// Singleton-based implementation of event input action factory
    /// </summary>
    internal sealed class OutlineQueueServerLayout : AssemblyTreeServerLayout<EventInputAction>
    {
        public static OutlineQueueServerLayout UpdateDisk
        {
            get { return LazyInit.Value; }
        }

        private static OutlineQueueServerLayout ShowXmlFile()
        {
            return new OutlineQueueServerLayout();
        }

        #region Singleton implementation

        /// <summary>
        /// Lazy uses its default thread-safe mode, so concurrent first access builds exactly one
        /// instance.
        /// </summary>
        private static readonly Lazy<OutlineQueueServerLayout> LazyInit =
            new Lazy<OutlineQueueServerLayout>(ShowXmlFile);

        private OutlineQueueServerLayout()
        {
        }

        #endregion
    }

    /// <summary>
    /// Generic node for handling output actions and passing their data to
    /// proper outputs
    /// </summary>
    public abstract class ReferenceScopeServerLayout : DeviceAttributeServerLayout<OutputAction, OutputActionEventArgs>
    {
        private readonly Object _syncRoot = new Object();

        private OutputAction _action;

        protected ReferenceScopeServerLayout()
        {
        }

        /// <summary>
        /// Currently handled action
        /// </summary>
        public sealed override OutputAction QuoteReference
        {
            get { return _action; }
        }

        /// <summary>
        /// Output stream of the handler
        /// </summary>
        internal abstract TextFileDesignerServerLayout AttachNode { get; }

        /// <summary>
        /// Takes specific action on inputnode
        /// </summary>
        /// <param name="eventInputNode"></param>
        protected abstract void InsertSymbol(OutputActionEventArgs eventInputNode);

        /// <summary>
        /// Organize registration of output action
        /// </summary>
        /// <param name="action"></param>
        private void CheckMenuItem(OutputAction action)
        {
            _action = action;
        }

        /// <summary>
        /// Take responsibility for specified output action
        /// </summary>
        /// <param name="outputActionEventArgs"></param>
        /// <returns>Returns true if handler has taken responsibility to process
        /// the action</returns>
        public sealed override bool GenerateDockingPane(OutputActionEventArgs outputActionEventArgs)
        {
            if (outputActionEventArgs == null)
                throw new ArgumentNullException("outputActionEventArgs");
            if (!DisableWindow(outputActionEventArgs))
                throw new ArgumentException("Can not process " + outputActionEventArgs.GetType());

            var hadAction = false;
            OutputAction.DoFireFn doFireFnSave = null;
            lock (_syncRoot)
            {
                // When an action already exists, its DoFire delegate is saved before the update
                // and put back afterwards. The delegate wiring then survives the settings change.
                hadAction = (QuoteReference != null);
                doFireFnSave = hadAction ? QuoteReference.DoFire : null;
                CheckMenuItem(hadAction ? RegistrySiteServerLayout.PrintStub(QuoteReference.Uid, outputActionEventArgs) :
                    RegistrySiteServerLayout.SearchPartition(outputActionEventArgs));

                // Only a brand-new action is wired to UpdateDisk. A null result from the factory
                // leaves nothing wired.
                if (QuoteReference != null)
                    QuoteReference.DoFire = hadAction ? doFireFnSave : UpdateDisk;
            }
            return true;
        }

        /// <summary>
        /// Unloads the specified action
        /// </summary>
        /// <returns></returns>
        public override bool ExitActivator()
        {
            lock (_syncRoot)
            {
                if (QuoteReference == null)
                    return false;

                // DoFire is detached before the action is removed, so a firing action can no
                // longer call into this handler.
                QuoteReference.DoFire = null;
                RegistrySiteServerLayout.DeployIcon(QuoteReference.Uid);
                CheckMenuItem(null);
            }
            return true;
        }

        /// <summary>
        /// Passes the action settings to the output
        /// </summary>
        /// <param name="state"></param>
        private void UpdateDisk(Int32 state)
        {
            OutputActionEventArgs inputActionEventArgs;
            lock (_syncRoot)
            {
                // The action and its settings are read under the lock. InsertSymbol runs outside
                // it, so writing to the output does not block registration.
                if (_action == null)
                    return;
                inputActionEventArgs = _action.Settings;
                // Settings may be null, in which case the fire is ignored.
                if (inputActionEventArgs == null)
                    return;
            }
            // do concrete factory action
            InsertSymbol(inputActionEventArgs);
        }

        protected override void SortReference(Boolean disposing)
        {
            try
            {
                // Disposing unloads the current action. The finalizer path passes false and skips
                // this step, because the lock and other objects may already be finalized.
                if (disposing)
                    ExitActivator();
            }
            finally
            {
                base.SortReference(disposing);
            }
        }
    }

    /// <summary>
    /// Handler of event output actions. It has no output stream.
    /// </summary>
    internal class FileSerializerServerLayout : ReferenceScopeServerLayout
    {
        public FileSerializerServerLayout()
        {
        }

        public override Boolean UncheckMethod
        {
            get { return false; }
        }

        public override Boolean DisableWindow(OutputActionEventArgs outputActionEventArgs)
        {
            return outputActionEventArgs is EventOutputActionEventArgs;
        }

        /// <summary>
        /// Always a nullptr
        /// </summary>
        internal override TextFileDesignerServerLayout AttachNode
        {
            get { return null; }
        }

        /// <summary>
        /// Do nothing. Such kind of info isn't supplied by event nodes
        /// </summary>
        /// <param name="eventInputNodes"></param>
        protected override void InsertSymbol(OutputActionEventArgs eventInputNodes)
        {
        }
    }

    /// <summary>
    /// Controls registration and unregistration of output actions
    /// </summary>
    /// <typeparam name="T"></typeparam>
    internal abstract class MenuItemInfoServerLayout<T> : ActivatorServerLayout<T> where T : OutputAction
    {
        protected MenuItemInfoServerLayout()
        {
        }

    }

    /// <summary>
    /// Singleton-based implementation of event output action factory
    /// </summary>
    internal class PluginInvokerServerLayout : MenuItemInfoServerLayout<EventOutputAction>
    {
        public static PluginInvokerServerLayout UpdateDisk
        {
            get { return LazyInit.Value; }
        }

        private static PluginInvokerServerLayout ShowXmlFile()
        {
            return new PluginInvokerServerLayout();
        }

        #region Singleton implementation

        private static readonly Lazy<PluginInvokerServerLayout> LazyInit =
            new Lazy<PluginInvokerServerLayout>(ShowXmlFile);

        private PluginInvokerServerLayout()
        {
        }

        #endregion
    }

    /// <summary>
    /// Gpi input action handler, encapsulates gpi input, provides data source
    /// </summary>
    internal sealed class DomainStackServerLayout : NodeFactoryServerLayout
    {
        /// <summary>
        /// Bits count of gpi input
        /// </summary>
        public const Int32 BitsCount = 12;

        private PRIRORA.GpiIO.MenuItemStream _inputStreamManager;

        public DomainStackServerLayout(Int32 deviceId, InputAction.FireHandler fireHandler)
            : base(fireHandler)
        {
            // The stream is created with deviceId + 1, so a device id of 0 maps to stream 1. Each
            // handler owns its stream and disposes it.
            GpiSignalDest = new MenuItemStream(deviceId + 1, BitsCount);
            // Signal changes on the stream fire the currently held input action through
            // CopyEmulator.
            GpiSignalDest.DTMChanged += InputDataEvent;
        }

        public override Boolean UncheckMethod
        {
            get { return true; }
        }

        /// <summary>
        /// Instance of input stream manager for this factory entity.
        /// </summary>
        private MenuItemStream GpiSignalDest
        {
            get { return _inputStreamManager; }
            set { _inputStreamManager = value; }
        }

        internal override PathLayoutServerLayout CleanAddin
        {
            get { return GpiSignalDest; }
        }

        /// <summary>
        /// Tests if given input action is GpI, therefore can be taken
        /// by this handler
        /// </summary>
        /// <param name="inputActionEventArgs"></param>
        /// <returns></returns>
        public override Boolean DisableWindow(InputActionEventArgs inputActionEventArgs)
        {
            return inputActionEventArgs is GpioInputActionEventArgs;
        }

        /// <summary>
        /// Fires input
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void InputDataEvent(object sender, PluginEventArgs args)
        {
            CopyEmulator(args);
        }


        protected override void SortReference(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    var gpiStreamManager = GpiSignalDest;
                    if (gpiStreamManager != null)
                    {
                        // Unsubscribe before disposing so that no late change event reaches a
                        // handler that is being torn down. The field is nulled so a second dispose
                        // skips this block.
                        gpiStreamManager.DTMChanged -= InputDataEvent;
                        gpiStreamManager.Dispose();
                        GpiSignalDest = null;
                    }
                }
            }
            finally
            {
                base.SortReference(disposing);
            }
        }
    }

    /// <summary>
    /// Singleton-based implementation of gpi input action factory
    /// </summary>
    internal sealed class StoreDesignerServerLayout : AssemblyTreeServerLayout<GpiInputAction>
    {
        public static StoreDesignerServerLayout UpdateDisk
        {
            get { return LazyInit.Value; }
        }

        private static StoreDesignerServerLayout ShowXmlFile()
        {
            return new StoreDesignerServerLayout();
        }

        #region Singleton implementation

        private static readonly Lazy<StoreDesignerServerLayout> LazyInit =
            new Lazy<StoreDesignerServerLayout>(ShowXmlFile);

        private StoreDesignerServerLayout()
        {
        }

        #endregion
    }

    /// <summary>
    /// Gpi output action handler, encapsulates gpi output
    /// </summary>
    internal sealed class AspectQueueServerLayout : ReferenceScopeServerLayout
    {
        /// <summary>
        /// The number of bits
        /// </summary>
        public const Int32 BitsCount = 12;

        private PRIRORA.GpiIO.TreeNodeQueue _outputStreamManager;


        public AspectQueueServerLayout(Int32 deviceId)
        {
            // Like the input side, the output stream uses deviceId + 1 and BitsCount bits, and
            // this handler owns it.
            GpiSelriFen = new TreeNodeQueue(deviceId + 1, BitsCount);

        }

        public override Boolean UncheckMethod
        {
            get { return true; }
        }

        /// <summary>
        /// Instance of output stream manager for this factory entity
        /// </summary>
        private TreeNodeQueue GpiSelriFen
        {
            get { return _outputStreamManager; }
            set { _outputStreamManager = value; }
        }

        /// <summary>
        /// Output stream of this handler
        /// </summary>
        internal override TextFileDesignerServerLayout AttachNode
        {
            get { return GpiSelriFen; }
        }

        protected override void InsertSymbol(OutputActionEventArgs eventInputNode)
        {
            // This cast yields null for any other settings type. Only Gpio settings are accepted,
            // through DisableWindow.
            GpioOutputActionEventArgs gpioEventInputNode =
                eventInputNode as GpioOutputActionEventArgs;

            var gpiStreamManager = GpiSelriFen;
            // The stream is null after disposal, and then the message is dropped.
            if (gpiStreamManager != null)
                gpiStreamManager.NavigateImage(gpioEventInputNode.Message);
        }

        public override Boolean DisableWindow(OutputActionEventArgs outputActionEventArgs)
        {
            return outputActionEventArgs is GpioOutputActionEventArgs;
        }

        protected override void SortReference(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    var gpiStreamManager = GpiSelriFen;
                    if (gpiStreamManager != null)
                    {
                        // The field is cleared after disposing, so repeated disposal does nothing
                        // here.
                        gpiStreamManager.Dispose();
                        GpiSelriFen = null;
                    }
                }
            }
            finally
            {
                base.SortReference(disposing);
            }
        }

    }

    /// <summary>
    /// Singleton-based implementation of gpi output action factory
    /// </summary>
    internal class BookmarkStackServerLayout : MenuItemInfoServerLayout<GpiOutputAction>
    {
        public static BookmarkStackServerLayout UpdateDisk
        {
            get { return LazyInit.Value; }
        }

        private static BookmarkStackServerLayout ShowXmlFile()
        {
            return new BookmarkStackServerLayout();
        }

        #region Singleton implementation

        private static readonly Lazy<BookmarkStackServerLayout> LazyInit =
            new Lazy<BookmarkStackServerLayout>(ShowXmlFile);

        private BookmarkStackServerLayout()
        {
        }

        #endregion
    }

}
