/*
 * Builds the view model for one channel strip as a container of child view models. The constructor
 * creates every child once and registers it with AddChildren. Load later binds those same
 * instances through an AssignerScope with PerStrip regularity whose Regular value is Number, so
 * the value Number holds when Load runs (0 if never assigned) decides which strip they bind to.
 * Inside that scope, children are bound in three ways: loaded directly by the scope, loaded or
 * built under a name prefix added with Extend, or built by name from a control-to-name dictionary.
 */
using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Auxes;

namespace PRIRORA.ViewModel.Channel
{
    /// <summary>
    /// Adds no behaviour of its own beyond construction, the one-time Number, and the binding order
    /// in Load.
    /// </summary>
    public sealed class StripViewModel : ContainerViewModel
    {
        public StripViewModel()
        {
            // Each child is assigned to its property inside the array initializer, so the
            // registered child and the property refer to the same instance. Load reads the
            // properties, so a property with a public setter that is reassigned after construction
            // is the instance Load binds.
            AddChildren(new UIFramework.ViewModel[]
                {
                    InputSection = new InputSectionViewModel(),
                    InputSectionStates = new InputSectionStatesViewModel(),
                    DynamicsSection = new DynamicsViewModel(""),
                    AllPass = new AllPassContextViewModel { Prefix = "Strip" },
                    InsertA = new InsertPointViewModel { Name = "A" },
                    InsertB = new InsertPointViewModel { Name = "B" },

                    OutputRoutes = new RouteNamesAssignerControlViewModel(),

                    MuteGroups = new LedSwitchAssignerControlViewModel(),
                    MgInList = new IntListViewModel(),
                    MuteGroupsVisible = new LedAssignerControlViewModel(),
                    MuteGroupsPanelVisible = new LedAssignerControlViewModel(),

                    SafeOn = new LedAssignerControlViewModel(),

                    VCA = new LedSwitchAssignerControlViewModel(),
                    VcaRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.PerVca, LedColourType.Red),
                    VcaVisible = new LedAssignerControlViewModel(),
                    VcaPanelVisible = new LedAssignerControlViewModel(),

                    Fader = new LedSwitchAssignerControlViewModel(),
                    FaderMute = new LedAssignerControlViewModel(),
                    FaderVisible = new LedAssignerControlViewModel(),
                    FaderPanelVisible = new LedAssignerControlViewModel(),

                    Master = new LedSwitchAssignerControlViewModel(),
                    MasterRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.PerMaster, LedColourType.Red),
                    DryMasterRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.PerDryMaster, LedColourType.Red),
                    MasterVisible = new LedAssignerControlViewModel(),
                    MasterPanelVisible = new LedAssignerControlViewModel(),

                    Stem = new LedSwitchAssignerControlViewModel(),
                    StemRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.PerStem, LedColourType.Red),
                    DryStemRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.PerDryStem, LedColourType.Red),
                    StemVisible = new LedAssignerControlViewModel(),
                    StemPanelVisible = new LedAssignerControlViewModel(),

                    Aux = new LedSwitchAssignerControlViewModel(),
                    AuxRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.PerAux, LedColourType.Red),
                    DryAuxRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.PerDryAux, LedColourType.Red),
                    AuxVisible = new LedAssignerControlViewModel(),
                    AuxPanelVisible = new LedAssignerControlViewModel(),

                    Routing = new StripRouting(),

                    EQSelected = new LedSwitchAssignerControlViewModel(),
                    EQGraph = new EQDisplayViewModel(50, 6),
                    Panner = new PannerViewModel(bindaural: false, mono: true),
                    SelectPanner = new LedSwitchAssignerControlViewModel(),

                    DspDeallocated = new LedSwitchAssignerControlViewModel(),

                    AuxesViewModel = new AuxNumPanelViewModel("AuxPanel."),
                    StemViewModel = new AuxNumPanelViewModel("StemPanel."),
                    SwitchCombiner = new StripSwitchCombinerViewModel(LedColourType.Orange),
                    SnapshotProtect = new LedAssignerControlViewModel()
                });
        }

        /// <summary>
        /// Backing field for Number. It starts at 0, which the setter treats as unassigned.
        /// </summary>
        int idAndrootName;
        public int Number
        {
            get { return idAndrootName; }
            set
            {
                // Only a positive stored value locks the number. Setting 3 and then 5 throws on
                // the second set. Setting 0 or -2 first leaves it unlocked, so a later set of 4
                // still succeeds.
                if (idAndrootName > 0)
                    throw new InvalidOperationException("Strip has already been assigned a number");
                idAndrootName = value;
            }
        }

        /// <summary>
        /// Created with orange LEDs, unlike the red route indicators. It is loaded last in Load, in
        /// its own sub-scope.
        /// </summary>
        public StripSwitchCombinerViewModel SwitchCombiner { get; private set; }

        public InputSectionViewModel InputSection { get; private set; }
        /// <summary>
        /// Has a public setter, unlike the neighbouring section properties. The same holds for the
        /// mute group, VCA, fader, master, stem, aux and snapshot properties below.
        /// </summary>
        public InputSectionStatesViewModel InputSectionStates { get; set; }
        public DynamicsViewModel DynamicsSection { get; private set; }
        public AllPassContextViewModel AllPass { get; private set; }
        public InsertPointViewModel InsertA { get; private set; }
        public InsertPointViewModel InsertB { get; private set; }

        public RouteNamesAssignerControlViewModel OutputRoutes { get; private set; }

        public StripRouting Routing { get; private set;}
        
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
        /// <summary>
        /// Built in Load under the "Strip." prefix rather than through the dictionary.
        /// </summary>
        public LedSwitchAssignerControlViewModel DspDeallocated { get; private set; }

        /// <summary>
        /// The two panels share a type and differ only in the name prefix given to the constructor.
        /// Both are loaded directly by the strip scope.
        /// </summary>
        public AuxNumPanelViewModel AuxesViewModel { get; private set; }
        public AuxNumPanelViewModel StemViewModel { get; private set; }

        /// <summary>
        /// The outer using disposes the strip scope after every child has been bound, including the
        /// nested combiner scope, which closes first.
        /// </summary>
        public override void Load()
        {
            // Regularity PerStrip with Regular = Number ties every control built below to this
            // strip's number. If Number is still 0, 0 is what the scope receives.
            using (var sScope = new AssignerScope { Regularity = AssignerRegularity.PerStrip, Regular = Number })
            {
                // These ten children are loaded straight into the strip scope with no added
                // prefix. Each one resolves its own names inside it.
                sScope.Load(InputSection, InputSectionStates, DynamicsSection, Routing, AllPass, InsertA, InsertB, Panner, AuxesViewModel, StemViewModel);

                // Extend adds the "StripMiniEQ." prefix for the graph. EQSelected reaches the same
                // prefix by spelling "StripMiniEQ.Selected" in full in the dictionary, so both sit
                // under one name group.
                EQGraph.LoadInScope(sScope.Extend("StripMiniEQ."));

                // A single control gets a prefixed scope plus a short name. Here that is
                // "StripPannerButton." with "PannerButton".
                SelectPanner.BuildAssignerControl(sScope.Extend("StripPannerButton."), "PannerButton");

                // Same pattern as the panner button: "Strip." is the prefix and "DSPDeallocated"
                // is the name.
                DspDeallocated.BuildAssignerControl(sScope.Extend("Strip."), "DSPDeallocated");

                // The dictionary is keyed by control instance, so each key must be distinct. If
                // two properties were set to the same instance, the collection initializer would
                // throw ArgumentException when Load runs. Names such as "OutputSection.Routes" or
                // "StripControls.SnapshotProtect" carry their own dotted prefix instead of using
                // Extend. The rest are built directly under the strip scope.
                sScope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        { EQSelected, "StripMiniEQ.Selected" },

                        { OutputRoutes, "OutputSection.Routes" },

                        { MuteGroups, "MGButton" },
                        { MgInList, "MGInList" },
                        { MuteGroupsVisible, "MGVisible" },
                        { MuteGroupsPanelVisible, "MGPanelVisible" },
                        
                        { SafeOn, "SafeOn" },

                        { VCA, "VCAButton" },
                        { VcaRoutesIndicator, "VCARoutesIndicator" },
                        { VcaVisible, "VCAVisible" },
                        { VcaPanelVisible, "VCAPanelVisible" },
                        
                        { Fader, "FaderButton" },
                        { FaderMute, "FaderMute" },
                        { FaderVisible, "FaderVisible" },
                        { FaderPanelVisible, "FaderPanelVisible" },
                        
                        { Master, "MasterButton" },
                        { MasterRoutesIndicator, "MasterRoutesIndicator" },
                        { DryMasterRoutesIndicator, "DryMasterRoutesIndicator" },
                        { MasterVisible, "MasterVisible" },
                        { MasterPanelVisible, "MasterPanelVisible" },

                        { Stem, "StemButton" },
                        { StemRoutesIndicator, "StemRoutesIndicator" },
                        { DryStemRoutesIndicator, "DryStemRoutesIndicator" },
                        { StemVisible, "StemVisible" },
                        { StemPanelVisible, "StemPanelVisible" },

                        { Aux, "AuxButton" },
                        { AuxRoutesIndicator, "AuxRoutesIndicator" },
                        { DryAuxRoutesIndicator, "DryAuxRoutesIndicator" },
                        { AuxVisible, "AuxVisible" },
                        { AuxPanelVisible, "AuxPanelVisible" },
                        {SnapshotProtect,"StripControls.SnapshotProtect" },
                    });

                // The "GlobalStripControls." sub-scope is opened only for the switch combiner. Its
                // using ends before the strip scope is disposed.
                using (var cScope = sScope.Extend("GlobalStripControls."))
                    SwitchCombiner.LoadInScope(cScope);
            }
        }
    }
}
