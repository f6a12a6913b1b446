/*
 * Attribute pairing a control name with a GpiInputParameterId; both go unchanged to the
 * AssignableControlAttribute base constructor.
 */
#region

using PRIRORA.ZenleLin;
using PRIRORA.UIFramework.Assigner.Annotations;

#endregion

namespace ZenleLin.ViewModels;

internal class NodeDesigner : AssignableControlAttribute
{
    public NodeDesigner(string controlName, GpiInputParameterId parameterId) : base(controlName, parameterId)
    {
    }
}
