/*
 * Attribute that pairs a control name with a DeviceParameterId and passes both unchanged to the
 * AssignableControlAttribute base.
 */
#region

using PRIRORA.ZenleLin;
using PRIRORA.UIFramework.Assigner.Annotations;

#endregion

namespace ZenleLin.ViewModels;

internal class DockingPaneInvoker : AssignableControlAttribute
{
    public DockingPaneInvoker(string controlName, DeviceParameterId parameterId) : base(controlName,
        parameterId)
    {
    }
}
