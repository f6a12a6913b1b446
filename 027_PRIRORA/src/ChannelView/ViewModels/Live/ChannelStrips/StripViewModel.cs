/*
 * Builds the view model for one numbered channel strip and binds each of its controls to the
 * assigner. The constructor creates every child control in a single AddChildren call, gives all
 * assigner controls one shared update-settings object, and connects the visibility and unlock
 * handlers. Load then opens a per-strip assigner scope and binds each child under a name in that
 * scope or in a prefixed sub-scope. After that, LED-state events from the view-selected buttons,
 * and changes in section availability, are passed on to PanelVisibilities so that the strip's
 * context panels can be shown or hidden.
 */
using System.Collections.Generic;
using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.UIFramework.Assigner;
using ChannelView.ViewModels.Common.ChannelStrips;
using ChannelView.ViewModels.Live.Common;
using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow;
using PRIRORA.ChannelView.ViewModels.Live.DetailsWindow.Buses;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.ViewModel;
using PRIRORA.ViewModel.Auxes;
using PRIRORA.ViewModel.Channel;
using PRIRORA.ViewModel.Helper;
using PRIRORA.ViewModels.DetailsWindow;
using InsertPointViewModel = ChannelView.ViewModels.Live.Common.InsertPointViewModel;
using AssignerControlBuilderViewModel = PRIRORA.UIFramework.Assigner.AssignerControlViewModel;

namespace ChannelView.ViewModels.Live.ChannelStrips
{
    using System;

    /// <summary>
    /// Owns one strip's children, created once in the constructor, and exposes them through
    /// read-only properties for binding. AddChildren must run before Load, because Load reads those
    /// children and expects none of them to be null.
    /// </summary>
    public sealed class StripViewModel : ContainerViewModel
    {
        /// <summary>
        /// One shared instance is handed to every assigner control in the tree. Changing
        /// UiIsVisible here therefore changes the dispatcher priority of all of them at once.
        /// </summary>
        private readonly FunctionSettings functionSettings;
	    /// <summary>
	    /// Set from the constructor argument. It is used as the Regular value of the per-strip
	    /// assigner scope in Load and of the ChannelBarVisibility tally, so both resolve against
	    /// the same strip.
	    /// </summary>
	    private readonly Int32 channelNumber;
        /// <summary>
        /// Not passed to AddChildren, so the tree actions in the constructor do not reach it. Its
        /// IsVisibleChanged event is what feeds functionSettings.UiIsVisible.
        /// </summary>
        private readonly VisibilityTally  channelBarVisibility; 	
        /// <summary>
        /// Built from sectionAvailabilities, so it depends on that field being assigned first in
        /// the constructor's argument list.
        /// </summary>
        private readonly PanelVisibilitiesViewModel panelVisibilities;
        /// <summary>
        /// Bound under "AssignedRegularityRegular". Its AvailabilitiesChanged event drives
        /// OnAvailabilitiesChanged, which reapplies every panel visibility.
        /// </summary>
        private readonly SectionAvailabilitiesViewModel sectionAvailabilities;
	    /// <summary>
	    /// Its LED state is the unlock state pushed to every IUnlockable in the tree, both at
	    /// construction and on each later change.
	    /// </summary>
	    private readonly LedAssignerControlViewModel allowSetIn;
	    private readonly StripSwitchCombinerViewModel switchCombiner;
        private readonly InputSectionViewModel inputSection;
		private readonly DynamicsViewModel dynamicsSection;
        private readonly RouteNamesAssignerControlViewModel outputRoutes;
        private readonly StripRouting routing;
        private readonly EQDisplayViewModel eqGraph;
        private readonly PannerViewModel panner;
        private readonly LedSwitchAssignerControlViewModel mgButton;
        private readonly LedSwitchAssignerControlViewModel auxButton;
        private readonly LedSwitchAssignerControlViewModel stemButton;
        private readonly LedSwitchAssignerControlViewModel vcaButton;
        private readonly LedSwitchAssignerControlViewModel masterButton;
        private readonly LedSwitchAssignerControlViewModel faderButton;
        private readonly LedSwitchAssignerControlViewModel panButton;
        private readonly LedSwitchAssignerControlViewModel dynamicsButton;
        private readonly LedSwitchAssignerControlViewModel eqButton;
        private readonly LedSwitchAssignerControlViewModel allPassDelayButton;
        
        private readonly LedSwitchAssignerControlViewModel insertAButton;
        private readonly LedSwitchAssignerControlViewModel insertBButton;
		private readonly LedSwitchAssignerControlViewModel ralvodorButton;
        /// <summary>
        /// Both insert points take the routing object in their constructor, so routing has to be
        /// created earlier in the same argument list.
        /// </summary>
        private readonly InsertPointViewModel insertA;
        private readonly InsertPointViewModel insertB;
        private readonly IntListViewModel mgInList;
        private readonly BoolLedStateViewModel safeOn;
        private readonly LedAssignerControlViewModel faderMute;
        private readonly BusRoutesIndicatorViewModel auxRoutesIndicator;
        private readonly BusRoutesIndicatorViewModel dryAuxRoutesIndicator;
        private readonly BusRoutesIndicatorViewModel stemRoutesIndicator;
        private readonly BusRoutesIndicatorViewModel dryStemRoutesIndicator;
        private readonly BusRoutesIndicatorViewModel masterRoutesIndicator;
        private readonly BusRoutesIndicatorViewModel dryMasterRoutesIndicator;
        private readonly BusRoutesIndicatorViewModel vcaRoutesIndicator;
        private readonly LedAssignerControlViewModel snapshotProtect;
        private readonly LedSwitchAssignerControlViewModel dspDeallocated;
	    /// <summary>
	    /// Each of these panel view models is given a name prefix in the constructor rather than a
	    /// prefixed scope in Load.
	    /// </summary>
	    private readonly AuxNumPanelViewModel auxesViewModel;
		private readonly AuxNumPanelViewModel stemViewModel;
        private readonly MasterNumPanelViewModel masterViewModel;
        private readonly VcaListViewModel vcaList;
        private readonly RalvodorDetailsViewModel ralvodor;
        private readonly MuteGroupsViewModel muteGroupVm;
        private readonly ChannelStripVcasViewModel vcasVm;
        private readonly ChannelStripFaderPanelViewModel faderPanelVm;
        private readonly FaderContextPanelViewModel faderContextVm;
        private readonly LedSwitchAssignerControlViewModel selectedBarButton;
        private readonly ChannelStripFunctionViewModel functionVm;
        private readonly AssignedPathRegularsViewModel assignedItems;
        /// <summary>
        /// These three are not readonly because they are assigned through private property setters
        /// inside the constructor's AddChildren call, not through their fields.
        /// </summary>
        private AllPassBoxViewModel allPassBox;
        private AllPassDisplayViewModel allPassDisplay;
        private LabelDisplayViewModel delayValue;
        private readonly PathRecallProtectIndicatorViewModel pathRecallProtectIndicators;
        private readonly BoolLedStateViewModel pathRecallProtectOn;

        /// <summary>
        /// Each ViewSelected control is bound under the "LowerContextDisplay." scope in Load. Its
        /// LED-state change is forwarded to the matching PanelVisibilities update by the handlers
        /// that AttachContextDisplayHandlers attaches.
        /// </summary>
        private readonly LedSwitchAssignerControlViewModel      mgViewSelected;
        private readonly LedSwitchAssignerControlViewModel      vcaViewSelected;
        private readonly LedSwitchAssignerControlViewModel      masterViewSelected;
        private readonly LedSwitchAssignerControlViewModel      faderViewSelected; 
        private readonly LedSwitchAssignerControlViewModel      stemViewSelected;
        private readonly LedSwitchAssignerControlViewModel      auxViewSelected;
        private readonly LedSwitchAssignerControlViewModel      eqViewSelected;
        private readonly LedSwitchAssignerControlViewModel      dynamicsViewSelected;
        private readonly LedSwitchAssignerControlViewModel		pannerViewSelected;
        private readonly LedSwitchAssignerControlViewModel      allPassDelayViewSelected;
        private readonly LedSwitchAssignerControlViewModel      insertAViewSelected;
        private readonly LedSwitchAssignerControlViewModel      insertBViewSelected;

	    /// <summary>
	    /// The number identifies the strip in both the assigner scope and the visibility tally.
	    /// Nothing here checks its range.
	    /// </summary>
	    public StripViewModel(int number)
        {
            // Created first, because the tree action further down hands this same instance to
            // every assigner control.
            this.functionSettings = new FunctionSettings();
            this.channelNumber = number;

        	// C# evaluates arguments left to right, so each assignment here takes effect before
        	// the next argument runs. This is why InsertA and InsertB can read this.Routing, and
        	// PanelVisibilities can read this.SectionAvailabilities: moving routing or
        	// sectionAvailabilities below the items that use them would pass null.
        	this.AddChildren(
                this.allowSetIn = new LedAssignerControlViewModel(),
                this.inputSection = new InputSectionViewModel(),
                this.InputSectionStates = new InputSectionStatesViewModel(),
                this.dynamicsSection = new DynamicsViewModel(""),
                this.AllPassBox = new AllPassBoxViewModel(),
                this.allPassDelayButton = new LedSwitchAssignerControlViewModel(),
                this.routing = new StripRouting(),
                this.insertAButton = new LedSwitchAssignerControlViewModel(),
                this.insertBButton = new LedSwitchAssignerControlViewModel(),
                this.insertA = new InsertPointViewModel(this.Routing, "A"),
                this.insertB = new InsertPointViewModel(this.Routing, "B"),
                this.outputRoutes = new RouteNamesAssignerControlViewModel(),
                this.mgButton = new LedSwitchAssignerControlViewModel(),
                this.mgInList = new IntListViewModel(),
                this.safeOn = new BoolLedStateViewModel(),
                this.vcaButton = new LedSwitchAssignerControlViewModel(),
                this.vcaRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.PerVca, LedColourType.Red),
                this.faderButton = new LedSwitchAssignerControlViewModel(),
                this.faderMute = new LedAssignerControlViewModel(),
                this.masterButton = new LedSwitchAssignerControlViewModel(),
                this.masterRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.PerMaster, LedColourType.Red),
                this.dryMasterRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.PerDryMaster, LedColourType.Red),
                this.stemButton = new LedSwitchAssignerControlViewModel(),
                this.stemRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.PerStem, LedColourType.Red),
                this.dryStemRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.PerDryStem, LedColourType.Red),
                this.auxButton = new LedSwitchAssignerControlViewModel(),
                this.auxRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.PerAux, LedColourType.Red),
                this.dryAuxRoutesIndicator = new BusRoutesIndicatorViewModel(AssignerRegularity.PerDryAux, LedColourType.Red),
                this.eqButton = new LedSwitchAssignerControlViewModel(),
                this.eqGraph = new EQDisplayViewModel(50, 6),
                this.panner = new PannerViewModel(false , true),
                this.panButton = new LedSwitchAssignerControlViewModel(),
                this.dspDeallocated = new LedSwitchAssignerControlViewModel(),
                this.auxesViewModel = new AuxNumPanelViewModel("AuxPanel."),
                this.stemViewModel = new AuxNumPanelViewModel("StemPanel."),
                this.masterViewModel = new MasterNumPanelViewModel("MasterPanel."),
                this.switchCombiner = new StripSwitchCombinerViewModel(LedColourType.Orange),
                this.snapshotProtect = new LedAssignerControlViewModel(),
                this.vcaList = new VcaListViewModel(),
                this.vcasVm = new ChannelStripVcasViewModel(8),
                this.muteGroupVm = new MuteGroupsViewModel(),
                this.faderPanelVm = new ChannelStripFaderPanelViewModel(),
                this.faderContextVm = new FaderContextPanelViewModel(),
                this.dynamicsButton = new LedSwitchAssignerControlViewModel(),
                this.ralvodorButton = new LedSwitchAssignerControlViewModel(),
                this.selectedBarButton = new LedSwitchAssignerControlViewModel(),
                this.ralvodor = new RalvodorDetailsViewModel(),
                this.functionVm = new ChannelStripFunctionViewModel(),
                this.assignedItems = new AssignedPathRegularsViewModel(true, true, true),
                this.sectionAvailabilities = new SectionAvailabilitiesViewModel(),
                this.panelVisibilities = new PanelVisibilitiesViewModel(this.SectionAvailabilities),
                this.AllPassGraphInDisplay = new AllPassDisplayViewModel(200),
                this.delayValue = new LabelDisplayViewModel(),
                this.pathRecallProtectIndicators = new PathRecallProtectIndicatorViewModel(),
                this.pathRecallProtectOn = new BoolLedStateViewModel(),
                this.mgViewSelected = new LedSwitchAssignerControlViewModel(),
                this.vcaViewSelected = new LedSwitchAssignerControlViewModel(),
                this.masterViewSelected = new LedSwitchAssignerControlViewModel(),
                this.faderViewSelected = new LedSwitchAssignerControlViewModel(),
                this.stemViewSelected = new LedSwitchAssignerControlViewModel(),
                this.auxViewSelected = new LedSwitchAssignerControlViewModel(),
                this.eqViewSelected = new LedSwitchAssignerControlViewModel(),
                this.dynamicsViewSelected = new LedSwitchAssignerControlViewModel(),
                this.pannerViewSelected = new LedSwitchAssignerControlViewModel(),
                this.allPassDelayViewSelected = new LedSwitchAssignerControlViewModel(),
                this.insertAViewSelected = new LedSwitchAssignerControlViewModel(),
                this.insertBViewSelected = new LedSwitchAssignerControlViewModel());

        	// Runs after AddChildren so that the AssignerControlViewModel children just added
        	// receive the shared settings object.
        	PerformTreeAction<AssignerControlViewModel>(action => action.PrepareDisplayUpdateParams = this.functionSettings);

        	// Reads this.Number, which already holds channelNumber because that field was set at
        	// the start of the constructor.
        	this.channelBarVisibility = new VisibilityTally("ChannelBarVisibility", AssignerRegularity.PerStrip, this.Number, 0);
            // Until this event first fires, UiIsVisible stays at its default of false. Until then,
            // UseLowPriorityDispatcherUpdates reports true, so updates start at low priority.
            this.ChannelBarVisibility.IsVisibleChanged += (sender, args) => this.functionSettings.UiIsVisible = this.ChannelBarVisibility.IsVisible;

        	// Kept in a local so the same delegate serves both as the event handler and as the
        	// initial call below. It reads AllowSetIn.BoolLedState each time it runs, rather than
        	// capturing the value once.
        	EventHandler unlockableChildren = (sender, args) => PerformTreeAction<IUnlockable>(action => action.SetUnlockState(this.AllowSetIn.BoolLedState));
            this.AllowSetIn.BoolLedStateChanged += unlockableChildren;
            // The event only fires when the state changes, so this direct call makes every
            // IUnlockable match the current AllowSetIn state at construction.
            unlockableChildren(this, EventArgs.Empty);
            // Must come after AddChildren, because it subscribes to the ViewSelected controls and
            // to InputSectionStates.InputViewSelected. If either were still null, the subscription
            // would throw.
            this.AttachContextDisplayHandlers();
        }

        public int Number
        {
            get { return this.channelNumber; }
        }

        public VisibilityTally ChannelBarVisibility
        {
            get { return this.channelBarVisibility; }
        }

        public PanelVisibilitiesViewModel PanelVisibilities
        {
            get { return this.panelVisibilities; }
        }

        public SectionAvailabilitiesViewModel SectionAvailabilities
        {
            get { return this.sectionAvailabilities; }
        }

        public LedAssignerControlViewModel AllowSetIn
        {
            get { return this.allowSetIn; }
        }

        public StripSwitchCombinerViewModel SwitchCombiner
        {
            get { return this.switchCombiner; }
        }

        public InputSectionViewModel InputSection
        {
            get { return this.inputSection; }   
        }

		/// <summary>
		/// Unlike the other children, this one has a public setter. The handler attached in
		/// AttachContextDisplayHandlers stays on whichever instance was present at construction.
		/// </summary>
		public InputSectionStatesViewModel InputSectionStates { get; set; }

		public DynamicsViewModel DynamicsSection
		{
			get { return this.dynamicsSection; }
		}

        public RouteNamesAssignerControlViewModel OutputRoutes
        {
            get { return this.outputRoutes; }
        }

	    /// <summary>
	    /// Returned from the field, so it is only non-null after the routing argument in
	    /// AddChildren has been evaluated. This is what lets the insert points read it during
	    /// construction.
	    /// </summary>
	    public StripRouting Routing
        {
            get { return this.routing; }
        }

        public EQDisplayViewModel EQGraph
        {
            get { return this.eqGraph; }
        }

	    public PannerViewModel Panner
        {
            get { return this.panner; }
        }

	    public LedSwitchAssignerControlViewModel MgButton
        {
            get { return this.mgButton; }
        }

	    public LedSwitchAssignerControlViewModel AuxButton
        {
            get { return this.auxButton; }
        }

	    public LedSwitchAssignerControlViewModel StemButton
        {
            get { return this.stemButton; }
        }

	    public LedSwitchAssignerControlViewModel VcaButton
        {
            get { return this.vcaButton; }
        }

	    public LedSwitchAssignerControlViewModel MasterButton
        {
            get { return this.masterButton; }
        }

	    public LedSwitchAssignerControlViewModel FaderButton
        {
            get { return this.faderButton; }
        }

	    public LedSwitchAssignerControlViewModel PanButton
        {
            get { return this.panButton; }
        }
     	
     	public LedSwitchAssignerControlViewModel DynamicsButton
        {
            get { return this.dynamicsButton; }
        }
     	
     	public LedSwitchAssignerControlViewModel EqButton
        {
            get { return this.eqButton; }
        }
     	
     	public LedSwitchAssignerControlViewModel AllPassDelayButton
        {
            get { return this.allPassDelayButton; }
        }
     	
     	public LedSwitchAssignerControlViewModel InsertAButton
        {
            get { return this.insertAButton; }
        }
     	
     	public LedSwitchAssignerControlViewModel InsertBButton
        {
            get { return this.insertBButton; }
        }

		public LedSwitchAssignerControlViewModel RalvodorButton
		{
			get { return ralvodorButton; }
		}

		public InsertPointViewModel InsertA
        {
            get {return this.insertA;}
        }

        public InsertPointViewModel InsertB
        {
            get {return this.insertB;}
        }

        public IntListViewModel MgInList
        {
            get { return this.mgInList; }
        }

        public BoolLedStateViewModel SafeOn
        {
            get { return this.safeOn; }
        }

        public BusRoutesIndicatorViewModel VcaRoutesIndicator
        {
            get { return this.vcaRoutesIndicator; }
        }

        public LedAssignerControlViewModel FaderMute
        {
            get { return this.faderMute; }
        }

        public BusRoutesIndicatorViewModel MasterRoutesIndicator
        {
            get { return this.masterRoutesIndicator; }
        }

        public BusRoutesIndicatorViewModel DryMasterRoutesIndicator
        {
            get { return this.dryMasterRoutesIndicator; }
        }

        public BusRoutesIndicatorViewModel StemRoutesIndicator
        {
            get { return this.stemRoutesIndicator; }
        }

        public BusRoutesIndicatorViewModel DryStemRoutesIndicator
        {
            get { return this.dryStemRoutesIndicator; }
        }

        public BusRoutesIndicatorViewModel AuxRoutesIndicator
        {
            get { return this.auxRoutesIndicator; }
        }

        public BusRoutesIndicatorViewModel DryAuxRoutesIndicator
        {
            get { return this.dryAuxRoutesIndicator; }
        }

        public LedAssignerControlViewModel SnapshotProtect
        {
            get { return this.snapshotProtect; }
        }

        public VcaListViewModel VcaList
        {
            get { return this.vcaList; }
        }

        public LedSwitchAssignerControlViewModel DspDeallocated
        {
            get { return this.dspDeallocated; }
        }

		public AuxNumPanelViewModel AuxesViewModel
		{
			get { return this.auxesViewModel; }
		}

		public AuxNumPanelViewModel StemViewModel
		{
			get { return this.stemViewModel; }
		}

		public MasterNumPanelViewModel MasterViewModel
		{
			get { return this.masterViewModel; }
		}

        public ChannelStripVcasViewModel VcasVm
        {
            get { return this.vcasVm; }
        }

        public MuteGroupsViewModel MuteGroupVm
        {
            get { return this.muteGroupVm; }
        }

        public ChannelStripFaderPanelViewModel FaderPanelVm
        {
            get { return this.faderPanelVm; }
        }

        public FaderContextPanelViewModel FaderContextVm
        {
            get { return this.faderContextVm; }
        }

        public LedSwitchAssignerControlViewModel SelectedBarButton
        {
            get { return this.selectedBarButton; }
        }

		public RalvodorDetailsViewModel Ralvodor
		{
			get { return ralvodor; }
		}

		public ChannelStripFunctionViewModel FunctionVm
        {
            get { return this.functionVm; }
        }

        public AssignedPathRegularsViewModel AssignedItems
        {
            get { return this.assignedItems; }
        }

        /// <summary>
        /// The private setter is used only by the constructor, during its AddChildren call.
        /// </summary>
        public AllPassBoxViewModel AllPassBox
        {
            get { return this.allPassBox; }
            private set { this.allPassBox = value; }
        }

        /// <summary>
        /// The property name differs from its field, allPassDisplay. In Load it is loaded under the
        /// "StripAllPass." scope.
        /// </summary>
        public AllPassDisplayViewModel AllPassGraphInDisplay
        {
            get { return this.allPassDisplay; }
            private set { this.allPassDisplay = value; }
        }

        /// <summary>
        /// Assigned through its field in the constructor. In Load it is built under the
        /// "StripAllPass." scope, under the name "DelayValue".
        /// </summary>
        public LabelDisplayViewModel DelayValue
        {
            get { return this.delayValue; }
            private set { this.delayValue = value; }
        }

        public PathRecallProtectIndicatorViewModel PathRecallProtectIndicators
        {
            get { return this.pathRecallProtectIndicators; }
        }

        public BoolLedStateViewModel PathRecallProtectOn
        {
            get { return this.pathRecallProtectOn; }
        }

        public LedSwitchAssignerControlViewModel MgViewSelected
        {
            get { return this.mgViewSelected; }
        }

        public LedSwitchAssignerControlViewModel VcaViewSelected
        {
            get { return this.vcaViewSelected; }
        }

        public LedSwitchAssignerControlViewModel MasterViewSelected
        {
            get { return this.masterViewSelected; }  
        }

        public LedSwitchAssignerControlViewModel FaderViewSelected
        {
            get { return this.faderViewSelected; }  
        }

        public LedSwitchAssignerControlViewModel StemViewSelected
        {
            get { return this.stemViewSelected; }  
        }

        public LedSwitchAssignerControlViewModel AuxViewSelected
        {
            get { return this.auxViewSelected; }  
        }

        public LedSwitchAssignerControlViewModel EQViewSelected
        {
            get { return this.eqViewSelected; }
        }

        public LedSwitchAssignerControlViewModel DynamicsViewSelected
        {
            get { return this.dynamicsViewSelected; }
        }

        public LedSwitchAssignerControlViewModel PannerViewSelected
        {
            get { return this.pannerViewSelected; }
        }

        public LedSwitchAssignerControlViewModel AllPassDelayViewSelected
        {
            get { return this.allPassDelayViewSelected; }
        }

        public LedSwitchAssignerControlViewModel InsertAViewSelected
        {
            get { return this.insertAViewSelected; }
        }

        public LedSwitchAssignerControlViewModel InsertBViewSelected
        {
            get { return this.insertBViewSelected; }
        }

        /// <summary>
        /// Every binding here is made inside a scope with Regularity PerStrip and Regular equal to
        /// Number. Children therefore resolve against this strip only. Names given to an extended
        /// scope are relative to that scope's prefix, not to the strip scope.
        /// </summary>
        public override void Load ()
        {
            // Disposed at the end of the block. All loading and building has to happen inside it,
            // including the nested extended scopes.
            using (var stripScope = new AssignerScope
			                        	{
			                        		Regularity = AssignerRegularity.PerStrip,
			                        		Regular = this.Number,
			                        	})
            {
                // These children load themselves directly in the strip scope, with no extra
                // prefix.
                stripScope.Load(
                    this.InputSection, this.InputSectionStates, this.DynamicsSection, this.Routing, InsertA, InsertB, Panner, AuxesViewModel, StemViewModel,
                    MasterViewModel, VcaList, FaderPanelVm, this.FaderContextVm);

                // The mini EQ display is loaded in a sub-scope under the "StripMiniEQ." prefix.
                // The same prefix is used below for the EQ Selected and ViewSelected buttons, but
                // those are passed as full names in the strip scope.
                this.EQGraph.LoadInScope(stripScope.Extend("StripMiniEQ."));

                // ExtendAndLoad takes a map from prefix to loader, so more prefixed sections could
                // be added as extra entries. Here it holds only the all-pass box.
                stripScope.ExtendAndLoad(new Dictionary<string, ILoadsInAssignerScope> { {"StripAllPassDelay.", AllPassBox }});
                // "StripAllPass." is extended twice, once here for the graph and once on the next
                // statement for the delay label. Both bind under the same prefix.
                this.AllPassGraphInDisplay.LoadInScope(stripScope.Extend("StripAllPass."));
                // In these maps the control is the key and the name is the value. A duplicate
                // control in one initializer would throw an ArgumentException when the dictionary
                // is built, but two controls may share a name.
                stripScope.Extend("StripAllPass.").BuildAssignerControls(                    
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        { this.DelayValue, "DelayValue" },
                    });
                
                ((AssignerControlBuilderViewModel)this.PanButton).BuildAssignerControl(stripScope.Extend("StripPanner."), "Selected");

                ((AssignerControlBuilderViewModel)this.DspDeallocated).BuildAssignerControl(stripScope.Extend("Strip."), "DSPDeallocated");

                // Bound directly in the strip scope. A dotted name such as "InsertA.Selected" is
                // written out in full instead of using an extended scope; PanButton above, by
                // contrast, uses the "StripPanner." scope with "Selected".
                stripScope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    { this.AllowSetIn , "AllowSetIn"},
                    { this.InsertAButton, "InsertA.Selected" } ,
                    { this.InsertBButton, "InsertB.Selected" },
                    { this.EqButton, "StripMiniEQ.Selected" },
                    { this.DynamicsButton, "StripMiniDynamics.Selected" },
                    { this.OutputRoutes, "OutputSection.Routes" },			
					
                    // BankStrip
                    { this.MgButton, "MGButton" },
                    { this.MgInList, "MGInList" },
                    { this.SafeOn, "SafeOn" },

                    // VcaStrip
                    { this.VcaButton, "VCAButton" },
                    { this.VcaRoutesIndicator, "VCARoutesIndicator"  },

                    // MainFader
                    { this.FaderButton , "FaderButton"},
                    { this.FaderMute , "FaderMute"},

					// MasterStrip
                    { this.MasterButton , "MasterButton"},
                    { this.MasterRoutesIndicator , "MasterRoutesIndicator"},
                    { this.DryMasterRoutesIndicator , "DryMasterRoutesIndicator"},

                    // AuxStemStrip
                    { this.StemButton , "StemButton"},
                    { this.StemRoutesIndicator , "StemRoutesIndicator"},
                    { this.DryStemRoutesIndicator , "DryStemRoutesIndicator"},

                    { this.AuxButton , "AuxButton"},
                    { this.AuxRoutesIndicator , "AuxRoutesIndicator"},
                    { this.DryAuxRoutesIndicator , "DryAuxRoutesIndicator"},

                    //OptionsStrip
                    { this.SnapshotProtect , "StripControls.SnapshotProtect"},
                    { this.RalvodorButton , "RalvodorButton"},

                    //BarChannelStrip
                    { this.SelectedBarButton , "SelectedBarButton"},

					{ this.AllPassDelayButton , "StripAllPassDelay.Selected"},

                    { this.SectionAvailabilities , "AssignedRegularityRegular"},

                    { this.PathRecallProtectIndicators, "PathRecallProtectIndicators" },
                    { this.PathRecallProtectOn, "PathRecallProtectOn" },
                });

				// Unlike the other extended scopes in this method, this one is disposed right
				// after the switch combiner has loaded.
				using (var strips = stripScope.Extend("GlobalStripControls."))
				{
					this.SwitchCombiner.LoadInScope(strips);
				}

				// The names here match the ViewSelected fields to their panels. Each control's LED
				// changes then reach PanelVisibilities through AttachContextDisplayHandlers.
				stripScope.Extend("LowerContextDisplay.").BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                {
                    { this.MgViewSelected ,	"MgPanel.ViewSelected" },
                    { this.VcaViewSelected , "VcaPanel.ViewSelected" },
                    { this.MasterViewSelected , "MasterPanel.ViewSelected" },
                    { this.FaderViewSelected , "FaderPanel.ViewSelected" },
                    { this.StemViewSelected , "StemPanel.ViewSelected" },
                    { this.AuxViewSelected , "AuxPanel.ViewSelected" },
                    { this.EQViewSelected , "StripMiniEQ.ViewSelected" },
                    { this.DynamicsViewSelected , "StripMiniDynamics.ViewSelected" },
                    { this.PannerViewSelected , "StripPanner.ViewSelected" },			
                    { this.AllPassDelayViewSelected	, "StripAllPassDelay.ViewSelected"},
                    { this.InsertAViewSelected ,"InsertA.ViewSelected" },
                    { this.InsertBViewSelected , "InsertB.ViewSelected" },
                 });

                // VcasVm, MuteGroupVm, PanelVisibilities and AssignedItems load in the strip scope
                // itself. Ralvodor and FunctionVm each get their own prefix.
                this.VcasVm.LoadInScope(stripScope);
                this.MuteGroupVm.LoadInScope(stripScope);
				this.Ralvodor.LoadInScope(stripScope.Extend("RalvodorControl."));
				this.FunctionVm.LoadInScope(stripScope.Extend("StripFP."));
                // PanelVisibilities is loaded after the buttons and availabilities have been
                // built, which is the order their states are first read in.
                this.PanelVisibilities.LoadInScope(stripScope);
                this.AssignedItems.LoadInScope(stripScope);
            }           
        }

        /// <summary>
        /// Every handler reads the current LED state from its source control instead of using event
        /// data. A change is therefore applied as the control's state at the moment it is handled.
        /// </summary>
        private void AttachContextDisplayHandlers()
        {
            this.MgViewSelected.BoolLedStateChanged += this.OnMgViewSelectedChanged;
            this.AuxViewSelected.BoolLedStateChanged += this.OnAuxViewSelectedChanged;
            this.StemViewSelected.BoolLedStateChanged += this.OnStemViewSelectedChanged;
            this.MasterViewSelected.BoolLedStateChanged += this.OnMasterViewSelectedChanged;
            this.VcaViewSelected.BoolLedStateChanged += this.OnVcaViewSelectedChanged;
            this.EQViewSelected.BoolLedStateChanged += this.OnEqViewSelectedChanged;
            this.DynamicsViewSelected.BoolLedStateChanged += this.OnDynamicsViewSelectedChanged;
            // OnPannerViewSelectedChanged takes no parameters, so it is attached through a lambda
            // rather than as a method group.
            this.PannerViewSelected.BoolLedStateChanged += (a, b) => this.OnPannerViewSelectedChanged();
            this.AllPassDelayViewSelected.BoolLedStateChanged += this.OnAllPassDelayViewSelectedChanged;
            this.InsertAViewSelected.BoolLedStateChanged += this.OnInsertAViewSelectedChanged;
            this.InsertBViewSelected.BoolLedStateChanged += this.OnInsertBViewSelectedChanged;
            this.FaderViewSelected.BoolLedStateChanged += this.OnFaderViewSelectedChanged;
            // Attached to the InputSectionStates instance that exists at construction. Load does
            // not attach it again.
            this.InputSectionStates.InputViewSelected.BoolLedStateChanged += this.OnInputViewSelectedChanged;
            // This is the only handler here whose source is not a button. It reapplies all panel
            // states from the section buttons, not from the ViewSelected controls.
            this.SectionAvailabilities.AvailabilitiesChanged += this.OnAvailabilitiesChanged;
        }
        /// <summary>
        /// Each of the following handlers forwards the ViewSelected LED state of one section to the
        /// PanelVisibilities update for that section. For example, MgViewSelected becoming lit
        /// calls UpdateMgRoutingContextDisplayState with its current state.
        /// </summary>
        private void OnMgViewSelectedChanged(Object sender, EventArgs args)
        {
                                                this.PanelVisibilities.
                                                     UpdateMgRoutingContextDisplayState(this.MgViewSelected.BoolLedState);
        }

        private void OnAuxViewSelectedChanged(Object sender, EventArgs args)
        {
                                                this.PanelVisibilities.
                                                  UpdateAuxRoutingContextDisplayState(this.AuxViewSelected.BoolLedState);
        }

        private void OnStemViewSelectedChanged(Object sender, EventArgs args)
        {
                                                this.PanelVisibilities.
                                                  UpdateStemRoutingContextDisplayState(this.StemViewSelected.BoolLedState);
        }

        private void OnMasterViewSelectedChanged(Object sender, EventArgs args)
        {
                                                this.PanelVisibilities.
                                                  UpdateMasterRoutingContextDisplayState(this.MasterViewSelected.BoolLedState);
        }

        private void OnVcaViewSelectedChanged(Object sender, EventArgs args)
        {
                                                this.PanelVisibilities.
                                                  UpdateVcaRoutingContextDisplayState(this.VcaViewSelected.BoolLedState);
        }

        private void OnEqViewSelectedChanged(Object sender, EventArgs args)
        {
                                                this.PanelVisibilities.
                                                  UpdateEqContextVisibleState(this.EQViewSelected.BoolLedState);
        }

        private void OnDynamicsViewSelectedChanged(Object sender, EventArgs args)
        {
                                                this.PanelVisibilities.
                                                     UpdateDynContextVisibleState(this.DynamicsViewSelected.BoolLedState);
        }

        /// <summary>
        /// Same pattern as the other handlers, but without sender and args, to match the lambda
        /// that calls it.
        /// </summary>
        private void OnPannerViewSelectedChanged()
        {
                                                this.PanelVisibilities.
                                                     UpdatePanContextVisibleState(this.PannerViewSelected.BoolLedState);
        }

        private void OnAllPassDelayViewSelectedChanged(Object sender, EventArgs args)
        {
                                                this.PanelVisibilities.
                                                UpdateAllPassDelayContextVisibleState(this.AllPassDelayViewSelected.BoolLedState);
        }

        private void OnInsertAViewSelectedChanged(Object sender, EventArgs args)
        {
                                                this.PanelVisibilities.
                                                UpdateInsertAContextVisibleState(this.InsertAViewSelected.BoolLedState);
        }

        private void OnInsertBViewSelectedChanged(Object sender, EventArgs args)
        {
                                                this.PanelVisibilities.
                                                UpdateInsertBContextVisibleState(this.InsertBViewSelected.BoolLedState);
        }

        private void OnFaderViewSelectedChanged(Object sender, EventArgs args)
        {
                                                this.PanelVisibilities.
                                                     UpdateFaderContextVisibleState(this.FaderViewSelected.BoolLedState);
        }

        /// <summary>
        /// Reads from InputSectionStates, not from a control owned by this class. Its state
        /// therefore comes from whichever instance the property currently holds.
        /// </summary>
        private void OnInputViewSelectedChanged(Object sender, EventArgs args)
        {
            this.PanelVisibilities.
                UpdateInputContextVisibleState(this.InputSectionStates.InputViewSelected.BoolLedState);
        }

        /// <summary>
        /// Rebuilds every context panel's visibility after a change in section availability, one
        /// section at a time. The source of each update is the section's main button, such as
        /// MgButton or EqButton, not its ViewSelected control.
        /// </summary>
        private void OnAvailabilitiesChanged(Object sender, EventArgs args)
        {
            // While path recall protection is on, an availability change leaves the panel
            // visibilities as they are. This check reads BoolValue, while the buttons below are
            // read through BoolLedState.
            if(this.PathRecallProtectOn.BoolValue)
                return;
            // The order here does not depend on other updates, because each call sets one panel
            // from one button. An update for a new section has to be added here as well as to
            // AttachContextDisplayHandlers.
            this.PanelVisibilities.
                   UpdateMgRoutingContextDisplayState(this.MgButton.BoolLedState);
                   this.PanelVisibilities.
                   UpdateAuxRoutingContextDisplayState(this.AuxButton.BoolLedState);
                   this.PanelVisibilities.
                   UpdateStemRoutingContextDisplayState(this.StemButton.BoolLedState);
            this.PanelVisibilities.
                   UpdateMasterRoutingContextDisplayState(this.MasterButton.BoolLedState);
            this.PanelVisibilities.
                   UpdateVcaRoutingContextDisplayState(this.VcaButton.BoolLedState);
            this.PanelVisibilities.
                   UpdateEqContextVisibleState(this.EqButton.BoolLedState);
            this.PanelVisibilities.
                   UpdateDynContextVisibleState(this.DynamicsButton.BoolLedState);
            this.PanelVisibilities.
                   UpdatePanContextVisibleState(this.PanButton.BoolLedState);
            this.PanelVisibilities.
                   UpdateAllPassDelayContextVisibleState(this.AllPassDelayButton.BoolLedState);
            this.PanelVisibilities.
                   UpdateInsertAContextVisibleState(this.InsertAButton.BoolLedState);
            this.PanelVisibilities.
                   UpdateInsertBContextVisibleState(this.InsertBButton.BoolLedState);
            // The fader panel follows FaderButton. The input panel, on the next call, follows
            // InputSectionStates.InputPanelButton rather than InputViewSelected.
            this.PanelVisibilities.
                   UpdateFaderContextVisibleState(this.FaderButton.BoolLedState);
            this.PanelVisibilities.
                   UpdateInputContextVisibleState(this.InputSectionStates.InputPanelButton.BoolLedState);
        }

        /// <summary>
        /// A single instance is shared by every assigner control in the strip as the update
        /// parameters those controls use when preparing a display update.
        /// </summary>
        private class FunctionSettings : IViewModelUpdateParams
        {
            /// <summary>
            /// Defaults to false. The strip is treated as hidden until ChannelBarVisibility reports
            /// otherwise.
            /// </summary>
            private bool uiIsVisible;

            /// <summary>
            /// Written only by the ChannelBarVisibility.IsVisibleChanged handler. It is not raised
            /// as a change, so controls pick up a new value the next time they ask.
            /// </summary>
            public bool UiIsVisible
            {
                get { return this.uiIsVisible; }
                set { this.uiIsVisible = value; }
            }

            /// <summary>
            /// Returns the inverse of UiIsVisible. For example, while the channel bar is hidden,
            /// UiIsVisible is false and this returns true, so updates ask for low-priority
            /// dispatching. Once the bar is visible, it returns false.
            /// </summary>
            public bool UseLowPriorityDispatcherUpdates()
            {
                return !this.UiIsVisible;
            }
        }
    }
}
