/*
 * Builds the tablet's path-processing page. It is a container view model that owns one child view
 * model per processing section, plus the buttons, labels and LEDs for the selected path, and binds
 * them all to assigner controls under one instance prefix. The constructor creates and registers
 * the children. Load then binds the controls in a per-console scope with regular 1 and creates the
 * two selected-path group assigners, so Load must run before SetFollowsSmallScreen. Inserts A and
 * B each report a rack type and a rack slot, and only the active insert decides which rack slot's
 * effect functions the tablet FX screen is assigned to.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerGroups;
using PRIRORA.ViewModel.Effects;
using PRIRORA.AssignerLib;
using PRIRORA.Effects.ViewModels;
using PRIRORA.LiveTabletBridge.AssignerConfig;
using PRIRORA.LiveTabletBridge.MVVM.PathProcessing.Effects;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing
{
    public class PathProcessingRootVm : ContainerViewModel
    {
        /// <summary>
        /// Tracks the selected path under this instance's prefix; HasSelectedPath only reports
        /// whether it holds a valid path.
        /// </summary>
        private readonly TabletSelectedPath m_selectedPath;
        /// <summary>
        /// Stays null until Load creates it, which is why SetFollowsSmallScreen depends on Load
        /// having run first.
        /// </summary>
        private TabletSelectedPathGroupAssigner m_tabletSelectedPathGroupAssigner;
        /// <summary>
        /// Works like the assigner above, but for controls whose function group name also carries
        /// the instance prefix, so each tablet instance gets its own instanced function group.
        /// </summary>
        private TabletSelectedPathGroupAssigner m_tabletSelectedPathGroupAssignerForInstancedControls;

        //Insert A
        private readonly FxDisplayViewModel m_insertAViewModel;
        /// <summary>
        /// Insert A's slot view model; while insert A is active, its slot id picks the function
        /// group for the FX screen.
        /// </summary>
        private readonly EffectsRackSlotIdViewModel m_insertASlotViewModel;
        /// <summary>
        /// Backing field for InsertAEffectsRackType; it holds NoType until insert A's first rack
        /// type event arrives.
        /// </summary>
        public EffectsRackType m_insertAEffectsRackType = EffectsRackType.NoType;
        
        //Insert B
        private readonly FxDisplayViewModel m_insertBViewModel;
        private readonly EffectsRackSlotIdViewModel m_insertBSlotViewModel;
        private EffectsRackType m_insertBEffectsRackType = EffectsRackType.NoType;

        /// <summary>
        /// Prepended to control and group names built by this page, so several tablet instances do
        /// not collide.
        /// </summary>
        private readonly string m_instancePrefix;
        
        public TabletEqVm EqViewModel { get; private set; }
        public TabletDynamicsVm DynamicsViewModel { get; private set; }
        public TabletAuxVm AuxViewModel { get; private set; }
        public TabletStemVm StemViewModel { get; private set; }
        public TabletMasterVm MasterViewModel { get; private set; }
        public TabletPanVm PanViewModel { get; private set; }
        public TabletVcaMgVm VcaMgViewModel { get; private set; }
        public TabletAllPassAndDelayVm AllPassAndDelayViewModel { get; private set; }
        public TabletInputVm InputViewModel { get; private set; }
        public LedSwitchAssignerControlViewModel PrevChan { get; private set; }
        public LedSwitchAssignerControlViewModel NextChan { get; private set; }
        public LabelDisplayViewModel CurrentChan { get; private set; }
        public LabelDisplayViewModel CurrentChannelType { get; private set; }
        public LabelDisplayViewModel CurrentChannelDisplay { get; private set; }
        public LabelDisplayViewModel Format { get; private set; }
        public LedAssignerControlViewModel PathColour { get; private set; }
        public PathFader PathFader { get; private set; }
        public LedSwitchAssignerControlViewModel EQIn { get; private set; }
        public LedSwitchAssignerControlViewModel FilterIn { get; private set; }
        public LedSwitchAssignerControlViewModel CompIn { get; private set; }
        public LedSwitchAssignerControlViewModel GateIn { get; private set; }
        public LedSwitchAssignerControlViewModel DelayIn { get; private set; }
        public LedSwitchAssignerControlViewModel AllPassIn { get; private set; }
        public LedSwitchAssignerControlViewModel InsAIn { get; private set; }
        public LedSwitchAssignerControlViewModel InsBIn { get; private set; }
        /// <summary>
        /// A single lock switch shared by the aux, stem and master view models, which receive this
        /// same instance in their constructors.
        /// </summary>
        private LedSwitchAssignerControlViewModel SurfaceLock { get; set; }
        public EffectsContainer Effects { get; private set; }


        /// <summary>
        /// Chooses which insert drives the FX screen. The constructor starts with A active and B
        /// inactive, and each of the two setters below leaves exactly one of them true.
        /// </summary>
        public bool InsertAIsActive { get; private set; }
        public bool InsertBIsActive { get; private set; }

        public EffectsRackType InsertAEffectsRackType
        {
            get { return m_insertAEffectsRackType; }
            set
            {
                // Returning early on an equal value keeps OnPropertyChanged from firing when
                // nothing changed; the insert B property below does the same.
                if (m_insertAEffectsRackType == value) 
                    return;
                m_insertAEffectsRackType = value;
                OnPropertyChanged("InsertAEffectsRackType");
            }
        }

        public EffectsRackType InsertBEffectsRackType
        {
            get { return m_insertBEffectsRackType; }
            set
            {
                if (m_insertBEffectsRackType == value) 
                    return;
                m_insertBEffectsRackType = value;
                OnPropertyChanged("InsertBEffectsRackType");
            }
        }

        public PathProcessingRootVm(string instancePrefix)
        {
            m_instancePrefix = instancePrefix;
            m_selectedPath = new TabletSelectedPath(m_instancePrefix);
            PathFader = new PathFader(m_instancePrefix);
            AddChildren(PathFader);
            EqViewModel = new TabletEqVm(m_instancePrefix);
            AddChildren(EqViewModel);
            DynamicsViewModel = new TabletDynamicsVm(m_instancePrefix);
            AddChildren(DynamicsViewModel);
            // SurfaceLock has to exist before the aux, stem and master view models are created,
            // because each one takes it as a constructor argument.
            AddChildren(SurfaceLock = new LedSwitchAssignerControlViewModel());
            AuxViewModel = new TabletAuxVm(m_instancePrefix, SurfaceLock);
            AddChildren(AuxViewModel);
            StemViewModel = new TabletStemVm(m_instancePrefix, SurfaceLock);
            AddChildren(StemViewModel);
            MasterViewModel = new TabletMasterVm(m_instancePrefix, SurfaceLock);
            AddChildren(MasterViewModel);
            PanViewModel = new TabletPanVm(m_instancePrefix);
            AddChildren(PanViewModel);
            VcaMgViewModel = new TabletVcaMgVm(m_instancePrefix);
            AddChildren(VcaMgViewModel);
            AllPassAndDelayViewModel = new TabletAllPassAndDelayVm(m_instancePrefix);
            AddChildren(AllPassAndDelayViewModel);
            InputViewModel = new TabletInputVm(m_instancePrefix);
            AddChildren(InputViewModel);
            AddChildren(PrevChan = new LedSwitchAssignerControlViewModel());
            AddChildren(NextChan = new LedSwitchAssignerControlViewModel());
            AddChildren(CurrentChan = new LabelDisplayViewModel());
            AddChildren(CurrentChannelType = new LabelDisplayViewModel());
            AddChildren(CurrentChannelDisplay = new LabelDisplayViewModel());
            AddChildren(Format = new LabelDisplayViewModel());
            AddChildren(PathColour = new LedAssignerControlViewModel());
            AddChildren(EQIn = new LedSwitchAssignerControlViewModel());
            AddChildren(FilterIn = new LedSwitchAssignerControlViewModel());
            AddChildren(CompIn = new LedSwitchAssignerControlViewModel());
            AddChildren(GateIn = new LedSwitchAssignerControlViewModel());
            AddChildren(DelayIn = new LedSwitchAssignerControlViewModel());
            AddChildren(AllPassIn = new LedSwitchAssignerControlViewModel());
            AddChildren(InsAIn = new LedSwitchAssignerControlViewModel());
            AddChildren(InsBIn = new LedSwitchAssignerControlViewModel());
            AddChildren(Effects = new EffectsContainer());
            // InsertBIsActive keeps its default of false, so insert A drives the FX screen until
            // SetInsertBIsActive is called.
            InsertAIsActive = true;

            //Insert A
            m_insertAViewModel = new FxDisplayViewModel();
            // The insert view models are not added as children; Load binds them by name instead.
            // Both the rack type events and the slot events feed the FX screen assignment.
            m_insertAViewModel.RackTypeChanged += m_selectedFxA_RackTypeChanged;
            m_insertASlotViewModel = new EffectsRackSlotIdViewModel();
            m_insertASlotViewModel.EffectsRackSlotIdChanged += m_selectedFxA_SlotChanged;

            //Insert B
            m_insertBViewModel = new FxDisplayViewModel();
            m_insertBViewModel.RackTypeChanged += m_selectedFxB_RackTypeChanged;
            m_insertBSlotViewModel = new EffectsRackSlotIdViewModel();
            m_insertBSlotViewModel.EffectsRackSlotIdChanged += m_selectedFxB_SlotChanged;
        }

        public bool HasSelectedPath()
        {
            return m_selectedPath.HasValidPath();
        }

        public override void Load()
        {
            base.Load();
            // The regular is 1, as the group assigners below use.
            var scope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerConsole,
                Regular = 1,
                NamePrefix = m_instancePrefix
            };
            // Effects loads in the same scope, so its controls share this instance's prefix and
            // regular 1.
            scope.Load(Effects);
            m_insertAViewModel.BuildAssignerControl(scope,"InsertA.SelectedFX");
            m_insertASlotViewModel.BuildAssignerControl(scope,"InsertASlot");
            m_insertBViewModel.BuildAssignerControl(scope,"InsertB.SelectedFX");
            m_insertBSlotViewModel.BuildAssignerControl(scope,"InsertBSlot");
            scope.BuildAssignerControl(SurfaceLock,"TabletLock");
            // Binds each key to the function named by its value within the scope; the Bypass
            // entries target the press button of each processing bypass.
            scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                {PrevChan, "PrevChan"},
                {NextChan, "NextChan"},
                {CurrentChan, "ChannelName"},
                {CurrentChannelType, "SelectedChannelType"},
                {CurrentChannelDisplay, "SelectedChannelDisplay"},
                {Format, "Format"},
                {PathColour, "PathColour"},
                {EQIn, "BypassEQ.PressButton"},
                {FilterIn, "BypassFilter.PressButton"},
                {CompIn, "BypassComp.PressButton"},
                {GateIn, "BypassGate.PressButton"},
                {DelayIn, "BypassDelay.PressButton"},
                {AllPassIn, "BypassAllPass.PressButton"},
                {InsAIn, "InsertAInButton"},
                {InsBIn, "InsertBInButton"},
            }
            );

           
            // The function id points at the front panel small screen's selected path, and the
            // control id is this instance's own TabletSelectedPath at the Here location. Both
            // group assigners below receive this same pair.
            var functionId = new NetworkFunctionId("SmallScreenSelectedPath",AssignerRegularity.PerConsole,0,0,AssignerFunctionLocation.FrontPanel);
            var controlId = new NetworkFunctionId(m_instancePrefix + "TabletSelectedPath",AssignerRegularity.PerConsole,0,0,AssignerFunctionLocation.Here);
            // Groups this instance's path-processing controls against the shared
            // TabletPathProcessingFunctions group, driven by the selected-path ids above.
            m_tabletSelectedPathGroupAssigner = new TabletSelectedPathGroupAssigner(m_instancePrefix + "TabletPathProcessingControls",
                AssignerRegularity.PerConsole, 1, "TabletPathProcessingFunctions", "Overview",controlId,functionId);
            // The instanced variant: both the control group and the function group names carry the
            // instance prefix.
            m_tabletSelectedPathGroupAssignerForInstancedControls = new TabletSelectedPathGroupAssigner(m_instancePrefix + "TabletPathProcessingControlsWithInstancedFunctions",
                AssignerRegularity.PerConsole, 1, m_instancePrefix + "TabletPathProcessingInstancedFunctions", "Overview", controlId, functionId);
        }
        /// <summary>
        /// Requires Load to have run, since both assigners are created there. The same flag goes to
        /// both assigners so the two control groups follow the same path source.
        /// </summary>
        public void SetFollowsSmallScreen(bool shouldFollowSmallScreen)
        {
            m_tabletSelectedPathGroupAssigner.SetShouldFollowSmallScreen(shouldFollowSmallScreen);
            m_tabletSelectedPathGroupAssignerForInstancedControls.SetShouldFollowSmallScreen(shouldFollowSmallScreen);
        }
        /// <summary>
        /// Always stores the new rack type, so the property stays current even for an inactive
        /// insert. The FX screen is re-routed only while insert A is active, using A's slot view
        /// model, whose slot id picks the function group.
        /// </summary>
        private void m_selectedFxA_RackTypeChanged(RackEffect rackEffectType)
        {
            InsertAEffectsRackType = rackEffectType.RackType;
            if (InsertAIsActive)
            {
                OnSelectedEffectChanged(m_insertASlotViewModel);
            }
        }

        /// <summary>
        /// The event arguments are not read, because the slot id is taken from the view model. The
        /// FX screen is re-routed only while insert A is active.
        /// </summary>
        private void m_selectedFxA_SlotChanged(object obj, EventArgs rackSlot)
        {
            if (InsertAIsActive)
            {
                OnSelectedEffectChanged(m_insertASlotViewModel);
            }
        }

        /// <summary>
        /// Mirrors the insert A handler: the rack type is always stored, but re-routing happens
        /// only while insert B is active.
        /// </summary>
        private void m_selectedFxB_RackTypeChanged(RackEffect rackEffectType)
        {
            InsertBEffectsRackType = rackEffectType.RackType;
            if (InsertBIsActive)
            {
                OnSelectedEffectChanged(m_insertBSlotViewModel);
            }
        }

        private void m_selectedFxB_SlotChanged(object obj,EventArgs rackSlot)
        {
            if (InsertBIsActive)
            {
                OnSelectedEffectChanged(m_insertBSlotViewModel);
            }
        }

        /// <summary>
        /// If the slot id has per-rack-slot regularity, this instance's TabletFXScreen controls are
        /// assigned to the TabletFXFunctions group of that slot. For example, a slot with regular 3
        /// gives FunctionGroupId("TabletFXFunctions", PerRackSlot, 3, 0). A null view model, a null
        /// slot id or any other regularity clears the screen through AssignNoFunctions.
        /// </summary>
        private void OnSelectedEffectChanged(EffectsRackSlotIdViewModel slotModel)
        {
            if (slotModel != null && slotModel.EffectsRackSlotId != null && slotModel.EffectsRackSlotId.Regularity == AssignerRegularity.PerRackSlot)
            {
                Singleton<GroupManager>.Instance.Assign(new ControlGroupId(m_instancePrefix + "TabletFXScreen", AssignerRegularity.PerConsole, 1, 0), new FunctionGroupId("TabletFXFunctions", AssignerRegularity.PerRackSlot, slotModel.EffectsRackSlotId.Regular, 0));
                return;
            }
            Singleton<GroupManager>.Instance.AssignNoFunctions(new ControlGroupId(m_instancePrefix + "TabletFXScreen", AssignerRegularity.PerConsole, 1, 0));
        }

        /// <summary>
        /// Switches the FX screen to insert A straight away, without waiting for A's next slot or
        /// rack type event.
        /// </summary>
        public void SetInsertAIsActive()
        {
            InsertAIsActive = true;
            InsertBIsActive = false;

            OnSelectedEffectChanged(m_insertASlotViewModel);
        }

        public void SetInsertBIsActive()
        {
            InsertAIsActive = false;
            InsertBIsActive = true;

            OnSelectedEffectChanged(m_insertBSlotViewModel);
        }
    }
}
