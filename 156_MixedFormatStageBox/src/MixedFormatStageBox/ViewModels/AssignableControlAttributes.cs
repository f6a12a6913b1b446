/*
 * Defines attribute types that each mark a view-model member as an assignable control. Each one
 * passes the control name to AssignableControlAttribute together with a function name built from a
 * fixed "MixedFormatStageBox.<category>." prefix. The categories are line, mic and plain analogue
 * inputs, analogue outputs, the device, digital inputs, input pairs and outputs, GPIO inputs and
 * outputs, and GPIO outputs without ownership. The first eight types are internal to the
 * MixedFormatStageBox.ViewModels namespace, and the three GPIO types are public in the Annotations
 * namespace.
 */
using PRIRORA.MixedFormatStageBox.ViewModels.Annotations;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    /// <summary>
    /// Marks an analogue input that has a line stage; its function names share the
    /// "AnalogueInputWithLine" category.
    /// </summary>
    internal class AssignableAnalogueInputWithLineControlAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Only the function name gets the prefix; controlName reaches the base unchanged, so
        /// "Gain" becomes "MixedFormatStageBox.AnalogueInputWithLine.Gain".
        /// </summary>
        public AssignableAnalogueInputWithLineControlAttribute(string controlName, string functionName)
            : base(controlName, "MixedFormatStageBox.AnalogueInputWithLine." + functionName)
        {
        }

        /// <summary>
        /// Reuses the control name as the function name, so ("Trim") yields control "Trim" and
        /// function "MixedFormatStageBox.AnalogueInputWithLine.Trim".
        /// </summary>
        public AssignableAnalogueInputWithLineControlAttribute(string controlName)
            : this(controlName, controlName)
        {
        }
    }

    /// <summary>
    /// The mic variant differs from the line variant only in its "AnalogueInputWithMic" category.
    /// </summary>
    internal class AssignableAnalogueInputWithMicControlAttribute : AssignableControlAttribute
    {
        public AssignableAnalogueInputWithMicControlAttribute(string controlName, string functionName)
            : base(controlName, "MixedFormatStageBox.AnalogueInputWithMic." + functionName)
        {
        }

        public AssignableAnalogueInputWithMicControlAttribute(string controlName)
            : this(controlName, controlName)
        {
        }
    }

    internal class AssignableAnalogueInputControlAttribute : AssignableControlAttribute
    {
        public AssignableAnalogueInputControlAttribute(string controlName, string functionName)
            : base(controlName, "MixedFormatStageBox.AnalogueInput." + functionName)
        {
        }

        public AssignableAnalogueInputControlAttribute(string controlName)
            : this(controlName, controlName)
        {
        }
    }

    internal class AssignableAnalogueOutputControlAttribute : AssignableControlAttribute
    {
        public AssignableAnalogueOutputControlAttribute(string controlName, string functionName)
            : base(controlName, "MixedFormatStageBox.AnalogueOutput." + functionName)
        {
        }

        public AssignableAnalogueOutputControlAttribute(string controlName)
            : this(controlName, controlName)
        {
        }
    }

    /// <summary>
    /// Device-wide controls use this category; the reset view model's ("DeviceReset",
    /// "DeviceReset") yields function "MixedFormatStageBox.Device.DeviceReset".
    /// </summary>
    internal class AssignableDeviceControlAttribute : AssignableControlAttribute
    {
        public AssignableDeviceControlAttribute(string controlName, string functionName)
            : base(controlName, "MixedFormatStageBox.Device." + functionName)
        {
        }

        public AssignableDeviceControlAttribute(string controlName)
            : this(controlName, controlName)
        {
        }
    }

    internal class AssignableDigitalInputControlAttribute : AssignableControlAttribute
    {
        public AssignableDigitalInputControlAttribute(string controlName, string functionName)
            : base(controlName, "MixedFormatStageBox.DigitalInput." + functionName)
        {
        }

        public AssignableDigitalInputControlAttribute(string controlName)
            : this(controlName, controlName)
        {
        }
    }

    /// <summary>
    /// Pairs of digital inputs get a category of their own, separate from single digital inputs.
    /// </summary>
    internal class AssignableDigitalInputPairControlAttribute : AssignableControlAttribute
    {
        public AssignableDigitalInputPairControlAttribute(string controlName, string functionName)
            : base(controlName, "MixedFormatStageBox.DigitalInputPair." + functionName)
        {
        }

        public AssignableDigitalInputPairControlAttribute(string controlName)
            : this(controlName, controlName)
        {
        }
    }

    internal class AssignableDigitalOutputControlAttribute : AssignableControlAttribute
    {
        public AssignableDigitalOutputControlAttribute(string controlName, string functionName)
            : base(controlName, "MixedFormatStageBox.DigitalOutput." + functionName)
        {
        }

        public AssignableDigitalOutputControlAttribute(string controlName)
            : this(controlName, controlName)
        {
        }
    }
}

namespace PRIRORA.MixedFormatStageBox.ViewModels.Annotations
{
    /// <summary>
    /// Unlike the types above, the GPIO attributes are public and live in the Annotations
    /// namespace.
    /// </summary>
    public class AssignableGpioInputControlAttribute : AssignableControlAttribute
    {
        public AssignableGpioInputControlAttribute(string controlName, string functionName)
            : base(controlName, "MixedFormatStageBox.GpioInput." + functionName)
        {
        }

        public AssignableGpioInputControlAttribute(string controlName)
            : this(controlName, controlName)
        {
        }
    }

    public class AssignableGpioOutputControlAttribute : AssignableControlAttribute
    {
        public AssignableGpioOutputControlAttribute(string controlName, string functionName)
            : base(controlName, "MixedFormatStageBox.GpioOutput." + functionName)
        {
        }

        public AssignableGpioOutputControlAttribute(string controlName)
            : this(controlName, controlName)
        {
        }
    }

    /// <summary>
    /// GPIO outputs that carry no ownership state are given their own category, so their function
    /// names differ from plain GPIO outputs.
    /// </summary>
    public class AssignableGpioOutputWithoutOwnershipControlAttribute : AssignableControlAttribute
    {
        public AssignableGpioOutputWithoutOwnershipControlAttribute(string controlName, string functionName)
            : base(controlName, "MixedFormatStageBox.GpioOutputWithoutOwnership." + functionName)
        {
        }

        public AssignableGpioOutputWithoutOwnershipControlAttribute(string controlName)
            : this(controlName, controlName)
        {
        }
    }
}
