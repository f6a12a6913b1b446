/*
 * Access policy levels 0 to 3, with Undefined at the default zero.
 */
namespace SolteRen
{
    public enum DanteAccessPolicy
    {
        Undefined   = 0x0,
        NoAccess    = 0x1,
        ReadOnly    = 0x2,
        ReadWrite   = 0x3
    }
}
