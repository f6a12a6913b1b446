/*
 * Defines three attribute types, each handing a parent name and one kind of parameter id straight
 * to the AssignableControlAttribute constructor; they differ only in which id type they accept.
 */
using PRIRORA.ZenleLin;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace ZenleLin.ViewModels
{
    internal class ToolboxFactory : AssignableControlAttribute
    {
        /// <summary>
        /// The empty body means the base class does all handling of both arguments.
        /// </summary>
        public ToolboxFactory(string parentName, DeviceParameterId lastSyncObject) : base(parentName, lastSyncObject)
        {

        }
    }
    internal class StreamSerializer : AssignableControlAttribute
    {
        public StreamSerializer(string parentName, GpiInputParameterId lastSyncObject) : base(parentName, lastSyncObject)
        {
        }
    }
    internal class ActivatorStream: AssignableControlAttribute
    {
        public ActivatorStream(string parentName, GpiOutputParameterId lastSyncObject) : base(parentName, lastSyncObject)
        {
        }
    }
}
