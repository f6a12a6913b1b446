using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Every pair of bits of a word of memory corresponds to one enum-valued parameter
    /// </summary>
    /// <typeparam name="TEnum">Enum type which the device uses for this register</typeparam>
    public sealed class TwoBitsPerParameterWord<TEnum> : BitFieldWord where TEnum : struct
    {
        #region CTORS

        /// <summary>
        /// Passes 2 bits per parameter to the base class, so a 16-bit word holds 8 enum parameters.
        /// </summary>
        public TwoBitsPerParameterWord(IContext context, uint localAddress, string parameterName, TEnum defaultParameterValue) : base(context, localAddress, 2, parameterName)
        {
            // Parameters must be stored before InitialiseMemory writes or reads the word.
            StoreParameters(GenerateParameters(defaultParameterValue));
            InitialiseMemory();
        }

        #endregion

        #region PRIVATES

        private IEnumerable<TwoBitsDeviceParameter<TEnum>> GenerateParameters(TEnum defaultContent)
        {
            return ParameterIndices.Select(index => new TwoBitsDeviceParameter<TEnum>(this, (ushort) index, ParameterName, defaultContent)).ToArray();
        }

        #endregion
    }
}
