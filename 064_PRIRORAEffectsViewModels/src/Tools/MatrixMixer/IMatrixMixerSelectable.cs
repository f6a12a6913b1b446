/*
 * Marks matrix mixer items that expose an LED switch for selection.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Tools.MatrixMixer
{
    public interface IMatrixMixerSelectable
    {
        LedSwitchAssignerControlViewModel Select { get; }
    }
}
