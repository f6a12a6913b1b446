/*
 * Maps five ADC control registers to parameter identifiers and, given a driver, turns each mapping
 * into a memory word keyed by its parameter. The static table holds every mapping; CreateWords
 * walks it and hands each parameter's name, register and flag to the driver.
 */
using PRIRORA.IOCard;
using PRIRORA.IOCard.Adc;
using PRIRORA.IODevice.Memory;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.IOCard
{
    /// <summary>
    /// Values are register positions, not consecutive indexes; only CR0 to CR4 appear in the
    /// mappings below.
    /// </summary>
    enum AdcRegister
    {
        CL0 = 0,
        CL1 = 2,
        CL2 = 18,
        CR0 = 34,
        CR1 = 35,
        CR2 = 36,
        CR3 = 37,
        CR4 = 38,
        GL0 = 49,
        GL1 = 50,
        GL2 = 51,
        GL3 = 52,
        GL4 = 53,
        GL5 = 54,
    }

    struct AdcControlMapping
    {
        private readonly AdcRegister register;
        private readonly ParameterId parameter;
        private readonly bool flag;

        /// <summary>
        /// Each ParameterId must appear once, because ToDictionary throws ArgumentException on a
        /// duplicate key.
        /// </summary>
        private static readonly AdcControlMapping[] mappings = new AdcControlMapping[] 
        {
            new AdcControlMapping(AdcRegister.CR0, ParameterId.PhantomPower, false),
            new AdcControlMapping(AdcRegister.CR1, ParameterId.Attention, false),
            new AdcControlMapping(AdcRegister.CR2, ParameterId.Pad, false),
            new AdcControlMapping(AdcRegister.CR3, ParameterId.HpfIn, false),
            new AdcControlMapping(AdcRegister.CR4, ParameterId.Limiter, false),
        };

        public AdcRegister Register {
            get { return register; }
        }

        public ParameterId Parameter {
            get { return parameter; }
        }

        public bool Flag {
            get { return flag; }
        }

        public static Dictionary<ParameterId, WordInMemory> CreateWords (CardDriver driver)
        {
            // Calls the driver once per mapping in table order, always passing false last, and
            // builds a new dictionary on every call.
            return AdcControlMapping.mappings.ToDictionary(i => i.Parameter, i => driver.OrderResourceAndJoinDirectory(i.Parameter.ToString(), i.Register, i.Flag, false));
        }

        private AdcControlMapping(AdcRegister register, ParameterId parameter, bool flag)
        {
            this.register = register;
            this.parameter = parameter;
            this.flag = flag;
        }
    }
}
