/*
 * Eight attribute types let view-model members be marked as assignable controls for parts of the
 * stage box: analogue inputs with line gain or mic, plain analogue inputs and outputs, the device
 * itself, digital inputs, digital input pairs and digital outputs. None adds state or logic of its
 * own; each constructor passes the caption ID and a first address to AssignableControlAttribute
 * unchanged.
 */
namespace MixedFormatStageBox.ViewModels
{
    using PRIRORA.UIFramework.Assigner.Annotations;
    using PRIRORA.MixedFormatStageBox;

    /// <summary>
    /// The constructor's parameter type is the only difference between these classes, so an
    /// annotation using this one must give its first address as an
    /// AnalogueInputWithLineGainParameterId rather than another group's ID.
    /// </summary>
    internal class AnalogueInputWithLineGainControlAttribute : AssignableControlAttribute
    {
        public AnalogueInputWithLineGainControlAttribute(string captionID, AnalogueInputWithLineGainParameterId firstAddress)
            : base(captionID, firstAddress)
        {
        }
    }

    internal class AnalogueInputWithMicControlAttribute : AssignableControlAttribute
    {
        public AnalogueInputWithMicControlAttribute(string captionID, AnalogueInputWithMicParameterId firstAddress)
            : base(captionID, firstAddress)
        {
        }
    }

    internal class AnalogueInputControlAttribute : AssignableControlAttribute
    {
        public AnalogueInputControlAttribute(string captionID, AnalogueInputParameterId firstAddress)
            : base(captionID, firstAddress)
        {
        }
    }

    internal class AnalogueOutputControlAttribute : AssignableControlAttribute
    {
        public AnalogueOutputControlAttribute(string captionID, AnalogueOutputParameterId firstAddress)
            : base(captionID, firstAddress)
        {
        }
    }

    /// <summary>
    /// The same pattern covers the device's own parameters, typed by DeviceParameterId.
    /// </summary>
    internal class DeviceControlAttribute : AssignableControlAttribute
    {
        public DeviceControlAttribute(string captionID, DeviceParameterId firstAddress)
            : base(captionID, firstAddress)
        {
        }
    }

    internal class DigitalInputControlAttribute : AssignableControlAttribute
    {
        public DigitalInputControlAttribute(string captionID, DigitalInputParameterId firstAddress)
            : base(captionID, firstAddress)
        {
        }
    }

    internal class DigitalInputPairControlAttribute : AssignableControlAttribute
    {
        public DigitalInputPairControlAttribute(string captionID, DigitalInputPairParameterId firstAddress)
            : base(captionID, firstAddress)
        {
        }
    }

    /// <summary>
    /// Digital outputs take a DigitalOutputParameterId as their first address.
    /// </summary>
    internal class DigitalOutputControlAttribute : AssignableControlAttribute
    {
        public DigitalOutputControlAttribute(string captionID, DigitalOutputParameterId firstAddress)
            : base(captionID, firstAddress)
        {
        }
    }
}
