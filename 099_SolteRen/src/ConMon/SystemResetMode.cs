/*
 * Two reset modes: Soft holds 0, the default value, and Factory holds 1.
 */
namespace SolteRen.ConMon
{
    public enum SystemResetMode
    {
        Soft,
        Factory
    }
}
