/*
 * Declares three attribute types derived from AssignableControlAttribute that differ only in the
 * parameter id type their constructor takes (device, GPI input, GPI output), each passing the
 * output id and that id to the base with null as the third argument.
 */
namespace ZenleLin.ViewModels
{
    using PRIRORA.ZenleLin;
    using PRIRORA.UIFramework.Assigner.Annotations;

    internal class BookmarkInvoker : AssignableControlAttribute
    {
        public BookmarkInvoker(string outputID, DeviceParameterId parameterId) : base(outputID, parameterId, null)
        {
        }
    }

    internal class TemplateEventArgs : AssignableControlAttribute
    {
        public TemplateEventArgs(string outputID, GpiInputParameterId parameterId) : base(outputID, parameterId, null)
        {
        }
    }

    internal class XmlFileService : AssignableControlAttribute
    {
        public XmlFileService(string outputID, GpiOutputParameterId parameterId) : base(outputID, parameterId, null)
        {
        }
    }
}
