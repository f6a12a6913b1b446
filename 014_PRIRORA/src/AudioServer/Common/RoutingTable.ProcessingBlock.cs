using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using AudioUtils = PRIRORA.AudioServer.Common.AudioUtils;

namespace AudioServer.Common
{
    #region Helper Classes

    #region Direct Class Implementations

    #region Bus Feed Point Assigner

    /// <summary>
    /// Assigner for selecting the bus feed point of a function.
    /// </summary>
    internal class AssistantFactory : GenericAssignerFunction
    {
        /// <summary>
        /// The feed point function seen as MemorySettings; it supplies the valid feed points used
        /// to accept input and fill prepare data.
        /// </summary>
        private readonly MemorySettings LocationBounds;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssistantFactory"/> class.
        /// </summary>
        /// <param name="name">The name (typically the object's name is a good option).</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="lockout">The lockout.</param>
        /// <param name="permittedLockouts">The permitted lockouts.</param>
        /// <param name="legends">The legends.</param>
        /// <param name="feedPointFunction">The function whose feed point is being changed.</param>
        public AssistantFactory(string name, AssignerRegularity regularity, int lockout, int permittedLockouts, string[] legends, GenericFunction feedPointFunction)
            : base(name, regularity, lockout, permittedLockouts, DisplayAs.PreviewRoute, legends, feedPointFunction)
        {
            // The cast below yields null for a function that is not MemorySettings, and the next
            // line would then throw on ValidFeedPoints.
            PriroraAssert.Assert(feedPointFunction != null);
            LocationBounds = feedPointFunction as MemorySettings;
            // With one or no valid feed points there is nothing to choose between, so values are
            // accepted but not sent to hardware.
            SetInputValidity(LocationBounds.ValidFeedPoints.Count > 1 ? InputValidity.ValueFitsAndCanSendToHardware : InputValidity.ValueFitsButCannotSendToHardware);
        }

        /// <inheritdoc/>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            ignoreAction = false;
            EnumValueEventArgs<BusFeedPoint> inputFeedPointVal;
            // Two input shapes are accepted: a bus feed value is rewrapped as an enum value so the
            // rest of the method handles one type.
            if (linkedRawInputVal is BusFeedValueEventArgs inputFeed)
            {
                inputFeedPointVal = new EnumValueEventArgs<BusFeedPoint>(inputFeed.BusFeedValue);
            }
            else if (linkedRawInputVal is EnumValueEventArgs<BusFeedPoint> enumVal)
            {
                inputFeedPointVal = enumVal;
            }
            else
            {
                // Any other type is dropped; inputFeedPointVal stays null, and the check below is
                // skipped because ignoreAction is already set.
                ignoreAction = true;
                inputFeedPointVal = null;
                BusFeedPointFunction.Trace.TraceEvent(TraceEventType.Error, 0, "linkedRawInputVal is unsupported type {0}", linkedRawInputVal.GetType());
                PriroraAssert.Assert(false, "BusFeedPointGenericAssignerFunction received unsupported linkedRawInputVal");
            }

            // A feed point outside the valid list is rejected and traced, but the value is still
            // returned with ignoreAction set.
            if (!ignoreAction && !LocationBounds.ValidFeedPoints.Contains(inputFeedPointVal.EnumValue))
            {
                ignoreAction = true;
                BusFeedPointFunction.Trace.TraceEvent(TraceEventType.Error, 0, "Bus Feed Assigner Function given unsupported point {0}", inputFeedPointVal.EnumValue);
            }
            // May return null when the input type was unsupported; callers must honour
            // ignoreAction.
            return inputFeedPointVal;
        }

        /// <inheritdoc/>
        public override ValueEventArgs ConvertToOutput(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal)
        {
            // The display value is expected to be the enum form produced by AssignerAction; any
            // other type gives null here.
            EnumValueEventArgs<BusFeedPoint> inputFeedPointVal = currentDisplayVal as EnumValueEventArgs<BusFeedPoint>;

            PriroraAssert.Assert(inputFeedPointVal != null);

            ValueEventArgs combinedValueEventArgs;
         
                // Panner functions also send their default feed point and position relative to the
                // fader, so hardware can work out the effective feed.
                if (LocationBounds is IconType panner)
                {
                    // With no default feed point function the default is taken as Disabled.
                    BusFeedPoint defaultFeedPoint = panner.DefaultFeedPointFunction == null ? BusFeedPoint.Disabled : panner.DefaultFeedPointFunction.CurrentEnumValue.EnumValue;
                    BusFeedRelativeToFader feedRelativeToFader = panner.GetFeedRelativeToFader();
                    combinedValueEventArgs = new BusEffectiveFeedValueEventArgs(inputFeedPointVal.EnumValue, defaultFeedPoint, feedRelativeToFader);
                }
                else
                {
                    // Other functions send just the selected feed point.
                    combinedValueEventArgs = new BusFeedValueEventArgs(inputFeedPointVal.EnumValue);
                }
            
            return combinedValueEventArgs;
        }

        /// <inheritdoc/>
        protected override void CollatePrepareData()
        {
            // Prepare data is created once and reused on later calls; only the available feed
            // points are refreshed.
            if (PrepareData == null)
            {
                PrepareData = new BusFeedPrepareEventArgs();
            }

            BusFeedPrepareEventArgs busFeedPrepareData = PrepareData as BusFeedPrepareEventArgs;

            PriroraAssert.Assert(busFeedPrepareData != null);
            // The list is shared, not copied, so later changes to the valid feed points are seen
            // through the prepare data.
            busFeedPrepareData.AvailableFeedPoints = LocationBounds.ValidFeedPoints;

            // The base call runs after the feed points are set, so it sees the current list.
            base.CollatePrepareData();
        }
    }

    #endregion

    #region Path Format Boolean

    /// <summary>
    /// Boolean function that reapplies the latest path format when its value is sent to hardware.
    /// </summary>
    internal class PackageAttribute : BoolGenericFunction
    {
        private readonly IAppliesPathFormat InitialData;

        /// <summary>
        /// Initializes a new instance of the <see cref="PackageAttribute"/> class.
        /// </summary>
        /// <param name="name">The name (typically the object's name is a good option).</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="lockout">The lockout.</param>
        /// <param name="permittedLockouts">The permitted lockouts.</param>
        /// <param name="defaultValue">The default boolean value.</param>
        /// <param name="formatApplier">The object that applies the changing format.</param>
        public PackageAttribute(string name, AssignerRegularity regularity, int lockout, int permittedLockouts, BoolValueEventArgs defaultValue, IAppliesPathFormat formatApplier)
            : base(defaultValue)
        {
            InitialData = formatApplier;

            // The value is kept in memento file storage under the dialnorm profile definition
            // category and is never grouped.
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, lockout, permittedLockouts, StandardLegends.StereoLegends, this), new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.DialnormProfileDefinition), new NoGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            // The change type tells the applier whether the value arrived while storage was
            // loading or afterwards.
            InitialData.ApplyLatestFormat(GenericStorage.Loading ? AudioUtils.FormatChangeType.SetDuringCoreLoadProcessing : AudioUtils.FormatChangeType.SetAfterCoreLoad);
        }
    }

    #endregion

    #region Remaining Process Functions

    /// <summary>
    /// Processing block reset function that leaves the given functions out of the reset.
    /// </summary>
    internal class MethodEditor : ProcessingBlockResetGenericFunction
    {
        private readonly IEnumerable<GenericFunction> MatchBinding;

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodEditor"/> class.
        /// </summary>
        /// <param name="name">The name (typically the object's name is a good option).</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="lockout">The lockout.</param>
        /// <param name="permittedLockouts">The permitted lockouts.</param>
        /// <param name="processingBlock">The processing block to reset.</param>
        /// <param name="functionsNotToReset">The functions to leave out of the reset.</param>
        /// <param name="legends">The legends passed to the base reset function.</param>
        public MethodEditor(string name, AssignerRegularity regularity, int lockout, int permittedLockouts, ProcessingBlock processingBlock, IEnumerable<GenericFunction> functionsNotToReset, string[] legends = null)
        : base(name, regularity, lockout, permittedLockouts, processingBlock, legends)
        {
            MatchBinding = functionsNotToReset;
        }

        /// <inheritdoc/>
        protected override IEnumerable<GenericFunction> GetFunctionsToReset()
        {
            // Functions in the exclusion list keep their values when the block is reset; a null
            // list would make Except throw.
            return base.GetFunctionsToReset().Except(MatchBinding);
        }
    }

    /// <summary>
    /// Mock Assigner Function to fulfil external screen expectations of a Real Settable Function.
    /// </summary>
    internal class XmlFileService : GenericAssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="XmlFileService"/> class.
        /// </summary>
        /// <param name="name">The object name.</param>
        public XmlFileService(string name)
            : base(name, AssignerRegularity.EmulatorOnly, 0, 0, DisplayAs.Fader, new[] { string.Empty }, null)
        { }

        /// <inheritdoc/>
        protected override void Input(ValueEventArgs rawVal)
        {
        }

        /// <inheritdoc/>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            // Every input is ignored and no value is produced; the function exists only so screens
            // find a settable function.
            ignoreAction = true;
            return null;
        }

        /// <inheritdoc/>
        protected override void UpdateDisplay(ValueEventArgs currentDisplayVal, ValueEventArgs currentUngroupedVal, ValueEventArgs currentVal)
        {
        }
    }

    #endregion

    #region Pass-through Slave Grouping

    /// <summary>
    /// Master/slave grouping that passes values through unchanged and raises events when its masters change.
    /// </summary>
    internal class WindowService : MasterSlaveGenericGrouping
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="WindowService" /> class.
        /// </summary>
        /// <param name="master">The master GenericFunction for this grouping.</param>
        public WindowService(GenericFunction master)
            : base(master, true, false)
        {
        }

        /// <summary>
        /// Raised on the changed master's own grouping once no more master changes are to follow.
        /// </summary>
        public event EventHandler MasterChangesCompleted;

        /// <summary>
        /// Raised whenever a master is added or removed.
        /// </summary>
        public event EventHandler MasterChangeNotified;

        /// <summary>
        /// Notifies listeners that a master has been added or removed.
        /// </summary>
        /// <param name="master">The master that was added or removed.</param>
        /// <param name="moreMasterChangesToFollow">True if further master changes are imminent.</param>
        private void NotifyMasterChange(GenericFunction master, bool moreMasterChangesToFollow)
        {
            // Raised for every master change, on this grouping.
            this.MasterChangeNotified?.Invoke(this, EventArgs.Empty);
            // The completion event is raised on the changed master's grouping, not this one, and
            // only for the last change of a batch.
            if (!moreMasterChangesToFollow)
            {
                (master.GenericGrouping as WindowService)?.MasterChangesCompleted?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc/>
        protected override void MasterAdded(GenericFunction newMaster, bool moreMasterChangesToFollow = false)
        {
            NotifyMasterChange(newMaster, moreMasterChangesToFollow);
        }

        /// <inheritdoc/>
        protected override void MasterRemoved(GenericFunction masterRemoved, bool moreMasterChangesToFollow = false)
        {
            NotifyMasterChange(masterRemoved, moreMasterChangesToFollow);
        }

        /// <inheritdoc/>
        protected override ValueEventArgs GetUngroupedValue(ValueEventArgs masterDisplayVal, ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs desiredDisplayVal, bool respectLockout)
        {
            // Pass-through: the desired value is stored unchanged whatever the masters hold.
            return desiredDisplayVal;
        }

        /// <inheritdoc/>
        protected override ValueEventArgs GetDisplayValue(ValueEventArgs masterDisplayVal, ValueEventArgs masterDisplayValWhenGrouped, ValueEventArgs preGroupingVal)
        {
            // Pass-through: the displayed value is the pre-grouping value, unaffected by masters.
            return preGroupingVal;
        }
    }

    #endregion Pass-through Slave Grouping

    #region Panner Assigner

    /// <summary>
    /// Emulator stack for a pan parameter with a range of -1 to 1.
    /// </summary>
    internal class DockingPaneScope : EmulatorStack
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DockingPaneScope"/> class.
        /// </summary>
        /// <param name="name">The name (typically the object's name is a good option).</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="lockout">The lockout.</param>
        /// <param name="permittedLockouts">The permitted lockouts.</param>
        /// <param name="panSection">The parent pan section.</param>
        /// <param name="panParameter">The pan parameter being changed.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="legends">The legends.</param>
        public DockingPaneScope(string name, AssignerRegularity regularity, int lockout, int permittedLockouts, PanSection panSection, AudioUtils.PanParameter panParameter, RealValueEventArgs defaultValue, string[] legends)
            : base(panSection, panParameter, defaultValue, -1.0, 1.0, double.NaN, double.NaN)
        {
            // Shown as a pan knob over the -1 to 1 range set in the base call.
            var assigner = new KnobGenericAssignerFunction(name, regularity, lockout, permittedLockouts, DisplayAs.Pan, legends, this);

            GenericStorage storage;
            // Outside the control room core family the value lives in snapshots as an offset real;
            // inside it, in the session settings memento file.
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            { 
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.SessionSettings);
            }

            // Linked master/slave grouping ties this value to its master.
            SetFunctions(assigner, storage, new LinkToMasterSlaveGenericGrouping(this));
        }
    }

    #endregion Panner Assigner

    internal class DatabaseList : IconContext
    {
        /// <summary>
        /// Bottom-top pan over 0 to 1, starting at 0, linked to the height parameter.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);

        /// <param name="name">The name (typically the object's name is a good option).</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="lockout">The lockout.</param>
        /// <param name="permittedLockouts">The permitted lockouts.</param>
        /// <param name="panSection">The parent pan section.</param>
        public DatabaseList(string name, AssignerRegularity regularity, int lockout, int permittedLockouts, PanSection panSection)
                  : base(name, regularity, lockout, permittedLockouts, StandardLegends.PanBottomTopLegends, panSection, defaultValue, 0.0D, 1.0D, DisplayAs.BottomTop, AudioUtils.PanParameter.BottomTop, AudioUtils.PanParameter.Height)
        { }
    }

    internal class PageAttribute : IconCollection
    {
        /// <summary>
        /// Both defaults are 100, so the alternative flag changes only what the base control does
        /// with it.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100.0);
        private static readonly RealValueEventArgs alternativeDefaultValue = new RealValueEventArgs(100.0);

        /// <param name="name">The name (typically the object's name is a good option).</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="lockout">The lockout.</param>
        /// <param name="permittedLockouts">The permitted lockouts.</param>
        /// <param name="panSection">The parent pan section.</param>
        /// <param name="alternative">Selects the alternative default value and is passed on to the base control.</param>
        public PageAttribute(string name, AssignerRegularity regularity, int lockout, int permittedLockouts, PanSection panSection, bool alternative = false)
                  : base(name, regularity, lockout, permittedLockouts, StandardLegends.PanDepthLegends, panSection, alternative ? alternativeDefaultValue : defaultValue,
                         0.0D, 100.0D, DisplayAs.Depth, AudioUtils.PanParameter.Depth, AudioUtils.PanParameter.FrontRear, new DomainDesigner(AudioUtils.XyPanner.LimitDepth), alternative)
        {
        }
    }

    internal class BitmapToken : EmulatorStack
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);
        /// <summary>
        /// Front-rear divergence and other divergence both start at 0 over a 0 to 100 range.
        /// </summary>
        private static readonly RealValueEventArgs frontRearDefaultValue = new RealValueEventArgs(0.0);

        /// <summary>
        /// Initializes a new instance of the <see cref="BitmapToken"/> class.
        /// </summary>
        /// <param name="name">The name (typically the object's name is a good option).</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="lockout">The lockout.</param>
        /// <param name="permittedLockouts">The permitted lockouts.</param>
        /// <param name="panSection">The parent pan section.</param>
        /// <param name="panParameter">The divergence parameter.</param>
        public BitmapToken(string name, AssignerRegularity regularity, int lockout, int permittedLockouts, PanSection panSection, AudioUtils.PanParameter panParameter)
            : base(panSection, panParameter, (panParameter == AudioUtils.PanParameter.FrontRearDivergence) ? frontRearDefaultValue : defaultValue, 0.0, 100.0, double.NaN, double.NaN)
        {
            // Front-rear divergence gets its own legends; every other divergence parameter shares
            // the standard ones.
            var assigner = new KnobGenericAssignerFunction(name, regularity, lockout, permittedLockouts, DisplayAs.Divergence, panParameter == AudioUtils.PanParameter.FrontRearDivergence ? StandardLegends.PanFrontRearDivergenceLegends : StandardLegends.PanDivergenceLegends, this);

            GenericStorage storage;
            // Same storage split as the other pan controls: offset snapshot storage outside the
            // control room core family, session memento file inside it.
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            { 
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.SessionSettings);
            }

            SetFunctions(assigner, storage, new LinkToMasterSlaveGenericGrouping(this));
        }
    }

    internal class DiskProvider : ActivityEventArgs
    {
        /// <param name="name">The name (typically the object's name is a good option).</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="lockout">The lockout.</param>
        /// <param name="permittedLockouts">The permitted lockouts.</param>
        /// <param name="panSection">The parent pan section.</param>
        public DiskProvider(string name, AssignerRegularity regularity, int lockout, int permittedLockouts, PanSection panSection)
            : base(panSection, AudioUtils.PanParameter.FeedLfeOnly, defaultValue)
        {
            // LFE-only feed is an on/off switch, off by default.
            var assigner = new SwitchGenericAssignerFunction(name, regularity, lockout, permittedLockouts, StandardLegends.PanFeedLfeOnlyLegends, this);

            GenericStorage storage;
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                // Stored as a plain snapshot value, not an offset, since it is a boolean.
                storage = new SnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            { 
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.SessionSettings);
            }

            // Boolean relative grouping lets masters change this switch relative to its own state.
            SetFunctions(assigner, storage, new BoolRelativeMasterSlaveGenericGrouping(this));
        }
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.GetBoolValueEventArgs(false);
    }

    internal class CommandEditor : IconContext
    {
        /// <param name="name">The name (typically the object's name is a good option).</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="lockout">The lockout.</param>
        /// <param name="permittedLockouts">The permitted lockouts.</param>
        /// <param name="panSection">The parent pan section.</param>
        public CommandEditor(string name, AssignerRegularity regularity, int lockout, int permittedLockouts, PanSection panSection)
                  : base(name, regularity, lockout, permittedLockouts, StandardLegends.PanFrontRearLegends, panSection, defaultValue, 0.0D, 1.0D, DisplayAs.FrontRear, AudioUtils.PanParameter.FrontRear, AudioUtils.PanParameter.Depth, true)
        {
        }
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);
    }

    internal class RegistryCollection : IconCollection
    {
        /// <summary>
        /// Both height defaults are 100; the alternative flag only matters to the base control.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(100.0);
        private static readonly RealValueEventArgs alternativeDefaultValue = new RealValueEventArgs(100.0);

        /// <param name="name">The name (typically the object's name is a good option).</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="lockout">The lockout.</param>
        /// <param name="permittedLockouts">The permitted lockouts.</param>
        /// <param name="panSection">The parent pan section.</param>
        /// <param name="alternative">Selects the alternative default value and is passed on to the base control.</param>
        public RegistryCollection(string name, AssignerRegularity regularity, int lockout, int permittedLockouts, PanSection panSection, bool alternative = false)
                  : base(name, regularity, lockout, permittedLockouts, StandardLegends.PanHeightLegends, panSection, alternative ? alternativeDefaultValue : defaultValue,
                         0.0D, 100.0D, DisplayAs.Height, AudioUtils.PanParameter.Height, AudioUtils.PanParameter.BottomTop, new DomainDesigner(AudioUtils.XyPanner.LimitHeight), alternative)
        {
        }
    }

    internal class QueueTable : IconContext
    {
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);

        /// <param name="name">The name (typically the object's name is a good option).</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="lockout">The lockout.</param>
        /// <param name="permittedLockouts">The permitted lockouts.</param>
        /// <param name="panSection">The parent pan section.</param>
        public QueueTable(string name, AssignerRegularity regularity, int lockout, int permittedLockouts, PanSection panSection)
          : base(name, regularity, lockout, permittedLockouts, StandardLegends.PanLeftRightLegends, panSection, defaultValue, -1.0D, 1.0D, DisplayAs.LeftRight, AudioUtils.PanParameter.LeftRight, AudioUtils.PanParameter.Width)
        { }
    }

    #region Left-Right Emulator Stack

    /// <summary>
    /// Emulator stack for a pan parameter shown as left-right, with a range of -1 to 1.
    /// </summary>
    internal class TreeNodeEventArgs : EmulatorStack
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TreeNodeEventArgs"/> class.
        /// </summary>
        /// <param name="name">The name (typically the object's name is a good option).</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="lockout">The lockout.</param>
        /// <param name="permittedLockouts">The permitted lockouts.</param>
        /// <param name="panSection">The parent pan section.</param>
        /// <param name="panParameter">The pan parameter being changed.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <param name="legends">The legends.</param>
        public TreeNodeEventArgs(string name, AssignerRegularity regularity, int lockout, int permittedLockouts, PanSection panSection, AudioUtils.PanParameter panParameter, RealValueEventArgs defaultValue, string[] legends)
            : base(panSection, panParameter, defaultValue, -1.0, 1.0, double.NaN, double.NaN)
        {
            var assigner = new KnobGenericAssignerFunction(name, regularity, lockout, permittedLockouts, DisplayAs.LeftRight, legends, this);

            GenericStorage storage;
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            {
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.SessionSettings);
            }

            SetFunctions(assigner, storage, new LinkToMasterSlaveGenericGrouping(this));
        }
    }

    #endregion

    #region LFE Gain Emulator Stack plus grouping

    /// <summary>
    /// Emulator stack for the LFE gain of a pan section.
    /// </summary>
    /// <seealso cref="EmulatorStack"/>
    internal class MemoryList : EmulatorStack, IHasReplaceableGenericGrouping
    {
        /// <summary>
        /// Default of -10000 is the bottom of the range, so LFE gain starts fully down.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(-10000);

        /// <summary>
        /// Initializes a new instance of the <see cref="MemoryList" /> class.
        /// </summary>
        /// <param name="name">The name (typically the object's name is a good option).</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="lockout">The lockout.</param>
        /// <param name="permittedLockouts">The permitted lockouts.</param>
        /// <param name="panSection">The parent pan section.</param>
        public MemoryList(string name, AssignerRegularity regularity, int lockout, int permittedLockouts, PanSection panSection)
            : base(panSection, AudioUtils.PanParameter.LfeGain, defaultValue, -10000, 10, -85,  double.NaN)
        {
            var assigner = new KnobGenericAssignerFunction(name, regularity, lockout, permittedLockouts, DisplayAs.Decibels, StandardLegends.PanLfeLegends, this);

            GenericStorage storage;
            if (!Options.Options.IsControlRoomCoreFamily)
            {
                storage = new OffsetRealSnapshotStorageGenericStorage(this, panSection.AutoSection);
            }
            else
            { 
                storage = new MementoFileStorageGenericStorage(this, regularity, FileStorageCategory.SessionSettings);
            }

            // Grouping comes from BuildGenericGrouping so the same grouping can be swapped in
            // later.
            SetFunctions(assigner, storage, BuildGenericGrouping());
        }

        /// <inheritdoc/>
        public GenericGrouping BuildGenericGrouping(GenericGroupingPurpose groupingPurpose = GenericGroupingPurpose.Generic)
        {
            // Every purpose except format lockable gets an offset relative grouping, so masters
            // move this gain by an offset.
            if (groupingPurpose != GenericGroupingPurpose.FormatLockable)
            {
                return new OffsetRelativeMasterSlaveGenericGrouping(this);
            }

            return FormatLockableGroupingBuilder.BuildFormatLockedGrouping(this);
        }
    }

    #endregion

    #region Context Service

    /// <summary>
    /// Knob assigner that limits its values using the pan control it acts for.
    /// </summary>
    internal class ContextService : KnobGenericAssignerFunction
    {
        /// <summary>
        /// Tracing source for this class.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("PanLimitableAssignerFunction", SourceLevels.Warning);

        /// <summary>
        /// The pan control that this is acting on behalf of.
        /// </summary>
        private readonly IconCollection pannerFunction;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContextService"/> class.
        /// </summary>
        /// <param name="name">The name (typically the object's name is a good option).</param>
        /// <param name="regularity">The assigner regularity.</param>
        /// <param name="lockout">The lockout.</param>
        /// <param name="permittedLockouts">The permitted lockouts.</param>
        /// <param name="displayAs">How the value is displayed.</param>
        /// <param name="legends">The legends.</param>
        /// <param name="pannerFunction">The pan control whose limits are applied.</param>
        public ContextService(string name, AssignerRegularity regularity, int lockout, int permittedLockouts, DisplayAs displayAs, string[] legends, IconCollection pannerFunction)
            : base(name, regularity, lockout, permittedLockouts, displayAs, legends, pannerFunction)
        {
            this.pannerFunction = pannerFunction;
        }

        /// <inheritdoc/>
        public override ValueEventArgs AssignerAction(ValueEventArgs currentDisplayValue, ValueEventArgs currentUngroupedValue, ValueEventArgs linkedRawInputVal, out bool ignoreAction)
        {
            // The base result is limited afterwards, so ignoreAction and any base handling stay as
            // the base set them.
            ValueEventArgs origValue = base.AssignerAction(currentDisplayValue, currentUngroupedValue, linkedRawInputVal, out ignoreAction);

            // Limits come from the pan control, so a value the knob would allow can still be
            // clamped by that control's current limits.
            ValueEventArgs limitedValue = pannerFunction.LimitOutputValue(origValue);
            trace.TraceEvent(TraceEventType.Information, 0, "AssignerAction: Limitable Function limited {0} to {1}.", origValue, limitedValue);
            return limitedValue;
        }
    }

    #endregion
    #endregion

    #endregion
}
