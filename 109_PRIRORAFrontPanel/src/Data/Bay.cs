/*
 * Models one console bay as a container of child view models and wires its assigner controls. The
 * constructor creates the screen query, bay section selector, DSP-deallocated LED switch, channel
 * details and effects children and registers them with the container. Load then binds the LED
 * switch to its function inside a per-bay assigner scope, and HandleMakeInitialAssignments sets up
 * the initial group assignments. FunctionsLocationProvider is a shared exported part that reports
 * every function as located here.
 */
using PRIRORA.ChannelView.ViewModels.Live.ChannelStrips;
using PRIRORA.ChannelView.ViewModels.Live.ScreenQuery;
using PRIRORA.UtilsLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.FrontPanel.AssignerConfig.GroupBuilders;
using PRIRORA.AssignerGroups;
using ChannelView.ViewModels.Live.DetailsWindow;
using System.ComponentModel.Composition;
using PRIRORA.Effects.ViewModels.Live;

namespace PRIRORA.FrontPanel.Data
{
    public sealed class Bay : ContainerViewModel
    {
        #region public constants
        public const AssignerRegularity Regularity = AssignerRegularity.PerBay;
        #endregion

        #region public constructors
        public Bay()
        {
            // Each property is assigned inside the argument list, so the properties and the
            // registered children refer to the same five instances.
            AddChildren(ScreenQueryVm = new ScreenQueryViewModel(),
                BaySectionSelector = new BaySectionSelectorViewModel(),
                DspDeallocated = new LedSwitchAssignerControlViewModel(), 
                ChannelDetails = new ChannelDetailsViewModel(), 
                EffectsVm = new Effects.ViewModels.Live.EffectsViewModel( "Effects" ) );
        }

        public void HandleMakeInitialAssignments()
        {
            // The section selector makes its own assignments first; then the preset navigator
            // control group and the selected menu pages control group are each paired with their
            // function group.
            BaySectionSelector.MakeInitialAssignments();
            Singleton<GroupManager>.Instance.Assign( SurfaceGroups.PresetNavigatorControlGroupId, SurfaceGroups.PresetNavigatorFunctionGroupId );
            Singleton<GroupManager>.Instance.Assign(SurfaceGroups.SelectedMenuPagesControlGroupId, SurfaceGroups.SelectedMenuPagesFunctionGroupId);
        }
        #endregion

        #region public properties
        public ScreenQueryViewModel ScreenQueryVm { get; private set; }
        public BaySectionSelectorViewModel BaySectionSelector { get; private set; }

        public LedSwitchAssignerControlViewModel DspDeallocated { get; private set; }

        public ChannelDetailsViewModel ChannelDetails { get; }

        public EffectsViewModel EffectsVm { get; private set; }
        #endregion

        #region public methods
        public override void Load()
        {
            base.Load();
            // The scope uses the per-bay regularity with Regular set to its minimum, and the using
            // block disposes it once the binding is built.
            using (var assigner = new AssignerScope
            {
                Regularity = Regularity, Regular = AssignerRegularityHelper.Min(Regularity)
            })
            {
                assigner.Extend("MasterSelectedPath.").BuildAssignerControl(this.DspDeallocated, "DSPDeallocated");
            }
        }
        #endregion
    }

    [Export(typeof(IProvidesFunctionsLocation)), PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class FunctionsLocationProvider : IProvidesFunctionsLocation
    {
        public FunctionsLocationProvider()
        {
        }

        /// <summary>
        /// The function id is not examined, so the result is the same for any id.
        /// </summary>
        public AssignerFunctionLocation GetFunctionsLocation(FunctionId functionId)
        {
            // All A16 functions are currently local.
            return AssignerFunctionLocation.Here;
        }
    }
}
