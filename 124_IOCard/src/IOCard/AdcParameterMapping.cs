namespace PRIRORA.IOCard
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.IOCard;
    using PRIRORA.IODevice.Memory;
    using PRIRORA.IOCard.Adc;

    /// <summary>
    /// Links a converter parameter to its memory address.
    /// </summary>
    internal struct AdcParameterMapping
    {
        /// <summary>
        /// The mappings of all converter parameters held in memory.
        /// </summary>
        private static readonly AdcParameterMapping[] Mappings = new[]
        {
            new AdcParameterMapping(Offsets.PhantomPower, ParameterId.PhantomPower, false),
            new AdcParameterMapping(Offsets.Attention, ParameterId.Attention, false),
            new AdcParameterMapping(Offsets.Pad, ParameterId.Pad, false),
            new AdcParameterMapping(Offsets.HpfIn, ParameterId.HpfIn, false),
            new AdcParameterMapping(Offsets.Limiter, ParameterId.Limiter, false),
        };

        /// <summary>
        /// Initializes a new instance of the <see cref="AdcParameterMapping"/> struct.
        /// </summary>
        /// <param name="address">The memory address.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="flag">The flag passed on when the word is created.</param>
        private AdcParameterMapping(Offsets address, ParameterId parameter, bool flag)
        {
            // All five mappings pass false as the flag, so every word is created with the same
            // flag value.
            this.Address = address;
            this.Parameter = parameter;
            this.Flag = flag;
        }

        /// <summary>
        /// Gets the memory address.
        /// </summary>
        /// <value>The memory address.</value>
        public Offsets Address { get; }

        /// <summary>
        /// Gets the parameter.
        /// </summary>
        /// <value>The parameter.</value>
        public ParameterId Parameter { get; }

        /// <summary>
        /// Gets the flag passed on when the word is created.
        /// </summary>
        /// <value>The flag.</value>
        public bool Flag { get; }

        /// <summary>
        /// Creates the memory words of all mapped parameters.
        /// </summary>
        /// <param name="driver">The card driver.</param>
        /// <returns>The memory words, keyed by parameter.</returns>
        public static Dictionary<ParameterId, WordInMemory> CreateWords(CardDriver driver)
        {
            // ToDictionary throws on a duplicate key, so each parameter may appear in the mappings
            // only once; a second entry for the same parameter fails every call rather than
            // replacing the first.
            return Mappings.ToDictionary(GetParameter, CreateWord);

            // Words are keyed by parameter, not by address, so callers look settings up by
            // ParameterId.
            ParameterId GetParameter(AdcParameterMapping mapping)
            {
                return mapping.Parameter;
            }

            // A new word is created through the driver on every call, so each returned dictionary
            // holds its own set of words.
            WordInMemory CreateWord(AdcParameterMapping mapping)
            {
                // The parameter's enum name is passed as the word's name, so renaming a
                // ParameterId member changes the name the driver receives.
                return driver.CreateRegister(mapping.Parameter.ToString(), mapping.Address, mapping.Flag, false);
            }
        }
    }
}
