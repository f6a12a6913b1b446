using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Tools
{
    /// <summary>
    ///     View model for the main menu's StereoIdentGenerator effects rack in the thumbnail view.
    /// </summary>
    public class MainMenuStereoIdentGeneratorViewModel : StereoIdentGeneratorViewModel
    {
        #region Constructor

        /// <summary>
        ///     Constructor.
        /// </summary>
        public MainMenuStereoIdentGeneratorViewModel() =>
            AddChildren(
                LineUpLevel = new DisplayStringAndRealValueViewModel());

        #endregion

        #region Properties

        /// <summary>
        ///     The type of effects rack this is.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.Tools_StereoIdentGenerator;

        /// <summary>
        ///     The line-up level control and display.
        /// </summary>
        public DisplayStringAndRealValueViewModel LineUpLevel { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        ///     Loads the rack in the scope of the given node in the network.
        /// </summary>
        /// <param name="assignerScope">Scope to load the assigners in.</param>
        public override void LoadInScope(AssignerScope assignerScope)
        {
            // The base rack binds its own controls first; the line-up level is then bound in the
            // same node scope.
            base.LoadInScope(assignerScope);

            // The control takes its numeric value from "AlignLevel.Value" and its display text
            // from "AlignLevel.String" of the node.
            LineUpLevel.LoadInScope(assignerScope, "AlignLevel.Value", "AlignLevel.String");
        }

        #endregion
    }
}
