/*
 * Pairs each ADC parameter id with a card register and a flag in a fixed five-entry table.
 * CreateWords turns that table into a dictionary of memory words opened through the driver, one
 * per parameter. Each word is opened with the parameter id's enum name, its register, the entry's
 * flag and false.
 */
namespace PRIRORA.IOCard
{
    using PRIRORA.IOCard;
    using PRIRORA.IODevice.Memory;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Immutable triple whose constructor is private, so instances exist only in the table below.
    /// </summary>
    internal struct AdcParameterDescriptor
    {
        public AdcRegister Register
        {
            get
            {
                return register;
            }
        }

        public Adc.ParameterId ParameterId
        {
            get
            {
                return parameterId;
            }
        }

        public bool Flag
        {
            get
            {
                return flag;
            }
        }

        private readonly AdcRegister register;
        private readonly Adc.ParameterId parameterId;
        private readonly bool flag;

        private AdcParameterDescriptor(
                AdcRegister register,
                Adc.ParameterId parameterId,
                bool flag)
        {
            this.register = register;
            this.parameterId = parameterId;
            this.flag = flag;
        }

        /// <summary>
        /// Each parameter id must appear once, because ToDictionary throws ArgumentException on a
        /// duplicate key.
        /// </summary>
        private static readonly AdcParameterDescriptor[] Descriptors =
        {
            new AdcParameterDescriptor(
                    AdcRegister.PhantomPower,
                    Adc.ParameterId.PhantomPower,
                    false),
            new AdcParameterDescriptor(
                    AdcRegister.Attention,
                    Adc.ParameterId.Attention,
                    false),
            new AdcParameterDescriptor(
                    AdcRegister.Pad,
                    Adc.ParameterId.Pad,
                    false),
            new AdcParameterDescriptor(
                    AdcRegister.HpfIn,
                    Adc.ParameterId.HpfIn,
                    false),
            new AdcParameterDescriptor(
                    AdcRegister.Limiter,
                    Adc.ParameterId.Limiter,
                    false),
        };

        /// <summary>
        /// Each call opens a new stream for every entry. For example, the first entry is keyed by
        /// ParameterId.PhantomPower and opened under the name "PhantomPower".
        /// </summary>
        public static Dictionary<Adc.ParameterId, WordInMemory> CreateWords(
                CardDriver driver)
        {
            return Descriptors.ToDictionary(
                    descriptor => descriptor.ParameterId,
                    descriptor => driver.OpenStreamAndClearServer(
                            descriptor.ParameterId.ToString(),
                            descriptor.Register,
                            descriptor.Flag,
                            false));
        }
    }
}
