/*
 * Groups three get-only gain members: a RealValueViewModel, an ISelectableRealValue CurrentGain
 * and a ValueDisplayStringViewModel label. IHasMicGain and IHasLineGain both extend it.
 */
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    public interface IHasGain
    {
        RealValueViewModel RealValVm { get; }
        ISelectableRealValue CurrentGain { get; }
        ValueDisplayStringViewModel CurrentGainLabel { get; }
    }
}
