using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Tools
{
    /// <summary>
    ///     View model for the small screen's StereoIdentGenerator effects rack in the rack view.
    /// </summary>
    public class SmallScreenStereoIdentGeneratorViewModel : StereoIdentGeneratorViewModel
    {
        #region Constructor

        /// <summary>
        ///     Constructor.
        /// </summary>
        public SmallScreenStereoIdentGeneratorViewModel() =>
            AddChildren(
                AlignLevelReal = new RealAssignerControlViewModel(),
                AlignLevelLabel = new LabelDisplayViewModel());

        #endregion

        #region Properties

        /// <summary>
        ///     The image to use for the banner within the small screen rack.
        /// </summary>
        public string StereoIdentImage => @"Tools\StereoIdentGenerator\StereoIdentGenerator_57_Banner.png";

        /// <summary>
        ///     Represents the align level in a real domain for UI control configuration.
        /// </summary>
        public RealAssignerControlViewModel AlignLevelReal { get; private set; }

        /// <summary>
        ///     Displays the align level as a label.
        /// </summary>
        public LabelDisplayViewModel AlignLevelLabel { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        ///     Loads the rack in the scope of the given node in the network.
        /// </summary>
        /// <param name="assignerScope">Scope to load the assigners in.</param>
        public override void LoadInScope(AssignerScope assignerScope)
        {
            // The base rack's controls are bound before the small screen's own align level
            // controls.
            base.LoadInScope(assignerScope);

            // Each child is bound to the node parameter named beside it, so the real control and
            // the label both follow the node's align level.
            assignerScope.BuildAssignerControls(new()
            {
                {AlignLevelReal, "AlignLevel.Real"},
                {AlignLevelLabel, "AlignLevel.Label"}
            });
        }

        #endregion
    }
}
