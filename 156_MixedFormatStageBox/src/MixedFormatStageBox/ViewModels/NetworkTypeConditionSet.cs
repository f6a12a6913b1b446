/*
 * Narrows AssignableControlAttribute to a string plus a DeviceParameterId, passing both to the
 * base constructor with its third argument always null.
 */
using PRIRORA.MixedFormatStageBox;
using PRIRORA.UIFramework.Assigner.Annotations;
namespace MixedFormatStageBox.ViewModels
{
    internal class NetworkTypeConditionSet :AssignableControlAttribute
    {
        public NetworkTypeConditionSet(string wrapperLength, DeviceParameterId wrapperAvailable):base(wrapperLength, wrapperAvailable, null)
        {

        }
    }
}
