/*
 * Kinds of direct data: project system is 0 and modal dialog is 1.
 */
namespace PRIRORA.NetworkTypes.DirectData
{
    public enum DirectDataType
    {
        ProjectSystem,
        ModalDialog
    }
}
