/*
 * Defines eight attribute types derived from AssignableControlAttribute, which differ only in the
 * middle segment of the second string they pass to the base constructor. Each two-argument
 * constructor passes its first argument through unchanged. It also builds a dotted string of the
 * form MixedFormatStageBox.<segment>.<lastLog>, with the first two parts supplied by nameof. Each
 * one-argument constructor uses its single argument as both values.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    internal class ConfigServiceOutlineAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// nameof yields only the simple identifier, so renaming MixedFormatStageBox or
        /// AnalogueInputWithLine changes the produced string at compile time. The verbatim $@
        /// prefix has no effect here because the text holds no backslashes.
        /// </summary>
        public ConfigServiceOutlineAttribute(string lockCache, string lastLog) : base(
            lockCache, $@"{nameof(MixedFormatStageBox)}.{nameof(AnalogueInputWithLine)}.{lastLog}")
        {
        }

        /// <summary>
        /// Example: new ConfigServiceOutlineAttribute("Gain") calls the base with "Gain" and
        /// "MixedFormatStageBox.AnalogueInputWithLine.Gain".
        /// </summary>
        public ConfigServiceOutlineAttribute(string lockCache) : this(lockCache, lockCache)
        {
        }
    }

    internal class LineOutlineAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// This follows the same pattern, but the middle segment is AnalogueInputWithMic.
        /// </summary>
        public LineOutlineAttribute(string lockCache, string lastLog) :
            base(lockCache, $@"{nameof(MixedFormatStageBox)}.{nameof(AnalogueInputWithMic)}.{lastLog}")
        {
        }

        public LineOutlineAttribute(string lockCache) : this(lockCache, lockCache)
        {
        }
    }

    internal class ContextLayoutOutlineAttribute : AssignableControlAttribute
    {
        public ContextLayoutOutlineAttribute(string lockCache, string lastLog) : base(
            lockCache, $@"{nameof(MixedFormatStageBox)}.{nameof(AnalogueInput)}.{lastLog}")
        {
        }

        public ContextLayoutOutlineAttribute(string lockCache) : this(lockCache, lockCache)
        {
        }
    }

    internal class BitmapServiceOutlineAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// The middle segment is AnalogueOutput. A null lastLog interpolates as an empty string,
        /// which leaves a trailing dot.
        /// </summary>
        public BitmapServiceOutlineAttribute(string lockCache, string lastLog) : base(
            lockCache, $@"{nameof(MixedFormatStageBox)}.{nameof(AnalogueOutput)}.{lastLog}")
        {
        }

        public BitmapServiceOutlineAttribute(string lockCache) : this(lockCache, lockCache)
        {
        }
    }

    internal class SolutionFactoryOutlineAttribute : AssignableControlAttribute
    {
        public SolutionFactoryOutlineAttribute(string lockCache, string lastLog) : base(
            lockCache, $@"{nameof(MixedFormatStageBox)}.{nameof(Device)}.{lastLog}")
        {
        }

        public SolutionFactoryOutlineAttribute(string lockCache) : this(lockCache, lockCache)
        {
        }
    }

    internal class NodeEventArgsOutlineAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// The middle segment is DigitalInput.
        /// </summary>
        public NodeEventArgsOutlineAttribute(string lockCache, string lastLog) : base(
            lockCache, $@"{nameof(MixedFormatStageBox)}.{nameof(DigitalInput)}.{lastLog}")
        {
        }

        public NodeEventArgsOutlineAttribute(string lockCache) : this(lockCache, lockCache)
        {
        }
    }

    internal class MenuInvokerOutlineAttribute : AssignableControlAttribute
    {
        public MenuInvokerOutlineAttribute(string lockCache, string lastLog) : base(
            lockCache, $@"{nameof(MixedFormatStageBox)}.{nameof(DigitalInputPair)}.{lastLog}")
        {
        }

        public MenuInvokerOutlineAttribute(string lockCache) : this(lockCache, lockCache)
        {
        }
    }

    internal class AddinProviderOutlineAttribute : AssignableControlAttribute
    {
        /// <summary>
        /// The middle segment is DigitalOutput, so AddinProviderOutlineAttribute("X") passes
        /// "MixedFormatStageBox.DigitalOutput.X".
        /// </summary>
        public AddinProviderOutlineAttribute(string lockCache, string lastLog) : base(
            lockCache, $@"{nameof(MixedFormatStageBox)}.{nameof(DigitalOutput)}.{lastLog}")
        {
        }

        public AddinProviderOutlineAttribute(string lockCache) : this(lockCache, lockCache)
        {
        }
    }
}
