/*
 * Network indices 0 and 1, with DNI_Unknown set apart at 0xffff, which is 65535.
 */
namespace SolteRen
{
    public enum DanteNetworkIndex
    {
        DNI_Primary = 0,
        DNI_Secondary = 1,

        DNI_Unknown = 0xffff
    }
}
