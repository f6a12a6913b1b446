/*
 * Two choices: clear client data only, or client and file-system data.
 */
namespace PRIRORA.ProjectLib
{
    public enum ClearDataBehaviour
    {
        ClearClientDataOnly,
        ClearClientAndFsData
    }
}
