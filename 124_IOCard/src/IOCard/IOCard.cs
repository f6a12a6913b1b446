/*
 * Publishes five ADC parameters to fixed card registers through the driver and returns a lookup
 * from each parameter to the memory word the driver gives back. Each struct value pairs one
 * register address with one parameter and a flag. A static table lists the pairs, and
 * PublishMemory walks that table.
 */
using PRIRORA.IOCard;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IOCard
{
    internal struct AdcParameterRegister
    {
        private readonly AdcRegister address;
        private readonly PRIRORA.IOCard.Adc.ParameterId parameter;
        /// <summary>
        /// Passed to the driver as the third argument. Every table entry sets it to false.
        /// </summary>
        private readonly bool flag;

        private AdcParameterRegister(AdcRegister address, PRIRORA.IOCard.Adc.ParameterId parameter, bool flag)
        {
            this.address = address;
            this.parameter = parameter;
            this.flag = flag;
        }

        /// <summary>
        /// Each parameter appears only once. A repeated Parameter would make ToDictionary throw
        /// ArgumentException.
        /// </summary>
        private static readonly AdcParameterRegister[] registers = new AdcParameterRegister[] {
            new AdcParameterRegister(AdcRegister.PhantomPower, PRIRORA.IOCard.Adc.ParameterId.PhantomPower, false),
            new AdcParameterRegister(AdcRegister.Attention, PRIRORA.IOCard.Adc.ParameterId.Attention, false),
            new AdcParameterRegister(AdcRegister.Pad, PRIRORA.IOCard.Adc.ParameterId.Pad, false),
            new AdcParameterRegister(AdcRegister.HpfIn, PRIRORA.IOCard.Adc.ParameterId.HpfIn, false),
            new AdcParameterRegister(AdcRegister.Limiter, PRIRORA.IOCard.Adc.ParameterId.Limiter, false),
        };

        public AdcRegister Address => address;

        public PRIRORA.IOCard.Adc.ParameterId Parameter => parameter;

        public bool Flag => flag;

        /// <returns>Parameter -> Memory Address</returns>
        public static Dictionary<PRIRORA.IOCard.Adc.ParameterId, PRIRORA.IODevice.Memory.WordInMemory> PublishMemory(CardDriver driver)
        {
            // For example, Pad is published under the name "Pad" at register 36, with a final
            // argument of false.
            return registers.ToDictionary(
                a => a.Parameter,
                a => driver.PublishMemoryAndFindStore(a.Parameter.ToString(), a.Address, a.Flag, false));
        }
    }

    internal enum AdcRegister
    {
        Register0 = 0,
        Register2 = 2,
        Register18 = 18,

        /// <summary>
        /// PublishMemory uses only the members 34 to 38. The other members are never published by
        /// it.
        /// </summary>
        PhantomPower = 34,
        Attention = 35,
        Pad = 36,
        HpfIn = 37,
        Limiter = 38,

        Register49 = 49,
        Register50 = 50,
        Register51 = 51,
        Register52 = 52,
        Register53 = 53,
        Register54 = 54,
    }
}
