/*
 * Defines the ADC command codes sent to the card; only codes 0x22 through 0x26 have names tied to
 * parameters.
 */
namespace PRIRORA.IOCard
{
    enum AdcCommand
    {
        Command00 = 0x00,
        Command02 = 0x02,
        Command12 = 0x12,
        PhantomPower = 0x22,
        Attention = 0x23,
        Pad = 0x24,
        HpfIn = 0x25,
        Limiter = 0x26,
        Command31 = 0x31,
        Command32 = 0x32,
        Command33 = 0x33,
        Command34 = 0x34,
        Command35 = 0x35,
        Command36 = 0x36
    }
}
