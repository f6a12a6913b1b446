/*
 * Adds an array and ushort key-value methods to ReferenceSerializerServerLayout; ExitMemory
 * returns its value through an out parameter.
 */
namespace PRIRORA.IODevice
{
    public interface ViewOptionsServerLayout : ReferenceSerializerServerLayout
    {
        GroupEventArgsServerLayout[] ViewForm { get; }

        bool ExitMemory(ushort key, out ushort value);
        bool CheckAddin(ushort key, ushort value);
    }
}
