/*
 * Holds the view model for the channel details window. It is a container that creates and owns
 * every panel, routing, preset, meter and knob child for the selected path and keeps them in step.
 * The constructor adds children in two batches. The first batch holds shared pieces such as
 * presets, path selection, routing and feed points, and the second holds panels that are handed
 * the shared path presets. Event handlers react to a change of selected path, to insert slot or
 * selection changes, to each panel's selection LED and to the bay lock button. Load then binds the
 * children into an assigner scope under fixed names and prefixes.
 */
namespace ChannelView.ViewModels.Live.DetailsWindow
{
    using System.Linq;
    using PRIRORA.ChannelView.ViewModels.Live;
    using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow;
    using PRIRORA.ChannelView.ViewModels.Live.Presets;
    using PRIRORA.Effects.ViewModels.Common;
    using PRIRORA.Effects.ViewModels.Live;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Routing.Remote.Querying;
    using PRIRORA.Routing.ViewModels;
    using PRIRORA.UIFramework.Assigner;
    using PRIRORA.ViewModel;
    using PRIRORA.ViewModel.Presets;
    using PRIRORA.ViewModel.Routing;
    using ChannelView.ViewModels.Common.ChannelStrips;
    /// <summary>
    /// Owns its children through AddChildren, so they belong to this container's child list, and
    /// Load later walks that list to find selectable panels.
    /// </summary>
    public class ChannelDetailsViewModel : ContainerViewModel
    {
        /// <summary>
        /// Raised on every assignment to ChannelDetailsVisible, before the PropertyChanged
        /// notification for that property.
        /// </summary>
        public event System.EventHandler ChannelDetailsVisibleChanged;
        
        /// <summary>
        /// The single presets owner for the window. Its PathPresets and EffectsPresets instances
        /// are shared out to the panels and the effects view, and it is handed whole to both
        /// inserts.
        /// </summary>
        private readonly ChannelDetailsPresetsViewModel presets;
        private readonly OscViewModel oscViewModel;
        /// <summary>
        /// Its LED state drives the unlock state of every IUnlockable in the tree; a lit LED means
        /// locked.
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel bayLockButton;
        /// <summary>
        /// Created only in the constructor; Load builds it and PathRecallProtectOn under the
        /// "BayButtonSelectors." prefix.
        /// </summary>
        private readonly PathRecallProtectIndicatorViewModel pathRecallProtectIndicators;
        private readonly BoolLedStateViewModel pathRecallProtectOn;

        
        /// <summary>
        /// Set to true in the constructor and otherwise changed only through the public setter.
        /// </summary>
        private bool allowedToClose;
        private bool channelDetailsVisible;
        private bool routingMenuIsOpen;
        /// <summary>
        /// Cached OR of all fourteen panel selection LEDs, recomputed by OnPanelSelectionChanged.
        /// </summary>
        private bool anyPanelSelected;
        /// <summary>
        /// Same instance as presets.PathPresets, copied once in the constructor; every panel in the
        /// second AddChildren batch receives this one object.
        /// </summary>
        private PathPresetsViewModel pathPresets;
        private EffectsPresetsViewModel effectPresets;
        private FaderPanelViewModel faderPanel;
        private AllPassDelayControlViewModel allPassDelayVm;
        private PanViewModel panner;
        private BusSendsViewModel busSends;
        private MgsVcasViewModel muteGroupsAndVcaPanel;
        private ChannelDetailsInputViewModel inputViewModel;
        private ChannelDetailsDynamicsViewModel dynamics;
        private ChannelDetailsEQViewModel eqViewModel;
        private ChannelDetailsRalvodorViewModel ralvodorViewModel;
        private ChannelDetailsInsertViewModel insertA;
        private ChannelDetailsInsertViewModel insertB;
        private MeterViewModel bayFXInputMeter;
        private MeterViewModel bayFXOutputMeter;
        private EQDisplayViewModel eq;
        /// <summary>
        /// Built with its own service client context, named after this type, and logical grouping;
        /// the inserts reuse this instance rather than making their own.
        /// </summary>
        private SingleSubjectRoutingViewModel pathRouting;
        private PathAutoRouting pathAutoRouting;
        private SelectedPathViewModel selectedPath;
        private RoutePointAvailabilityViewModel routePointAvailability;
        private EffectContentViewModel effectsVm;
        private GenericEnumValueNameAssignerControlViewModel miscSoloFeed;
        private RealAssignerControlViewModel topDetailsKnob;
        private RealAssignerControlViewModel middleDetailsKnob;
        private RealAssignerControlViewModel bottomDetailsKnob;
        private LedSwitchAssignerControlViewModel topDetailsKnobSelect;
        private LedSwitchAssignerControlViewModel middleDetailsKnobSelect;
        private LedSwitchAssignerControlViewModel bottomDetailsKnobSelect;
        private ValueDisplayStringViewModel paramDisplay;
        private ExtendedLabelGroupViewModel extendedLabels;
        private RouteFeedListViewModel feedPoints;

        
        /// <summary>
        /// Initialises a new instance of the <see cref="ChannelDetailsViewModel" /> class.
        /// </summary>
        public ChannelDetailsViewModel()
        {
            // These go through the property setters, so PropertyChanged fires even during
            // construction. The window starts with the routing menu closed and closing allowed.
            this.RoutingMenuIsOpen = false;
            this.AllowedToClose = true;

            // Order matters within this call. presets must exist before EffectsVm reads
            // presets.EffectsPresets. RoutePointAvailability must exist before PathRouting wraps
            // it in an ExternalInputsRoutingPointLabelGenerator. FeedPoints must exist before the second call hands it to
            // BusSends.
            this.AddChildren(
                this.presets = new ChannelDetailsPresetsViewModel(),
                this.SelectedPath = new SelectedPathViewModel(),
                this.RoutePointAvailability = new RoutePointAvailabilityViewModel(),
                this.PathRouting = new SingleSubjectRoutingViewModel(
                    new ServiceClientContextProvider(this.GetType().ToString()),
                    GroupingMode.Logical,
                    new ExternalInputsRoutingPointLabelGenerator(this.RoutePointAvailability)),
                this.EQ = new EQDisplayViewModel(50, 6),
                this.FeedPoints = new RouteFeedListViewModel(),
                this.PathAutoRouting = new PathAutoRouting(),
                this.MiscSoloFeed = new GenericEnumValueNameAssignerControlViewModel(),
                this.EffectsVm = new EffectContentViewModel("ChannelDetails", this.presets.EffectsPresets),
                this.TopDetailsKnob = new RealAssignerControlViewModel(),
                this.MiddleDetailsKnob = new RealAssignerControlViewModel(),
                this.BottomDetailsKnob = new RealAssignerControlViewModel(),
                this.TopDetailsKnobSelect = new LedSwitchAssignerControlViewModel(),
                this.MiddleDetailsKnobSelect = new LedSwitchAssignerControlViewModel(),
                this.BottomDetailsKnobSelect = new LedSwitchAssignerControlViewModel(),
                this.ParamDisplay = new ValueDisplayStringViewModel(),
                this.ExtendedLabels = new ExtendedLabelGroupViewModel(12, "Label."),
                this.bayLockButton = new LedSwitchAssignerControlViewModel(),
                this.BayFXInputMeter = new MeterViewModel(),
                this.BayFXOutputMeter = new MeterViewModel(),
                this.pathRecallProtectIndicators = new PathRecallProtectIndicatorViewModel(),
                this.pathRecallProtectOn = new BoolLedStateViewModel());

            // PathPresets and EffectPresets point at the same objects presets already holds, so a
            // preset change made through either route is seen by the other. The second AddChildren
            // batch reads PathPresets, so these assignments must stay before it.
            this.PathPresets = this.presets.PathPresets;
            this.EffectPresets = this.presets.EffectsPresets;
            // Subscribed only after PathPresets is set, because OnSelectedPathChanged writes the
            // new path into PathPresets.
            this.SelectedPath.SelectedPath.SelectedPathChanged += this.OnSelectedPathChanged;

            // Every panel here takes the shared PathPresets. The inserts take the whole presets
            // object and, through initializers, the PathRouting and PathAutoRouting created in the
            // first batch, so both slots route through the same objects.
            this.AddChildren(
                this.FaderPanel = new FaderPanelViewModel(this.PathPresets),
                this.AllPassDelayVm = new AllPassDelayControlViewModel(this.PathPresets),
                this.Panner = new PanViewModel(this.PathPresets),
                this.BusSends = new BusSendsViewModel(this.PathPresets) { FeedPoints = this.FeedPoints },
                this.MuteGroupsAndVcaPanel = new MgsVcasViewModel(this.PathPresets),
                this.InputViewModel = new ChannelDetailsInputViewModel(this.PathPresets),
                this.Dynamics = new ChannelDetailsDynamicsViewModel(this.PathPresets),
                this.EQViewModel = new ChannelDetailsEQViewModel(this.PathPresets),
                this.RalvodorViewModel = new ChannelDetailsRalvodorViewModel(this.PathPresets),
                this.InsertA = new ChannelDetailsInsertViewModel(ChannelDetailsInsertViewModel.InsertSlot.InsertSlotA, this.presets) { PathRouting = this.PathRouting, PathAutoRouting = this.PathAutoRouting },
                this.InsertB = new ChannelDetailsInsertViewModel(ChannelDetailsInsertViewModel.InsertSlot.InsertSlotB, this.presets) { PathRouting = this.PathRouting, PathAutoRouting = this.PathAutoRouting },
                this.oscViewModel = new OscViewModel(this.PathPresets));
            // A new rack slot id or a new selection on either insert reruns UpdateEffectSlot, so
            // the effects presets follow whichever insert is active.
            this.InsertA.FxRackSlotId.EffectsRackSlotIdChanged += this.OnInsertChanged;
            this.InsertB.FxRackSlotId.EffectsRackSlotIdChanged += this.OnInsertChanged;
            this.InsertA.Selected.BoolLedStateChanged += this.OnInsertChanged;
            this.InsertB.Selected.BoolLedStateChanged += this.OnInsertChanged;
            // The fourteen subscriptions below match the fourteen flags ORed in
            // OnPanelSelectionChanged. A selection LED added to one list and not the other would
            // leave AnyPanelSelected wrong for that panel. The inserts' Selected events feed this
            // handler as well as OnInsertChanged.
            this.FaderPanel.Selected.BoolLedStateChanged += this.OnPanelSelectionChanged;
            this.AllPassDelayVm.Selected.BoolLedStateChanged += this.OnPanelSelectionChanged;
            this.Panner.Selected.BoolLedStateChanged += this.OnPanelSelectionChanged;
            this.BusSends.AuxSelected.BoolLedStateChanged += this.OnPanelSelectionChanged;
            this.BusSends.MasterSelected.BoolLedStateChanged += this.OnPanelSelectionChanged;
            this.BusSends.StemSelected.BoolLedStateChanged += this.OnPanelSelectionChanged;
            this.MuteGroupsAndVcaPanel.Selected.BoolLedStateChanged += this.OnPanelSelectionChanged;
            this.InputViewModel.Selected.BoolLedStateChanged += this.OnPanelSelectionChanged;
            this.Dynamics.Selected.BoolLedStateChanged += this.OnPanelSelectionChanged;
            this.EQViewModel.Selected.BoolLedStateChanged += this.OnPanelSelectionChanged;
            this.RalvodorViewModel.Selected.BoolLedStateChanged += this.OnPanelSelectionChanged;
            this.InsertA.Selected.BoolLedStateChanged += this.OnPanelSelectionChanged;
            this.InsertB.Selected.BoolLedStateChanged += this.OnPanelSelectionChanged;
            this.OscViewModel.Selected.BoolLedStateChanged += this.OnPanelSelectionChanged;
            // The lock button is watched directly, not through a Selected child, and each toggle
            // pushes a fresh unlock state down the tree.
            this.BayLockButton.BoolLedStateChanged += this.OnBayLockButtonChanged;
            // Runs once at the end so every unlockable child starts out matching the lock button's
            // initial LED, before any toggle happens.
            this.UpdateUnlockState();
        }

        /// <summary>
        /// Gets the local Profile PathPresets, that's the one we use for auto-storing and for buttons like Bay/Channel Copy, Connect
        /// </summary>
        public PathPresetsViewModel PathPresets
        {
            // Never null once the constructor returns; it is assigned before any panel that needs
            // it is built.
            get
            {
                return this.pathPresets;
            }

            private set
            {
                this.pathPresets = value;
            }
        }

        /// <summary>
        /// Gets the Profile EffectsPresets, that's the one we use for auto-storing and for buttons like Bay/Channel Copy, Connect
        /// </summary>
        public EffectsPresetsViewModel EffectPresets
        {
            // The same object as presets.EffectsPresets. UpdateEffectSlot writes the active
            // insert's slot into it through presets.EffectsPresets.
            get
            {
                return this.effectPresets;
            }

            private set
            {
                this.effectPresets = value;
            }
        }

        /// <summary>
        /// Gets einen Wert, der angibt FaderPanel.
        /// </summary>
        public FaderPanelViewModel FaderPanel
        {
            get
            {
                return this.faderPanel;
            }

            private set
            {
                this.faderPanel = value;
            }
        }

        /// <summary>
        /// Gets das All pass delay vm.
        /// </summary>
        public AllPassDelayControlViewModel AllPassDelayVm
        {
            get
            {
                return this.allPassDelayVm;
            }

            private set
            {
                this.allPassDelayVm = value;
            }
        }

        /// <summary>
        /// Gets das Panner.
        /// </summary>
        public PanViewModel Panner
        {
            get
            {
                return this.panner;
            }

            private set
            {
                this.panner = value;
            }
        }

        /// <summary>
        /// Gets the bus sends.
        /// </summary>
        public BusSendsViewModel BusSends
        {
            get
            {
                return this.busSends;
            }

            private set
            {
                this.busSends = value;
            }
        }

        /// <summary>
        /// Gets the MGS panel vm.
        /// </summary>
        public MgsVcasViewModel MuteGroupsAndVcaPanel
        {
            get
            {
                return this.muteGroupsAndVcaPanel;
            }

            private set
            {
                this.muteGroupsAndVcaPanel = value;
            }
        }

        /// <summary>
        /// Gets das input view model.
        /// </summary>
        public ChannelDetailsInputViewModel InputViewModel
        {
            get
            {
                return this.inputViewModel;
            }

            private set
            {
                this.inputViewModel = value;
            }
        }

        /// <summary>
        /// Gets die Dynamics.
        /// </summary>
        public ChannelDetailsDynamicsViewModel Dynamics
        {
            get
            {
                return this.dynamics;
            }

            private set
            {
                this.dynamics = value;
            }
        }

        /// <summary>
        /// Gets das EQ view model.
        /// </summary>
        public ChannelDetailsEQViewModel EQViewModel
        {
            get
            {
                return this.eqViewModel;
            }

            private set
            {
                this.eqViewModel = value;
            }
        }

        /// <summary>
        /// Gets das Ralvodor view model.
        /// </summary>
        public ChannelDetailsRalvodorViewModel RalvodorViewModel
        {
            get
            {
                return this.ralvodorViewModel;
            }

            private set
            {
                this.ralvodorViewModel = value;
            }
        }

        /// <summary>
        /// Gets das Insert a.
        /// </summary>
        public ChannelDetailsInsertViewModel InsertA
        {
            get
            {
                return this.insertA;
            }

            private set
            {
                this.insertA = value;
            }
        }

        /// <summary>
        /// Gets die Insert b.
        /// </summary>
        public ChannelDetailsInsertViewModel InsertB
        {
            get
            {
                return this.insertB;
            }

            private set
            {
                this.insertB = value;
            }
        }

        /// <summary>
        /// Gets the bay FX input meter.
        /// </summary>
        public MeterViewModel BayFXInputMeter
        {
            get
            {
                return this.bayFXInputMeter;
            }

            private set
            {
                this.bayFXInputMeter = value;
            }
        }

        /// <summary>
        /// Gets the bay FX output meter.
        /// </summary>
        public MeterViewModel BayFXOutputMeter
        {
            get
            {
                return this.bayFXOutputMeter;
            }

            private set
            {
                this.bayFXOutputMeter = value;
            }
        }

        /// <summary>
        /// Gets das osc view model.
        /// </summary>
        public OscViewModel OscViewModel
        {
            // Read-only and backed by a readonly field that the second AddChildren batch assigns;
            // OnPanelSelectionChanged reads its Selected LED through this getter.
            get
            {
                return this.oscViewModel;
            }
        }

        /// <summary>
        /// Gets the bay lock button.
        /// </summary>
        public LedSwitchAssignerControlViewModel BayLockButton
        {
            // Read-only and backed by a readonly field, so the instance that ApplyUnlockState
            // reads is the one Load binds as "BayLockButton".
            get
            {
                return this.bayLockButton;
            }
        }

        /// <summary>
        /// Gets das EQ.
        /// </summary>
        public EQDisplayViewModel EQ
        {
            get
            {
                return this.eq;
            }

            private set
            {
                this.eq = value;
            }
        }

        /// <summary>
        /// Gets the path routing.
        /// </summary>
        public SingleSubjectRoutingViewModel PathRouting
        {
            get
            {
                return this.pathRouting;
            }

            private set
            {
                this.pathRouting = value;
            }
        }

        /// <summary>
        /// Gets the path auto routing.
        /// </summary>
        public PathAutoRouting PathAutoRouting
        {
            get
            {
                return this.pathAutoRouting;
            }

            private set
            {
                this.pathAutoRouting = value;
            }
        }

        /// <summary>
        /// Gets das selected path.
        /// </summary>
        public SelectedPathViewModel SelectedPath
        {
            get
            {
                return this.selectedPath;
            }

            private set
            {
                this.selectedPath = value;
            }
        }

        /// <summary>
        /// Gets the route point availability.
        /// </summary>
        public RoutePointAvailabilityViewModel RoutePointAvailability
        {
            get
            {
                return this.routePointAvailability;
            }

            private set
            {
                this.routePointAvailability = value;
            }
        }

        /// <summary>
        /// Gets die Effects vm.
        /// </summary>
        public EffectContentViewModel EffectsVm
        {
            get
            {
                return this.effectsVm;
            }

            private set
            {
                this.effectsVm = value;
            }
        }

        /// <summary>
        /// Gets the misc solo feed.
        /// </summary>
        public GenericEnumValueNameAssignerControlViewModel MiscSoloFeed
        {
            get
            {
                return this.miscSoloFeed;
            }

            private set
            {
                this.miscSoloFeed = value;
            }
        }

        /// <summary>
        /// Gets the top details knob.
        /// </summary>
        public RealAssignerControlViewModel TopDetailsKnob
        {
            get
            {
                return this.topDetailsKnob;
            }

            private set
            {
                this.topDetailsKnob = value;
            }
        }

        /// <summary>
        /// Gets the middle details knob.
        /// </summary>
        public RealAssignerControlViewModel MiddleDetailsKnob
        {
            get
            {
                return this.middleDetailsKnob;
            }

            private set
            {
                this.middleDetailsKnob = value;
            }
        }

        /// <summary>
        /// Gets the bottom details knob.
        /// </summary>
        public RealAssignerControlViewModel BottomDetailsKnob
        {
            get
            {
                return this.bottomDetailsKnob;
            }

            private set
            {
                this.bottomDetailsKnob = value;
            }
        }

        /// <summary>
        /// Gets the top details knob select.
        /// </summary>
        public LedSwitchAssignerControlViewModel TopDetailsKnobSelect
        {
            get
            {
                return this.topDetailsKnobSelect;
            }

            private set
            {
                this.topDetailsKnobSelect = value;
            }
        }

        /// <summary>
        /// Gets the middle details knob select.
        /// </summary>
        public LedSwitchAssignerControlViewModel MiddleDetailsKnobSelect
        {
            get
            {
                return this.middleDetailsKnobSelect;
            }

            private set
            {
                this.middleDetailsKnobSelect = value;
            }
        }

        /// <summary>
        /// Gets the bottom details knob select.
        /// </summary>
        public LedSwitchAssignerControlViewModel BottomDetailsKnobSelect
        {
            get
            {
                return this.bottomDetailsKnobSelect;
            }

            private set
            {
                this.bottomDetailsKnobSelect = value;
            }
        }

        /// <summary>
        /// Gets the param display.
        /// </summary>
        public ValueDisplayStringViewModel ParamDisplay
        {
            get
            {
                return this.paramDisplay;
            }

            private set
            {
                this.paramDisplay = value;
            }
        }

        /// <summary>
        /// Gets the extended labels.
        /// </summary>
        public ExtendedLabelGroupViewModel ExtendedLabels
        {
            get
            {
                return this.extendedLabels;
            }

            private set
            {
                this.extendedLabels = value;
            }
        }

        /// <summary>
        /// Gets the feed points.
        /// </summary>
        public RouteFeedListViewModel FeedPoints
        {
            get
            {
                return this.feedPoints;
            }

            private set
            {
                this.feedPoints = value;
            }
        }

        /// <summary>
        /// Gets die Path recall protect indicator.
        /// </summary>
        public PathRecallProtectIndicatorViewModel PathRecallProtectIndicators
        {
            get
            {
                return this.pathRecallProtectIndicators;
            }
        }

        /// <summary>
        /// Gets the path recall protect on.
        /// </summary>
        public BoolLedStateViewModel PathRecallProtectOn
        {
            get
            {
                return this.pathRecallProtectOn;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether allowed to close [allowed to close].
        /// </summary>
        public bool AllowedToClose
        {
            get
            {
                return this.allowedToClose;
            }

            // Stores the value and raises PropertyChanged on each set, even when the value is
            // unchanged.
            set
            {
                this.allowedToClose = value;
                this.OnPropertyChanged("AllowedToClose");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether channel details visible [channel details visible].
        /// </summary>
        public bool ChannelDetailsVisible
        {
            get
            {
                return this.channelDetailsVisible;
            }

            // Has no equality check, so assigning the current value again still raises
            // ChannelDetailsVisibleChanged and then PropertyChanged.
            set
            {
                this.channelDetailsVisible = value;
                this.OnChannelDetailsVisibleChanged();
                this.OnPropertyChanged("ChannelDetailsVisible");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether routing menu is open [routing menu is open].
        /// </summary>
        public bool RoutingMenuIsOpen
        {
            get
            {
                return this.routingMenuIsOpen;
            }

            set
            {
                this.routingMenuIsOpen = value;
                this.OnPropertyChanged("RoutingMenuIsOpen");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether any panel selected [any panel selected].
        /// </summary>
        public bool AnyPanelSelected
        {
            get
            {
                return this.anyPanelSelected;
            }

            // The setter is public, but the next selection LED change from any of the fourteen
            // panels overwrites whatever value was set here.
            set
            {
                this.anyPanelSelected = value;
                this.OnPropertyChanged("AnyPanelSelected");
            }
        }

        /// <summary>
        /// Loads our ViewModel into the Assigner Control. We build our Layout here.
        /// This equals all paths of our Nodes in the *.xml.
        /// </summary>
        public override void Load()
        {
            // The base class loads first, and only then does this override open its own scope.
            base.Load();
            // One root scope with regularity NotSet serves every load below, and the using block
            // disposes it after PathAutoRouting, the last item, is loaded.
            using (var assignerScope = new AssignerScope { Regularity = AssignerRegularity.NotSet, Regular = AssignerRegularityHelper.Min(AssignerRegularity.NotSet) })
            {
                // The effects content and route point availability load straight into the root
                // scope with no name prefix.
                assignerScope.Load(this.EffectsVm, this.RoutePointAvailability);

                // Only the mini EQ display is loaded under the "BayMiniEQ." prefix, through a
                // one-entry dictionary from prefix to child.
                assignerScope.ExtendAndLoad(new System.Collections.Generic.Dictionary<string, ILoadsInAssignerScope> { { "BayMiniEQ.", this.EQ } });
                // A nested scope adds the "BayButtonSelectors." prefix. Every
                // SelectablePanelViewModel among the children loads its selection parts here,
                // followed by the two recall-protect controls.
                using (var localScope = assignerScope.Extend("BayButtonSelectors."))
                {
                    // OfType filters Children at load time, so any selectable panel added by
                    // either AddChildren call is included without being listed by hand.
                    foreach (var panel in this.Children.OfType<SelectablePanelViewModel>())
                    {
                        panel.LoadSelectionComponents(localScope);
                    }
                    localScope.BuildAssignerControl(this.PathRecallProtectIndicators, "PathRecallProtectIndicators");
                    localScope.BuildAssignerControl(this.PathRecallProtectOn, "PathRecallProtectOn");
                }

                // Maps each control instance to its assigner name, and those names are the layout
                // node paths the Load summary refers to. The dictionary is keyed by instance, so
                // listing the same control twice throws ArgumentException while the dictionary is
                // being built.
                assignerScope.BuildAssignerControls(
                    new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
                        {
                            { this.FeedPoints, "FeedPoints" },
                            { this.MiscSoloFeed, "MiscSolo" },
                            { this.TopDetailsKnob, "TopDetailsKnob" },
                            { this.MiddleDetailsKnob, "MiddleDetailsKnob" },
                            { this.BottomDetailsKnob, "BottomDetailsKnob" },
                            { this.TopDetailsKnobSelect, "TopDetailsKnobSelect" },
                            { this.MiddleDetailsKnobSelect, "MiddleDetailsKnobSelect" },
                            { this.BottomDetailsKnobSelect, "BottomDetailsKnobSelect" },
                            { this.ParamDisplay, "ParamDisplay" },
                            { this.BayLockButton, "BayLockButton" },
                            { this.BayFXInputMeter, "BayFXInputMeter" },
                            { this.BayFXOutputMeter, "BayFXOutputMeter" }
                        });
                // Path auto routing is loaded last, after every named control has been built in
                // the same root scope.
                assignerScope.Load(this.PathAutoRouting);
            }
        }

        
        /// <summary>
        /// Ignores the sender and recomputes from the current LED state, so repeated events give
        /// the same result.
        /// </summary>
        private void OnBayLockButtonChanged(object sender, System.EventArgs e)
        {
            this.UpdateUnlockState();
        }

        private void UpdateUnlockState()
        {
            // Hands ApplyUnlockState to PerformTreeAction for the IUnlockable type. The unlock
            // state is decided per unlockable from the lock LED at the moment of the call.
            this.PerformTreeAction<IUnlockable>(this.ApplyUnlockState);
        }

        private void OnSelectedPathChanged(object sender, System.EventArgs e)
        {
            // The new path is read back from the selected path view model rather than from the
            // event arguments.
            var pathArgs = this.SelectedPath.SelectedPath.SelectedPath;
            // Routing, auto-routing context and path presets are each told the new path's
            // regularity and regular. The effect slot is then refreshed so the effects presets
            // match the active insert again.
            this.PathRouting.SetRoutingProperties(pathArgs.Regularity, pathArgs.Regular, 0);
            this.PathAutoRouting.Context.SetContext(pathArgs, 0);
            this.PathPresets.SetCurrentRegularityAndRegular(pathArgs);
            this.UpdateEffectSlot();
        }

        /// <summary>
        /// Sets the route menu visibility.
        /// </summary>
        /// <param name="routingMenuIsVisible"> If true, routing menu is visible. </param>
        public void SetRouteMenuVisibility(bool routingMenuIsVisible)
        {
            // Goes through RoutingMenuIsOpen so bound views get PropertyChanged.
            this.RoutingMenuIsOpen = routingMenuIsVisible;
        }

        private void OnPanelSelectionChanged(object sender, System.EventArgs e)
        {
            // Recomputes from scratch instead of using the sender, so the result is true if at
            // least one of the fourteen LEDs is lit. For example, turning off Dynamics while EQ
            // stays selected still leaves it true.
            this.AnyPanelSelected = this.FaderPanel.Selected.BoolLedState
                                    || this.AllPassDelayVm.Selected.BoolLedState
                                    || this.Panner.Selected.BoolLedState
                                    || this.BusSends.AuxSelected.BoolLedState
                                    || this.BusSends.MasterSelected.BoolLedState
                                    || this.BusSends.StemSelected.BoolLedState
                                    || this.MuteGroupsAndVcaPanel.Selected.BoolLedState
                                    || this.InputViewModel.Selected.BoolLedState
                                    || this.Dynamics.Selected.BoolLedState
                                    || this.EQViewModel.Selected.BoolLedState
                                    || this.RalvodorViewModel.Selected.BoolLedState
                                    || this.InsertA.Selected.BoolLedState
                                    || this.InsertB.Selected.BoolLedState
                                    || this.OscViewModel.Selected.BoolLedState;
        }

        /// <summary>
        /// Shared by slot id and selection changes on both inserts; the sender is not used.
        /// </summary>
        private void OnInsertChanged(object sender, System.EventArgs e)
        {
            this.UpdateEffectSlot();
        }

        /// <summary>
        /// InsertA wins when both inserts are selected. When neither is selected, nothing is
        /// written and the effects presets keep the last slot set.
        /// </summary>
        private void UpdateEffectSlot()
        {
            if (this.InsertA.Selected.BoolLedState)
            {
                // Takes only the Regular part of the insert's rack slot id and passes it to the
                // shared effects presets.
                var slotA = this.InsertA.FxRackSlotId.EffectsRackSlotId.Regular;
                this.presets.EffectsPresets.SetEffectSlotRegular(slotA);
            }
            else if (this.InsertB.Selected.BoolLedState)
            {
                var slotB = this.InsertB.FxRackSlotId.EffectsRackSlotId.Regular;
                this.presets.EffectsPresets.SetEffectSlotRegular(slotB);
            }
        }

        /// <summary>
        /// Raises the <see cref="ChannelDetailsVisibleChanged" /> event.
        /// </summary>
        protected virtual void OnChannelDetailsVisibleChanged()
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot leave a null to invoke. An override that does not call this base
            // method stops the event from being raised.
            var handler = this.ChannelDetailsVisibleChanged;
            if (handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Passes the inverse of the lock LED, so a lit lock button sets each unlockable to locked
        /// and an unlit one unlocks it.
        /// </summary>
        private void ApplyUnlockState(IUnlockable unlockable)
        {
            unlockable.SetUnlockState(!this.BayLockButton.BoolLedState);
        }
    }
}
