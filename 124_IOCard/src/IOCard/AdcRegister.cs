/*
 * Register numbers on the ADC. Members without a value follow the one before, so Attention is 35
 * and Limiter 38.
 */
namespace PRIRORA.IOCard
{
    internal enum AdcRegister
    {
        /// <summary>
        /// Номер активного входа.
        /// </summary>
        ActiveInput = 0,
        Register2 = ActiveInput + 2,
        Register18 = 18,
        PhantomPower = 34,
        Attention,
        Pad,
        HpfIn,
        Limiter,
        /// <summary>
        /// 18 plus 31 gives 49.
        /// </summary>
        Register49 = Register18 + 31,
        Register50,
        Register51,
        Register52,
        Register53,
        Register54,
    }
}
