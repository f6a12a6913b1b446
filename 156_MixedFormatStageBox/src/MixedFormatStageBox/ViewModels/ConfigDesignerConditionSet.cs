/*
 * Narrows AssignableControlAttribute to a string plus an AnalogueInputWithMicParameterId, handing
 * both to the base constructor and always passing null as its third argument.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;
namespace MixedFormatStageBox.ViewModels
{
    internal class ConfigDesignerConditionSet : AssignableControlAttribute
    {
        public ConfigDesignerConditionSet(string wrapperLength, AnalogueInputWithMicParameterId wrapperAvailable):base(wrapperLength, wrapperAvailable, null)
        {

        }
    }
}
