/*
 * Declares a sealed attribute type that passes a string and a FanParameterId straight to
 * AssignableControlAttribute's constructor and adds no members of its own.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.TempestDante.JalveVik;

namespace TempestDante.IODevice.ViewModels
{
    internal sealed class MenuTableConditionSet : AssignableControlAttribute
    {
        public MenuTableConditionSet(string wrapperLength, FanParameterId wrapperAvailable) : base(wrapperLength, wrapperAvailable)
        {
        }
    }
}
