/*
 * Holds the view models for a channel's line-input gain: a gain label and a
 * LineGainValueViewModel. Both are added as children of this container, and the clip-flag source
 * passed to the constructor goes straight to the gain value view model without being kept here.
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
    [ScopeNamePrefix("Line.")]
    public class InputChannelLineVm : ContainerViewModel, IChannelGainVm
    {
        public InputChannelLineVm(IHasCompensationSignalClipFlags signalClipFlags)
        {
            // Gain is typed as the interface, so the cast back to the concrete type only passes
            // the same new object on to AddChildren.
            AddChildren(
                GainLabel = new ValueDisplayStringViewModel(),
                (Gain = new LineGainValueViewModel(signalClipFlags)) as LineGainValueViewModel);
        }

        [AssignableAnalogueInputControl("GainLabel", "LineGain")]
        public ValueDisplayStringViewModel GainLabel { get; private set; }

        [AssignableComponent("Gain")]
        public ISelectableRealValue Gain { get; private set; }
    }
}
