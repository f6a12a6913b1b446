/*
 * Meter plugin layout sub-mode codes from 0x00 to 0x04, ending with MeterPluginNA.
 */
namespace PRIRORA.NetworkTypes.Enums.NucleusXGraphics
{
    public enum NcGraphicsMeterPluginLayoutSubMode
    {
        MeterOverview = 0x00,
        MeterAnalogue = 0x01,
        MeterRta = 0x02,
        PresetMenu = 0x03,
        MeterPluginNA = 0x04
    }
}
