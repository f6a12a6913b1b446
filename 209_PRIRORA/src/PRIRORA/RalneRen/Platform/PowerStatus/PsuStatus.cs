/*
 * Three states, Unknown, Bad and Good; Unknown is 0 and so is the default value.
 */
namespace PRIRORA.RalneRen.Platform.PowerStatus
{
    public enum PsuStatus
    {
        Unknown,
        Bad,
        Good,
    }
}
