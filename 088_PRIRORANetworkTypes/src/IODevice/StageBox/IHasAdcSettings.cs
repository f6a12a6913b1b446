/*
 * Exposes a settable array of ADC settings; nothing here fixes its length.
 */
namespace PRIRORA.NetworkTypes.IODevice.StageBox
{
    public interface IHasAdcSettings
    {
        AdcSettings[] Adcs { get; set; }
    }
}
