/*
 * Defines ten attribute types, each of which narrows AssignableControlAttribute to a single
 * parameter-id type, so an annotation can only pair an output ID with an id of the matching type.
 * Every constructor passes the output ID and parameter id to the base constructor unchanged, with
 * null as the third argument, and none adds state or behaviour of its own.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    class AnalogueInputAssignableControlAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Because this constructor takes only AnalogueInputParameterId, passing an id of another
        /// type is a compile-time error rather than something found at run time.
        /// </summary>
        public AnalogueInputAssignableControlAttribute(string outputID, AnalogueInputParameterId parameterId) : base(outputID, parameterId, null)
        {
        }
    }

    class AnalogueOutputAssignableControlAttribute : AssignableControlAttribute
    {
        public AnalogueOutputAssignableControlAttribute(string outputID, AnalogueOutputParameterId parameterId) : base(outputID, parameterId, null)
        {
        }
    }

    class ChannelSwitchInputAssignableControlAttribute : AssignableControlAttribute
    {
        public ChannelSwitchInputAssignableControlAttribute(string outputID, ChannelSwitchInputParameterId parameterId) : base(outputID, parameterId, null)
        {
        }
    }

    /// <summary>
    /// This class is sealed so it cannot be subclassed further. The compensated device attribute
    /// below is the only other sealed one of the ten.
    /// </summary>
    sealed class CompensatedAnalogueInputAssignableControlAttribute : AssignableControlAttribute
    {
        public CompensatedAnalogueInputAssignableControlAttribute(string outputID, CompensatedAnalogueInputParameterId parameterId) : base(outputID, parameterId, null)
        {
        }
    }

    sealed class CompensatedDeviceAssignableControlAttribute : AssignableControlAttribute
    {
        public CompensatedDeviceAssignableControlAttribute(string outputID, CompensatedDeviceParameterId parameterId) : base(outputID, parameterId, null)
        {
        }
    }

    class DanteModuleAssignableControlAttribute : AssignableControlAttribute
    {
        public DanteModuleAssignableControlAttribute(string outputID, DanteModuleParameterId parameterId) : base(outputID, parameterId, null)
        {
        }
    }

    /// <summary>
    /// DanteModuleWithSrcParameterId is a different type from the one
    /// DanteModuleAssignableControlAttribute takes, so the two id sets cannot be mixed on one
    /// attribute.
    /// </summary>
    class DanteModuleWithSrcAssignableControlAttribute : AssignableControlAttribute
    {
        public DanteModuleWithSrcAssignableControlAttribute(string outputID, DanteModuleWithSrcParameterId parameterId) : base(outputID, parameterId, null)
        {
        }
    }

    class DeviceAssignableControlAttribute : AssignableControlAttribute
    {
        public DeviceAssignableControlAttribute(string outputID, DeviceParameterId parameterId) : base(outputID, parameterId, null)
        {
        }
    }

    class DigitalInputAssignableControlAttribute : AssignableControlAttribute
    {
        public DigitalInputAssignableControlAttribute(string outputID, DigitalInputParameterId parameterId) : base(outputID, parameterId, null)
        {
        }
    }

    class DigitalOutputAssignableControlAttribute : AssignableControlAttribute
    {
        public DigitalOutputAssignableControlAttribute(string outputID, DigitalOutputParameterId parameterId) : base(outputID, parameterId, null)
        {
        }
    }
}
