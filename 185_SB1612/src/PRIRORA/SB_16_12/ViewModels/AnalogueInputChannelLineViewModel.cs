/*
 * Groups the line-mode gain controls of one analogue input channel: a gain label and a line gain
 * value that is built from the clip flags the owning channel passes in. Both are registered as
 * children of this container, and the channel selects this group when its mode name is "Line".
 */
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.IODevice.ViewModels.Interfaces;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.SB_16_12.ViewModels
{
    [ScopeNamePrefix("Line.")]
    public class AnalogueInputChannelLineViewModel : ContainerViewModel, IChannelGainVm
    {
        public AnalogueInputChannelLineViewModel(IHasCompensationSignalClipFlags signalClipFlags)
        {
            PriroraAssert.Assert(signalClipFlags != null);

            // The assignment expression has the interface type of Gain, so it is cast back to the
            // concrete type to be passed as a child.
            AddChildren(GainLabel = new ValueDisplayStringViewModel(),
                (LineGainValueViewModel) (Gain = new LineGainValueViewModel(signalClipFlags)));
        }

        [AssignableControl("GainLabel", "SB_16_12.AnalogueInput.LineGain")]
        public ValueDisplayStringViewModel GainLabel { get; private set; }

        [AssignableComponent("Gain")]
        public ISelectableRealValue Gain { get; private set; }
    }
}
