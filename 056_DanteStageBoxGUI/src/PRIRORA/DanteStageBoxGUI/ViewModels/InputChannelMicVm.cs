/*
 * Groups the mic-input controls for one channel: audition, phantom power, limiter in, limiter
 * active, a gain label and a MicGainValueViewModel that receives the clip-flag source from the
 * constructor. Each control is created once in the constructor and added as a child of this
 * container. Each one is exposed through a property whose attribute gives the name it is assigned
 * under.
 */
using System.Runtime.CompilerServices;
using DanteStageBoxGUI.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
    [ScopeNamePrefix("Mic.")]
    public class InputChannelMicVm : ContainerViewModel, IChannelGainVm, IHasAudition, IHasPhantomPower, IHasLimiter
    {
        public InputChannelMicVm(IHasCompensationSignalClipFlags signalClipFlags)
        {
            // Each assignment sets the property and passes the same object to AddChildren. The
            // Gain assignment is cast because the property is declared as ISelectableRealValue.
            AddChildren(
                Audition = new LedSwitchAssignerControlViewModel(), 
                PhantomPower = new LedSwitchAssignerControlViewModel(), 
                LimiterIn = new LedSwitchAssignerControlViewModel(), 
                LimiterActive = new LedAssignerControlViewModel(), 
                GainLabel = new ValueDisplayStringViewModel(),
                (Gain = new MicGainValueViewModel(signalClipFlags)) as MicGainValueViewModel);
        }

        [AssignableComponent("Gain")]
        public ISelectableRealValue Gain { get; private set; }

        [AssignableAnalogueInputControl("GainLabel", "MicGain")]
        public ValueDisplayStringViewModel GainLabel { get; private set; }

        [AssignableAnalogueInputControl("LimiterIn")]
        public LedSwitchAssignerControlViewModel LimiterIn { get; private set; }

        /// <summary>
        /// LimiterActive is an LED control model, not an LED switch like LimiterIn.
        /// </summary>
        [AssignableAnalogueInputControl("LimiterActive")]
        public LedAssignerControlViewModel LimiterActive { get; private set; }

        [AssignableAnalogueInputControl("PhantomPower")]
        public LedSwitchAssignerControlViewModel PhantomPower { get; private set; }

        [AssignableAnalogueInputControl("Audition", "Audition.Momentary")]
        public LedSwitchAssignerControlViewModel Audition { get; private set; }
    }
}
