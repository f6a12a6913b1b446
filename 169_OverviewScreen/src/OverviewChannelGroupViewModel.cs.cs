using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.GraphicsAssignerLib.SelectSwitchManager;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using AttachedCommandBehavior;

namespace OverviewScreen
{
    /// <summary>
    /// Class representing a bank of faders on the overview screen.
    /// </summary>
    public class OverviewChannelGroupViewModel : ContainerViewModel, IMakesInitialAssignments
    {
        private const string OverviewLayerName = "Overview";

        #region WPF Bound Fields

        private bool _shouldBankBeHiddenWhenNotVisible;
        private Visibility _bankVisibility;
        private bool _useLayerBankName;
        private bool _isBankFittedOnScreen;
        private bool _stripsRegistered;

        private string _title;
        private int _number;
        private ReadOnlyObservableCollection<OverviewChannelDecorationViewModel> _strips;

        /// <summary>
        /// Bank assignments.
        /// </summary>
        private readonly LayerPositionAssignerControlViewModel _assignGuiBankToScreen;
        #endregion

        #region Other fields

        private PRIRORA.GraphicsAssignerLib.IAssignerLayer _layer;

        private OverviewBankGroupAssigner _bankGroupAssigner;
        private int _selectedBankNumber;

        /// <summary>
        /// Command to be run when the channel decoration section that occurs after the bank number is clicked.
        /// </summary>
        private readonly ICommand _selectCommand;

        #endregion

        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("OverviewChannelGroupViewModel", SourceLevels.Information);

        /// <summary>
        /// Initializes a new bank of faders.
        /// </summary>
        /// <param name="columnId">First column on the overview screen this bank applies to</param>
        public OverviewChannelGroupViewModel(int columnId)
        {
            _useLayerBankName = true;

            // Number also seeds _selectedBankNumber, so the strips created below and the assigner
            // names built in Load and MakeInitialAssignments use the starting column.
            Number = columnId;

            // Add a child node to handle assignments to the overview faders
            AddChildren(new ViewModel[]
            {
                _assignGuiBankToScreen = new LayerPositionAssignerControlViewModel()
            });
            // Must run after Number is set, because each strip captures _selectedBankNumber when
            // it is built and does not follow later bank number changes.
            CreateOverviewChannelDecorationViewModelsCollection();

            _selectCommand = new SimpleCommand { ExecuteDelegate = SelectBank };

            // Strips are not listened to until the bank's select command runs BeginStripSelection.
            _stripsRegistered = false;
        }

        /// <summary>
        /// Name of the bank to display in the WPF UI
        /// </summary>
        public string Title { get => _title;
            private set
            {
                // Raises a change only for a differing value. The null check allows the first
                // assignment, and setting null again after that throws.
                if (_title == null || !_title.Equals(value))
                {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// Column of the overview screen that this bank is currently on, from 1 to N
        /// </summary>
        public int Number { get => _number; private set { _number = value; _selectedBankNumber = value; } }

        /// <summary>
        /// Collection of channel decorations to display in the WPF UI
        /// </summary>
        public ReadOnlyObservableCollection<OverviewChannelDecorationViewModel> Strips { get => _strips; private set => _strips = value; }

        /// <summary>
        /// Controls the assignment of the bank on the overview screen
        /// </summary>
        public LayerPositionAssignerControlViewModel AssignGuiBankToScreen { get => _assignGuiBankToScreen; }

        /// <summary>
        /// Should bank be visible, according to overview menu settings?
        /// </summary>
        public Visibility BankVisibility
        {
            get => _bankVisibility;
            set
            {
                if (_bankVisibility != value)
                {
                    _bankVisibility = value;
                    OnPropertyChanged("BankVisibility");
                }
            }
        }

        /// <summary>
        /// Is this bank fitted on the screen?
        /// </summary>
        public bool IsBankFittedOnScreen
        {
            get { return _isBankFittedOnScreen; }
            set
            {
                // Every write recomputes visibility, even when the value is unchanged.
                _isBankFittedOnScreen = value;
                UpdateIsBankVisible();
            }
        }

        /// <summary>
        /// Configuration option: Should the bank be hidden rather than collapsed when it is not visible?
        /// </summary>
        public bool ShouldBankBeHiddenWhenNotVisible
        {
            get { return _shouldBankBeHiddenWhenNotVisible; }
            set
            {
                // Takes effect only on the next visibility update. Setting it alone does not
                // refresh BankVisibility.
                _shouldBankBeHiddenWhenNotVisible = value;
            }
        }

        /// <summary>
        /// The command that is run when the channel decoration section that occurs after the bank number is clicked.
        /// </summary>
        public ICommand SelectCommand
        {
            get { return _selectCommand; }
        }

        /// <summary>
        /// Starts listening to the strip select switches so that the bank can be moved.
        /// </summary>
        public void BeginStripSelection()
        {
            // Guards against subscribing the same handler twice, which would make one LED change
            // request the move twice.
            if (_stripsRegistered) return;

            var strips = Strips;
            if (strips != null)
            {
                strips.ForEach(RegisterStrip);
            }

            _stripsRegistered = true;
        }

        /// <summary>
        /// Handles the case when the OverviewBarSelect vecore's LedState has changed.
        /// Causes the bank to actually be moved or resized
        /// </summary>
        private void OverviewBarSelect_BoolLedStateChanged(object sender, EventArgs e)
        {
            // Only a switch turning on counts. The off transition of the previously lit switch is
            // ignored.
            if (sender is LedSwitchAssignerControlViewModel selectSwitch && selectSwitch.BoolLedState)
            {
                // All strips are unregistered before the move is requested, so a selection is
                // handled only once. BeginStripSelection must be called again before the next
                // move.
                Strips.ForEach(UnregisterStrip);
                _stripsRegistered = false;

                // SingleOrDefault throws if more than one strip select LED is lit, and returns
                // null if none is. The select switches are set to one-of-M mode in
                // MakeInitialAssignments, so at most one is expected.
                var selectedStrip = Strips.SingleOrDefault(strip => strip.OverviewBarSelect.BoolLedState);
                if (selectedStrip == null)
                {
                    Log.TraceEvent(TraceEventType.Error, 0, "OverviewBarSelect_BoolLedStateChanged: unable to locate the selected strip");
                    return;
                }

                // The strip number that was selected
                int id = (_selectedBankNumber - 1) * 12 + (selectedStrip.ChannelBarNumber - 1);

                // First we need to get the layer position as stored -IN- Red River - not the -index- of that layer position
                IAssignerLayer newlayer = Singleton<LayerManager>.Instance.GetLayer(OverviewLayerName);

                // Maps the flat index in the current layer to its regular and regularity, then
                // finds the same regular in the "Overview" layer. If that lookup fails, the flat
                // id is sent unchanged. _layer must have been set by SetRedRiverLayer before a
                // strip is selected, or this throws.
                if ((_layer.GetRegular(id, out int regular, out AssignerRegularity regularity)))
                {
                    id = newlayer.IndexOfRegular(0, regular, regularity);
                }
                else
                {
                    Log.TraceEvent(TraceEventType.Warning, 0, "OverviewBarSelect_BoolLedStateChanged: unable to locate reference layer index. Using bank number");
                }

                AssignGuiBankToScreen.RequestSend(OverviewLayerName, id);
            }
        }

        private void CreateOverviewChannelDecorationViewModelsCollection()
        {
            AddChildren(Strips = Enumerable.Range(1, 12)
                .Select(idx => new OverviewChannelDecorationViewModel(idx, _selectedBankNumber))
                .BuildReadOnlyObservableCollection());
        }

        /// <summary>
        /// Called whenever the WPF UI moves into or out of scope.  
        /// Sets up the assignments for assigner controls in the WPF UI. 
        /// </summary>
        public override void Load()
        {
            base.Load();

            //
            // OverviewBankNN
            //
            using (AssignerScope scope = new AssignerScope
            {
                NamePrefix = $"OverviewBank{Number:D2}.",
                Regularity = AssignerRegularity.Bank,
                Regular = Number
            })
            {
                LoadAllScopedChildren(scope);
            }

            //
            // OverviewBankNN.GraphicsAssignments
            //
            using (AssignerScope scope = new AssignerScope
            {
                NamePrefix = $"OverviewBank{Number:D2}.",
                Regularity = AssignerRegularity.Sequential,
                Regular = 0,
                Index = 1
            })
            {
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                    {{AssignGuiBankToScreen, "AssignGuiBankToScreen"}});
            }
        }

        /// <summary>
        /// Makes the fixed assignments for this bank.
        /// </summary>
        public void MakeInitialAssignments()
        {
            // Initialize system assignments
            _bankGroupAssigner = new OverviewBankGroupAssigner($"OverviewBank{_selectedBankNumber:D2}", "OverviewFunctions", _selectedBankNumber, false);

            // This simplifies the assignment of the select switches to the current bank
            var selectSwitchFunctions = new List<NetworkFunctionId>();
            // One select switch function for each of the 12 strips, with regulars 1 to 12.
            for (int cc = 0; cc < 12; cc++)
            {
                selectSwitchFunctions.Add(new NetworkFunctionId($"OverviewBank{_selectedBankNumber:D2}.SelectSwitch",
                    AssignerRegularity.Regular, (1 + cc)));
            }

            // Sets the base functions on the shared manager again for each bank that makes its
            // assignments.
            OverviewBankSelectSwitchManager.Instance.SetBaseFuncs("StripControls", 0, true,
                SelectSwitchManager.SelectSwitchMode.OneOfMMode);
            OverviewBankSelectSwitchManager.Instance.AddBank(_selectedBankNumber, selectSwitchFunctions, _bankGroupAssigner);

            // Add required group shortcuts
            for (int cc = 0; cc < 12; cc++)
            {
                PRIRORA.UtilsLib.Singleton<PRIRORA.AssignerGroups.GroupManager>.Instance.Assign(
                    new ControlGroupId($"OverviewBank{_selectedBankNumber:D2}.GlobalStripControls",
                        AssignerRegularity.Regular, 1 + cc), new FunctionGroupId(
                        $"OverviewBank{_selectedBankNumber:D2}.GlobalStripFunctions",
                        AssignerRegularity.Regular, (1 + cc)));
            }
        }

        /// <summary>
        /// Swaps new layer in.
        /// </summary>
        /// <param name="newLayerName">Name of Red River layer (such as MixGraphicsConfig)</param>
        public void SetRedRiverLayer(string newLayerName)
        {
            // Detaches from the old layer first, so a replaced layer no longer triggers refreshes
            // of this bank.
            if (_layer != null)
            {
                _layer.OnLayerChanged -= UpdateGui;
            }

            _layer = PRIRORA.UtilsLib.Singleton<PRIRORA.GraphicsAssignerLib.LayerManager>.Instance.GetLayer(newLayerName);

            if (_layer != null)
            {
                // When the layer name is unknown and GetLayer returns null, the group assigner
                // keeps its previous layer, but the title below becomes empty and the bank is
                // hidden.
                _bankGroupAssigner.SwapLayer(newLayerName, _selectedBankNumber);
                _layer.OnLayerChanged += UpdateGui;
            }

            // Update strip GUI
            UpdateGui(0, 0);
        }

        /// <summary>
        /// Sets the bank number and Red River layer at the same time, making sure that the bank number was set for the old layer
        /// properly
        /// </summary>
        /// <param name="newLayerName">Name of Red River layer (such as MixGraphicsConfig)</param>
        public void SetDisplayedBankNumberAndRedRiverLayer(string newLayerName)
        {
            // The layer is swapped before the bank number is set, so the number change is applied
            // against the new layer.
            SetRedRiverLayer(newLayerName);

            // With no layer name the bank falls back to bank 1. Otherwise it returns to its own
            // column.
            SetDisplayBankNumber(String.IsNullOrEmpty(newLayerName) ? 1 : Number);

            UpdateAssignments();
        }

        /// <summary>
        /// Takes the bank name from the layer again and updates the visibility.
        /// </summary>
        internal void UpdateAssignments()
        {
            // Clears any custom title, so the layer's bank name is shown again.
            _useLayerBankName = true;

            UpdateBankName();

            UpdateIsBankVisible();
        }

        /// <summary>
        /// Sets the displayed bank number and updates the assignments.
        /// </summary>
        /// <param name="newBankNumber"></param>
        public void SetDisplayBankNumber(int newBankNumber)
        {
            // Numbers below 1 are rejected and logged, because bank numbers are 1-based. There is
            // no upper bound check here.
            if (newBankNumber < 1)
            {
                Log.TraceEvent(TraceEventType.Error, 0,
                    string.Format("SetDisplayBankNumber: Asked to set bank number to invalid value {0}", newBankNumber));
                return;
            }

            // An unchanged number skips the swap and the refresh.
            if (newBankNumber != _selectedBankNumber)
            {
                _selectedBankNumber = newBankNumber;

                // A null layer name changes only the bank number and keeps the current layer.
                _bankGroupAssigner.SwapLayer(null, _selectedBankNumber);

                UpdateGui(0, 0);
            }
        }

        /// <summary>
        ///     Shows the given title instead of the bank name from the layer
        /// </summary>
        /// <param name="title"></param>
        internal void SetCustomTitle(string title)
        {
            // Stops layer changes from replacing this title until UpdateAssignments runs.
            _useLayerBankName = false;

            Title = title;

            UpdateIsBankVisible();
        }

        /// <summary>
        /// Handler for when the overview surface of unassigned control layer changes
        /// </summary>
        private void UpdateGui(int _, int __)
        {
            UpdateBankName();
            UpdateIsBankVisible();
        }

        /// <summary>
        /// Updates the bank name shown in the title from the layer
        /// </summary>
        private void UpdateBankName()
        {
            if (_useLayerBankName)
            {
                // With no layer the title becomes empty, which makes ComputeBankVisibility treat
                // the bank as not shown.
                Title = _layer != null ? _layer.LongBankName(_selectedBankNumber) : "";
            }
        }

        /// <summary>
        /// Updates the visibility property
        /// </summary>
        private void UpdateIsBankVisible()
        {
            BankVisibility = ComputeBankVisibility();
        }

        /// <summary>
        /// Changes bank number (column) to that signified by increment.
        /// </summary>
        /// <param name="increment">Offset added to the column.</param>
        public void OffsetBankNumber(int increment)
        {
            // Offsets are always taken from the bank's own column, not from the currently shown
            // bank, so repeated calls do not add up.
            if (Number + increment != _selectedBankNumber)
            {
                SetDisplayBankNumber(Number + increment);
            }
        }

        /// <summary>
        /// Select the bank when a fader channel decoration is clicked.
        /// </summary>
        private void SelectBank(object parameter)
        {
            BeginStripSelection();
        }

        private void RegisterStrip(OverviewChannelDecorationViewModel overviewStrip)
        {
            // Register for LedState notification from strip-select switch
            overviewStrip.OverviewBarSelect.BoolLedStateChanged +=
                OverviewBarSelect_BoolLedStateChanged;
        }

        private void UnregisterStrip(OverviewChannelDecorationViewModel overviewStrip)
        {
            // Unregister from LedState notification from strip-select switch
            overviewStrip.OverviewBarSelect.BoolLedStateChanged -=
                OverviewBarSelect_BoolLedStateChanged;
        }

        /// <summary>
        /// Computes the bank visibility based on bank assignment and bank visibility options.
        /// </summary>
        /// <returns></returns>
        private Visibility ComputeBankVisibility()
        {
            // Visible only with a non-empty title and when the bank fits on screen. Otherwise the
            // configuration option picks Hidden, which keeps its space, or Collapsed, which frees
            // it.
            return !string.IsNullOrEmpty(Title) && _isBankFittedOnScreen
                ? Visibility.Visible
                : _shouldBankBeHiddenWhenNotVisible ? Visibility.Hidden : Visibility.Collapsed;
        }
    }

    /// <summary>
    /// A container for data that the overview screen can use to provide effects on a channel
    /// </summary>
    public class OverviewEffectInfo
    {
        private readonly string _layerCode;

        private readonly PRIRORA.GenericFunctionLib.BoolGenericFunction
            _outputTypeSelectionFunction;

        /// <summary>
        /// Constructor
        /// </summary>
        public OverviewEffectInfo(string layerCode,
            PRIRORA.GenericFunctionLib.BoolGenericFunction outputTypeSelectionFunction)
        {
            this._layerCode = layerCode;
            this._outputTypeSelectionFunction = outputTypeSelectionFunction;
        }

        /// <summary>
        /// Code of that effect as a Red River layer
        /// </summary>
        public string LayerCode
        {
            get { return this._layerCode; }
        }

        /// <summary>
        /// Function to use to assign that effect.
        /// </summary>
        public PRIRORA.GenericFunctionLib.BoolGenericFunction OutputTypeSelectionFunction
        {
            get { return this._outputTypeSelectionFunction; }
        }
    }
}
