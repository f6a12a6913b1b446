/*
 * Narrows AssignableControlAttribute to a string plus a DigitalInputParameterId, passing both to
 * the base constructor with its third argument always null.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;
namespace MixedFormatStageBox.ViewModels
{
    internal class ClientConditionSet :AssignableControlAttribute
    {
        public ClientConditionSet(string wrapperLength, DigitalInputParameterId wrapperAvailable):base(wrapperLength, wrapperAvailable, null)
        {

        }
    }
}
