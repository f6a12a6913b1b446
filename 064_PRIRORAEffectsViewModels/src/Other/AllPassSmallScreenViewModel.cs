/*
 * Builds the compact all-pass screen from seven parameter controls plus an embedded graph control,
 * all registered as children in the constructor. LoadInScope first binds the seven controls by
 * name in the given scope. It then hands the graph control to ExtendAndLoad under the "AllPass."
 * key, so the graph control binds its own children there.
 */
namespace PRIRORA.Effects.ViewModels.Other
{
    using UIFramework.Assigner;

    public class AllPassSmallScreenViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public AllPassSmallScreenViewModel()
        {
            AddChildren(
                AllPassSelected = new LedAssignerControlViewModel(),
                Frequency = new RealAssignerControlViewModel(),
                FrequencyLabel = new LabelDisplayViewModel(),
                QFactor = new RealAssignerControlViewModel(),
                QFactorLabel = new LabelDisplayViewModel(),
                Order = new LedSwitchAssignerControlViewModel(),
                Phase = new LedSwitchAssignerControlViewModel(),
                AllPassControl = new AllPassGraphControlViewModel());
        }

        /// <summary>
        /// Fixed relative image path with backslash separators; it does not depend on any scope or
        /// instance state.
        /// </summary>
        public string AllPassImage => "Other\\AllPass\\AllpassFilter_57_Banner.png";

        public LedAssignerControlViewModel AllPassSelected { get; private set; }

        public RealAssignerControlViewModel Frequency { get; private set; }

        public LabelDisplayViewModel FrequencyLabel { get; private set; }

        public RealAssignerControlViewModel QFactor { get; private set; }

        public LabelDisplayViewModel QFactorLabel { get; private set; }

        public LedSwitchAssignerControlViewModel Order { get; private set; }

        public LedSwitchAssignerControlViewModel Phase { get; private set; }

        public AllPassGraphControlViewModel AllPassControl { get; private set; }

        public string OptionalInstancePrefix { get; set; }

        #region ILoadsInAssignerScope implementation

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Unlike the graph control's names, frequency and Q bind to bar names and their labels
            // to display names. AllPassSelected here is a plain LED rather than the switch the
            // graph control uses.
            assignerScope.BuildAssignerControls(new System.Collections.Generic.Dictionary<IBuildsAssignerControl, string>
            {
                { AllPassSelected, "AllPassSelected" },
                { Frequency, "AllpassFBar" },
                { FrequencyLabel, "AllpassFDisplay" },
                { QFactor, "AllpassQBar" },
                { QFactorLabel, "AllpassQDisplay" },
                { Order, "AllPassOrder" },
                { Phase, "AllPassPhi" }
            });

            // The graph control goes through ExtendAndLoad rather than BuildAssignerControls,
            // because it implements ILoadsInAssignerScope and binds its own eight children itself.
            assignerScope.ExtendAndLoad(new System.Collections.Generic.Dictionary<string, ILoadsInAssignerScope>
            {
                { "AllPass.", AllPassControl },
            });
        }
        #endregion
    }
}
