/*
 * Provides settings functions that can also be set from command levels, a background pusher that
 * runs JoinEditor on production automation layouts, and the table that links controller paths to
 * console paths. EnumSettingsFunction and RestrictedIntSettingsFunction wrap generic functions
 * with an assigner, a storage and no grouping, and can add SET (and, for enums, SHow) commands.
 * NumControllerPathsFunction raises NumControllerPathsChanged, tagged with its path type, whenever
 * its value reaches the hardware step. ProdAutoPathAssignments listens to those events to enable
 * or disable its per-path assignment functions, and ConnectPath keeps its forward and reverse maps
 * in step under one lock. ProdAutoValuePusher drains a de-duplicated queue on its own thread, so
 * slow JoinEditor calls do not hold up the threads that enqueue.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Settings;
using PRIRORA.AudioServer.ProductionAutomation;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace AudioServer{
    /// <summary>
    /// An enum-valued setting whose hardware update step only raises ValueChanged and logs the new
    /// value, so listeners react to every applied change.
    /// </summary>
    class EnumSettingsFunction<TEnum> : EnumGenericFunction<TEnum> where TEnum : struct {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("EnumSettingsFunction<" + typeof(TEnum) + ">", SourceLevels.Information);
        public event EventHandler ValueChanged;
        private void OnValueChanged() {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
        /// <summary>
        /// The event is raised before the log line, so a handler that throws stops the trace from
        /// being written.
        /// </summary>
        protected override void UpdateHardware() {
            OnValueChanged();
            EnumSettingsFunction<TEnum>.Log.TraceEvent(TraceEventType.Information, 0, "Setting \"{0}\" changed to {1}", GenericAssignerFunction.Name, CurrentEnumValue.EnumValue);
        }
        /// <summary>
        /// When cmdLevel is given, two commands are built from the name, e.g. name "Mode" gives
        /// "SETMode" and "SHowMode"; with a null cmdLevel the setting is reachable only through its
        /// assigner and storage.
        /// </summary>
        public EnumSettingsFunction(string name, string[] alternateNames, EnumValueEventArgs<TEnum> defaultValue, CmdLevel cmdLevel = null, SettingsStorageClass storageClass = SettingsStorageClass.ShowfileStorage, IEnumerable<TEnum> allowedValues = null) : base(defaultValue, allowedValues) {
            SetFunctions(new EnumGenericAssignerFunction<TEnum>(name, AssignerRegularity.Single, 0, 0, alternateNames, this, DisplayAs.BoldOnOffToggle), 
                SettingsFunctionResources.MakeGenericStorage(storageClass, this), 
                new NoGenericGrouping(this));
            if (cmdLevel != null) {
                cmdLevel.AddCmd(new Cmd("SET" + name, "Sets the " + name, SetCmd, new MandatoryArgument("value", "The new value for this setting:\n" + DescribeValues(), new object[0])));
                cmdLevel.AddCmd(new Cmd("SHow" + name, "Shows the " + name, ShowCmd, new Argument[0]));
            }
        }
        /// <summary>
        /// Builds one line per enum member as its integer value and its name, e.g. "  0 = Off", and
        /// is used as the help text of the SET command's argument.
        /// </summary>
        private static string DescribeValues() {
            StringBuilder builder = new StringBuilder();
            foreach (TEnum value in Enum.GetValues(typeof(TEnum))) {
                builder.AppendFormat("  {0} = {1}", Convert.ToInt32(value), value).AppendLine();
            }
            return builder.ToString();
        }
        /// <summary>
        /// Applies the parsed value as an external change; if the argument cannot be read as a
        /// TEnum, only a console message is printed and the current value stays.
        /// </summary>
        private void SetCmd(UserArgumentValues args){
            TEnum value;
            if (args.GetEnumValueForArgument<TEnum>("value", out value)){
                SetValue(new EnumValueEventArgs<TEnum>(value), false, FunctionNewValueOrigin.External);
            }
            else{
                Console.WriteLine("No valid new value specified for this setting");
            }
        }
        /// <summary>
        /// Lists every member of the enum, not just the allowed values, and marks the one equal to
        /// the current value.
        /// </summary>
        private void ShowCmd(UserArgumentValues args){
            foreach (TEnum value in Enum.GetValues(typeof(TEnum)).Cast<TEnum>()){
                Console.WriteLine("{0}: {1}{2}", Convert.ToInt32(value), value, value.Equals(CurrentEnumValue.EnumValue) ? " <-- Current value" : string.Empty);
            }
        }
    }
    /// <summary>
    /// An integer setting built on a real-valued function with bounds min and max; its only command
    /// is SET, and there is no SHow command.
    /// </summary>
    internal class RestrictedIntSettingsFunction : RestrictedInputIntRealGenericFunction {
        public RestrictedIntSettingsFunction(string name, string[] alternateNames, RealValueEventArgs defaultValue, double min, double max, DisplayAs displayAs = DisplayAs.IntegerDefaultStringFormat, CmdLevel cmdLevel = null, SettingsStorageClass storageClass = SettingsStorageClass.ShowfileStorage) 
            : base(defaultValue, min, max, null, double.NaN, double.NaN)
        {
            SetFunctions(new RestrictedInputKnobGenericAssignerFunction(name, AssignerRegularity.Single, 0, 0, displayAs, alternateNames, this), 
                SettingsFunctionResources.MakeGenericStorage(storageClass, this), new NoGenericGrouping(this));
            if (cmdLevel != null){
                cmdLevel.AddCmd(new Cmd("SET" + name, "Sets the " + name, SetCmd, new MandatoryArgument("value", "The new value for this setting", new object[0])));
            }
        }
        /// <summary>
        /// Rejects any value with a fractional part before it reaches SetValue, e.g. 2.5 prints the
        /// error while 3.0 is applied as 3. NaN is rejected too, since Math.Round(NaN) is NaN and
        /// NaN never equals itself. This method does not check min or max itself.
        /// </summary>
        private void SetCmd(UserArgumentValues args){
            double value;
            if (args.GetDoubleValueForArgument("value", out value)){
                if (value != Math.Round(value)){
                    Console.WriteLine("value must be an integer");
                }
                else{
                    SetValue(new RealValueEventArgs(value), false, FunctionNewValueOrigin.External);
                }
            }
            else{
                Console.WriteLine("No valid new value specified for this setting");
            }
        }
    }

    /// <summary>
    /// Queues ActivatorLayout items and calls JoinEditor on them from one background thread,
    /// holding back any item pushed too recently.
    /// </summary>
    class ProdAutoValuePusher{
        private readonly ProdAutoSystem system;
        /// <summary>
        /// pending gives the processing order, while pendingSet lets Enqueue skip items that are
        /// already waiting; the two are only changed together under syncRoot.
        /// </summary>
        private readonly Queue<ActivatorLayout> pending = new Queue<ActivatorLayout>();
        private readonly HashSet<ActivatorLayout> pendingSet = new HashSet<ActivatorLayout>();
        /// <summary>
        /// Environment.TickCount at the last push of each item, used to space pushes by
        /// CommsConfig.DetachPackage ticks.
        /// </summary>
        private readonly Dictionary<ActivatorLayout, int> lastPushTicks = new Dictionary<ActivatorLayout, int>();
        private readonly object syncRoot = new object();

        /// <summary>
        /// The worker thread starts as soon as the object is built, as a background thread at
        /// below-normal priority, so it never keeps the process alive.
        /// </summary>
        public ProdAutoValuePusher(ProdAutoSystem system){
            this.system = system;
            Thread thread = new Thread(PushValues){IsBackground = true, Name = "Production Automation Value Pusher Thread", Priority = ThreadPriority.BelowNormal};
            ThreadManager.Add(thread);
            thread.Start();
        }

        /// <summary>
        /// Adding an item that is still pending does nothing, so bursts of changes to one layout
        /// collapse into a single push.
        /// </summary>
        public void Enqueue(ActivatorLayout item){
            lock (this.syncRoot){
                if (!this.pendingSet.Contains(item)){
                    this.pendingSet.Add(item);
                    this.pending.Enqueue(item);
                }
            }
        }
        /// <summary>
        /// helper to let other threads continue while large volumes of route
        /// commands are sent to the console for automation changes.
        /// </summary>
        private void PushValues(){
            ThreadManager.Add();
            // Each pass works through only the items that were queued when it began; items
            // enqueued meanwhile or put back wait for the next pass, which follows a 20 ms sleep.
            while(!LifetimeManagement.ApplicationHasBegunShuttingDown){
                int count;
                lock (this.syncRoot){
                    count = this.pending.Count;
                }
                while (count > 0){
                    ActivatorLayout item = null;
                    lock (this.syncRoot){
                        item = this.pending.Dequeue();
                        // count is lowered even when the item is put back, so a queue of items
                        // that are all too soon ends the pass instead of looping forever.
                        --count;
                        bool tooSoon = false;
                        int lastTicks;
                        if (this.lastPushTicks.TryGetValue(item, out lastTicks)){
                            // Example: with DetachPackage at 100 and a push 30 ms ago, elapsed is
                            // 30 and the item goes back to the end of the queue. An elapsed value
                            // of zero or less counts as not too soon.
                            int elapsed = Environment.TickCount - lastTicks;
                            if (elapsed > 0 && elapsed < this.system.CommsConfig.DetachPackage){
                                tooSoon = true;
                            }
                        }
                        if (tooSoon){
                            // A deferred item stays in pendingSet, so new Enqueue calls for it are
                            // ignored while it waits.
                            this.pending.Enqueue(item);
                            item = null;
                            continue;
                        }
                        else{
                            // The item leaves pendingSet before JoinEditor runs, so a change that
                            // arrives during the push queues it again.
                            this.pendingSet.Remove(item);
                            this.lastPushTicks[item] = Environment.TickCount;
                        }
                    }
                    // note that this can block for some fairly lengthy time, hence
                    // we must have the offending operation here, outside the lock():
                    item?.JoinEditor();
                }
                Thread.Sleep(20);
            }
        }
    }

    /// <summary>
    /// Keeps the mapping from each controller path to one console path and from each console path
    /// to the set of controller paths on it, and drives the assignment and controller-path
    /// functions that show it.
    /// </summary>
    class ProdAutoPathAssignments{
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("ProdAutoPathAssignments");
        /// <summary>
        /// Marks a controller path with no console path; its regular is always 0.
        /// </summary>
        private static readonly RegularAndRegularity UnassignedPath = new RegularAndRegularity(AssignerRegularity.Unassigned, 0);
        /// <summary>
        /// Exactly these seven regularities are console paths: they get reverse-map entries and
        /// PartitionSet functions, and with Unassigned they form the choices each PaneResolver
        /// offers.
        /// </summary>
        private static readonly HashSet<AssignerRegularity> ConsolePathRegularities = new HashSet<AssignerRegularity>(){
            AssignerRegularity.Master,
            AssignerRegularity.PhoneTieLine,
            AssignerRegularity.StereoBus,
            AssignerRegularity.MonoBus,
            AssignerRegularity.AFLAux,
            AssignerRegularity.CueOrAuxMix,
            AssignerRegularity.DAWSingle
        };

        public static bool IsConsolePathRegularity(AssignerRegularity regularity){
            return ProdAutoPathAssignments.ConsolePathRegularities.Contains(regularity);
        }

        private static readonly AssignerRegularity[] AssignableRegularities = ConsolePathRegularities.Concat(new[]{AssignerRegularity.Unassigned}).ToArray();

        private readonly ProdAutoSystem system;
        private readonly MenuQueue groups;

        /// <summary>
        /// Each controller path has an entry here from construction on, starting at UnassignedPath;
        /// ConnectPath uses the presence of a key to tell whether a controller path is valid.
        /// </summary>
        private readonly Dictionary<RegularAndRegularity, RegularAndRegularity> controllerToConsole = new Dictionary<RegularAndRegularity, RegularAndRegularity>();
        /// <summary>
        /// Reverse of controllerToConsole for console paths only: a controller path is in the set
        /// for a console path exactly when its forward entry is that console path.
        /// </summary>
        private readonly Dictionary<RegularAndRegularity, HashSet<RegularAndRegularity>> consoleToControllers = new Dictionary<RegularAndRegularity, HashSet<RegularAndRegularity>>();

        private readonly Dictionary<RegularAndRegularity, PaneResolver> assignmentFunctions = new Dictionary<RegularAndRegularity, PaneResolver>();

        private readonly Dictionary<RegularAndRegularity, PartitionSet> controllerPathsFunctions =
            new Dictionary<RegularAndRegularity, PartitionSet>();

        private readonly object syncRoot = new object();

            /// <summary>
            /// The controller side is set up first, one PaneResolver per regular of each path type,
            /// with validity applied per type; the console maps are filled next, and every
            /// assignment function has RefreshHardware called last.
            /// </summary>
            public ProdAutoPathAssignments(ProdAutoSystem system){
            this.system = system;
            groups = system.Groups;

            foreach (ControllerPathType pathType in Enum.GetValues(typeof(ControllerPathType))){
                AssignerRegularity regularity = TeltanexType.ShowSymbol(pathType);

                foreach (int regular in AssignerRegularityHelper.AllRegulars(regularity)){
                    RegularAndRegularity path = new RegularAndRegularity(regularity, regular);
                    this.assignmentFunctions[path] = new PaneResolver("ProdAutoPathAssignment", regularity, regular, this, AssignableRegularities);
                    this.controllerToConsole[path] = UnassignedPath;
                    // This subscription sits inside the loop over regulars, so it is made once per
                    // regular of the path type.
                    system.Config.DeployMenu(pathType).NumControllerPathsChanged += this.HandleNumControllerPathsChanged;
                }
                this.HandleNumPathsActuallyChanged(pathType);
            }
            foreach (AssignerRegularity rr in ConsolePathRegularities){
                foreach (int reg in AssignerRegularityHelper.AllRegulars(rr)){
                    RegularAndRegularity reg0 = new RegularAndRegularity(rr, reg);
                    this.consoleToControllers[reg0] = new HashSet<RegularAndRegularity>();
                    this.controllerPathsFunctions[reg0] = new PartitionSet("ProdAutoControllerPaths", rr, reg);
                }
            }
            foreach(PaneResolver func in this.assignmentFunctions.Values){
                func.RefreshHardware();
            }
        }
        /// <summary>
        /// intercepts the "NumControllerPathsChanged" events from any of the control path
        /// "NumPaths" Knobs, then calls HandleNumPathsActuallyChanged() for the controller path type
        /// that is supposed to have path assignment controls
        /// </summary>
        /// <param name="sender">The Knob that has initiated the event</param>
        /// <param name="e">A type-specific EventArgs param that contains the controller path type</param>
        private void HandleNumControllerPathsChanged(object sender, EventArgs e){
            NumControllerPathsFunction.NumControllerPathsChangedEventArgs args = e as NumControllerPathsFunction.NumControllerPathsChangedEventArgs;
            if (args != null){
                this.HandleNumPathsActuallyChanged(args.PathType);
            }
            else{
                ProdAutoPathAssignments.Log.TraceEvent(TraceEventType.Error, 0, "HandleNumControllerPathsChanged passed invalid EventArgs of type {0}", e.GetType());
            }
        }
        /// <summary>
        /// given an controller path type, enables the path assignment controls for as many paths of that type are set
        /// </summary>
        private void HandleNumPathsActuallyChanged(ControllerPathType pathType){
            // Paths from min up to min + numPaths - 1 are enabled and the rest are disabled and
            // set to PaneResolver.currentCategory. Example: min 1, max 8, numPaths 3 enables
            // regulars 1 to 3 and disables 4 to 8. With numPaths 0 every path of the type is
            // disabled.
            int numPaths = this.system.Config.DeployMenu(pathType).CurrentIntValue;
            AssignerRegularity regularity = TeltanexType.ShowSymbol(pathType);
            int min = AssignerRegularityHelper.Min(regularity);
            int max = AssignerRegularityHelper.Max(regularity);
            for (int j = min; j <= max; j++) {
                RegularAndRegularity rr = new RegularAndRegularity(regularity, j);
                PaneResolver func;
                if (!this.assignmentFunctions.TryGetValue(rr, out func)) {
                    ProdAutoPathAssignments.Log.TraceEvent(TraceEventType.Error, 0, "No PathAssignment function stored for {0}.", rr);
                }
                else {
                    if (j < min + numPaths) {
                        ((DisableableAssignerFunction)func.GenericAssignerFunction).SetValidity(true);
                    } else {
                        ((DisableableAssignerFunction)func.GenericAssignerFunction).SetValidity(false);
                        func.SetValue(PaneResolver.currentCategory, false, FunctionNewValueOrigin.External);
                    }
                }
            }
        }

        /// <summary>
        /// Moves a controller path onto a console path, or off any console path when consolePath is
        /// Unassigned. An unknown controller path, or a console path that is neither Unassigned nor
        /// known, is logged and nothing changes.
        /// </summary>
        public void ConnectPath(RegularAndRegularity controllerPath, RegularAndRegularity consolePath){
            bool changed = false;
            RegularAndRegularity previous = null;
            lock (this.syncRoot){
                if (!this.controllerToConsole.ContainsKey(controllerPath)){
                    ProdAutoPathAssignments.Log.TraceEvent(TraceEventType.Error, 0, "Attempt to connect invalid controller Path {0}.", controllerPath);
                }
                else if (consolePath.Regularity != AssignerRegularity.Unassigned && !this.consoleToControllers.ContainsKey(consolePath)){
                    ProdAutoPathAssignments.Log.TraceEvent(TraceEventType.Error, 0, "Attempt to connect invalid console Path {0}.", consolePath);
                }
                else{
                    // The controller path is taken out of its previous console path's set before
                    // it is added to the new one, so reconnecting to the same console path leaves
                    // it listed once.
                    previous = this.controllerToConsole[controllerPath];
                    changed = true;
                    this.controllerToConsole[controllerPath] = consolePath;
                    if (previous.Regularity != AssignerRegularity.Unassigned){
                        HashSet<RegularAndRegularity> controllers;
                        if (this.consoleToControllers.TryGetValue(previous, out controllers)){
                            controllers.Remove(controllerPath);
                        }
                        else{
                            ProdAutoPathAssignments.Log.TraceEvent(TraceEventType.Error, 0, "Invalid previous console Path {0} for controller Path {1}.", previous, controllerPath);
                        }
                    }
                    if (consolePath.Regularity != AssignerRegularity.Unassigned){
                        // assert we know about it...
                        this.consoleToControllers[consolePath].Add(controllerPath);
                    }
                }
            }
            if (changed){
                // The groups call and the PartitionSet updates run outside the lock. The new
                // console path and the previous one each get their list refreshed, and Unassigned
                // never does.
                this.groups.ShowSymbol(controllerPath.Regularity, controllerPath.Regular, consolePath.Regularity, consolePath.Regular);
                if(consolePath.Regularity != AssignerRegularity.Unassigned){
                    UpdateControllerPathsFunction(consolePath);
                }
                if(previous != null && previous.Regularity != AssignerRegularity.Unassigned){
                    UpdateControllerPathsFunction(previous);
                }
            }
        }

        /// <summary>
        /// The set is copied to an array under the lock, and DetachVector is called on that copy
        /// after the lock is released, so ConnectPath can change the set meanwhile without
        /// disturbing the call.
        /// </summary>
        private void UpdateControllerPathsFunction(RegularAndRegularity consolePath){
            if (this.controllerPathsFunctions.TryGetValue(consolePath, out PartitionSet partitionSet)){
                RegularAndRegularity[] controllerPaths = null;
                lock (this.syncRoot){
                    if (this.consoleToControllers.TryGetValue(consolePath, out HashSet<RegularAndRegularity> hashSet)){
                        controllerPaths = hashSet.ToArray();
                    }
                    else{
                        ProdAutoPathAssignments.Log.TraceEvent(TraceEventType.Error, 0, "failed to find connected controller paths entry for {0}.", consolePath);
                    }
                }
                if (controllerPaths != null){
                    partitionSet.DetachVector(controllerPaths);
                }
            }
            else{
                ProdAutoPathAssignments.Log.TraceEvent(TraceEventType.Error, 0, "Failed to find console->controller paths function for {0}.", consolePath);
            }
        }
    }

    /// <summary>
    /// An integer setting from 0 to maxPaths, starting at 0 and kept in showfile storage, that
    /// gives how many paths of one controller path type are in use.
    /// </summary>
    class NumControllerPathsFunction : IntRealGenericFunction{
        private static readonly RealValueEventArgs ZeroValue = new RealValueEventArgs(0);

        public NumControllerPathsFunction(string name, AssignerRegularity regularity, int regular, int index, string[] alternateNames, 
            int maxPaths, ControllerPathType pathType)
            :base(ZeroValue, 0, maxPaths, double.NaN, double.NaN){
            this.pathType = pathType;
            SetFunctions(new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.IntegerDefaultStringFormat, 
                    alternateNames, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ControllerPathsSetting),
                new NoGenericGrouping(this));
        }

        public event EventHandler NumControllerPathsChanged;
        private readonly ControllerPathType pathType; 

        private void OnNumControllerPathsChanged(){
            this.NumControllerPathsChanged?.Invoke(this, new NumControllerPathsChangedEventArgs(this.pathType));
        }

        /// <summary>
        /// Raising the event here, and not in a setter, means listeners hear about each value that
        /// reaches the hardware step.
        /// </summary>
        protected override void UpdateHardware(){
            OnNumControllerPathsChanged();
        }

        /// <summary>
        /// Carries the path type, so that one handler can serve the functions of all path types.
        /// </summary>
        public class NumControllerPathsChangedEventArgs : EventArgs{
            private readonly ControllerPathType pathType;
            public NumControllerPathsChangedEventArgs(ControllerPathType pathType){
                this.pathType = pathType;
            }

            public ControllerPathType PathType{
                get{
                    return this.pathType;
                }
            }
        }
    }
}
