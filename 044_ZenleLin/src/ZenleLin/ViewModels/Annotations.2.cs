/*
 * Defines three attribute types that differ only in the kind of parameter id they accept; each
 * forwards its header and id to AssignableControlAttribute and passes null as the base
 * constructor's third argument.
 */
using PRIRORA.ZenleLin;
using PRIRORA.IODevice.ClientControl.Framework.Serializable;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UIFramework.Assigner.Resource;

namespace ZenleLin.ViewModels
{
    internal class BookmarkDesigner : AssignableControlAttribute
    {
        /// <summary>
        /// Accepts a DeviceParameterId, while the other two types take GPI input and GPI output
        /// ids.
        /// </summary>
        public BookmarkDesigner(string categoryHeader, DeviceParameterId containerInstance)
            : base(categoryHeader, containerInstance, null)
        { }
    }


    internal class DeviceLayout : AssignableControlAttribute
    {
        public DeviceLayout(string categoryHeader, GpiInputParameterId containerInstance)
            : base(categoryHeader, containerInstance, null)
        { }
    }

    internal class ActionFactory : AssignableControlAttribute
    {
        public ActionFactory(string categoryHeader, GpiOutputParameterId containerInstance)
            : base(categoryHeader, containerInstance, null)
        { }
    }

}
