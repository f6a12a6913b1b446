/*
 * Exposes a settable array of DAC settings; nothing here fixes its length.
 */
namespace PRIRORA.NetworkTypes.IODevice.StageBox
{
    public interface IHasDacSettings
    {
        DacSettings[] Dacs { get; set; }
    }
}
