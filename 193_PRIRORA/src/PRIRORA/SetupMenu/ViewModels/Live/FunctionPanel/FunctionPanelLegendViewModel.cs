namespace PRIRORA.SetupMenu.ViewModels.Live.FunctionPanel
{
    using System.Collections.Generic;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIFramework.Assigner;

    /// <summary>
    /// A view model to group the labels and LEDs of a function panel legend.
    /// </summary>
    public class FunctionPanelLegendViewModel : ContainerViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FunctionPanelLegendViewModel"/> class.
        /// </summary>
        public FunctionPanelLegendViewModel()
        {
            AddChildren(
                ChannelType = new LabelDisplayViewModel(),
                ChannelNo = new LabelDisplayViewModel(),
                FunctionName = new LabelDisplayViewModel(),
                TopLabel = new LabelDisplayViewModel(),
                KnobLabel = new LabelDisplayViewModel(),
                LeftLabel = new LabelDisplayViewModel(),
                RightLabel = new LabelDisplayViewModel(),
                TopLed = new LedAssignerControlViewModel(),
                KnobLed = new LedAssignerControlViewModel(),
                LeftLed = new LedAssignerControlViewModel(),
                RightLed = new LedAssignerControlViewModel());

            // Label lengths limit the text each legend field takes: seven characters for top, left
            // and right, eight for the knob.
            TopLabel.MaxLabelLength = 7;
            KnobLabel.MaxLabelLength = 8;
            LeftLabel.MaxLabelLength = 7;
            RightLabel.MaxLabelLength = 7;
        }

        /// <summary>
        /// Gets the ChannelType.
        /// </summary>
        public LabelDisplayViewModel ChannelType { get; private set; }

        /// <summary>
        /// Gets the ChannelNo.
        /// </summary>
        public LabelDisplayViewModel ChannelNo { get; private set; }

        /// <summary>
        /// Gets the FunctionName.
        /// </summary>
        public LabelDisplayViewModel FunctionName { get; private set; }

        /// <summary>
        /// Gets the TopLabel.
        /// </summary>
        public LabelDisplayViewModel TopLabel { get; private set; }

        /// <summary>
        /// Gets the KnobLabel.
        /// </summary>
        public LabelDisplayViewModel KnobLabel { get; private set; }

        /// <summary>
        /// Gets the LeftLabel.
        /// </summary>
        public LabelDisplayViewModel LeftLabel { get; private set; }

        /// <summary>
        /// Gets the RightLabel.
        /// </summary>
        public LabelDisplayViewModel RightLabel { get; private set; }

        /// <summary>
        /// Gets the TopLed.
        /// </summary>
        public LedAssignerControlViewModel TopLed { get; private set; }

        /// <summary>
        /// Gets the KnobLed.
        /// </summary>
        public LedAssignerControlViewModel KnobLed { get; private set; }

        /// <summary>
        /// Gets the LeftLed.
        /// </summary>
        public LedAssignerControlViewModel LeftLed { get; private set; }

        /// <summary>
        /// Gets the RightLed.
        /// </summary>
        public LedAssignerControlViewModel RightLed { get; private set; }

        /// <inheritdoc />
        public override void Load()
        {
            base.Load();

            // Channel controls bind to Surface regularity, Regular 1, Index 0; the scope is
            // disposed at the end of the using block, so every control is built inside it.
            using (var assignerScope = new AssignerScope
            {
                Regularity = AssignerRegularity.PerSurface,
                Regular = 1,
                Index = 0
            })
            {
                assignerScope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        { ChannelType, "ChannelType" },
                        { ChannelNo, "ChannelNo" }
                    });

                // The nine legend controls are built under the "ContextLegendFP." prefix, while
                // ChannelType and ChannelNo use the unprefixed scope.
                var contextFpAssignerScope =
                    assignerScope.Extend("ContextLegendFP.");

                contextFpAssignerScope.BuildAssignerControls(
                    new Dictionary<IBuildsAssignerControl, string>
                    {
                        { FunctionName, "FunctionName" },
                        { TopLabel, "TopLabel" },
                        { KnobLabel, "KnobLabel" },
                        { LeftLabel, "LeftLabel" },
                        { RightLabel, "RightLabel" },
                        { TopLed, "TopLed" },
                        { KnobLed, "KnobLed" },
                        { LeftLed, "LeftLed" },
                        { RightLed, "RightLed" }
                    });
            }
        }
    }
}
