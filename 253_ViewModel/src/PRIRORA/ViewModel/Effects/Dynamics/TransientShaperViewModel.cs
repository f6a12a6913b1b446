/*
 * Defines the transient shaper effect's view model. The constructor creates six controls and
 * registers them as children, and LoadInScope later passes each one, paired with a name, to the
 * caller's assigner scope. The effect type and the image path are constants.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using System.Collections.Generic;

namespace PRIRORA.ViewModel.Effects.Dynamics
{
    public class TransientShaperViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        public TransientShaperViewModel()
        {
            // The assignments in the argument list run before AddChildren is called, so every
            // property is set by the time the children are registered. The setters are private, so
            // only this constructor writes them.
            AddChildren(
                InputGain = new SelectableRealAssignerControlData(),
                Amount = new SelectableRealAssignerControlData(),
                Speed = new SelectableRealAssignerControlData(),
                    Invert = new LedSwitchAssignerControlViewModel(),
                    Solo = new LedSwitchAssignerControlViewModel(),
                OutputGain = new SelectableRealAssignerControlData());
        }

        public EffectsRackType EffectType
        {
            get
            {
                return EffectsRackType.TransientShaper;
            }
        }

        public string TransientShaperImage
        {
            get
            {
                return "Dynamics\\TransientShaper\\TrnsShap-visual-57.png";
            }
        }
        public SelectableRealAssignerControlData InputGain { get; private set; }

        public SelectableRealAssignerControlData Amount { get; private set; }

        public SelectableRealAssignerControlData Speed { get; private set; }

            public LedSwitchAssignerControlViewModel Invert { get; private set; }

            public LedSwitchAssignerControlViewModel Solo { get; private set; }

        public SelectableRealAssignerControlData OutputGain { get; private set; }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // The scope receives these strings, not the property names: Solo goes in as "Audition"
            // and OutputGain as "OutGain". Listing a control twice would make the initializer's
            // Add throw before the call.
            assignerScope.BuildAssignerControls(
                new Dictionary<IBuildsAssignerControl, string>
                {
                    { InputGain, "Gain" },
                    { Amount, "Amount" },
                    { Speed, "Speed" },

                    { Invert, "Invert" },
                    { Solo, "Audition" },

                    { OutputGain, "OutGain" },
                });
        }
    }
}
