/*
 * Subclasses AssignableControlAttribute with one constructor, taking a DeviceParameterId.
 */
using PRIRORA.ZenleLin;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace ZenleLin.ViewModels
{
internal class Package : AssignableControlAttribute
{
    /// <summary>
    /// Both arguments go unchanged to the base constructor.
    /// </summary>
    public Package(string activeManager, DeviceParameterId wrapperSet) : base(activeManager, wrapperSet)
    {
            
    }
}
}
