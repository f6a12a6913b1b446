/*
 * Builds the dynamics section of a channel details window as a panel view model that owns a fixed
 * set of LED switch, meter, gate, compressor, setup and EQ view models. Each one is created once
 * and exposed through a read-only property. The constructor registers the selection LED and adds
 * the other objects as children. It also hooks the selection LED, so that turning it on makes
 * Dynamics the available section in the shared presets view model. Load runs after construction:
 * it calls the base load, then binds the bypass buttons and the bay controls to assigner names
 * inside per-channel scopes.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel;
using System;
using System.Collections.Generic;
using PRIRORA.ViewModel.Presets;

namespace PRIRORA.ChannelView.ViewModels.Live.DetailsWindow
{
    /// <summary>
    /// Every child field is readonly and constructed inline, so the instances bound in Load are the
    /// same ones the properties return for the whole life of the object.
    /// </summary>
    public class ChannelDetailsDynamicsViewModel : SelectablePanelViewModel
    {
        public const string AssignerControlNamePrefix = "DynamicsSection.";
        public string m_optionalNamePrefix = "";
        /// <summary>
        /// Shared presets view model supplied by the caller; this class writes to it only when the
        /// selection LED turns on.
        /// </summary>
        readonly PathPresetsViewModel _presets;

        /// <summary>
        /// Selection LED; it goes into SelectableViewControls under "DynamicsSelected" instead of
        /// the child list, and Load gives it no assigner name.
        /// </summary>
        readonly LedSwitchAssignerControlViewModel _dynamicsSelected = new LedSwitchAssignerControlViewModel();
        public LedSwitchAssignerControlViewModel Selected { get { return _dynamicsSelected; } }

        public LedSwitchAssignerControlViewModel DynAutoGain
        {
            get { return _dynAutoGain; }
        }
        readonly LedSwitchAssignerControlViewModel _dynAutoGain = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel DynCompKeyListen
        {
            get { return _dynCompKeyListen; }
        }
        readonly LedSwitchAssignerControlViewModel _dynCompKeyListen = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel DynGateKeyListen
        {
            get { return _dynGateKeyListen; }
        }
        readonly LedSwitchAssignerControlViewModel _dynGateKeyListen = new LedSwitchAssignerControlViewModel();

        public LedAssignerControlViewModel GateMeterIn
        {
            get { return _gateMeterIn; }
        }
        readonly LedAssignerControlViewModel _gateMeterIn = new LedAssignerControlViewModel();

        public MeterViewModel CompressorMeter
        {
            get { return _compressorMeter; }
        }
        readonly MeterViewModel _compressorMeter = new MeterViewModel();

        public MeterViewModel GateMeter
        {
            get { return _gateMeter; }
        }
        readonly MeterViewModel _gateMeter = new MeterViewModel();

        public GateViewModel Gate
        {
            get { return _gate; }
        }
        readonly GateViewModel _gate = new GateViewModel();

        public CompressorViewModel Compressor
        {
            get { return _compressor; }
        }
        readonly CompressorViewModel _compressor = new CompressorViewModel();

        public CompGateSetupViewModel GateSetup
        {
            get { return _setupGate; }
        }
        /// <summary>
        /// The two setup view models differ only in the mode passed to the constructor: Gate here
        /// and Comp below.
        /// </summary>
        readonly CompGateSetupViewModel _setupGate = new CompGateSetupViewModel(CompGateSetupViewModelMode.Gate);

        public CompGateSetupViewModel CompressorSetup
        {
            get { return _setupComp; }
        }
        readonly CompGateSetupViewModel _setupComp = new CompGateSetupViewModel(CompGateSetupViewModelMode.Comp);

        public DynamicsEqViewModel Eq
        {
            get { return _eq; }
        }
        readonly DynamicsEqViewModel _eq = new DynamicsEqViewModel();

        public LedSwitchAssignerControlViewModel SelectDynCompPage
        {
            get { return _selectPageComp; }
        }
        readonly LedSwitchAssignerControlViewModel _selectPageComp = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel SelectDynGatePage
        {
            get { return _selectPageGate; }
        }
        readonly LedSwitchAssignerControlViewModel _selectPageGate = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel SelectDynCompFilters
        {
            get { return _selectFiltersComp; }
        }
        readonly LedSwitchAssignerControlViewModel _selectFiltersComp = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel SelectDynGateFilters
        {
            get { return _selectFiltersGate; }
        }
        readonly LedSwitchAssignerControlViewModel _selectFiltersGate = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel GateIn
        {
            get { return _dynamicToggleGate; }
        }
        readonly LedSwitchAssignerControlViewModel _dynamicToggleGate = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel GateReset
        {
            get { return _dynGateResetButton; }
        }
        readonly LedSwitchAssignerControlViewModel _dynGateResetButton = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel CompIn
        {
            get { return _dynamicToggleComp; }
        }
        readonly LedSwitchAssignerControlViewModel _dynamicToggleComp = new LedSwitchAssignerControlViewModel();

        public LedSwitchAssignerControlViewModel CompReset
        {
            get { return _dynCompResetButton; }
        }
        readonly LedSwitchAssignerControlViewModel _dynCompResetButton = new LedSwitchAssignerControlViewModel();

        public ChannelDetailsDynamicsViewModel(PathPresetsViewModel presets)
        {
            _presets = presets;

            // Holds only the selection LED, keyed by the name "DynamicsSelected".
            SelectableViewControls = new Dictionary<string, LedSwitchAssignerControlViewModel>
            {
                { "DynamicsSelected", _dynamicsSelected},
            };

            // The selection LED is not in this list. Gate, Compressor, the two setups and Eq are
            // children here but appear in neither of Load's name dictionaries.
            AddChildren(
                _dynAutoGain,
                _dynCompKeyListen,
                _dynGateKeyListen,
                _gateMeterIn,
                _compressorMeter,
                _gateMeter,
                _gate,
                _compressor,
                _setupGate,
                _setupComp,
                _eq,
                _selectPageComp,
                _selectPageGate,
                _selectFiltersComp,
                _selectFiltersGate,
                _dynamicToggleGate,
                _dynGateResetButton,
                _dynamicToggleComp,
                _dynCompResetButton);

            // Subscribed after the children are added, and the handler runs on every change of the
            // LED state.
            Selected.BoolLedStateChanged += OnDynamicsSelectedChanged;
        }

        void OnDynamicsSelectedChanged(object sender, EventArgs e)
        {
            // Only the on transition acts; switching the LED off leaves the presets' available
            // section as it was, and FaderPanelViewModel's handler is the other shown code that
            // changes it.
            if (Selected.BoolLedState)
            {
                _presets.SetAvailableSection(PresetUISection.Dynamics, PresetUISection.Dynamics.FullDisplayName());
            }
        }

        public override void Load()
        {
            // The base load runs first, before any assigner name is bound in this method.
            base.Load();

            // Scope with no NamePrefix, fixed to Regular 1 and Index 0, and disposed when the
            // using block ends.
            using (var assignerScope = new AssignerScope
                {
                    Regularity = AssignerRegularity.PerChan,
                    Regular = 1,
                    Index = 0,
                })
            {

                #region Comp and Gate Bypass Buttons

                // Each Extend call derives a scope carrying its own segment, so CompIn and
                // CompReset are named "In" and "Reset" under "BypassComp.", while the gate pair
                // reuses the same two names under "BypassGate."; the different segment is the only
                // thing separating the two "In" names.
                assignerScope.Extend("BypassComp.").BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> { { CompIn, "In" }, { CompReset, "Reset" } });
                assignerScope.Extend("BypassGate.").BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string> { { GateIn, "In" }, { GateReset, "Reset" } });

                #endregion
            }

            #region Dynamics Bay Control
            // Second scope with the same Regularity, Regular and Index as the first, but with the
            // "BayDynamicsSection." prefix set.
            using (var bayDynamicsScope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerChan,
                Regular = 1,
                Index = 0,
                NamePrefix = "BayDynamicsSection."

            })
            {
                // Keys are the control objects, so each control can appear only once; adding the
                // same control twice would make the collection initializer throw
                // ArgumentException.
                bayDynamicsScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {

                    { DynAutoGain, "DynAutoGain" },
                    { DynCompKeyListen, "DynCompKeyListen" },
                    { DynGateKeyListen, "DynGateKeyListen" },
                    { GateMeterIn, "GateMeterIn" },
                    { CompressorMeter, "CompressorMeter" },
                    { GateMeter, "GateMeter" },


                    { SelectDynCompPage, "SelectDynCompPage" },
                    { SelectDynGatePage, "SelectDynGatePage" },
                    { SelectDynCompFilters, "SelectDynCompFilters" },
                    { SelectDynGateFilters, "SelectDynGateFilters" },


                });

                // Called with the same bay scope after the named controls are built, and before
                // the using block disposes that scope.
                LoadAllScopedChildren(bayDynamicsScope);
            }


            #endregion
        }
    }
}
