/*
 * Keeps the process-wide registry of controls and functions, each keyed by a 64-bit id hash, and
 * binds a function to a control by handing the function to the control. An assignment request
 * resolves the control (by reference or by id), then the function (by reference or through the
 * subclass's FindFunction). A request whose control or function is not found yet goes into a
 * deferred list. That list is replayed once when lifetime management raises OnEndInit and is then
 * set to null, so later misses are only logged. Controls and functions sit behind separate
 * reader-writer locks, and deprecated names sit in a third set with its own lock. The constructor
 * publishes the instance as TheAssigner and registers the diagnostic commands that inspect all of
 * this state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using static PRIRORA.CmdInterp.ResultOutput;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLib
{
    /// <summary>Base class for both the PC and board assigners. Has protected constructor.</summary>
    public abstract class Assigner : IAssignerInternals
    {
        private static readonly SeverityTraceSource _logger = new SeverityTraceSource("Assigner", SourceLevels.Information);

        // Singleton pattern
        private static Assigner _theAssigner;

        // Proper lock between all reading and writing activity.
        // When activity is only reading, as is most often the case, we are still allowing multiple clients.
        private readonly ReaderWriterLockSlim _syncObject = new ReaderWriterLockSlim();

        // Lock for the functions; recursion is allowed.
        private readonly ReaderWriterLockSlim _functionSyncObject = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Keyed by ControlId.HashU64; add, remove and lookup all go through _syncObject, which
        /// does not allow recursion.
        /// </summary>
        private readonly Dictionary<ulong, AssignerControl> _localControls;
        /// <summary>
        /// Keyed by FunctionId.HashU64 and guarded by _functionSyncObject. Because that lock allows
        /// recursion, code running under the write lock in RegisterFunction, such as an
        /// InformServiceOfNewFunction override, can take the read lock again on the same thread.
        /// </summary>
        private readonly Dictionary<ulong, AssignableFunction> _localFunctions;

        // Does not interact with the above at all: no need to protect.
        private readonly HashSet<string> _deprecateNames = new HashSet<string>();

        // Latency monitoring.
        private long _totalTicks;
        /// <summary>
        /// _totalTicks and _numCalls are updated only through Interlocked in RecordAssignMetrics;
        /// StatsCmd reads both to print a total and an average.
        /// </summary>
        private int _numCalls;

        // Supplied by clients of this class:
        private readonly IAssignerLatencyManager _latencyManager;

        // Cache a stateless instance to return in the NoFunction property.
        private readonly AssignableFunction _noFunction;

        // Command level associated with this assigner.
        private CmdLevel _cmdLevel;

        // Lock for deferred assignments.
        private readonly object _deferredAssignmentLock = new object();

        // Used to ensure lazy assignment.
        private List<StoreSettings> _deferredAssignments = new List<StoreSettings>();
        #region StoreSettings Class

        /// <summary>
        /// One pending assignment, held until OnEndInit. Each defer method fills at most one of
        /// Control and AssignableFunction, and whichever is null is looked up again by id when the
        /// entry is replayed.
        /// </summary>
        private class StoreSettings
        {
            public StoreSettings(ControlId controlId, FunctionId functionId, AssignableControl control,
                AssignableFunction assignableFunction)
            {
                _controlId = controlId;
                _functionId = functionId;
                _control = control;
                _assignableFunction = assignableFunction;
            }

            public ControlId ControlId
            {
                get => _controlId;
            }

            public FunctionId FunctionId
            {
                get => _functionId;
            }

            public AssignableControl Control
            {
                get => _control;
            }

            public AssignableFunction AssignableFunction
            {
                get => _assignableFunction;
            }
            #region Data fields

            private readonly ControlId _controlId;

            private readonly FunctionId _functionId;

            private readonly AssignableControl _control;

            private readonly AssignableFunction _assignableFunction;

            #endregion
        }

        #endregion

        #region Construction

        /// <summary>
        /// Order matters here. The constructor first checks that no instance exists, then publishes
        /// this one as the singleton, and only after that creates NoFunction and the two LED
        /// functions. Code reached from their constructors through TheAssigner therefore sees this
        /// instance. The LED functions are kept in no field here. singleThreadInput only adds the
        /// AssignableFunction.BuildContext call. Subscribing to OnEndInit comes last and is what
        /// ties the deferred-assignment replay to that event.
        /// </summary>
        protected Assigner(int controlDictionarySize, int functionDictionarySize,
            IAssignerLatencyManager latencyManager = null, bool singleThreadInput = false)
        {
            _logger.TraceEvent(TraceEventType.Verbose, 0, "Creating instance of Assigner...");

            PriroraAssert.Assert(_theAssigner == null);

            if (singleThreadInput)
                AssignableFunction.BuildContext();

            _latencyManager = latencyManager;

            InitializeAssignerDiagnostics();

            _localControls = new Dictionary<ulong, AssignerControl>(controlDictionarySize);
            _localFunctions = new Dictionary<ulong, AssignableFunction>(functionDictionarySize);

            _theAssigner = this;

            // NoFunction hands out this one instance for the assigner's whole life.
            _noFunction = new PartitionEventArgs();

            new ReadonlyLedAssignerFunction("LedOff", AssignerRegularity.PerConsole, 0, 0, LedStatus.Off);
            new ReadonlyLedAssignerFunction("LedOn", AssignerRegularity.PerConsole, 0, 0, LedStatus.On);

            LifetimeManagement.OnEndInit += OnLifetimeEndInit;
        }

        #endregion

        public abstract ServerLocation Location { get; }

        protected internal abstract AssignableFunction FindFunction(FunctionId functionId);

        #region Event forwarding

        /// <summary>
        /// Event containing any messages generated by the assigner.
        /// </summary>
        public event EventHandler<MsgEventArgs> AssignerStatusEvent;

        #region Entry methods

        /// <summary>
        /// Registered with the lifetime management to apply the assignments that were deferred
        /// until initialisation has ended.
        /// </summary>
        private void OnLifetimeEndInit(object sender, EventArgs _)
        {
            // Runs on whatever thread raises OnEndInit; after it returns, missing controls or
            // functions are no longer queued.
            MakeDeferredAssignments();
        }

        #endregion

        #endregion

        #region Public code

        /// <summary>The singleton Assigner.</summary>
        public static Assigner TheAssigner
        {
            get => _theAssigner;
        }

        // Common methods
        public AssignableFunction NoFunction
        {
            get => _noFunction;
        }

        /// <summary>Allow users of the assigner to see if messages has been generated.</summary>
        protected void ReportStatus(MsgEventArgs message)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a NullReferenceException.
            var assignerEvent = AssignerStatusEvent;
            assignerEvent?.Invoke(this, message);
        }

        // Called by AssignerControl's constructor.
        internal void CloneAction(AssignerControl control)
        {
            // Registers the control under its id hash. The early return inside try still passes
            // through finally, so the lock is always released.
            _syncObject.EnterWriteLock();
            try
            {
                if (!_localControls.ContainsKey(control.Id.HashU64))
                {
                    _localControls.Add(control.Id.HashU64, control);
                    return;
                }
                var registeredControl = _localControls[control.Id.HashU64];
                // A duplicate hash is logged with the registered control, the new one and a stack
                // trace. The exception below is thrown only after finally has released the write
                // lock.
                _logger.TraceEvent(TraceEventType.Error, 0, "allControls already contains key {0}", control.Id.HashU64);
                _logger.TraceEvent(TraceEventType.Error, 0, "registered control is {0}", registeredControl);
                _logger.TraceEvent(TraceEventType.Error, 0, "new control is {0}", control);
                _logger.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);
            }
            finally
            {
                _syncObject.ExitWriteLock();
            }

            throw new InvalidOperationException("Attempt to add a duplicate control to the assigner! " + control);
        }

        // Called by AssignerControl's destructor.
        internal void UncheckGroup(AssignerControl control)
        {
            // Unregisters the control under its id hash. An unknown hash throws, but only after
            // the lock has been released.
            bool contained;
            _syncObject.EnterWriteLock();
            try
            {
                contained = _localControls.ContainsKey(control.Id.HashU64);
                if (contained)
                {
                    _localControls.Remove(control.Id.HashU64);
                }
            }
            finally
            {
                _syncObject.ExitWriteLock();
            }

            if (!contained)
            {
                throw new InvalidOperationException(
                    "Attempt to remove a non-registered Control from the assigner! " + control);
            }
        }

        /// <summary>
        /// The deprecation check uses Id.Name alone, so a deprecated name blocks every regularity,
        /// regular and index combination of it. It runs before the function lock is taken.
        /// </summary>
        void IAssignerInternals.RegisterFunction(AssignableFunction function)
        {
            var functionHash = function.Id.HashU64;
            lock (_deprecateNames)
            {
                if (_deprecateNames.Contains(function.Id.Name))
                {
                    _logger.TraceEvent(TraceEventType.Error, 0,
                        "Cannot add a Function called \"{0}\" to the Assigner as the name has been used before.",
                        function.Id.Name);
                    _logger.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);
                    throw new InvalidOperationException(
                        "Attempt to add a Function with a deprecated name to the assigner! " + function);
                }
            }

            _functionSyncObject.EnterWriteLock();
            try
            {
                if (!_localFunctions.ContainsKey(functionHash))
                {
                    _localFunctions.Add(functionHash, function);
                    // InformServiceOfNewFunction runs while the function write lock is still held.
                    // An override may re-enter the lock on this thread, but anything it waits on
                    // from another thread that needs this lock would block.
                    InformServiceOfNewFunction(function);
                    return;
                }
                var registeredFunction = _localFunctions[functionHash];
                _logger.TraceEvent(TraceEventType.Error, 0, "allfunctions already contains key {0}", functionHash);
                _logger.TraceEvent(TraceEventType.Error, 0, "registered function is {0}", registeredFunction);
                _logger.TraceEvent(TraceEventType.Error, 0, "new function is {0}", function);
                _logger.TraceEvent(TraceEventType.Error, 0, "StackTrace:\n{0}", Environment.StackTrace);
            }
            finally
            {
                _functionSyncObject.ExitWriteLock();
            }

            // Reached only for a duplicate hash, after finally has released the lock; the registry
            // keeps the earlier function.
            throw new InvalidOperationException("Attempt to add a duplicate function to the assigner! " + function);
        }

        protected virtual void InformServiceOfNewFunction(AssignableFunction newFunction)
        {
        }

        /// <summary>
        /// Removes the registered entry under function.Id.HashU64; only the id is used. An
        /// unregistered hash throws after the lock is released.
        /// </summary>
        internal void AddSolution(AssignerFunction function)
        {
            bool contained;
            var functionHash = function.Id.HashU64;

            _functionSyncObject.EnterWriteLock();
            try
            {
                contained = _localFunctions.ContainsKey(functionHash);
                if (contained)
                {
                    _localFunctions.Remove(functionHash);
                }
            }
            finally
            {
                _functionSyncObject.ExitWriteLock();
            }

            if (!contained)
            {
                throw new InvalidOperationException(
                    "Attempt to remove a non-registered function from the assigner! " + function);
            }
        }

        /// <summary>
        /// Affects only later RegisterFunction calls; functions already registered under the name
        /// stay and can still be found.
        /// </summary>
        public void DeprecateFunctionName(string name)
        {
            lock (_deprecateNames)
            {
                _deprecateNames.Add(name);
            }
        }

        /// <summary>
        /// AssignByIdOrByReference ends here once both sides are resolved: the binding itself is
        /// done by the control's HideXmlFile call with the function.
        /// </summary>
        public void Assign(AssignableControl control, AssignableFunction function)
        {
            control.HideXmlFile(function);
        }

        /// <summary>
        /// WARNING: Assigning functions from the client causes problems on board: do not do it. Use AssignById(controlId, FunctionId) instead.
        /// </summary>
        public void AssignByName(ControlId controlId, string functionName,
            AssignerRegularity functionRegularity, int functionRegular, int functionIndex)
        {
            // Each AssignByName form only builds the ids from its parts and delegates to an
            // AssignById form.
            AssignById(controlId,
                new FunctionId(functionName, functionRegularity, functionRegular, functionIndex));
        }

        /// <summary>
        /// WARNING: Assigning functions from the client causes problems on board: do not do it. Use AssignById(controlId, FunctionId) instead.
        /// </summary>
        public void AssignByName(AssignableControl control, string functionName,
            AssignerRegularity functionRegularity, int functionRegular, int functionIndex)
        {
            AssignById(control, new FunctionId(functionName, functionRegularity, functionRegular, functionIndex));
        }

        /// <summary>
        /// WARNING: Assigning functions from the client causes problems on board: do not do it. Use AssignById(controlId, FunctionId) instead.
        /// </summary>
        public void AssignByName(AssignableControl control, string functionName,
            AssignerRegularity functionRegularity, int functionRegular, int functionIndex,
            AssignerFunctionLocation functionLocation)
        {
            AssignById(control,
                new NetworkFunctionId(functionName, functionRegularity, functionRegular, functionIndex,
                    functionLocation));
        }

        public void AssignByName(string controlName, AssignerRegularity controlRegularity,
            int controlRegular, int controlIndex, FunctionId functionId)
        {
            AssignById(new ControlId(controlName, controlRegularity, controlRegular, controlIndex), functionId);
        }

        public void AssignByName(string controlName, AssignerRegularity controlRegularity,
            int controlRegular, int controlIndex, AssignableFunction function)
        {
            AssignById(new ControlId(controlName, controlRegularity, controlRegular, controlIndex), function);
        }

        public void AssignByName(string controlName, AssignerRegularity controlRegularity,
            int controlRegular, string functionName, AssignerRegularity functionRegularity, int functionRegular)
        {
            // This form fixes both indexes to 0. For example, arguments (a, r, 2, b, r, 2) give
            // control (a, r, 2, 0) and function (b, r, 2, 0).
            AssignById(new ControlId(controlName, controlRegularity, controlRegular, 0),
                new FunctionId(functionName, functionRegularity, functionRegular, 0));
        }

        public void AssignByName(string controlName, AssignerRegularity controlRegularity,
            int controlRegular, int controlIndex, string functionName, AssignerRegularity functionRegularity,
            int functionRegular, int functionIndex)
        {
            AssignById(new ControlId(controlName, controlRegularity, controlRegular, controlIndex),
                new FunctionId(functionName, functionRegularity, functionRegular, functionIndex));
        }

        public void AssignById(ControlId controlId, FunctionId functionId)
        {
            AssignByIdOrByReference(controlId, functionId);
        }

        public void AssignById(AssignableControl control, FunctionId functionId)
        {
            // Passing the control reference skips FindControl, but its Id is still what a deferred
            // entry records.
            AssignByIdOrByReference(control.Id, functionId, control);
        }

        /// <summary>
        /// The location where the function is published travels with its id (as a
        /// NetworkFunctionId), so an assigner that reaches remote functions can look for it there;
        /// ids compare without their location.
        /// </summary>
        public void AssignById(AssignableControl control, FunctionId functionId, AssignerFunctionLocation location)
        {
            AssignByIdOrByReference(control.Id, new NetworkFunctionId(functionId, location: location), control);
        }

        /// <summary>
        /// Controls are found among this assigner's own, whatever location they name; the function's
        /// location travels with its id as for <see cref="AssignById(AssignableControl, FunctionId, AssignerFunctionLocation)"/>.
        /// </summary>
        public void AssignById(ControlId controlId, AssignerControlLocation controlLocation, FunctionId functionId, AssignerFunctionLocation functionLocation)
        {
            AssignByIdOrByReference(controlId, new NetworkFunctionId(functionId, location: functionLocation));
        }

        /// <summary>
        /// The by-name form of <see cref="AssignById(ControlId, AssignerControlLocation, FunctionId, AssignerFunctionLocation)"/>.
        /// </summary>
        public void AssignByName(ControlId controlId, AssignerControlLocation controlLocation, string functionName,
            AssignerRegularity functionRegularity, int functionRegular, int functionIndex,
            AssignerFunctionLocation functionLocation)
        {
            AssignById(controlId, controlLocation,
                new FunctionId(functionName, functionRegularity, functionRegular, functionIndex), functionLocation);
        }

        public void AssignById(ControlId controlId, AssignableFunction function)
        {
            // Passing the function reference skips FindFunction. If the control is missing, the
            // reference is kept in the deferred entry so the function need not be found again
            // later.
            AssignByIdOrByReference(controlId, function.Id, null, function);
        }

        /// <summary>
        /// Resolves the control first, then the function, and a supplied reference always wins over
        /// a lookup. Found control but no function: the request is queued with the caller's control
        /// argument, which is null when the control came from FindControl, so the replay looks it
        /// up by id again. No control: the request is queued without looking up the function at
        /// all. Exceptions from lookup or binding are logged and swallowed unless
        /// ProcessUtil.UnhandledExceptionsTerminateProcess is set.
        /// </summary>
        protected virtual void AssignByIdOrByReference(ControlId controlId, FunctionId functionId,
            AssignableControl control = null, AssignableFunction assignableFunction = null)
        {
            try
            {
                // find the appropriate Control Object
                var assignableControl = control ?? FindControl(controlId);
                if (assignableControl != null)
                {
                    // look up the Function object...
                    var function = assignableFunction ?? FindFunction(functionId);
                    if (function != null)
                    {
                        Assign(assignableControl, function);
                    }
                    else
                    {
                        //If we can't find the function yet, connection is probably still in progress, so "lazily" assign it.
                        DeferFunctionAssignment(controlId, functionId, control);
                    }
                }
                else
                {
                    // If we can't find the control yet, probably still connecting. Wait until they're all connected.
                    DeferControlAssignment(controlId, functionId, assignableFunction);
                }
            }
            catch (Exception ex)
            {
                _logger.TraceEvent(TraceEventType.Error, 0,
                    "AssignById FAILED assigning Function:[{0}] -> Control[{1}]",
                    functionId, controlId);
                _logger.TraceEvent(TraceEventType.Error, 0, "{0}", ex);
                // A bare throw keeps the original stack trace; otherwise the failed assignment is
                // dropped, leaving only the log entries.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
        }

        /// <summary>
        /// startTime must be a Stopwatch.GetTimestamp value. The difference stays in timestamp
        /// ticks and is converted to milliseconds only when StatsCmd prints it. Interlocked keeps
        /// concurrent assignments from losing updates.
        /// </summary>
        protected void RecordAssignMetrics(long startTime)
        {
            var timestampEnd = Stopwatch.GetTimestamp();
            var elapsedTicks = timestampEnd - startTime;

            Interlocked.Add(ref _totalTicks, elapsedTicks);
            Interlocked.Increment(ref _numCalls);
        }

        /// <summary>
        /// Returns null when the hash is not registered, which AssignByIdOrByReference treats as a
        /// reason to defer.
        /// </summary>
        protected AssignerControl FindControl(ControlId controlId)
        {
            AssignerControl control;
            _syncObject.EnterReadLock();
            try
            {
                _localControls.TryGetValue(controlId.HashU64, out control);
            }
            finally
            {
                _syncObject.ExitReadLock();
            }

            return control;
        }

        AssignableFunction IAssignerInternals.FindFunctionLocally(string name, AssignerRegularity regularity, int regular,
            int index)
        {
            // Builds the hash from the parts with FunctionId.GetHashCodeU64 instead of taking a
            // FunctionId; both overloads share FindFunctionByHash.
            return FindFunctionByHash(FunctionId.GetHashCodeU64(name, regularity, regular, index));
        }

        AssignableFunction IAssignerInternals.FindFunctionLocally(FunctionId functionId)
        {
            return FindFunctionByHash(functionId.HashU64);
        }

        /// <summary>
        /// The read lock lets many lookups run at once; the result is null when the hash is absent.
        /// </summary>
        private AssignableFunction FindFunctionByHash(ulong nameHash)
        {
            AssignableFunction function;
            _functionSyncObject.EnterReadLock();
            try
            {
                _localFunctions.TryGetValue(nameHash, out function);
            }
            finally
            {
                _functionSyncObject.ExitReadLock();
            }

            return function;
        }

        int IAssignerInternals.GetControlDictionarySize()
        {
            return _localControls.Count;
        }

        int IAssignerInternals.GetFunctionDictionarySize()
        {
            return _localFunctions.Count;
        }

        /// <summary>
        /// Queues a request whose function is not registered yet. Once MakeDeferredAssignments has
        /// set the list to null, the request is only logged as an error and dropped. That is also
        /// what happens to entries that still fail during the replay.
        /// </summary>
        private void DeferFunctionAssignment(ControlId controlId, FunctionId functionId, AssignableControl control)
        {
            lock (_deferredAssignmentLock)
            {
                if (_deferredAssignments == null)
                {
                    _logger.TraceEvent(TraceEventType.Error, 0, "AssignById could not find function [{0}]",
                        functionId);
                    return;
                }

                _deferredAssignments.Add(new StoreSettings(controlId, functionId, control, null));
            }
        }

        /// <summary>
        /// The missing-control counterpart of DeferFunctionAssignment; it follows the same
        /// null-list rule.
        /// </summary>
        private void DeferControlAssignment(ControlId controlId, FunctionId functionId,
            AssignableFunction function = null)
        {
            lock (_deferredAssignmentLock)
            {
                if (_deferredAssignments == null)
                {
                    _logger.TraceEvent(TraceEventType.Error, 0, "AssignById could not find control [{0}]",
                        controlId);
                    return;
                }

                _deferredAssignments.Add(new StoreSettings(controlId, functionId, null, function));
            }
        }

        /// <summary>
        /// Runs the deferred assignments. Should only be called once in the Assigner's lifetime,
        /// after all controls should be connected and registered.
        /// </summary>
        private void MakeDeferredAssignments()
        {
            List<StoreSettings> deferredAssignments;
            lock (_deferredAssignmentLock)
            {
                // Swapping the list for null under the lock closes the queue. The replay then runs
                // outside the lock, so its own Defer calls can take the lock and, seeing null, log
                // the failure. They cannot add to the list being enumerated.
                deferredAssignments = _deferredAssignments;
                _deferredAssignments = null;
            }

            _logger.TraceEvent(TraceEventType.Information, 0, "Making deferred assignments...");

            foreach (var deferredAssignment in deferredAssignments)
                //In general Tracing is a bit slow, so don't Trace if we don't need it.
            {
                if (_logger.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    _logger.TraceEvent(TraceEventType.Verbose, 0,
                        "Making deferred assignment: Function:[{0}] -> Control:[{1}]",
                        deferredAssignment.FunctionId, deferredAssignment.ControlId);
                }

                // This is the virtual call, so an override such as LocalAssigner's timing also
                // applies to replayed entries.
                AssignByIdOrByReference(deferredAssignment.ControlId, deferredAssignment.FunctionId,
                    deferredAssignment.Control, deferredAssignment.AssignableFunction);
            }

            // The count is the number of entries replayed, including any that failed again and
            // were only logged.
            _logger.TraceEvent(TraceEventType.Information, 0, "Made {0} deferred assignments.",
                deferredAssignments.Count);
        }

        #region Assigner diagnostics

        public CmdLevel CmdLevel
        {
            get => _cmdLevel;
            private set => _cmdLevel = value;
        }

        /// <summary>
        /// Called from the constructor. It builds the ASSigner command level and adds it to the
        /// Interp singleton, so the commands below read this instance's state.
        /// </summary>
        private void InitializeAssignerDiagnostics()
        {
            _cmdLevel = new CmdLevel("ASSigner", "Assigner diagnostics");
            _cmdLevel.AddCmd(new Cmd("STats", "Show some interesting stats.", StatsCmd));
            // LFuncs and LCons take ListLocalFunctions and ListLocalControls as callbacks; the
            // command objects supply the filter.
            _cmdLevel.AddCmd(new ListAssignerFunctionsCommand("LFuncs", "[options] List LOCAL functions (case sensitive). Help for options.", ListLocalFunctions).Cmd);
            _cmdLevel.AddCmd(new ListAssignerControlsCommand("LCons", "[options] List LOCAL controls (case sensitive). Help for options", ListLocalControls).Cmd);
            _cmdLevel.AddCmd(new Cmd("FCHist", "Show function control histogram.", FunctionControlHistogramCmd));
            _cmdLevel.AddCmd(new Cmd("LAtency",
                "Set the latency mode",
                LatencyCmd,
                new MandatoryArgument("latency mode", "Latency Mode")));
            _cmdLevel.AddCmd(new AssignCommand().Cmd);
            _cmdLevel.AddCmd(new Cmd("MESSage",
                "<message> Send a message using the Assigner's status event",
                MessageCmd));
            _cmdLevel.AddCmd(new Cmd("Touch", "[-e exclude last] Cause the next function actioned to output its details", TouchCmd,
                new SwitchArgument('e', "excludeLast", "Exclude the last function shown from being shown again")));
            _cmdLevel.AddCmd(new Cmd("FIDStats", "Show FunctionId cache stats.", FunctionId.ShowCacheStats));
            _cmdLevel.AddCmd(new Cmd("NFIDStats", "Show NetworkFunctionId cache stats.", NetworkFunctionId.ShowCacheStats));
            _cmdLevel.AddCmd(new Cmd("ShowTOuched", "Show the (local) assigner functions which are touched", ShowTouchedCmd));
            Singleton<Interp>.Instance.AddCmd(_cmdLevel);
        }

        private void ShowTouchedCmd()
        {
            Console.WriteLine("Listing all touched functions and the surfaces touching them:");
            // Only AssignerFunction entries can report TouchedBy, and those returning null are
            // skipped. Values pass through a HashSet of SurfaceId, so a surface listed twice is
            // printed once.
            foreach (var kvPair in _localFunctions)
            {
                var touchedBy = (kvPair.Value as AssignerFunction)?.TouchedBy();
                if (null != touchedBy)
                {
                    var surfaceValues = new HashSet<SurfaceId>();
                    foreach(var surfaceValue in touchedBy)
                        surfaceValues.Add((SurfaceId)surfaceValue);
                    Console.WriteLine("Function {0} touched by {1}", kvPair, surfaceValues.ToAllString());
                }
            }
        }

        private void TouchCmd(UserArgumentValues argumentValues)
        {
            // With -e, the last shown function is excluded first; ReplaceRegistry is set to true
            // either way.
            if (argumentValues.ArgumentIsPresent("excludeLast"))
            {
                AssignableFunction.ExcludeLastShownFromTouchTerminalCommand();
            }
            AssignableFunction.ReplaceRegistry = true;
        }

        private void MessageCmd()
        {
            // The whole remaining command line becomes the message, sent to AssignerStatusEvent
            // subscribers with the long duration.
            var message = Singleton<Interp>.Instance.RestOfLine();
            Console.WriteLine("Sending message \"{0}\"", message);
            ReportStatus(new StatusMsgEventArgs(message,
                NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Long));
        }

        /// <summary>
        /// The average is the total converted to milliseconds divided by the call count; for
        /// example, 50 ms over 10 calls prints 5ms.
        /// </summary>
        protected virtual void StatsCmd()
        {
            Console.WriteLine("Assigner stats:");
            if (_latencyManager != null)
            {
                _latencyManager.Show("  ");
            }
            else
            {
                Console.WriteLine("  No latency manager installed...");
            }

            Console.WriteLine("  Number of controls [{0}]", _localControls.Count);
            Console.WriteLine("  Number of functions [{0}]", _localFunctions.Count);
            Console.WriteLine("  Number of calls to assign by name [{0}]", _numCalls);
            Console.WriteLine("  Average time taken for assign by name [{0}ms]",
                StopwatchHelperFunctions.TimestampTicksToMilliseconds(_totalTicks) / _numCalls);
            Console.WriteLine("  Total time according to stopwatch [{0}ms]",
                StopwatchHelperFunctions.TimestampTicksToMilliseconds(_totalTicks));
        }

        /// <summary>
        /// A null filter returns every function. Otherwise the filter receives the whole sequence
        /// and may narrow it. ToArray runs inside the lock, so the query is evaluated there.
        /// </summary>
        private AssignableFunction[] ListLocalFunctions(Filter<AssignableFunction> filter)
        {
            lock (_localFunctions)
            {
                var functions = from function in _localFunctions.Values select function;
                return filter == null ? functions.ToArray() : filter(functions).ToArray();
            }
        }

        private AssignableControl[] ListLocalControls(Filter<AssignableControl> filter)
        {
            lock (_localControls)
            {
                // The typed range variable casts each stored AssignerControl to AssignableControl
                // for the filter.
                var controls = from AssignableControl control in _localControls.Values select control;
                return filter == null ? controls.ToArray() : filter(controls).ToArray();
            }
        }

        private void FunctionControlHistogramCmd()
        {
            const int numBuckets = 32;
            var buckets = new int[numBuckets];

            lock (_localFunctions)
            {
                foreach (var function in _localFunctions.Values)
                {
                    // Clamping puts every ProcessPane of 31 or more into the last bucket; for
                    // example, a value of 40 lands in bucket 31.
                    var num = Math.Min(function.ProcessPane, numBuckets - 1);
                    buckets[num]++;
                }
            }

            Console.WriteLine("Num controls per function histogram:");
            for (var i = 0; i < buckets.Length; ++i)
            {
                Console.WriteLine(i + " " + buckets[i]);
            }
        }

        private void LatencyCmd(UserArgumentValues argumentValues)
        {
            AssignerLatencyMode theMode;
            // Parses the mandatory argument into an AssignerLatencyMode; without a latency
            // manager, the parsed mode is discarded after the message.
            argumentValues.GetEnumValueForArgument("latency mode", out theMode);
            if (_latencyManager != null)
            {
                _latencyManager.SetAssignerLatencyMode(theMode);
                Console.WriteLine("Assigner Latency Mode Set:");
                _latencyManager.Show("  ");
            }
            else
            {
                Console.WriteLine("No latency manager installed for this Assigner.");
            }
        }

        #region Latency

        internal void RebuildAspect(string parameter)
        {
            // Forwards parameter to the latency manager's LowLatency; does nothing when no manager
            // was supplied.
            _latencyManager?.LowLatency(parameter);
        }

        #endregion

        #region Assigner mode

        void IAssignerInternals.SetAssignerLatencyMode(AssignerLatencyMode mode)
        {
            _latencyManager?.SetAssignerLatencyMode(mode);
        }

        AssignerLatencyMode IAssignerInternals.GetAssignerLatencyMode()
        {
            // Normal is reported when no latency manager was supplied, so callers always get a
            // mode.
            return _latencyManager?.GetAssignerLatencyMode() ?? AssignerLatencyMode.Normal;
        }

        #endregion

        #endregion

        #endregion
    }
}
