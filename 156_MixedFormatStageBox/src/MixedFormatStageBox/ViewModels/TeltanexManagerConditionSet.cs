/*
 * Narrows AssignableControlAttribute to a string plus a DigitalOutputParameterId, handing both to
 * the base constructor and always passing null as its third argument.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;
namespace MixedFormatStageBox.ViewModels
{
    internal class TeltanexManagerConditionSet : AssignableControlAttribute
    {
        public TeltanexManagerConditionSet(string wrapperLength, DigitalOutputParameterId wrapperAvailable) : base(wrapperLength, wrapperAvailable, null)
        {

        }
    }
}
