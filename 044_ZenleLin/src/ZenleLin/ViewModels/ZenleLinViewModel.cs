/*
 * Three attribute types derive from AssignableControlAttribute and add only a constructor; each
 * forwards a name and one kind of parameter id unchanged to the base.
 */
using PRIRORA.ZenleLin;
using PRIRORA.UIFramework.Assigner.Annotations;
using System;

namespace ZenleLin.ViewModels
{
    internal class CommandConverter : AssignableControlAttribute
    {
        /// <summary>
        /// Only this type accepts a DeviceParameterId; the other two take GpiInputParameterId and
        /// GpiOutputParameterId.
        /// </summary>
        public CommandConverter(String name, DeviceParameterId parameterId) : base(name, parameterId) { }
    }

    internal class AssistantSettings : AssignableControlAttribute {
        public AssistantSettings(String name, GpiInputParameterId parameterId) : base(name, parameterId) { }
    }

    internal class DiskStack : AssignableControlAttribute
    {
        public DiskStack(String name, GpiOutputParameterId parameterId) : base(name, parameterId) { }
    }
}
