/*
 * Three sample-rate modes with implicit values, Fixed as 0 through Immediate as 2.
 */
namespace SolteRen.ConMon
{
    public enum DeviceSampleRateMode
    {
        Fixed,
        Reboot,
        Immediate,
    }
}
