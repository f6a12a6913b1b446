/*
 * Declares three attribute types that forward a control name and a parameter identifier to
 * AssignableControlAttribute; they differ only in which identifier type each constructor accepts:
 * DeviceParameterId, GpiInputParameterId or GpiOutputParameterId.
 */
using PRIRORA.ZenleLin;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace ZenleLin.ViewModels
{
    class CommandList : AssignableControlAttribute
    {
        public CommandList(string controlName, DeviceParameterId parameterId)
            : base(controlName, parameterId, null)
        {
        }
    }

    class TextFileSite : AssignableControlAttribute
    {
        public TextFileSite(string controlName, GpiInputParameterId parameterId)
            : base(controlName, parameterId, null)
        {
        }
    }

    class SolutionInfo : AssignableControlAttribute
    {
        public SolutionInfo(string controlName, GpiOutputParameterId parameterId)
            : base(controlName, parameterId, null)
        {
        }
    }
}
