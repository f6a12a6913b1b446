/*
 * Builds the view model tree for one input strip of the front panel and binds each part to
 * assigner controls when loaded. The constructor creates every child once and registers them with
 * AddChildren. Number must be set before Load, because Load opens an AssignerScope at Input
 * regularity keyed by that number. Load hands the section models to that scope and builds the
 * remaining controls under fixed names, some under extended prefixes. It then loads the switch
 * combiner in a nested scope.
 */
using System;
using System.Collections.Generic;

using PRIRORA.ViewModel.Channel;

using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.Utils.Lib;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Auxes;
using InsertPoint=InsertPointViewModel;

namespace PRIRORA.FrontPanel.Data
{
    /// <summary>
    /// Every child binds with the strip's Number as its regular index. Properties with public
    /// setters can be replaced after construction. Load binds whatever instance a property holds at
    /// that moment, but the child list keeps the instance AddChildren registered.
    /// </summary>
    public sealed class StripViewModel : ContainerViewModel
    {
        /// <summary>
        /// Stays zero until Number is assigned; the setter treats any value above zero as already
        /// assigned.
        /// </summary>
        private int m_number;

        public StripViewModel()
        {
            // Each child is assigned to its property inside the argument list, so the property and
            // the child list start out holding the same instance. The two AuxNumPanelViewModel
            // instances differ only by their prefix strings, "AuxPanel." and "StemPanel.".
            AddChildren(InputSection = new InputSectionViewModel(),
                        InputSectionStates = new InputSectionStatesViewModel(),
                        DynamicsSection = new DynamicsViewModel(string.Empty),
                        AllPass = new AllPassContextViewModel{Prefix="Strip"},
                        InsertA = new InsertPoint { Name = "A" },
                        InsertB = new InsertPoint { Name = "B" },
                        OutputRoutes = new RouteNamesAssignerControlViewModel(),
                        MuteGroups = new LedSwitchAssignerControlViewModel(),
                        MgInList = new IntListViewModel(),
                        MuteGroupsVisible = new LedAssignerControlViewModel(),
                        MuteGroupsPanelVisible = new LedAssignerControlViewModel(),
                        SafeOn = new LedAssignerControlViewModel(),
                        VCA = new LedSwitchAssignerControlViewModel(),
                        VcaRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.Dca),
                        VcaVisible = new LedAssignerControlViewModel(),
                        VcaPanelVisible = new LedAssignerControlViewModel(),
                        Fader = new LedSwitchAssignerControlViewModel(),
                        FaderMute = new LedAssignerControlViewModel(),
                        FaderVisible = new LedAssignerControlViewModel(),
                        FaderPanelVisible = new LedAssignerControlViewModel(),
                        Master = new LedSwitchAssignerControlViewModel(),
                        MasterRoutesIndicator =
                            new BusRoutesIndicatorViewModel(AssignerRegularity.BusOutputMaster),
                        DryMasterRoutesIndicator =
                            new BusRoutesIndicatorViewModel(AssignerRegularity.DryBusOutput),
                        MasterVisible = new LedAssignerControlViewModel(),
                        MasterPanelVisible = new LedAssignerControlViewModel(),
                        Stem = new LedSwitchAssignerControlViewModel(),
                        StemRoutesIndicator =
                            new BusRoutesIndicatorViewModel(AssignerRegularity.BusOutputSubMaster),
                        DryStemRoutesIndicator =
                            new BusRoutesIndicatorViewModel(AssignerRegularity.DryBusOutputSubMaster),
                        StemVisible = new LedAssignerControlViewModel(),
                        StemPanelVisible = new LedAssignerControlViewModel(),
                        Aux = new LedSwitchAssignerControlViewModel(),
                        AuxRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.BusOutputCueSend),
                        DryAuxRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.DryBusOutputCueSend),
                        AuxVisible = new LedAssignerControlViewModel(),
                        AuxPanelVisible = new LedAssignerControlViewModel(),
                        Routing = new StripRouting(),
                        EQSelected = new LedSwitchAssignerControlViewModel(),
                        EQGraph = new EQDisplayViewModel(),
                        Panner = new PannerViewModel(false, true),
                        SelectPanner = new LedSwitchAssignerControlViewModel(),
                        DspDeallocated = new LedSwitchAssignerControlViewModel(),
                        AuxesViewModel = new AuxNumPanelViewModel("AuxPanel."),
                        StemViewModel = new AuxNumPanelViewModel("StemPanel."),
                        SwitchCombiner = new StripSwitchCombinerViewModel(),
                        SnapshotProtect = new LedAssignerControlViewModel());
        }

        /// <summary>
        /// Write-once guard based on the stored value, not the new one. For example, setting 3 and
        /// then 5 throws on the second set. Setting 0 and then 5 succeeds, because zero (or any
        /// negative value) does not count as assigned.
        /// </summary>
        public int Number
        {
            get
            {
                return m_number;
            }
            set
            {
                if (m_number > 0)
                    throw new InvalidOperationException("Strip has already been assigned a number");
                m_number = value;
            }
        }

        public StripSwitchCombinerViewModel SwitchCombiner { get; private set; }

        public InputSectionViewModel InputSection { get; private set; }

        /// <summary>
        /// Unlike the other section models, this one has a public setter.
        /// </summary>
        public InputSectionStatesViewModel InputSectionStates { get; set; }
        public DynamicsViewModel DynamicsSection { get; private set; }
        public AllPassContextViewModel AllPass { get; private set; }
        public InsertPoint InsertA { get; private set; }
        public InsertPoint InsertB { get; private set; }

        public RouteNamesAssignerControlViewModel OutputRoutes { get; private set; }

        public StripRouting Routing { get; private set; }

        public LedSwitchAssignerControlViewModel EQSelected { get; private set; }
        public EQDisplayViewModel EQGraph { get; private set; }

        public PannerViewModel Panner { get; private set; }
        public LedSwitchAssignerControlViewModel SelectPanner { get; private set; }

        public LedSwitchAssignerControlViewModel MuteGroups { get; set; }
        public IntListViewModel MgInList { get; set; }
        public LedAssignerControlViewModel MuteGroupsVisible { get; set; }
        public LedAssignerControlViewModel MuteGroupsPanelVisible { get; set; }
        public LedAssignerControlViewModel SafeOn { get; set; }

        public LedSwitchAssignerControlViewModel VCA { get; set; }
        public BusRoutesIndicatorViewModel VcaRoutesIndicator { get; set; }
        public LedAssignerControlViewModel VcaVisible { get; set; }
        public LedAssignerControlViewModel VcaPanelVisible { get; set; }

        public LedSwitchAssignerControlViewModel Fader { get; set; }
        public LedAssignerControlViewModel FaderMute { get; set; }
        public LedAssignerControlViewModel FaderVisible { get; set; }
        public LedAssignerControlViewModel FaderPanelVisible { get; set; }

        public LedSwitchAssignerControlViewModel Master { get; set; }
        public BusRoutesIndicatorViewModel MasterRoutesIndicator { get; set; }
        public BusRoutesIndicatorViewModel DryMasterRoutesIndicator { get; set; }
        public LedAssignerControlViewModel MasterVisible { get; set; }
        public LedAssignerControlViewModel MasterPanelVisible { get; set; }

        public LedSwitchAssignerControlViewModel Stem { get; set; }
        public BusRoutesIndicatorViewModel StemRoutesIndicator { get; set; }
        public BusRoutesIndicatorViewModel DryStemRoutesIndicator { get; set; }
        public LedAssignerControlViewModel StemVisible { get; set; }
        public LedAssignerControlViewModel StemPanelVisible { get; set; }

        public LedSwitchAssignerControlViewModel Aux { get; set; }
        public BusRoutesIndicatorViewModel AuxRoutesIndicator { get; set; }
        public BusRoutesIndicatorViewModel DryAuxRoutesIndicator { get; set; }
        public LedAssignerControlViewModel AuxVisible { get; set; }
        public LedAssignerControlViewModel AuxPanelVisible { get; set; }

        public LedAssignerControlViewModel SnapshotProtect { get; set; }

        public LedSwitchAssignerControlViewModel DspDeallocated { get; private set; }

        public AuxNumPanelViewModel AuxesViewModel { get; private set; }

        public AuxNumPanelViewModel StemViewModel { get; private set; }

        /// <summary>
        /// Call only after Number is set; otherwise the scope is opened with Regular 0. The outer
        /// using disposes the scope after every child has been bound.
        /// </summary>
        public override void Load()
        {
            using (var scope = new AssignerScope
            {
                Regularity = AssignerRegularity.Input,
                Regular = Number
            })
            {
                // Each section model receives the same scope, so all of them bind at Input
                // regularity with this strip's number.
                scope.Load(InputSection,
                           InputSectionStates,
                           DynamicsSection,
                           Routing,
                           AllPass,
                           InsertA,
                           InsertB,
                           Panner,
                           AuxesViewModel,
                           StemViewModel);
                // The mini EQ display loads in a scope derived from the base one with the
                // "StripMiniEQ." prefix. EQSelected instead names "StripMiniEQ.Selected" in full
                // within the base scope.
                EQGraph.LoadInScope(scope.Extend("StripMiniEQ."));
                // These two controls are built one by one because each needs its own prefixed
                // scope and a control name that the dictionary below cannot express.
                SelectPanner.BuildAssignerControl(scope.Extend("StripPannerButton."), "PannerButton");
                DspDeallocated.BuildAssignerControl(scope.Extend("Strip."), "DSPDeallocated");
                // Maps each control to its name in the base scope. The keys are control instances,
                // so each control can appear only once: the collection initializer calls Add,
                // which throws ArgumentException on a duplicate key. Names that contain a dot,
                // such as "OutputSection.Routes" and "StripControls.SnapshotProtect", carry their
                // own section prefix within the same scope.
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {EQSelected, "StripMiniEQ.Selected"},
                    {OutputRoutes, "OutputSection.Routes"},
                    {MuteGroups, "MGButton"},
                    {MgInList, "MGInList"},
                    {MuteGroupsVisible, "MGVisible"},
                    {MuteGroupsPanelVisible, "MGPanelVisible"},
                    {SafeOn, "SafeOn"},
                    {VCA, "VCAButton"},
                    {VcaRoutesIndicator, "VCARoutesIndicator"},
                    {VcaVisible, "VCAVisible"},
                    {VcaPanelVisible, "VCAPanelVisible"},
                    {Fader, "FaderButton"},
                    {FaderMute, "FaderMute"},
                    {FaderVisible, "FaderVisible"},
                    {FaderPanelVisible, "FaderPanelVisible"},
                    {Master, "MasterButton"},
                    {MasterRoutesIndicator, "MasterRoutesIndicator"},
                    {DryMasterRoutesIndicator, "DryMasterRoutesIndicator"},
                    {MasterVisible, "MasterVisible"},
                    {MasterPanelVisible, "MasterPanelVisible"},
                    {Stem, "StemButton"},
                    {StemRoutesIndicator, "StemRoutesIndicator"},
                    {DryStemRoutesIndicator, "DryStemRoutesIndicator"},
                    {StemVisible, "StemVisible"},
                    {StemPanelVisible, "StemPanelVisible"},
                    {Aux, "AuxButton"},
                    {AuxRoutesIndicator, "AuxRoutesIndicator"},
                    {DryAuxRoutesIndicator, "DryAuxRoutesIndicator"},
                    {AuxVisible, "AuxVisible"},
                    {AuxPanelVisible, "AuxPanelVisible"},
                    {SnapshotProtect, "StripControls.SnapshotProtect"}
                });
                // The inner using disposes globalScope before the outer scope closes, so the
                // combiner loads while both scopes are open.
                using (var globalScope = scope.Extend("GlobalStripControls."))
                    SwitchCombiner.LoadInScope(globalScope);
            }
        }
    }
}
