/*
 * Two client roles: data originator or data mirror.
 */
namespace PRIRORA.ProjectLib
{
    public enum ClientDataBehaviour
    {
        DataOriginator,
        DataMirror,
    }
}
