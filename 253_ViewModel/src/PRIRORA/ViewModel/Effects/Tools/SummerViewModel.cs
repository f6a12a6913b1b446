using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Tools
{
    /// <summary>
    ///     View model for the PRIRORA Summer effects rack.
    /// </summary>
    public class SummerViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region Constructor

        /// <summary>
        ///     Constructor.
        /// </summary>
        public SummerViewModel() => AddChildren(
            Solo = new LedSwitchAssignerControlViewModel());

        #endregion

        #region Properties

        /// <summary>
        ///     The type of effects rack this is.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.Summer;

        /// <summary>
        ///     Enable solo for this device.
        /// </summary>
        public LedSwitchAssignerControlViewModel Solo { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the rack in the scope of the given node in the network
        /// </summary>
        /// <param name="assignerScope"></param>
        public void LoadInScope(AssignerScope assignerScope) =>
            assignerScope.BuildAssignerControl(Solo, "Solo");

        #endregion
    }
}
