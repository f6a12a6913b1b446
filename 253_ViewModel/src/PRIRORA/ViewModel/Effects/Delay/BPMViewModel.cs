/*
 * Wraps a single BPM value display, shown without units in its input text, so a delay panel can
 * treat it as one assigner control. Building and destroying are passed on to the inner display.
 */
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.Delay
{
    public class BPMViewModel : PRIRORA.UIFramework.ViewModel,
                                IBuildsAssignerControl
    {
        
        public BPMViewModel()
        {
            AddChildren(
                BPM = new ValueDisplayStringViewModel()
                          {
                              InputTextIncludesUnits = false,
                          });
        }

        public ValueDisplayStringViewModel BPM { get; set; }

        public bool BuildAssignerControl(AssignerScope assignerScope,
                string controlName)
        {
            return BPM.BuildAssignerControl(assignerScope, controlName);
        }

        /// <summary>
        /// The delay panels bind the BPM display under this name: it builds as BuildAssignerControl.
        /// </summary>
        public bool ConnectToServer(AssignerScope assignerScope, string controlName)
        {
            return BuildAssignerControl(assignerScope, controlName);
        }

        public bool DestroyAssignerControl()
        {
            // Returns false without calling anything when BPM is null, which is possible because
            // the property has a public setter.
            return BPM != null && BPM.DestroyAssignerControl();
        }
    }
}
