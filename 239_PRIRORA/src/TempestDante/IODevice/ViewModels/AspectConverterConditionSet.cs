/*
 * Declares a sealed attribute type that passes a string and a PsuParameterId straight to
 * AssignableControlAttribute's constructor and adds no members of its own.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.TempestDante.JalveVik;

namespace TempestDante.IODevice.ViewModels
{
    internal sealed class AspectConverterConditionSet : AssignableControlAttribute
    {
        public AspectConverterConditionSet(string wrapperLength, PsuParameterId wrapperAvailable) : base(wrapperLength, wrapperAvailable)
        {
        }
    }
}
