/*
 * Declares a sealed attribute type that passes a string and a TemperatureSensorParameterId
 * straight to AssignableControlAttribute's constructor and adds no members of its own.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.TempestDante.JalveVik;

namespace TempestDante.IODevice.ViewModels
{
    internal sealed class OutlineCollectionConditionSet : AssignableControlAttribute
    {
        public OutlineCollectionConditionSet(string wrapperLength, TemperatureSensorParameterId wrapperAvailable) : base(wrapperLength, wrapperAvailable)
        {
        }
    }
}
