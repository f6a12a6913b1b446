/*
 * Represents one leg selector of a phase scope. It wraps a single LED switch child, which it binds
 * under a key derived from the leg number. It also exposes a label, a render flag and rotation
 * angles, and raises a change notification when the label, flag or angles are set. LegNumber must
 * be set before LoadInScope, because the key is built at that point.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Tools.PhaseScope
{
    public class LegSelectVm : AssignerControlViewModel, ILoadsInAssignerScope
    {
        private string legLabel;
        private bool isToBeRendered;
        private double transformAngle;
        private double buttonTransformAngle;

        public LegSelectVm()
        {
            LegButton = new LedSwitchAssignerControlViewModel();
            AddChildren(LegButton);
        }

        public LedSwitchAssignerControlViewModel LegButton { get; set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // Concatenates the number into the key, so LegNumber 3 gives "LegSelectButton3". If
            // LegNumber is never set, the key ends in 0.
            assignerScope.BuildAssignerControl(LegButton, "LegSelectButton" + LegNumber);
        }

        /// <summary>
        /// A plain auto-property that raises no change notification, so changing it after binding
        /// does not rebind the button.
        /// </summary>
        public int LegNumber { get; set; }

        public string LegLabel
        {
            get { return legLabel; }
            set
            {
                legLabel = value;
                OnPropertyChanged("LegLabel");
            }
        }

        public bool IsToBeRendered
        {
            get { return isToBeRendered; }
            set
            {
                isToBeRendered = value;
                OnPropertyChanged("IsToBeRendered");
            }
        }

        public double TransformAngle
        {
            get { return transformAngle; }
            set
            {
                // Stores the negation of the value it is given, so setting 90 makes the getter
                // return -90. Writing the read value back therefore flips its sign.
                transformAngle = -value;
                // Sets the button angle through its property, so that property's notification
                // fires before TransformAngle's. For an input of 90, the button angle becomes
                // -(360 - 90) = -270.
                ButtonTransformAngle = -(360d - value);
                OnPropertyChanged("TransformAngle");
            }
        }

        public double ButtonTransformAngle
        {
            get { return buttonTransformAngle; }
            set
            {
                buttonTransformAngle = value;
                OnPropertyChanged("ButtonTransformAngle");
            }
        }
    }
}
