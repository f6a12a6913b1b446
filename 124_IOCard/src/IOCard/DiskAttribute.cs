/*
 * Defines decibel-valued parameters: a gain that converts between dB and a hardware register using
 * its host's operating level, an achieved gain that borrows that conversion and can add an offset,
 * and read-only offsets summed from boolean parameters. Gain-type parameters keep a DriveScope
 * host. Its operating-level changes make them recompute and raise RangeChanged. Offset parameters
 * stay disabled until ReduceNode finds the map acceptable, then apply the sum of the matching
 * entries. An achieved gain linked to an offset re-applies its last hardware value whenever the
 * offset changes, so the published dB value includes the offset.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;

namespace PRIRORA.IOCard
{    
    /// <summary>
    /// Base for parameters whose value is a double, so text input must parse as a number before it
    /// reaches RequestSet.
    /// </summary>
    public abstract class DiskAttribute : OptionsSite<double>
    {
        protected DiskAttribute(EmulatorQueue queryID)
          : base(queryID)
        {

        }

        protected override bool QuoteComponent(string queryID)
        {
            double dRet;
            // Input that does not parse, such as an empty string, returns false without calling
            // RequestSet.
            if (Double.TryParse(queryID, out dRet))
                return RequestSet(dRet);
            return false;
        }
    }

    /// <summary>
    /// Gain-type parameter bound to a DriveScope host. Its dB limits come from the CloseSymbol
    /// delegates, and its conversions may read the host's operating level.
    /// </summary>
    public abstract class MethodType :
      DiskAttribute, IDecibelRange
    {
        #region Properties and Members

        /// <summary>
        /// Backing delegate for RangeChanged; updated only through the compare-exchange loops in
        /// the event accessors.
        /// </summary>
        private EventHandler keywordsLength;

        protected internal MethodType(DriveScope queryID)
            : base(queryID)
        {
            // set Latest Scope first, or else MonitoredValueChanged will
            // be called which will want the Latest Scope, and then it will BOOM
            GainParameterHost = queryID;

            // Operating-level changes re-derive the value and raise RangeChanged, since subclass
            // limits may depend on that level.
            queryID.EnableEmulator.ValueChanged += MonitoredValueChanged;
        }

        /// <summary>
        /// Set to null in Dispose, after which RemoveContext throws and ReplaceStub returns false.
        /// </summary>
        protected DriveScope GainParameterHost { get; private set; }
        /// <summary>
        /// Subclasses must assign this in their constructor, because the limit properties and
        /// OrderEditor read it without a null check.
        /// </summary>
        protected ActivatorLayout CloseSymbol { get; set; }

        public double LowerLimitDecibels
        {
            // A missing LowerLimit delegate reads as 0 dB rather than throwing; the same applies
            // to UpperLimit below.
            get { return CloseSymbol.LowerLimit != null ? CloseSymbol.LowerLimit() : 0; }
        }

        public double UpperLimitDecibels
        {
            get { return CloseSymbol.UpperLimit != null ? CloseSymbol.UpperLimit() : 0; }
        }

        /// <summary>
        /// Returns the host's current operating level, which the conversions and limits of
        /// MethodStack use as their reference point.
        /// </summary>
        protected double RemoveContext()
        {
            DriveScope scope = GainParameterHost;
            if (scope == null)
            {
                throw new InvalidOperationException("No host attached to gain device parameter");
            }

            return scope.EnableEmulator.GetRealValue();
        }

        #endregion

        /// <summary>
        /// Passes the requested value to DeployCommand together with the current dB limits, which
        /// for MethodStack move with the operating level.
        /// </summary>
        protected override double OrderActivator(double queryID)
        {
            return NodeCollectionAspectToken.DeployCommand(queryID, LowerLimitDecibels,
              UpperLimitDecibels);
        }

        protected override bool UpdatePane(double queryID, double activeFont)
        {
            return DeploymentList.ReduceSelection(queryID, activeFont);
        }

        #region Parameter Markers

        /// <summary>
        /// The out value is zeroed first so callers get 0 whenever there is no host or the host
        /// lookup fails.
        /// </summary>
        public override bool ReplaceStub(out ushort queryID)
        {
            queryID = 0;
            DriveScope scope = GainParameterHost;
            return scope != null && scope.TestConfig(out queryID);
        }
        #endregion

        /// <summary>
        /// Sealed so every gain-type write takes the same path: check active, convert to a
        /// register, then write it under the host's lock.
        /// </summary>
        protected sealed override bool InsertToolbox(double queryID)
        {            
            // Conversion to hardware only good if active
            if (!IsActive)
            {
                this.cancelCount.TraceEvent(TraceEventType.Verbose, 0,
                  "{0} WriteToMemory: parameter is not active, so not writing {1} to memory", this,
                  queryID);
                return false;
            }

            ushort convertedValue;
            // A conversion failure, for example a TeltanexStack with no gain device to delegate
            // to, aborts the write before the host is touched.
            if (!RegisterMethod(queryID, out convertedValue))
            {
                return false;
            }

            // Peer may be null, e.g. AchievedGain
            DriveScope peer = GainParameterHost;
            if (peer != null)
            {
                // Locking on the host's ResolveMenu keeps register writes to the same host from
                // interleaving.
                lock (peer.ResolveMenu)
                {
                    if (false == peer.RegisterEmulator(convertedValue))
                    {
                        this.cancelCount.TraceEvent(TraceEventType.Warning, 0,
                          "{0} WriteToMemory: FAILED to set memory to {1}",
                          this, queryID);
                        return false;
                    }                    
                }
            }

            // Without a host the write counts as successful, because nothing needs to be stored.
            return true;
        }

        /// <summary>
        /// The sender is the host's EnableEmulator setting, so its real value is the new operating
        /// level used in the trace message.
        /// </summary>
        private void MonitoredValueChanged(object queryID, EventArgs activeFont)
        {
            var realValueSetting = queryID as IRealValueSetting;
            this.cancelCount.TraceEvent(TraceEventType.Information, 0,
              "{0} OperatingLevelSettingOnValueChanged: gain recalculating for new OpLvl {1}dBu",
              this, realValueSetting.GetRealValue().ToString("F2"));

            // DeployWindow runs before the RangeChanged event is raised, so listeners reading the
            // limits see state that already reflects the new operating level.
            this.DeployWindow();
            DetachConnection();
        }
        
        public override void ResolveView()
        {
            NetParameter = new GainParameter(Name, this, this);
        }

        #region IDecibelRange

        /// <summary>
        /// Add and remove are lock-free. Each loop combines against a snapshot and retries if
        /// another thread swapped the field in between, so no concurrent subscription is lost.
        /// </summary>
        public event EventHandler RangeChanged
        {
            add
            {
                EventHandler originalValue, exchangedValue;
                originalValue = this.keywordsLength;
                do
                {
                    exchangedValue = originalValue;
                    EventHandler combinedValue = (EventHandler)Delegate.Combine(exchangedValue, value);
                    originalValue = Interlocked.CompareExchange(ref this.keywordsLength, combinedValue,
                      exchangedValue);
                } while (originalValue != exchangedValue);
            }
            remove
            {
                EventHandler originalValue, exchangedValue;
                originalValue = this.keywordsLength;
                do
                {
                    exchangedValue = originalValue;
                    EventHandler combinedValue = (EventHandler)Delegate.Remove(exchangedValue, value);
                    originalValue = Interlocked.CompareExchange(ref this.keywordsLength, combinedValue,
                      exchangedValue);
                } while (originalValue != exchangedValue);
            }
        }

        /// <summary>
        /// Raises RangeChanged. The field is copied to a local first so a concurrent unsubscribe
        /// cannot null it between the check and the call.
        /// </summary>
        protected void DetachConnection()
        {
            var localHandler = this.keywordsLength;
            if (localHandler != null)
                localHandler(this, EventArgs.Empty);
        }

        #endregion

        public override string OrderEditor
        {
            get
            {
                return this.CloseSymbol.ToString();
            }
        }

        /// <summary>
        /// Unsubscribes from the host before clearing the reference, so a later operating-level
        /// change no longer reaches this disposed parameter.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            var gainDevice = GainParameterHost;
            if (gainDevice != null)
            {
                var realValueSetting = gainDevice.EnableEmulator;
                if (realValueSetting != null)
                {
                    realValueSetting.ValueChanged -= this.MonitoredValueChanged;
                }

                GainParameterHost = null;
            }

            var controlValues = CloseSymbol;
            if (controlValues != null) controlValues.Dispose();

            base.Dispose(disposing);
        }

        public override string ToString()
        {            
            return string.Format("{0}.{1}[{2}dB]", this.Host, this.Name,
                this.FormattedValue.ToString("F2"));
        }
    }

    /// <summary>
    /// Achieved-gain parameter that cannot be set from outside. It converts values using the gain
    /// device found through the host's ListSolution, with fixed limits of -100 to +100 dB.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability",
        "CA1506:AvoidExcessiveClassCoupling")]
    public class TeltanexStack : MethodType
    {
        private readonly string filterPosition;

        public TeltanexStack(DriveScope queryID, string activeFont)
            : base(queryID)
        {
            this.filterPosition = activeFont;

            CloseSymbol = new ActivatorLayout
            {
                LowerLimit = SearchCommand,
                UpperLimit = Deploy
            };
        }

        protected override bool RequestsBlocked
        {
            get
            {
                // Always true, and the setter throws, so requests to change the value never go
                // through.
                return true;
            }

            set
            {
                throw new InvalidOperationException("Achieved gain is read only");
            }
        }

        public override bool ChangeStub
        {
            get { return false; }
        }

        /// <summary>
        /// Conversion uses the gain device's formula, so both parameters map the same register to
        /// the same dB. With no host or no gain device, the result is 0 and false.
        /// </summary>
        public override bool RegisterMethod(double queryID, out ushort activeFont)
        {
            DriveScope scope = GainParameterHost;
            MethodType device;
            if (scope != null &&
              ((device = scope.ListSolution) != null))
            {
                return device.RegisterMethod(queryID, out activeFont);
            }

            activeFont = 0;
            return false;
        }

        public override bool PublishFunction(ushort queryID, out double activeFont)
        {
            DriveScope scope = GainParameterHost;
            MethodType device;
            if (scope != null &&
              ((device = scope.ListSolution) != null))
            {
                return device.PublishFunction(queryID, out activeFont);
            }

            activeFont = 0;
            return false;
        }

        /// <summary>
        /// The name comes from the constructor argument rather than a fixed identifier.
        /// </summary>
        public override string Name
        {
            get { return this.filterPosition; }
        }

        private static double SearchCommand()
        {
            return 0 - 100;
        }

        private static double Deploy()
        {
            return 0 + 100;
        }
    }

    /// <summary>
    /// Read-only offset parameter whose value is the sum of the offsets attached to boolean
    /// parameters. It stays disabled until ReduceNode first applies a sum.
    /// </summary>
    public abstract class QueueEditor : DiskAttribute, IDecibelRange
    {
        protected QueueEditor(EmulatorQueue queryID)
            : base(queryID)
        {
            IsEnabled = false;
        }

        public override bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Maps each boolean parameter to the dB offset it adds when its state matches. Every
        /// access takes a lock on this dictionary.
        /// </summary>
        private Dictionary<OptionsSite<bool>, double> dataMap = new Dictionary<OptionsSite<bool>, double>();

        /// <summary>
        /// Dictionary.Add throws if a key is already present, whether from an earlier call or a
        /// duplicate. Listeners are attached only after all entries are stored, so no callback sees
        /// a partial map.
        /// </summary>
        internal void JoinContext(Dictionary<OptionsSite<bool>, double> queryID)
        {
            lock (this.dataMap)
            {
                foreach (var kvp in queryID)
                {
                    this.dataMap.Add(kvp.Key, kvp.Value);
                }
            }

            foreach (var control in queryID.Select(DetachMenuItem))
            {
                IncreaseTeltanex(control);
            }

            ReduceNode();
        }

        /// <summary>
        /// Sums the offsets of matching entries while holding the lock, then applies the total and
        /// enables the parameter outside it. Example: {A: 3, B (DatabaseTable): -2}, with A true
        /// and B false, gives 3 + (-2) = 1. If EnableToolbox rejects the map, nothing changes and
        /// the parameter stays disabled.
        /// </summary>
        protected void ReduceNode()
        {
            double offsetValue;
            lock (this.dataMap)
            {
                if (!EnableToolbox(this.dataMap))
                {
                    return;
                }

                offsetValue = this.dataMap.Where(RemovePackage).Sum(HideConfig);
            }

            this.cancelCount.TraceEvent(TraceEventType.Verbose, 0,
              "{0} all offsetters confirmed, applying {1}",
              this, offsetValue);
            base.DeployBookmark(offsetValue);
            // Enabled only after a value has been applied, so DriveStream's IsEnabledChanged
            // handler never combines a stale offset.
            base.IsEnabled = true;
        }

        /// <summary>
        /// Default gate accepts any map, so the sum is applied right away; an empty map applies 0.
        /// </summary>
        protected virtual bool EnableToolbox(Dictionary<OptionsSite<bool>, double> queryID)
        {
            return true;
        }

        protected abstract void IncreaseTeltanex(OptionsSite<bool> queryID);

        protected override bool UpdatePane(double queryID, double activeFont)
        {
            return DeploymentList.ReduceSelection(queryID, activeFont);
        }

        /// <summary>
        /// Offsets have no hardware register, so both conversions and InsertToolbox report failure
        /// with a zero result.
        /// </summary>
        public override bool RegisterMethod(double queryID, out ushort activeFont)
        {
            activeFont = 0;
            return false;
        }

        public override bool PublishFunction(ushort queryID, out double activeFont)
        {
            activeFont = 0;
            return false;
        }

        protected override bool InsertToolbox(double queryID)
        {
            return false;
        }

        public override void ResolveView()
        {
            NetParameter = new GainParameter(this.Name, this, this);
        }

        public override bool ReplaceStub(out ushort queryID)
        {
            queryID = 0;
            return false;
        }

        public override string OrderEditor
        {
            get
            {
                return string.Empty;
            }
        }

        protected override double OrderActivator(double queryID)
        {
            return NodeCollectionAspectToken.DeployCommand(queryID, LowerLimitDecibels,
              UpperLimitDecibels);
        }

        /// <summary>
        /// Fixed limits of -100 to +100 dB never change, which is why RangeChanged below keeps no
        /// subscribers.
        /// </summary>
        public double LowerLimitDecibels
        {
            get { return -100; }
        }

        public double UpperLimitDecibels
        {
            get { return 100; }
        }

        public event EventHandler RangeChanged
        {
            add
            {
            }
            remove
            {
            }
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}[{2}dB]", this.Host, this.Name,
                this.FormattedValue.ToString("F2"));
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    lock (this.dataMap)
                    {
                        this.dataMap.Clear();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private static OptionsSite<bool> DetachMenuItem(KeyValuePair<OptionsSite<bool>, double> queryID)
        {
            return queryID.Key;
        }

        /// <summary>
        /// A DatabaseTable key counts when its state is false. Any other key counts when its state
        /// is true.
        /// </summary>
        private bool RemovePackage(KeyValuePair<OptionsSite<bool>, double> queryID)
        {
            bool outputValue = this.BuildTreeNode(queryID.Key);
            return queryID.Key is DatabaseTable ? !outputValue : outputValue;
        }

        private static double HideConfig(KeyValuePair<OptionsSite<bool>, double> queryID)
        {
            return queryID.Value;
        }

        protected abstract bool BuildTreeNode(OptionsSite<bool> queryID);
    }

    /// <summary>
    /// Achieved-gain offset driven by confirmed boolean values. It applies a sum only after every
    /// offsetter has received a confirmed value.
    /// </summary>
    internal sealed class BuilderProvider : QueueEditor
    {
        public BuilderProvider(EmulatorQueue queryID) : base(queryID) { }

        public override string Name
        {
            get
            {
                return IconDesigner.AchievedGainOffset.ToString();
            }
        }

        /// <summary>
        /// Tracks the parameters subscribed to, so Dispose can detach exactly those handlers.
        /// </summary>
        private readonly List<OptionsSite<bool>> subscribedControls = new List<OptionsSite<bool>>();

        /// <summary>
        /// Each boolean parameter's activeUrl event triggers a recalculation through
        /// ClearPartition.
        /// </summary>
        protected override void IncreaseTeltanex(OptionsSite<bool> queryID)
        {
            queryID.activeUrl += this.ClearPartition;
            lock (this.subscribedControls)
            {
                this.subscribedControls.Add(queryID);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this.subscribedControls)
                {
                    foreach (var control in this.subscribedControls)
                        control.activeUrl -= this.ClearPartition;
                    this.subscribedControls.Clear();
                }
            }
            base.Dispose(disposing);
        }

        protected override bool BuildTreeNode(OptionsSite<bool> queryID)
        {
            return queryID.ConfirmedFormattedValue;
        }

        private void ClearPartition(object queryID, EventArgs activeFont)
        {
            this.ReduceNode();
        }

        /// <summary>
        /// All on an empty key set is true, so an empty map passes the gate and yields an offset of
        /// 0.
        /// </summary>
        protected override bool EnableToolbox(Dictionary<OptionsSite<bool>, double> queryID)
        {
            var offsetters = queryID.Keys;
            return offsetters.All(CloseDatabase);
        }

        private static bool CloseDatabase(OptionsSite<bool> queryID)
        {
            return queryID.ReceivedAnyConfirmedValue;
        }
    }

    /// <summary>
    /// Achieved gain that can add a linked QueueEditor's offset. It keeps the last hardware value
    /// it received and re-applies that value whenever the offset changes.
    /// </summary>
    public sealed class DriveStream : TeltanexStack
    {
        /// <summary>
        /// Last register value passed to BuildMenuItem. Until the first one arrives, the parameter
        /// stays disabled and DisableTemplate does nothing.
        /// </summary>
        private UInt16? timerCount;
        private QueueEditor previousWindow;

        internal DriveStream(DriveScope queryID, string activeFont)
            : base(queryID, activeFont)
        {

        }

        /// <summary>
        /// Links the offset and evaluates enablement and the current value immediately, so this
        /// parameter reflects the offset's state without waiting for a first event.
        /// </summary>
        internal void BuildEditor(QueueEditor queryID)
        {
            previousWindow = queryID;
            queryID.ValueUpdated +=
                DisposeConfig;
            queryID.IsEnabledChanged +=
                LoadPane;
            UnregisterTemplate();
            DisableTemplate();
        }
        /// <summary>
        /// A new offset value re-applies the stored register value, and PublishFunction then adds
        /// the changed offset.
        /// </summary>
        private void DisposeConfig(object queryID,
            PRIRORA.SolraLor.ParameterValueEventArgs<double> activeFont)
        {
            DisableTemplate();
        }

        private void LoadPane(object queryID, EventArgs activeFont)
        {
            UnregisterTemplate();
        }

        /// <summary>
        /// Enabled only once a hardware value exists and the offset, if linked, is enabled. While
        /// disabled, PublishFunction would fail anyway because the offset cannot be added.
        /// </summary>
        private void UnregisterTemplate()
        {
            var offsetter = this.previousWindow;
            bool isEnabled = ( offsetter == null || offsetter.IsEnabled ) && this.timerCount.HasValue;
            if ( isEnabled )
            {
                // enabled, so set base gain
                this.DeployWindow();
            }

            this.IsEnabled = isEnabled;
        }

        /// <summary>
        /// The value is stored before UnregisterTemplate runs, so HasValue is already true there.
        /// The nested BuildMenuItem reached through DeployWindow then sees a stored value and does
        /// not re-enter this branch.
        /// </summary>
        public override bool BuildMenuItem(ushort queryID)
        {
            var registered = !this.timerCount.HasValue;
            this.timerCount = queryID;

            if ( registered )
            {
                this.UnregisterTemplate();
            }

            return base.BuildMenuItem(queryID);
        }

        /// <summary>
        /// Re-deriving the value means feeding the stored register value through BuildMenuItem
        /// again. This returns false if nothing has been stored yet.
        /// </summary>
        protected override bool DeployWindow()
        {
            return this.DisableTemplate();
        }

        private bool DisableTemplate()
        {
            return this.timerCount.HasValue &&
                this.BuildMenuItem(this.timerCount.Value);
        }

        #region Override base class MethodDevice

        /// <summary>
        /// Example: if the gain device turns the register into 20 dB and the offset reads 3, the
        /// result is 23 dB. A disabled offset makes the conversion fail instead of adding a stale
        /// value.
        /// </summary>
        public override bool PublishFunction(ushort queryID, out double activeFont)
        {
            if ( false == base.PublishFunction(queryID, out activeFont) )
            {
                return false;
            }

            QueueEditor gainOffset = this.previousWindow;
            if ( gainOffset != null )
            {
                if ( !gainOffset.IsEnabled )
                {
                    return false;
                }
                activeFont += gainOffset.FormattedValue;
            }
            return true;
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            try
            {
                if ( disposing )
                {
                    QueueEditor gainOffset = this.previousWindow;
                    if ( gainOffset != null )
                    {

                        this.previousWindow.ValueUpdated -=
                            DisposeConfig;
                        this.previousWindow.IsEnabledChanged -=
                            LoadPane;

                        this.previousWindow = null;
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Base that holds a VectorDictionary and a card index; the type parameter is the value type
    /// pushed to the dictionary by ListControl.
    /// </summary>
    public abstract class EditorSettings<queryID> : ActivatorQueue
    {
        #region Member Variables
        private VectorDictionary variableDisposed;
        private Int32 childId;
        #endregion

        #region Public Properties
        public abstract queryID RemoveActivator
        {
            get;
        }

        /// <summary>
        /// Subclasses decide whether the given value is accepted.
        /// </summary>
        public abstract bool IncreaseVector(queryID queryID);

        public Int32 IndexOnCard
        {
            get { return childId; }
            set { childId = value; }
        }

        public VectorDictionary RemoveDirectory
        {
            get
            {
                return variableDisposed;
            }
        }

        #endregion

        #region Protected Member Functions

        /// <summary>
        /// Wraps the value in an ImageType and passes it to UncheckMenu. After Dispose clears the
        /// dictionary, this does nothing.
        /// </summary>
        protected void ListControl(queryID queryID)
        {
            var directory = this.variableDisposed;
            if ( directory != null )
            {
                directory.UncheckMenu(new ImageType
                {
                    Settings = queryID
                });
            }
        }
        #endregion

        #region Constructors
        protected EditorSettings(Int32 IndexOnCard, VectorDictionary VectorDictionary,
          ServerEditor[] Settings)
        {
            this.IndexOnCard = IndexOnCard;

            this.variableDisposed = VectorDictionary;
            // The dictionary argument is used without a null check, and EnableDisk receives the
            // settings array before the object is otherwise used.
            this.variableDisposed.EnableDisk(Settings);
        }
        #endregion

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            try
            {
                if ( disposing )
                {
                    // The dictionary is disposed and cleared here, so later ListControl calls see
                    // null and skip.
                    var directory = this.variableDisposed;
                    if ( directory != null )
                    {
                        directory.Dispose();
                        this.variableDisposed = null;
                    }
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
    /// Gain offset driven by the current boolean values. Because it keeps the default gate, every
    /// value update applies a new sum immediately.
    /// </summary>
    internal sealed class CommandAttribute : QueueEditor
    {
        public CommandAttribute(EmulatorQueue queryID) : base(queryID) {}

        public override string Name
        {
            get
            {
                return IconDesigner.GainOffset.ToString();
            }
        }

        private readonly List<OptionsSite<bool>> subscribedControls = new List<OptionsSite<bool>>();

        protected override void IncreaseTeltanex(OptionsSite<bool> queryID)
        {
            // ValueUpdated, not a confirmation event, triggers recalculation, so unconfirmed
            // changes count too.
            queryID.ValueUpdated += this.ShowReference;
            lock (this.subscribedControls)
            {
                this.subscribedControls.Add(queryID);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this.subscribedControls)
                {
                    foreach (var control in this.subscribedControls)
                        control.ValueUpdated -= this.ShowReference;
                    this.subscribedControls.Clear();
                }
            }
            base.Dispose(disposing);
        }

        protected override bool BuildTreeNode(OptionsSite<bool> queryID)
        {
            return queryID.FormattedValue;
        }

        private void ShowReference(object queryID, EventArgs activeFont)
        {
            this.ReduceNode();
        }
    }

    /// <summary>
    /// Gain parameter mapped to a 14-bit register. The upper dB limit is the operating level plus
    /// 55, and registers 29 to 16383 span about 55 dB, since 20·log10(16383/29) ≈ 55.04.
    /// </summary>
    public sealed class MethodStack : MethodType
    {
        /// <summary>
        /// Smallest register value allowed, matching the highest gain. pathEnabled, the largest,
        /// matches a gain equal to the operating level.
        /// </summary>
        private const UInt16 userDataMap = 29;
        private const UInt16 pathEnabled = 16383;
        public const double fontList = 0;
        public const double propStoreCache = 55;  // dB offset between Gain and Achieved Gain
        public const double logAvailable = propStoreCache;

        internal MethodStack(DriveScope queryID)
            : base(queryID)
        {
            // The limits must be in place before DetachQueue reads the lower limit. The host is
            // already set by the base constructor, so RemoveContext can read the operating level.
            CloseSymbol = BuildPath();

            this.DetachQueue(CloseSymbol.LowerLimit());
        }

        private ActivatorLayout BuildPath()
        {
            var netGainControl = new ActivatorLayout
            {
                LowerLimit = ClearDirectory,
                UpperLimit = CloseStub
            };

            return netGainControl;
        }

        /// <summary>
        /// On true, the parameter is activated and its value re-applied with RequestsBlocked held
        /// true for the refresh. A failed refresh is only traced. On false, the parameter is
        /// deactivated and enablement follows ChangeStub.
        /// </summary>
        internal void BuildDeployment(bool queryID)
        {
            if ( queryID )
            {
                IsActive = true;
                IsEnabled = true;
                // Reformat so the latest gain value is applied to the views//
                RequestsBlocked = true;
                if ( false == DeleteMethod() )
                {
                    cancelCount.TraceEvent(TraceEventType.Verbose, 0,
                        "{0} failed to refresh gain after mode changed",
                        this);
                }
                RequestsBlocked = false;
            }
            else
            {
                IsActive = false;
                IsEnabled = ChangeStub;
            }
        }

        #region Overridden Full-Range Conversion Methods

        /// <summary>
        /// Example: operating level 4 dBu and request 10 dB give distance 6 and ratio ≈ 1.995, so
        /// 16383 / 1.995 ≈ 8211.2, which floors to 8211. Higher gain yields a smaller register, and
        /// a request at the operating level yields 16383.
        /// </summary>
        public override bool RegisterMethod(double queryID, out ushort activeFont)
        {
            double OperatingLevel = RemoveContext();
            double distanceValue = queryID - OperatingLevel - 0;

            double inputValue = Math.Pow(10.0, distanceValue / 20);
            double derivedValue = pathEnabled / inputValue;

            // The result is floored, then clamped into [userDataMap, pathEnabled] so the register
            // never goes below 29 or above 16383. A large negative distance can make the quotient
            // exceed the UInt16 range, so it is capped at pathEnabled before conversion.
            ushort convertedValue = Convert.ToUInt16(Math.Floor(Math.Min(derivedValue, pathEnabled)));
            activeFont = NodeCollectionAspectToken.DeployCommand(convertedValue,
                userDataMap, pathEnabled);

            if ( cancelCount.Switch.ShouldTrace( TraceEventType.Verbose ))
            {
                this.cancelCount.TraceEvent( TraceEventType.Verbose, 0,
                    "{0} ConvertToHardwareValue({1}dB): returning {2} (OpLvl: {3}dBu)",
                    this, queryID.ToString( "F2" ), activeFont, OperatingLevel.ToString( "F2" ) );
            }
            return true;
        }

        /// <summary>
        /// Reverses RegisterMethod. Example: register 8211 gives ratio 16383 / 8211 ≈ 1.995 and
        /// 20·log10 ≈ 6.00 dB, and with operating level 4 the result is 10 dB. Because the register
        /// is bounded first, the quotient stays finite.
        /// </summary>
        public override bool PublishFunction(ushort queryID, out double activeFont)
        {
            ushort boundValue = NodeCollectionAspectToken.DeployCommand(queryID, userDataMap, pathEnabled);
            double convertedValue = pathEnabled / Convert.ToDouble(boundValue);

            double convertedTransmission = 20 * Math.Log(convertedValue, 10);
            double OperatingLevel = RemoveContext();
            activeFont = convertedTransmission + OperatingLevel + 0;

            if ( cancelCount.Switch.ShouldTrace( TraceEventType.Verbose ))
            {
                this.cancelCount.TraceEvent( TraceEventType.Verbose, 0,
                    "{0} ConvertFromHardwareValue({1}): returning {2}dB (OpLvl: {3}dBu, gain: {4}dB)",
                    this, queryID,
                    activeFont.ToString("F2"),
                    OperatingLevel.ToString("F2"),
                    convertedTransmission.ToString("F2"));
            }
            return true;
        }

        #endregion

        public override string Name
        {
            get
            {
                return IconDesigner.Gain.ToString();
            }
        }

        /// <summary>
        /// Lower dB limit tracks the operating level, so it moves whenever the host's operating
        /// level changes.
        /// </summary>
        private double ClearDirectory()
        {
            return RemoveContext() + 0;
        }

        /// <summary>
        /// Upper limit is 55 dB above the operating level, matching the gain at register 29.
        /// </summary>
        private double CloseStub()
        {
            return RemoveContext() + 0 + propStoreCache;
        }
    }
}
