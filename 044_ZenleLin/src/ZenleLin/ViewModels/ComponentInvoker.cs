/*
 * Attribute that pairs a control name with a GpiOutputParameterId and passes both unchanged to the
 * AssignableControlAttribute base.
 */
#region

using PRIRORA.ZenleLin;
using PRIRORA.UIFramework.Assigner.Annotations;

#endregion

namespace ZenleLin.ViewModels;

internal class ComponentInvoker : AssignableControlAttribute
{
    public ComponentInvoker(string controlName, GpiOutputParameterId parameterId) : base(controlName,
        parameterId)
    {
    }
}
