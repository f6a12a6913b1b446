/*
 * Five attributes, each pairing a control name with one kind of parameter identifier and passing
 * both unchanged to the AssignableControlAttribute base constructor. Each constructor accepts only
 * its own identifier type, so the compiler rejects, for example, a device identifier given to an
 * analogue input attribute.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    /// <summary>
    /// Left unsealed, so other attributes can derive from it and keep the analogue input identifier
    /// constructor.
    /// </summary>
    internal class AnalogueInputControlAttribute : AssignableControlAttribute
    {
        public AnalogueInputControlAttribute(string controlName, AnalogueInputParameterId parameterId)
            : base(controlName, parameterId)
        {
        }
    }

    internal class AnalogueOutputControlAttribute : AssignableControlAttribute
    {
        public AnalogueOutputControlAttribute(string controlName, AnalogueOutputParameterId parameterId)
            : base(controlName, parameterId)
        {
        }
    }

    /// <summary>
    /// Sealed, unlike the analogue and device attributes, so no further attribute can derive from
    /// it.
    /// </summary>
    internal sealed class CompensatedInputChannelControlAttribute : AssignableControlAttribute
    {
        public CompensatedInputChannelControlAttribute(string controlName, CompensatedAudioInputChannelParameterId parameterId)
            : base(controlName, parameterId)
        {
        }
    }

    internal sealed class CompensatedDeviceControlAttribute : AssignableControlAttribute
    {
        public CompensatedDeviceControlAttribute(string controlName, CompensatedDeviceParameterId parameterId)
            : base(controlName, parameterId)
        {
        }
    }

    internal class DeviceControlAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Takes a DeviceParameterId, keeping device-level identifiers apart from the per-channel
        /// ones used above.
        /// </summary>
        public DeviceControlAttribute(string controlName, DeviceParameterId parameterId)
            : base(controlName, parameterId)
        {
        }
    }
}
