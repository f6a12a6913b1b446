/*
 * Registers one memory word with the card driver for each of five ADC parameters and lays out
 * their word addresses. CreateWords registers each table entry through AddClientAndReplaceDomain,
 * naming it by the parameter's ToString, and returns the words keyed by parameter.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IOCard;
using PRIRORA.IODevice.Memory;
using static PRIRORA.IOCard.Adc;

namespace PRIRORA.IOCard
{
    internal struct AdcParameterWord
    {
        private readonly AdcWordAddress address;

        private readonly ParameterId parameter;
        private readonly bool flag;

        private AdcParameterWord(AdcWordAddress address, ParameterId parameter, bool flag)
        {
            this.address = address;
            this.parameter = parameter;
            this.flag = flag;
        }

        public AdcWordAddress Address => address;
        public ParameterId Parameter => parameter;
        public bool Flag => flag;
        /// <summary>
        /// Every entry here has a false flag. A repeated parameter would make ToDictionary throw,
        /// because each parameter becomes a dictionary key.
        /// </summary>
        static readonly AdcParameterWord[] parameterWords = new AdcParameterWord[] {
            new AdcParameterWord(AdcWordAddress.PhantomPower, ParameterId.PhantomPower, false),
            new AdcParameterWord(AdcWordAddress.Attention, ParameterId.Attention, false),
            new AdcParameterWord(AdcWordAddress.Pad, ParameterId.Pad, false),
            new AdcParameterWord(AdcWordAddress.HpfIn, ParameterId.HpfIn, false),
            new AdcParameterWord(AdcWordAddress.Limiter, ParameterId.Limiter, false),

        };



        public static Dictionary<ParameterId, WordInMemory> CreateWords(CardDriver driver)
        {
            return parameterWords.ToDictionary(i => i.Parameter, i => driver.AddClientAndReplaceDomain(i.Parameter.ToString(), i.Address, i.Flag, false));
        }
    }

    internal enum AdcWordAddress
    {
        Header,
        FirstBlock = Header + 2,
        SecondBlock = FirstBlock + 16,
        /// <summary>
        /// PhantomPower falls at 34, after Header 0, FirstBlock 2 and SecondBlock 18. The next four
        /// follow one by one, ending with Limiter at 38.
        /// </summary>
        PhantomPower = SecondBlock + 16,
        Attention,
        Pad,
        HpfIn,
        Limiter,
        /// <summary>
        /// Reserved1 is 49, so 39 through 48 have no names. Reserved2 to Reserved6 run from 50 to
        /// 54.
        /// </summary>
        Reserved1 = Limiter + 11,
        Reserved2,
        Reserved3,
        Reserved4,
        Reserved5,
        Reserved6,
    }
}
