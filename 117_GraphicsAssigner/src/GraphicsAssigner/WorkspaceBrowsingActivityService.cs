using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /******************************************************************/
    /// <summary>
    /// Tells a Lead to paint the Knob in the colour of the Select Light
    /// which is lit
    /// </summary>
    internal class LineHelperActivityService : PRIRORA.AssignerLib.AssignerFunction
    {
        /// <summary>
        /// Every instance shows the same single legend on its switch.
        /// </summary>
        private static readonly string[] namesHandle = { "Sel" };

        /// <summary>
        /// One trace source is shared by all instances, so every switch logs under the same name.
        /// </summary>
        private static readonly SeverityTraceSource containerInstance =
            new SeverityTraceSource("BusSelectSwitchFunction");

        private readonly BusSelectFunction colorEnabledAndlogCount;

        public LineHelperActivityService(string categoryHeader, AssignerRegularity containerInstance,
            int logCount, int versionAvailable, BusSelectFunction managerList)
            : base(categoryHeader, containerInstance, logCount, versionAvailable,
                DisplayAs.Led, LedValueEventArgs.Off, InputValidity.DenyOnly,
                OutputValidity.AllowOnly,
                DisplayUnits.NotApplicable, LedColourType.BinaryIndicator, true)
        {
            AddLegends(namesHandle);
            colorEnabledAndlogCount = managerList;
        }

        /// <summary>
        /// Only Press and DoublePress are passed on; releases and other switch events are ignored.
        /// Values that are not switch values are logged as errors and dropped.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            SwitchValueEventArgs b = e as SwitchValueEventArgs;
            if (b == null)
            {
                // The switch does not know which bus it controls, so a press can only pass on this
                // function's own regularity and regular to the select function.
                containerInstance.TraceEvent(System.Diagnostics.TraceEventType.Error, 0,
                    "Input() received unsupported value {0}.", e);
            }
            else if ((b.SwitchValue == SwitchEventType.Press) ||
                     (b.SwitchValue == SwitchEventType.DoublePress))
            {
                /* Network Designer does not tell us the CrosspointManager index that a Select Switch
                 * is controlling when assigned in Network Designer.
                 * Since we are not able to tell what we this Select Switch
                 * assigned in Network Designer, the best we can do is communicate if it is pressed */
                colorEnabledAndlogCount.SetValue(new RegularityRegularValueEventArgs(Regularity, Regular), false);
            }
        }

        /**************************************************************************/
        /// <summary>
        /// This function is called by a BusSelectFunction via a BusFunction,
        /// to tell a Lead what it should be showing.
        /// The Lead is lit when the current bus selection matches this
        /// function's regularity and regular, and turned off otherwise.
        /// </summary>
        public void FindClientAndClonePane()
        {
            // CurrentSelection is read once, so both comparisons use the same selection even if it
            // changes meanwhile.
            RegularityRegularValueEventArgs
                selectedLetterNumber = colorEnabledAndlogCount.CurrentSelection;
            // The Lead is lit only when both regularity and regular match. A match on one alone
            // turns it off.
            LedValueEventArgs newValue = (selectedLetterNumber.Regularity == Regularity) &&
                                         (selectedLetterNumber.Regular
                                          == Regular)
                ? LedValueEventArgs.On
                : LedValueEventArgs.Off;
            // An Off is sent as well as an On, so a switch that lost the selection is cleared on
            // every call.
            SendToDisplays(newValue);
        }
    }

    /******************************************************************/
    /// <summary>
    /// FUNCTION Created by Manager.A Derived class of AssignerFunction..
    /// The purpose of this FUNCTION is to allow registration of external strips whose displays need to be blanked.
    /// This is done when a new bay is mapped to a FD or the FD is closed.
    /// Using registration pattern FUNCTIONs register to be notified about online bay status change.
    /// </summary>
    internal class StoreProviderActivityService : PRIRORA.AssignerLib.AssignerFunction
    {
        /// <summary>
        /// A set, so registering the same group twice has no further effect. Every access is made
        /// under a lock on the set itself.
        /// </summary>
        private HashSet<EffectFunctionGroup> currentNamesAndlogCount =
            new HashSet<EffectFunctionGroup>();

        public StoreProviderActivityService(string categoryHeader,
            AssignerRegularity containerInstance, int logCount, int versionAvailable)
            : base(categoryHeader, containerInstance, logCount, versionAvailable,
                DisplayAs.WholeIntegerInput,
                new IntValueEventArgs(-1), InputValidity.DenyOnly, OutputValidity.AllowOnly,
                DisplayUnits.NotApplicable, LedColourType.BinaryIndicator, true)
        {
        }

        /// <summary>
        /// Groups are only ever added, never removed, so each registered group gets every later
        /// value.
        /// </summary>
        internal void CopyNetworkAndClonePane(EffectFunctionGroup categoryHeader)
        {
            lock (currentNamesAndlogCount)
            {
                currentNamesAndlogCount.Add(categoryHeader);
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            IntValueEventArgs b = e as IntValueEventArgs;
            if (b != null)
            {
                List<EffectFunctionGroup> x;
                lock (currentNamesAndlogCount)
                {
                    // A snapshot is taken under the lock. The DisposeProject calls then run
                    // outside it, and a registration made during the loop cannot break the
                    // enumeration. A group added after the snapshot misses this value.
                    x = currentNamesAndlogCount.ToList();
                }

                foreach (EffectFunctionGroup ay in x)
                {
                    // Every registered group receives the same integer, in hash-set order, which
                    // is not guaranteed.
                    ay.DisposeProject(b.IntValue);
                }
            }
        }
    }

    /******************************************************************/
    /// <summary>
    /// FUNCTION Created by Manager.A Derived class of AssignerFunction..
    /// The purpose of this FUNCTION is to forward to pertinent Leads
    /// that a LayerTile has been allocated and the assignment completed.
    /// </summary>
    internal class DockingPaneSiteActivityService : PRIRORA.AssignerLib.AssignerFunction
    {
        private readonly LayerManager timerIDAndlogCount;

        /// <summary>
        /// Fixed name "LayerPush", with Universal regularity and regular and index 0.
        /// </summary>
        public DockingPaneSiteActivityService(LayerManager categoryHeader)
            : base("LayerPush", AssignerRegularity.Universal, 0, 0, DisplayAs.DataInput, null,
                InputValidity.DenyOnly, OutputValidity.AllowOnly,
                DisplayUnits.NotApplicable, LedColourType.BinaryIndicator, true)
        {
            timerIDAndlogCount = categoryHeader;
        }

        protected override void Input(ValueEventArgs e)
        {
            TextValueEventArgs b;
            // Text values are passed to the LayerManager. Any other value type is ignored without
            // a trace.
            if ((b = e as TextValueEventArgs) != null)
            {
                timerIDAndlogCount.FreeServerAndClonePane(b.TxtValue);
            }
        }

        /************************************************************************/
        /// <summary>
        /// This is called from the LayerManager to notify the Lead
        /// that the LayerTile has been assigned.
        /// </summary>
        /// <param name="categoryHeader"> </param>
        /// <param name="containerInstance"> </param>
        public void FreeServerAndClonePane(string categoryHeader, HeterogeneousLayer containerInstance)
        {
            // The number is looked up from the LayerManager on each call rather than cached.
            int b = timerIDAndlogCount.NavigatePathAndClonePane(categoryHeader);
            SendToDisplays(new TileLayerEventArgs(categoryHeader, b, containerInstance.Regulars));
        }
    }

    /******************************************************************/
    /// <summary>
    /// This helper class strips away bus Crosspoint information and replaces it with Graphics
    /// Crosspoint information.
    /// It just allows us to keep a track of the database and not have to worry about changes changing the types all the time.
    /// </summary>
    internal static class DatabaseInvokerActivityService
    {
        public static void BuildMemory(this SoftKeyFunctionMenuItem categoryHeader,
            Dictionary<Tuple<AssignerRegularity, int>, string> containerInstance)
        {
            // Both arguments must be non-null. The map is indexed below and the item is written
            // to.
            PriroraAssert.Assert(categoryHeader != null);
            PriroraAssert.Assert(containerInstance != null);
            // Items that display a number take their label from the path labels, and the map is
            // not consulted.
            if (categoryHeader.IsDisplayNumber)
            {
                categoryHeader.ContextDisplay =
                    PathLabelsMonitor.GetPathLabel(categoryHeader.Regularity, categoryHeader.Regular);
                return;
            }

            // Tuple compares by value, so a newly built key finds an entry stored under an equal
            // pair.
            Tuple<AssignerRegularity, int> b = new Tuple<AssignerRegularity, int>(categoryHeader.Regularity,
                categoryHeader.Regular);
            // A missing key gives an empty label instead of an exception.
            categoryHeader.ContextDisplay = containerInstance.ContainsKey(b)
                ? containerInstance[b]
                : string.Empty;
        }
    }

    /******************************************************************/
    /// <summary>
    /// FUNCTION. A Derived class of AssignerControl
    /// Actions functions of the Crosspoint module, In 'V' mode
    /// </summary>
    internal class StubQueueActivityService : PRIRORA.AssignerLib.AssignerControl
    {
        private readonly AddinAttributeActivityService keywordsHeaderAndlogCount;
        private bool urlCollectionAndlogCount;

        /*************************************************************/
        /// <summary>
        /// Name of FunctionId created from the Key button name.
        /// The presses from the Key buttons are received by the CrosspointManager
        /// via this FUNCTION
        /// </summary>
        public StubQueueActivityService(FunctionId categoryHeader, AddinAttributeActivityService containerInstance)
            : base(categoryHeader.Name + ".SelectMgrCtrl", categoryHeader.Regularity, categoryHeader.Regular,
                categoryHeader.Index)
        {
            keywordsHeaderAndlogCount = containerInstance;
        }

        public bool IsOn
        {
            get { return urlCollectionAndlogCount; }
            private set { urlCollectionAndlogCount = value; }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            // Without an owner, prepare data is not forwarded.
            if (keywordsHeaderAndlogCount != null)
            {
                keywordsHeaderAndlogCount.QuoteOptions(e);
            }
        }

        /**************************************************************/
        /// <summary>
        /// The key indicator has just been assigned graphics.
        /// Change it to show the correct colour
        /// </summary>
        public override void Display(ValueEventArgs e)
        {
            LedValueEventArgs b = e as LedValueEventArgs;
            if (b != null)
            {
                LedStatus x = b.LedStatus;
                // Any status other than Off or FastFlash counts as on, so a FastFlash switch reads
                // as off.
                IsOn = (x != LedStatus.Off) && (x != LedStatus.FastFlash);
                if (keywordsHeaderAndlogCount != null)
                {
                    // When the switch is on and the manager has OnArgs, those are shown instead of
                    // the incoming value.
                    keywordsHeaderAndlogCount.DeployDockingPane(IsOn &&
                                                    keywordsHeaderAndlogCount.Group.Manager
                                                        .OnArgs != null
                        ? keywordsHeaderAndlogCount.Group.Manager.OnArgs
                        : b);
                }
            }
        }
    }

    /*********************************************************************/
    /// <summary>
    /// Created by Manager. FUNCTION. A derived class of AssignerFunction;
    /// this class operators in the AI group context. It defines the role
    /// of an 'Info' button in a helping panel that is currently connected to Actions
    /// (is operators as an 'AI' function).
    /// <para>At any time a Multiple_Assigner_System may connect any one 'Info' button to any Actions control.
    /// To accomplish this, there is an instance of this class for each Actions in each Multiple_Assigner_System.
    /// This class is used to update the legend on the 'Info' button. </para>
    /// </summary>
    internal class IconScopeActivityService : PRIRORA.AssignerLib.AssignerFunction
    {
        private readonly AddinAttributeActivityService keywordsHeaderAndlogCount;
        /// <summary>
        /// Stays null until the manager supplies prepare data. Until then the base data is used.
        /// </summary>
        private PrepareEventArgs nodeAndlogCount;

        public IconScopeActivityService(FunctionId categoryHeader, AddinAttributeActivityService containerInstance)
            : base(categoryHeader, DisplayAs.DataInput, null, InputValidity.DenyOnly,
                OutputValidity.AllowOnly, DisplayUnits.NotApplicable, LedColourType.BinaryIndicator, true)
        {
            keywordsHeaderAndlogCount = containerInstance;
        }

        /*************************************************************/
        /// <summary>
        /// The CrosspointManager uses this to set a string to the display of this button
        /// </summary>
        public void DisposeAssistantAndClonePane(PrepareEventArgs categoryHeader)
        {
            // A clone is kept so later use of the caller's args does not go through this field.
            // PrepareAgain then re-collects prepare data, and the stored args are returned from
            // the override below.
            nodeAndlogCount = categoryHeader.Clone() as PrepareEventArgs;
            base.PrepareAgain();
        }

        protected override void CollatePrepareData()
        {
            if (nodeAndlogCount == null)
            {
                base.CollatePrepareData();
            }
            else
            {
                PrepareData = nodeAndlogCount;
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            // All input is handed to the owner, which forwards only switch values.
            keywordsHeaderAndlogCount.IncreaseWindow(e);
        }
    }

    /******************************************************************/
    /// <summary>
    /// FUNCTION DEFINITION:.
    /// Operates in the specialized SI context in Sink1-40 mode.
    /// The Lead sends a number corresponding to the required
    /// Crosspoint module function regular. I.e. the required panel
    /// to be connected to Actions.
    /// </summary>
    internal class BitmapSerializerActivityService : PRIRORA.AssignerLib.AssignerFunction
    {
        /***************************************************************************/
        /// <summary>
        /// FUNCTION DEFINITION: this constructor is only called in Sink1-40 mode. It is not required or used in 5SW mode.
        /// </summary>
        public BitmapSerializerActivityService(string categoryHeader)
            : base(categoryHeader + ".SelectedIndex", AssignerRegularity.Shelf, 0, 0,
                DisplayAs.WholeIntegerInput, null,
                InputValidity.AllowOnly, OutputValidity.AllowOnly, DisplayUnits.NotApplicable,
                LedColourType.BinaryIndicator, true)
        {
        }

        /// <summary>
        /// This property is write-only. Every assignment is sent to the displays, even when the
        /// value is unchanged.
        /// </summary>
        public int DisconnectBitmapAndClonePane
        {
            set { SendToDisplays(new IntValueEventArgs(value)); }
        }

        /// <summary>
        /// Input is accepted by validity but deliberately ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            // Not expecting Input
        }
    }

    /******************************************************************/
    /// <summary>
    /// As Actions functions are only accessible via an 'Info' button which is connected to them
    /// These are wrapper classes are created for the selection -
    /// so that the functions themselves can be addressed by the CrosspointManager.
    /// This class wraps a Select Info function via a StubQueueActivityService
    /// and the Actions function via a IconScopeActivityService.
    /// </summary>    
    internal class AddinAttributeActivityService : IComparable<AddinAttributeActivityService>
    {
        private readonly int categoryHeader;
        private readonly IconScopeActivityService containerInstance;
        private readonly StubQueueActivityService logCount;
        private NodeSiteActivityService versionAvailable;

        public AddinAttributeActivityService(FunctionId categoryHeader, int containerInstance, NodeSiteActivityService logCount)
        {
            Group = logCount;
            // Each block of 12 regulars starts at index*12+1. For example, index 2 gives 25, so a
            // regular of 30 stores offset 5 and a regular of 25 stores 0.
            int b = AssignerRegularity.Master.ToIndex(containerInstance) * 12 + 1;
            this.categoryHeader = categoryHeader.Regular - b;

            // Both wrappers are built with this instance as owner, so their callbacks come back
            // here.
            this.logCount = new StubQueueActivityService(
                categoryHeader,
                this);
            this.containerInstance = new IconScopeActivityService(categoryHeader, this);
        }

        public NodeSiteActivityService Group
        {
            get { return versionAvailable; }
            private set { versionAvailable = value; }
        }

        public StubQueueActivityService IncreaseAction
        {
            get { return logCount; }
        }

        public bool CloseStub
        {
            get { return logCount.IsOn; }
        }

        public void QuoteOptions(PrepareEventArgs categoryHeader)
        {
            containerInstance.DisposeAssistantAndClonePane(categoryHeader);
        }

        public void DeployDockingPane(ValueEventArgs categoryHeader)
        {
            containerInstance.SendToDisplays(categoryHeader);
            // The offset is sent to the selected-index function only when the manager flag is set
            // and this switch is lit.
            if (Group.Manager.IncreaseWindow && CloseStub)
            {
                Group.Manager.SelectedIndexFunction.DisconnectBitmapAndClonePane = this.categoryHeader;
            }
        }

        public void IncreaseWindow(ValueEventArgs categoryHeader)
        {
            SwitchValueEventArgs b = categoryHeader as SwitchValueEventArgs;
            if (b != null)
            {
                Group.Manager.FreeMenu(this, b);
            }
        }

        public void InsertTeltanex(SwitchValueEventArgs categoryHeader)
        {
            if (logCount != null)
            {
                logCount.Send(
                    categoryHeader);
            }
        }

        public int CompareTo(AddinAttributeActivityService b)
        {
            // Items are ordered by their group's value first and then by offset within the block.
            // Group must be non-null on both sides.
            int e = versionAvailable.QuoteOptions.CompareTo(b.versionAvailable.QuoteOptions);
            if (e == 0)
            {
                return categoryHeader.CompareTo(b.categoryHeader);
            }

            return e;
        }
    }

    /******************************************************************/
    /// <summary>
    /// This class manages a group of 4 Assigner objects of special type.
    /// It represents an SE. It manages its 4-member BusFunctions.
    /// This class is made less complex by removing the ability to support
    /// ControlLocation and FunctionLocation groupings. This would make this
    /// file less readable and would unnecessarily complexify the logic.
    /// </summary>
    internal class EditorQueueActivityService
    {
        #region Fields

        private AddinAttributeActivityService categoryHeader;
        private SelectSwitchManager.SelectSwitchManager.SelectSwitchMode containerInstance;
        private string logCount;
        private AssignerFunctionLocation versionAvailable;
        private int managerList;
        private bool dataInitialized;

        private SelectSwitchManager.SelectSwitchManager.DeAssignSelectSwitchFn
            currentFilter;

        private SelectSwitchManager.SelectSwitchManager.IsInvalidRegularityRegularAssignment
            optionsInstance;

        #endregion // Fields

        /*********************************************************/
        /// <summary>
        ///  This class is used to record the state of each SE object.
        /// </summary>
        public EditorQueueActivityService(string categoryHeader, int containerInstance, bool logCount,
            SelectSwitchManager.SelectSwitchManager.SelectSwitchMode versionAvailable,
            AssignerFunctionLocation managerList,
            SelectSwitchManager.SelectSwitchManager.DeAssignSelectSwitchFn dataInitialized = null,
            SelectSwitchManager.SelectSwitchManager.IsInvalidRegularityRegularAssignment
                currentFilter = null)
        {
            // No switch counts as last pressed until the manager sets one.
            Index = containerInstance;
            LastSwitchPressed = null;
            FunctionName = categoryHeader;
            SelectMode = versionAvailable;
            GetSelectFunction = logCount;
            FunctionLocation = managerList;
            // Both delegates are optional and may stay null.
            DeAssignFunction = dataInitialized;
            IsInvalidRegularityRegular = currentFilter;
        }

        #region Properties

        public AddinAttributeActivityService LastSwitchPressed
        {
            get { return categoryHeader; }
            set { categoryHeader = value; }
        }

        public SelectSwitchManager.SelectSwitchManager.SelectSwitchMode SelectMode
        {
            get { return containerInstance; }
            private set { containerInstance = value; }
        }

        public string FunctionName
        {
            get { return logCount; }
            private set { logCount = value; }
        }

        public AssignerFunctionLocation FunctionLocation
        {
            get { return versionAvailable; }
            private set { versionAvailable = value; }
        }

        public int Index
        {
            get { return managerList; }
            private set { managerList = value; }
        }

        public bool GetSelectFunction
        {
            get { return dataInitialized; }
            private set { dataInitialized = value; }
        }

        public SelectSwitchManager.SelectSwitchManager.DeAssignSelectSwitchFn
            DeAssignFunction
        {
            get { return currentFilter; }
            private set { currentFilter = value; }
        }

        public SelectSwitchManager.SelectSwitchManager.IsInvalidRegularityRegularAssignment IsInvalidRegularityRegular
        {
            get { return optionsInstance; }
            private set { optionsInstance = value; }
        }

        #endregion //Properties

        public bool IncreaseWindow(RegularAndRegularity categoryHeader)
        {
            // When no predicate is given, an assignment is never treated as invalid.
            return (IsInvalidRegularityRegular != null) && IsInvalidRegularityRegular(categoryHeader.Regularity,
                       categoryHeader.Regular);
        }
    }
}
