/*
 * Combines IHasMicGain and IHasLineGain with a get-only MicLineSelect enum-name assigner.
 */
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.TempestDante.IODevice.ViewModels
{
    /// <summary>
    /// IHasGain is reached three ways here but its members are inherited only once.
    /// </summary>
    public interface IHasMicLineSwitch : IHasMicGain, IHasGain, IHasLineGain
    {
        EnumValueNameAssignerControlViewModel MicLineSelect { get; }
    }
}
