/*
 * Subclass of AssignableControlAttribute restricted to AnalogueInputParameterId; the constructor
 * forwards name and id to the base unchanged.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{
    internal class TextFileEventArgsMethodTree : AssignableControlAttribute
    {

        public TextFileEventArgsMethodTree(
            string name,
            AnalogueInputParameterId parameterId
        ) : base(name, parameterId)
        { }

    }
}
