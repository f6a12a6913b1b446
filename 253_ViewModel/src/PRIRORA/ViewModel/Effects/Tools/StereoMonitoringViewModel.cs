using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Tools
{
    /// <summary>
    ///     View model for the StereoMonitoring effects rack.
    /// </summary>
    public class StereoMonitoringViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        #region Constructor

        /// <summary>
        ///     Constructor.
        /// </summary>
        public StereoMonitoringViewModel() => AddChildren(
            InvertLeft = new LedSwitchAssignerControlViewModel(),
            MonoState = new LedSwitchAssignerControlViewModel(),
            MonoFromLeft = new LedSwitchAssignerControlViewModel(),
            MonoFromRight = new LedSwitchAssignerControlViewModel(),
            MonoFromLeftAndRight = new LedSwitchAssignerControlViewModel(),
            MonoToLeft = new LedSwitchAssignerControlViewModel(),
            MonoToRight = new LedSwitchAssignerControlViewModel(),
            MonoToLeftAndRight = new LedSwitchAssignerControlViewModel(),
            LeftRightReverse = new LedSwitchAssignerControlViewModel());

        #endregion

        #region Properties

        /// <summary>
        ///     The type of effects rack this is.
        /// </summary>
        public EffectsRackType EffectType => EffectsRackType.StereoMonitoring;

        /// <summary>
        ///     Represents the input invert left and right in a boolean domain for UI control configuration.
        /// </summary>
        public LedSwitchAssignerControlViewModel InvertLeft { get; private set; }

        /// <summary>
        ///     Represents the output mono mode in a boolean domain for UI control configuration.
        /// </summary>
        public LedSwitchAssignerControlViewModel MonoState { get; private set; }

        /// <summary>
        ///     Represents the output mono from left in a boolean domain for UI control configuration.
        /// </summary>
        public LedSwitchAssignerControlViewModel MonoFromLeft { get; private set; }

        /// <summary>
        ///     Represents the output mono from right in a boolean domain for UI control configuration.
        /// </summary>
        public LedSwitchAssignerControlViewModel MonoFromRight { get; private set; }

        /// <summary>
        ///     Represents the output mono from left + right in a boolean domain for UI control configuration.
        /// </summary>
        public LedSwitchAssignerControlViewModel MonoFromLeftAndRight { get; private set; }

        /// <summary>
        ///     Represents the output mono to Left in a boolean domain for UI control configuration.
        /// </summary>
        public LedSwitchAssignerControlViewModel MonoToLeft { get; private set; }

        /// <summary>
        ///     Represents the output mono to right in a boolean domain for UI control configuration.
        /// </summary>
        public LedSwitchAssignerControlViewModel MonoToRight { get; private set; }

        /// <summary>
        ///     Represents the output mono to left + right in a boolean domain for UI control configuration.
        /// </summary>
        public LedSwitchAssignerControlViewModel MonoToLeftAndRight { get; private set; }

        /// <summary>
        ///     Represents the output left right reverse in a boolean domain for UI control configuration.
        /// </summary>
        public LedSwitchAssignerControlViewModel LeftRightReverse { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// Loads the rack in the scope of the given node in the network
        /// </summary>
        /// <param name="assignerScope"></param>
        public void LoadInScope(AssignerScope assignerScope) => assignerScope.BuildAssignerControls(new()
        {
            {InvertLeft, "InvertLeft"},
            {MonoState, "MonoState"},
            {MonoFromLeft, "MonoFromLeft"},
            {MonoFromRight, "MonoFromRight"},
            {MonoFromLeftAndRight, "MonoFromLeftAndRight"},
            {MonoToLeft, "MonoToLeft"},
            {MonoToRight, "MonoToRight"},
            {MonoToLeftAndRight, "MonoToLeftAndRight"},
            {LeftRightReverse, "LeftRightReverse"}
        });

        #endregion
    }
}
