using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Parameter;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Each bit of a word of memory corresponds to a read or read-write boolean parameter
    /// </summary>
    public sealed class OneBitPerParameterWord : BitFieldWord
    {
        #region CTORS

        /// <summary>
        /// Construct according to device model
        /// </summary>
        /// <param name="context">Familial references</param>
        /// <param name="localAddress">Memory window</param>
        /// <param name="parameterName">The name to display for the generated booleans</param>
        /// <param name="defaultParameterValue">initial value for each child parameter</param>
        /// <param name="isReadOnly">if true, create read-only bool parameters rather than read-write</param>
        public OneBitPerParameterWord(IContext context, uint localAddress, string parameterName, bool defaultParameterValue, bool isReadOnly = false) : base(context, localAddress, 1, parameterName)
        {
            // Read-only parameters ignore defaultParameterValue; their state comes from memory in
            // InitialiseMemory.
            var generatedParameters = isReadOnly ? GenerateReadOnlyParameters() : GenerateParameters(defaultParameterValue);
            StoreParameters(generatedParameters);
            // Must follow StoreParameters, because a writable block writes Value, which is built
            // from the stored parameters.
            InitialiseMemory();
        }

        #endregion

        #region PRIVATES

        private IEnumerable<DeviceParameter> GenerateParameters(bool defaultContent)
        {
            // ToArray materialises the parameters once, so each enumeration does not create new
            // parameter objects.
            return ParameterIndices.Select(index => new OneBitDeviceParameter(this, (ushort) index, ParameterName, defaultContent)).ToArray();
        }

        private IEnumerable<DeviceParameter> GenerateReadOnlyParameters()
        {
            return ParameterIndices.Select(GenerateReadOnlyParameterAtIndex).ToArray();
        }

        private ReadOnlyOneBitDeviceParameter GenerateReadOnlyParameterAtIndex(int index)
        {
            return new ReadOnlyOneBitDeviceParameter(this, (ushort)index, ParameterName);
        }

        #endregion
    }
}
