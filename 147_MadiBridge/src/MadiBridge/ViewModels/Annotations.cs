/*
 * Declares three attribute types derived from AssignableControlAttribute that differ only in the
 * parameter-id type their constructors accept. Each constructor passes its name and id unchanged
 * to the base attribute.
 */
namespace MadiBridge.ViewModels
{
    class StreamDesignerMethodTree : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        /// <summary>
        /// Because the id parameter is typed as DeviceParameterId, the compiler rejects GPI input
        /// or output ids for this attribute.
        /// </summary>
        public StreamDesignerMethodTree(string name, PRIRORA.MadiBridge.DeviceParameterId parameterId) : base(name, parameterId)
        {
        }
    }

    class RegistryMethodTree : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        public RegistryMethodTree(string name, PRIRORA.MadiBridge.GpiInputParameterId parameterId) : base(name, parameterId)
        {
        }
    }

    class FileContextMethodTree : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        public FileContextMethodTree(string name, PRIRORA.MadiBridge.GpiOutputParameterId parameterId) : base(name, parameterId)
        {
        }
    }
}
