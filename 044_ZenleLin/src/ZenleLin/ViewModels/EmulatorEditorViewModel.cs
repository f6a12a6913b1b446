/*
 * Declares three attributes on AssignableControlAttribute, each tying a parent URI to one
 * parameter id type: DeviceParameterId, GpiInputParameterId or GpiOutputParameterId. Each
 * constructor forwards both values to the base with null as the third argument.
 */
using PRIRORA.ZenleLin;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace ZenleLin.ViewModels
{
    internal class EmulatorEditorSerializer : AssignableControlAttribute
    {
        /// <summary>
        /// The typed parameter means this attribute can take only a DeviceParameterId, never a GPI
        /// id.
        /// </summary>
        public EmulatorEditorSerializer(string parentUri, DeviceParameterId cancelAvailable)
            : base(parentUri, cancelAvailable, null)
        { }
    }
    internal class DiskLoaderEditorSerializer : AssignableControlAttribute
    {
        public DiskLoaderEditorSerializer(string parentUri, GpiInputParameterId cancelAvailable)
            : base(parentUri, cancelAvailable, null)
        { }
    }
    internal class PartitionAttributeEditorSerializer : AssignableControlAttribute
    {
        public PartitionAttributeEditorSerializer(string parentUri, GpiOutputParameterId cancelAvailable)
            : base(parentUri, cancelAvailable, null)
        { }
    }
}
