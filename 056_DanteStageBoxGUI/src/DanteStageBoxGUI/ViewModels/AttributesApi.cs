/*
 * Defines five attributes derived from AssignableControlAttribute that differ only in which
 * parameter id type their constructor accepts; each forwards its string and id to the base
 * constructor unchanged, with null as the third argument.
 */
using PRIRORA.DanteStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    class ImageSetGroupAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// Typing generatorList as AnalogueInputParameterId limits this attribute to that id type
        /// at compile time.
        /// </summary>
        public ImageSetGroupAttribute(string handlerCount, AnalogueInputParameterId generatorList)
            : base(handlerCount, generatorList, null)
        {
        }
    }

    class ConditionLayoutGroupAttribute : AssignableControlAttribute
    {
        public ConditionLayoutGroupAttribute(string handlerCount, AnalogueOutputParameterId generatorList)
            : base(handlerCount, generatorList, null)
        {
        }
    }

    /// <summary>
    /// Sealed, so no other attribute can derive from it.
    /// </summary>
    sealed class PartitionQueueGroupAttribute : AssignableControlAttribute
    {
        public PartitionQueueGroupAttribute(string handlerCount, CompensatedAudioInputChannelParameterId generatorList)
            : base(handlerCount, generatorList, null)
        {
        }
    }

    sealed class SymbolScopeGroupAttribute : AssignableControlAttribute
    {
        public SymbolScopeGroupAttribute(string handlerCount, CompensatedDeviceParameterId generatorList)
            : base(handlerCount, generatorList, null)
        {
        }
    }

    /// <summary>
    /// Not sealed, unlike SymbolScopeGroupAttribute, so it can still be subclassed.
    /// </summary>
    class PathSettingsGroupAttribute : AssignableControlAttribute
    {
        public PathSettingsGroupAttribute(string handlerCount, DeviceParameterId generatorList)
            : base(handlerCount, generatorList, null)
        {
        }
    }
}
