/*
 * Builds the function section of a channel strip: four label displays capped at seven characters,
 * three LED switch buttons, and a single name label, switch, press control and knob. Only the four
 * single controls are passed to AddChildren; the label and button arrays are not. LoadInScope
 * binds the single controls to the assigner scope by name, then binds each array element under one
 * shared name, with a 1-based Index set on the scope to tell the elements apart. The fields
 * lockToken and activeCategory size the arrays and bound every loop over them, so they must match
 * the array lengths.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ChannelView.ViewModels.Live.ChannelStrips
{
    public class ChannelStripFunctionViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        /// <summary>
        /// Number of function labels; sizes FunctionLabel and bounds both loops that walk it.
        /// </summary>
        private int lockToken;
        /// <summary>
        /// Number of function buttons; sizes FunctionButton and bounds both loops that walk it.
        /// </summary>
        private int activeCategory;
        private LabelDisplayViewModel[] childUri;
        private LedSwitchAssignerControlViewModel[] wrapperCount;
        private LabelDisplayViewModel outputInstance;
        private LedSwitchAssignerControlViewModel linePosition;
        private LedSwitchAssignerControlViewModel categoryMap;
        private RealAssignerControlViewModel windowHeader;

        public ChannelStripFunctionViewModel()
        {
            lockToken = 4;
            activeCategory = 3;

            FunctionLabel = new LabelDisplayViewModel[lockToken];
            for (var i = 0; i < lockToken; i++)
            {
                FunctionLabel[i] = new LabelDisplayViewModel();
                FunctionLabel[i].MaxLabelLength = 7;
            }

            FunctionButton = new LedSwitchAssignerControlViewModel[activeCategory];
            for (var i = 0; i < activeCategory; i++)
            {
                FunctionButton[i] = new LedSwitchAssignerControlViewModel();
            }

            // Each assignment expression both sets the property and yields the new control, so the
            // same instance becomes a child and is later bound in LoadInScope.
            AddChildren(
                FunctionName = new LabelDisplayViewModel(),
                FunctionSwitch = new LedSwitchAssignerControlViewModel(),
                FunctionPress = new LedSwitchAssignerControlViewModel(),
                FunctionKnob = new RealAssignerControlViewModel());
        }

        public LabelDisplayViewModel[] FunctionLabel
        {
            get { return childUri; }
            private set { childUri = value; }
        }

        public LedSwitchAssignerControlViewModel[] FunctionButton
        {
            get { return wrapperCount; }
            private set { wrapperCount = value; }
        }

        public LabelDisplayViewModel FunctionName
        {
            get { return outputInstance; }
            private set { outputInstance = value; }
        }

        public LedSwitchAssignerControlViewModel FunctionSwitch
        {
            get { return linePosition; }
            private set { linePosition = value; }
        }

        public LedSwitchAssignerControlViewModel FunctionPress
        {
            get { return categoryMap; }
            private set { categoryMap = value; }
        }

        public RealAssignerControlViewModel FunctionKnob
        {
            get { return windowHeader; }
            private set { windowHeader = value; }
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.BuildAssignerControl(FunctionName, "FunctionName");
            assignerScope.BuildAssignerControl(FunctionSwitch, "FunctionSwitch");
            assignerScope.BuildAssignerControl(FunctionPress, "FunctionPress");
            assignerScope.BuildAssignerControl(FunctionKnob, "FunctionKnob");

            for (int i = 0; i < lockToken; i++)
            {
                // Index runs 1 to 4 here while i runs 0 to 3; after both loops the scope is left
                // with Index 3 from the last button.
                assignerScope.Index = i + 1;
                assignerScope.BuildAssignerControl(FunctionLabel[i], "FunctionLabel");
            }
            for (int i = 0; i < activeCategory; i++)
            {
                assignerScope.Index = i + 1;
                assignerScope.BuildAssignerControl(FunctionButton[i], "FunctionButton");
            }
        }
    }
}
