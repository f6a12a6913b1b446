/*
 * Tracks whether the console is in interop mode and keeps a set of registered per-resource
 * managers (GroupSettings) in line with that state. Entering or leaving goes through
 * RegisterAssembly or SplitRegistry, which call SaveMenuItem to store the flag, refresh the
 * disable-list store and the EmulatorProvider switch, and raise firstTimer. Leaving is refused
 * while any manager's CleanCommand returns true. After each AudioServer project load, and on
 * request for one type, UnregisterSolution walks the managers, applying the stored disables list
 * in interop mode and re-enabling the others. The INTEROP console commands and the
 * EmulatorProvider switch input both drive the same enter and leave methods.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.Interop;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// This class handles everything regarding Interop Mode.
    /// </summary>
    internal partial class AssistantDesigner : Singleton<AssistantDesigner>, IProjectCallback
    {
        #region Constructors

        public AssistantDesigner()
        {
            // AckReason is static, so it is already built here; this copies it into the shared set
            // that InteropRegularities exposes.
            InteropRegularities = new HashSet<AssignerRegularity>(AckReason);
            _filterCollection = new InteropDisableListStore(this);
            // Both helpers take this instance, and EmulatorProvider reads ViewStore and BuildFile
            // in its own constructor, so the dictionary and state fields must already exist, which
            // holds because field initialisers run before this body.
            _handlerInitialized = new EmulatorProvider("InteropMode", AssignerRegularity.PerConsole, 0, 0, this);

            // Registers for LoadEnd so that DoCallback can rerun the interop checks once a project
            // has been loaded.
            Singleton<Project>.Instance.Server.Callbacks.AddCallback(CallbackOpType.LoadEnd, this);

            // Registers the INTEROP console command level with the interpreter.
            ExitAddin();
        }

        #endregion

        #region Public properties

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("InteropManager");

        private readonly InteropDisableListStore _filterCollection;
        private readonly EmulatorProvider _handlerInitialized;

        /// <summary>
        /// Empty when interop isn't supported; otherwise the types are concatenated in a fixed
        /// order with each optional group gated by its option. With every option on,
        /// VcasAlwaysEnabled off and HasDryPaths on, nothing is filtered out and the array holds 1
        /// + 2 + 1 + 7 + 1 + 1 + 3 = 16 entries. When HasDryPaths is off, the final Where drops
        /// every entry that IsDry reports.
        /// </summary>
        private static readonly AssignerRegularity[] AckReason = Options.Options.SupportsInteropMode
            ? new AssignerRegularity[0]
                // Solo
                .Concat(Options.Options.HasSoloBussesAndChans
                    ? new[] { AssignerRegularity.PerSoloBus }
                    : new AssignerRegularity[0])
                .Concat(Options.Options.HasAflPflBusPaths
                    ? new[] { AssignerRegularity.PerAflBus, AssignerRegularity.PerPflBus }
                    : new AssignerRegularity[0])
                .Concat(Options.Options.VcasAlwaysEnabled ? new AssignerRegularity[0] : new[] { AssignerRegularity.PerVca })
                .Concat(new[]
                {
                    AssignerRegularity.PerAux, AssignerRegularity.PerDryAux, AssignerRegularity.PerStem,
                    AssignerRegularity.PerDryStem, AssignerRegularity.PerMaster, AssignerRegularity.PerDryMaster,
                    AssignerRegularity.PerEffectsLoop
                })
                .Concat(Options.Options.HasTrackBusPaths
                    ? new[] { AssignerRegularity.PerTrackBus }
                    : new AssignerRegularity[0])
                .Concat(Options.Options.HasMixMinusPaths
                    ? new[] { AssignerRegularity.PerMixMinus }
                    : new AssignerRegularity[0])
                .Concat(new[]
                {
                    AssignerRegularity.PerToneBus, AssignerRegularity.PerTalkbackChan,
                    AssignerRegularity.PerIpMidiPort
                })
                .Where(regularity => Options.Options.HasDryPaths || !AssignerRegularityHelper.IsDry(regularity)).ToArray()
            : new AssignerRegularity[0];

        public static HashSet<AssignerRegularity> InteropRegularities
        {
            get;
            private set;
        }

        /// <summary>
        /// Raised by BatchBuildProcess at the end of each SaveMenuItem call, after the state and
        /// displays are refreshed.
        /// </summary>
        public event EventHandler firstTimer;

        private void BatchBuildProcess()
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call can't leave a null delegate to invoke.
            var handler = this.firstTimer;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #region Interop Mode state
        
        /// <summary>
        /// Written only by SaveMenuItem, so every change of mode also refreshes the helpers and
        /// raises firstTimer.
        /// </summary>
        private bool currentOptions;


        #endregion
        /// <summary>
        /// True if interop mode is enabled.
        /// </summary>
        public bool ViewStore => this.currentOptions;

        #endregion

        #region Public methods

        /// <summary>
        /// Managers keyed by resource type and then by index, with one manager per (type, index)
        /// pair.
        /// </summary>
        private readonly Dictionary<AssignerRegularity, Dictionary<int, GroupSettings>> childWindow =
            new Dictionary<AssignerRegularity, Dictionary<int, GroupSettings>>();

        /// <summary>
        /// Evaluated afresh on each enumeration, so it reflects managers registered later.
        /// </summary>
        private IEnumerable<GroupSettings> CleanPlugin => childWindow.SelectMany(pair => pair.Value.Values);

        /// <summary>
        /// Creates the inner dictionary the first time a type is seen. A duplicate (type, index) is
        /// logged as an error and ignored, so the first manager registered for it is kept.
        /// </summary>
        public void IncreaseProcess(AssignerRegularity type, int index, GroupSettings manager)
        {
            Dictionary<int, GroupSettings> tool;
            if (!childWindow.TryGetValue(type, out tool))
            {
                tool = new Dictionary<int, GroupSettings>();
                childWindow.Add(type, tool);
            }

            if (tool.ContainsKey(index))
            {
                Log.TraceEvent(TraceEventType.Error,
                    0, 
                    "RegisterInteropResourceManager already has a manager for {0} {1}", type, index);
                return;
            }

            tool.Add(index, manager);
        }

        #region Entering and Leaving Interop Mode

        public void RegisterAssembly()
        {
            // When interop isn't supported, this logs, asserts and returns without changing state,
            // so the caller still sees ViewStore as false.
            if (!Options.Options.SupportsInteropMode)
            {
                Log.TraceEvent(TraceEventType.Error,
                    0,
                    "Attempt to EnterInteropMode() on system that doesn't support interop.");
                PriroraAssert.Assert(false, "Attempt to enter interop mode on system not supporing interop.");
                return;
            }
            // The capabilities manager is told before the local flag is set, which is the reverse
            // of the order used when leaving.
            Singleton<SystemCapabilitiesManager>.Instance.EnterInteropMode();
            SaveMenuItem(true);
        }

        public bool SplitRegistry()
        {
            var flag = false;
            // Leaving is refused while any manager reports CleanCommand true; the mode stays on
            // and false is returned.
            if (this.BuildFile())
            {
                Log.TraceEvent(TraceEventType.Information,
                    0,
                    "Failed to leave interop mode as some resources are currently disabled by interop.");
            }
            else
            {
                // The local flag and displays are reset before the capabilities manager is told to
                // exit.
                this.SaveMenuItem(false);
                Singleton<SystemCapabilitiesManager>.Instance.ExitInteropMode();
                flag = true;
            }
            return flag;
        }

        public IEnumerable<AssignerRegularity> UpdateConfig()
        {
            // Returns the dictionary's live key view, so types registered later show up in it.
            return this.childWindow.Keys;
        }

        /// <summary>
        /// Sets the interop mode state and refreshes everything that depends on it.
        /// </summary>
        private void SaveMenuItem(bool currentInteropMode)
        {
            // The flag is set first because CleanMemory, NavigateEditor and CopyOptions all read
            // ViewStore and must see the new value.
            this.currentOptions = currentInteropMode;

            this._filterCollection.CleanMemory();
            this._handlerInitialized.NavigateEditor();
            this._handlerInitialized.CopyOptions();
            this.BatchBuildProcess();
        }

        /// <summary>
        /// Returns true if any interop resource is currently disabled by interop.
        /// </summary>
        public bool BuildFile()
        {
            // Stops at the first manager whose CleanCommand returns true; with no managers
            // registered it returns false.
            return this.CleanPlugin.Any(manager => manager.CleanCommand());
        }

        #endregion

        #endregion

        #region IProjectCallback handlers
        
        void IProjectCallback.DoCallback(ProxyClientDetails sender, CallbackOpType operationType)
        {
            // Only loads reported by the AudioServer component trigger the recheck.
            if (sender.Type == ComponentType.AudioServer)
            {
                this.ReplaceFile();
            }
        }

        /// <summary>
        /// Called on project load to repeat the sanity checks that were applied
        /// when the interop option was used from the front panel. It's 
        /// necessary to repeat the sanity checks because it's possible that
        /// new resources may have been disabled by the project being loaded,
        /// or indeed a different mode is requested.
        /// </summary>
        private void ReplaceFile()
        {
            // A null type rechecks every registered type, and true lets a failure be shown on the
            // status bar.
            this.UnregisterSolution(null, true);
            // The warning is sent whenever the mode is on after the recheck, whether or not any
            // resource failed.
            if (ViewStore)
            {
                StatusBar.SendMessage(
                    new WarningMsgEventArgs(
                        "Compatibility mode is on. Some resources may be disabled."));
            }
        }

        #endregion

        public void UnregisterSelection(AssignerRegularity tool)
        {
            this.UnregisterSolution(tool, false);
        }

        /// <summary>
        /// Repeats the interop checks for the managers of one type (all types when null): in
        /// interop mode a resource the stored disables list for the current model is disabled and
        /// any other disabled one is enabled again where it can be; out of interop mode every
        /// disabled resource is enabled again. After a project load a failure is also shown on the
        /// status bar.
        /// </summary>
        private void UnregisterSolution(AssignerRegularity? type, bool projectLoaded)
        {
            // Outside interop mode an empty map is used, so no index matches a disables set and
            // every manager goes to the re-enable branch.
            var disables = this.ViewStore ? this._filterCollection.ListServer() : new Dictionary<AssignerRegularity, HashSet<int>>();
            // Stays null when nothing fails; an empty string still marks a failure that came
            // without a message. Only the first failure is kept.
            string failure = null;
            foreach (var pair in this.childWindow)
            {
                if (type.HasValue && pair.Key != type.Value)
                {
                    continue;
                }

                HashSet<int> disabled;
                disables.TryGetValue(pair.Key, out disabled);
                foreach (var manager in pair.Value)
                {
                    if (disabled != null && disabled.Contains(manager.Key))
                    {
                        // A listed resource gets ReduceIcon only if CleanCommand doesn't already
                        // return true, so a second pass doesn't repeat it.
                        if (!manager.Value.CleanCommand())
                        {
                            manager.Value.ReduceIcon();
                        }
                    }
                    else if (manager.Value.CleanCommand())
                    {
                        string str;
                        if (!manager.Value.CheckOptions(out str))
                        {
                            Log.TraceEvent(TraceEventType.Warning, 0, "Interop check failed to enable {0} {1}", pair.Key, manager.Key);
                            if (failure == null)
                            {
                                failure = str ?? string.Empty;
                            }
                        }
                    }
                }
            }

            // Refreshes the disable-list store and switch validity once all managers have been
            // processed.
            this.AddWindow();
            if (projectLoaded && failure != null)
            {
                // With failure "no DSP", the message reads "Failed to allocate processing. no
                // DSP."; with an empty failure it is just "Failed to allocate processing."
                StatusBar.SendMessage(
                    new WarningMsgEventArgs(
                        "Failed to allocate processing." + (string.IsNullOrEmpty(failure) ? string.Empty : " " + failure + ".")));
            }
        }

        #region Verify and enable handlers

        
        /// <summary>
        /// Calls CheckOptions on every manager whose CleanCommand returns true and keeps going
        /// after a failure, so each one is tried. Returns false if any check fails. preview holds
        /// the first non-empty failure message, or null when no failure gave one.
        /// </summary>
        internal bool InsertPane(out string preview)
        {
            var flag = true;
            preview = null;
            foreach (var manager in CleanPlugin)
            {
                if (manager.CleanCommand())
                {
                    string str;
                    if (!manager.CheckOptions(out str))
                    {
                        flag = false;
                        if (!string.IsNullOrEmpty(str) && string.IsNullOrEmpty(preview))
                        {
                            preview = str;
                        }
                    }
                }
            }
            return flag;
        }

        #endregion

        /// <summary>
        /// Returns null when either the type or the index has no registered manager.
        /// </summary>
        private GroupSettings NavigatePlugin(AssignerRegularity type, int index)
        {
            var manager = (GroupSettings)null;
            Dictionary<int, GroupSettings> tool;
            if (this.childWindow.TryGetValue(type, out tool))
            {
                tool.TryGetValue(index, out manager);
            }
            return manager;
        }

        private IEnumerable<GroupSettings> UnregisterPane(AssignerRegularity type)
        {
            IEnumerable<GroupSettings> groupSettingses;
            Dictionary<int, GroupSettings> tool;
            if (this.childWindow.TryGetValue(type, out tool))
            {
                groupSettingses = tool.Values;
            }
            else
            {
                // An unregistered type yields an empty sequence rather than null.
                groupSettingses = new GroupSettings[0];
            }
            return groupSettingses;
        }

        /// <summary>
        /// Returns true if Interop Mode is currently active for the supplied resource.
        /// </summary>
        public bool InsertToolbar(AssignerRegularity type, int index)
        {
            var flag = false;
            var manager = this.NavigatePlugin(type, index);
            // An unknown resource is logged and reported as false.
            if (manager == null)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                               "InteropResourceIsDisabled failed to find interop resource manager for {0} {1}", type,
                               index);
            }
            else
            {
                flag = manager.CleanCommand();
            }
            return flag;
        }

        /// <summary>
        /// Unlike SaveMenuItem, this neither updates the LED nor raises firstTimer.
        /// </summary>
        public void AddWindow()
        {
            this._filterCollection.CleanMemory();
            this._handlerInitialized.NavigateEditor();
        }

        #region Console commands

        private void ExitAddin()
        {
            var level = new CmdLevel("INTEROP", "Commands related to interop mode (cross-model showfile compatibility).");
            level.AddCmd(new Cmd("INTEROP", "<active> Puts console into or takes it out of interop mode.",
                                 QuoteFunction,
                                 new MandatoryArgument("active", "true to enter interop mode, false to leave it.")));
            level.AddCmd(new Cmd("SHOW", "Shows the current interop status.",
                                 SaveContext));
            Singleton<Interp>.Instance.AddCmd(level);
        }

        private void QuoteFunction(UserArgumentValues args)
        {
            bool flag;
            // Nothing is printed when the argument can't be read as a boolean.
            if (args.GetBoolValueForArgument("active", out flag))
            {
                if (flag)
                {
                    if (this.currentOptions)
                    {
                        Console.WriteLine("interop mode is already active, so can't enter interop mode.");
                        return;
                    }
                    this.RegisterAssembly();
                    // Checking the flag again catches RegisterAssembly returning early on a system
                    // without interop support.
                    if (this.currentOptions)
                    {
                        Console.WriteLine("Console has been put into interop mode.");
                        return;
                    }
                    Console.WriteLine("Console still not in interop mode; entering interop mode has failed.");
                    return;
                }
                if (!this.currentOptions)
                {
                    Console.WriteLine("interop mode is not active, so can't leave interop mode.");
                    return;
                }
                // SplitRegistry returns false while some resource is still reported by
                // CleanCommand, hence the hint printed below.
                if (this.SplitRegistry())
                {
                    Console.WriteLine("Console has been taken out of interop mode.");
                    return;
                }
                Console.WriteLine("Failed to take console out of interop mode.");
                Console.WriteLine("This could be due to disabled interop resources?");
            }
        }

        private void SaveContext()
        {
            Console.WriteLine("Console is currently {0} interop mode.", this.currentOptions ? "in" : "not in");
        }

        #endregion
    }

    internal class EmulatorProvider : AssignerFunction
    {
        /// <summary>
        /// The owning designer, whose ViewStore and BuildFile drive this switch's LED and input
        /// validity.
        /// </summary>
        private readonly AssistantDesigner _find;

        public EmulatorProvider(string newInTouchState,
                              AssignerRegularity mode,
                              int index, int originFlag, AssistantDesigner find)
            : base(
                newInTouchState, mode, index, originFlag, DisplayAs.DisplayAsSwitch, null,
                InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true
            )
        {
            this.AddLegends(new string[]
            {
                "Int", "Interop", "Interop Mode"
            });

            // This must be assigned before the two calls below, which both read it.
            _find = find;
            this.NavigateEditor();
            this.CopyOptions();
        }

        public void CopyOptions()
        {
            // The LED shows On while interop mode is active and Off otherwise.
            this.SendToDisplays(_find.ViewStore ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        public void NavigateEditor()
        {
            var baseColorType = LedColourType.NotSet;
            var validity = InputValidity.InputInvalid;

            // The && means BuildFile runs only when the mode is on. The input is valid only when
            // interop mode is active and some resource is reported by BuildFile; in every other
            // case it is invalid.
            if (_find.ViewStore && _find.BuildFile())
            {
                // Interop Mode is active but some resources are disabled.
                baseColorType = LedColourType.NotSet;
                validity = InputValidity.InputValid;
            }

            SetInputValidity(validity, true);

            this.SetBaseColour(baseColorType, true);
        }

        protected override void Input(ValueEventArgs value)
        {
            var valueSwitch = value as SwitchValueEventArgs;
            if (valueSwitch != null)
            {
                // Stays null for any other switch event, and such events are ignored.
                bool? newMode = null;
                switch (valueSwitch.SwitchValue)
                {
                    case SwitchEventType.On:
                        newMode = true;
                        break;
                    case SwitchEventType.Off:
                        newMode = false;
                        break;
                    case SwitchEventType.Release:
                        // Release toggles the mode. For example, while interop mode is on, a
                        // Release asks to leave.
                        newMode = !_find.ViewStore;
                        break;
                }
                if (newMode != null)
                {
                    // Entering happens only when the requested mode is true and interop is
                    // supported. Any other resolved request goes to SplitRegistry, which still
                    // refuses to leave while CleanCommand returns true for some manager.
                    if (newMode.Value == true && Options.Options.SupportsInteropMode)
                    {
                        _find.RegisterAssembly();
                    }
                    else
                    {
                        _find.SplitRegistry();
                    }
                }
            }
        }
    }
}
