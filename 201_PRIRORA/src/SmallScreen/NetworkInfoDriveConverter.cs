/*
 * A container view model that creates and registers the path-level child view models, from EqVm
 * and Dynamics through the two insert view models and Effects, plus previous and next channel
 * switches and three channel labels. The constructor also switches the config view's Colour and
 * Ralvodor displays to their simple form. Load loads Effects and binds the five channel controls
 * under fixed names in a per-console scope with Regular 1. LoadPanelSelectionComponents lets an
 * owner pass one scope to every child that is a SelectablePanelViewModel, such as the panner.
 */
using PRIRORA.SmallScreen.Data;
using System.Collections.Generic;
using PRIRORA.SmallScreen.Shared.Data.PathDetails;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;
using System.Linq;
using PanVm = PRIRORA.SmallScreen.Data.PanVm;

namespace SmallScreen
{
    sealed class NetworkInfoDriveConverter : ContainerViewModel
    {
        private PRIRORA.SmallScreen.Data.EqVm eqVm;
        private LiveDynamicsSectionViewModel dynamicsVm;
        private PanVm pannerVm;
        /// <summary>
        /// Aux, Stem and Master share the SsBusVm type and differ only in the name passed to its
        /// constructor.
        /// </summary>
        private PRIRORA.SmallScreen.Data.SsBusVm auxVm;
        private PRIRORA.SmallScreen.Data.SsBusVm stemVm;
        private PRIRORA.SmallScreen.Data.SsBusVm masterVm;
        private StemMasterVm stemMasterVm;
        private PRIRORA.SmallScreen.Data.TimeVm timeVm;
        private SSInputVm inputVm;
        private SSVcaMgVm vcaMgVm;
        private SSFaderVm faderVm;
        private PathConfigVm configViewModel;
        private PRIRORA.SmallScreen.Data.SsInsertVm insertAVm;
        private PRIRORA.SmallScreen.Data.SsInsertVm insertBVm;
        private PRIRORA.SmallScreen.Data.EffectsContainer effectsVm;
        private PRIRORA.UIFramework.Assigner.LedSwitchAssignerControlViewModel prevChanViewModel;
        private PRIRORA.UIFramework.Assigner.LedSwitchAssignerControlViewModel nextChanViewModel;

        private LabelDisplayViewModel channelTypeView;
        private LabelDisplayViewModel channelDisplayView;
        private LabelDisplayViewModel channelNameView;

        public NetworkInfoDriveConverter()
        {
            // Effects must be set before the insert view models are built, since both take it as a
            // constructor argument.
            AddChildren(Effects = new EffectsContainer());
            // Each assignment goes through the property setter and returns the instance to
            // AddChildren, so every property assigned here refers to a registered child.
            AddChildren(EqVm = new PRIRORA.SmallScreen.Data.EqVm(),
                        Dynamics = new LiveDynamicsSectionViewModel(AssignerRegularity.PerConsole, 1),
                        Panner = new PanVm(),
                        Aux = new SsBusVm("Aux"),
                        Stem = new SsBusVm("Stem"),
                        Master = new SsBusVm("Master"),
                        TimeViewModel = new PRIRORA.SmallScreen.Data.TimeVm(),
                        Input = new PRIRORA.SmallScreen.Data.SSInputVm(),
                        VcaMg = new PRIRORA.SmallScreen.Data.SSVcaMgVm(),
                        Fader = new PRIRORA.SmallScreen.Data.SSFaderVm(),
                        ConfigViewModel = new PathConfigVm(AssignerRegularity.PerConsole),
                        InsertAVm = new PRIRORA.SmallScreen.Data.SsInsertVm("InsertA", Effects),
                        InsertBVm = new PRIRORA.SmallScreen.Data.SsInsertVm("InsertB", Effects));

            // The navigation switches and labels become children here but are bound to assigner
            // names only in Load.
            AddChildren(PrevChan = new LedSwitchAssignerControlViewModel(),
                NextChan = new LedSwitchAssignerControlViewModel(),
                SelectedChannelDisplay = new LabelDisplayViewModel(),
                SelectedChannelType = new LabelDisplayViewModel(),
                ChannelName = new LabelDisplayViewModel());

            // This has to follow the AddChildren call above, because it reads ConfigViewModel and
            // its parts.
            ConfigViewModel.Colour.UseSimpleDisplay = true;
            ConfigViewModel.Ralvodor.UseSimpleDisplay = true;
            // Ralvodor width is fixed at 70 for the compact layout.
            ConfigViewModel.Ralvodor.RalvodorWidth = 70;
        }

        public IEnumerable<SelectablePanelViewModel> SelectablePanelViewModels
        {
            // OfType filters Children lazily, so each read re-enumerates and reflects the children
            // at that moment; a child counts only if its type derives from
            // SelectablePanelViewModel, as PanVm does.
            get { return this.Children.OfType<SelectablePanelViewModel>(); }
        }

        public PRIRORA.SmallScreen.Data.EqVm EqVm
        {
            get { return eqVm; }
            private set { eqVm = value; }
        }

        public LiveDynamicsSectionViewModel Dynamics
        {
            get { return dynamicsVm; }
            private set { dynamicsVm = value; }
        }

        /// <summary>
        /// The public setter only replaces the field; the instance registered in the constructor
        /// stays in Children.
        /// </summary>
        public PanVm Panner
        {
            get { return pannerVm; }
            set { pannerVm = value; }
        }

        public PRIRORA.SmallScreen.Data.SsBusVm Aux
        {
            get { return auxVm; }
            private set { auxVm = value; }
        }

        public PRIRORA.SmallScreen.Data.SsBusVm Stem
        {
            get { return stemVm; }
            private set { stemVm = value; }
        }

        public PRIRORA.SmallScreen.Data.SsBusVm Master
        {
            get { return masterVm; }
            private set { masterVm = value; }
        }

        public StemMasterVm StemMaster
        {
            get { return stemMasterVm; }
            private set { stemMasterVm = value; }
        }

        public PRIRORA.SmallScreen.Data.TimeVm TimeViewModel
        {
            get { return timeVm; }
            private set { timeVm = value; }
        }

        public PRIRORA.SmallScreen.Data.SSInputVm Input
        {
            get { return inputVm; }
            private set { inputVm = value; }
        }

        public PRIRORA.SmallScreen.Data.SSVcaMgVm VcaMg
        {
            get { return vcaMgVm; }
            private set { vcaMgVm = value; }
        }

        public PRIRORA.SmallScreen.Data.SSFaderVm Fader
        {
            get { return faderVm; }
            private set { faderVm = value; }
        }

        public PathConfigVm ConfigViewModel
        {
            get { return configViewModel; }
            private set { configViewModel = value; }
        }

        public PRIRORA.SmallScreen.Data.SsInsertVm InsertAVm
        {
            get { return insertAVm; }
            private set { insertAVm = value; }
        }

        public PRIRORA.SmallScreen.Data.SsInsertVm InsertBVm
        {
            get { return insertBVm; }
            private set { insertBVm = value; }
        }

        /// <summary>
        /// Replacing Effects here changes neither the child list nor the container already handed
        /// to InsertAVm and InsertBVm.
        /// </summary>
        public PRIRORA.SmallScreen.Data.EffectsContainer Effects
        {
            get { return effectsVm; }
            set { effectsVm = value; }
        }

        public PRIRORA.UIFramework.Assigner.LedSwitchAssignerControlViewModel PrevChan
        {
            get { return prevChanViewModel; }
            private set { prevChanViewModel = value; }
        }

        public PRIRORA.UIFramework.Assigner.LedSwitchAssignerControlViewModel NextChan
        {
            get { return nextChanViewModel; }
            private set { nextChanViewModel = value; }
        }

        public PRIRORA.UIFramework.Assigner.LabelDisplayViewModel SelectedChannelType
        {
            get { return channelTypeView; }
            private set { channelTypeView = value; }
        }

        public PRIRORA.UIFramework.Assigner.LabelDisplayViewModel SelectedChannelDisplay
        {
            get { return channelDisplayView; }
            private set { channelDisplayView = value; }
        }

        public PRIRORA.UIFramework.Assigner.LabelDisplayViewModel ChannelName
        {
            get { return channelNameView; }
            private set { channelNameView = value; }
        }

        /// <summary>
        /// base.Load runs before the scope is opened; the scope is disposed when the using block
        /// ends, after Effects has loaded and the controls are bound.
        /// </summary>
        public override void Load()
        {
            base.Load();
            using (var scope = new AssignerScope {Regularity = AssignerRegularity.PerConsole, Regular = 1})
            {
                scope.Load(Effects);

                // Each control is bound to a name equal to its property name.
                scope.BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
                {
                    {PrevChan, "PrevChan"},
                    {NextChan, "NextChan"},
                    {SelectedChannelDisplay, "SelectedChannelDisplay"},
                    {SelectedChannelType, "SelectedChannelType"},
                    {ChannelName, "ChannelName"},
                });
            }
        }

        /// <summary>
        /// The caller owns the scope and its prefix; PartitionCollectionDriveConverter passes one
        /// extended with "PanelButtons.". Every selectable child loads into that same scope.
        /// </summary>
        public void LoadPanelSelectionComponents(AssignerScope scope)
        {
            foreach (SelectablePanelViewModel current in SelectablePanelViewModels)
            {
                current.LoadSelectionComponents(scope);
            }
        }
    }
}
