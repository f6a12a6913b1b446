/*
 * Reads one parameter's native value from a bit field by its index within the host, and formats
 * the parameter for display. The bit field comes in through the constructor and is also passed to
 * the base constructor. Dispose drops the reference, so later reads report failure.
 */
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice.Parameter
{
    public abstract class BitFieldDeviceParameter<T> : DeviceParameter<T>
    {
        private readonly string m_name;
        private readonly ushort m_indexInHost;
        /// <summary>
        /// Set only by the constructor and cleared by Dispose, so it is null once the object has
        /// been disposed.
        /// </summary>
        private IParameterBitField m_bitField;

        protected IParameterBitField BitField
        {
            get => m_bitField;
            private set => m_bitField = value;
        }

        public override string Name => m_name;

        protected ushort IndexInHost => m_indexInHost;

        protected BitFieldDeviceParameter(IParameterBitField bitField,
                                          ushort indexInHost,
                                          string name)
            : base(bitField)
        {
            BitField = bitField;
            m_indexInHost = indexInHost;
            m_name = name;
        }

        public override bool GetCurrentNativeValue(out ushort nativeValue)
        {
            // Assigning 0 first ensures the out value is defined when the method returns false.
            nativeValue = 0;

            // The property is read once into a local, so the null check and the call below use the
            // same reference.
            IParameterBitField bitField = BitField;

            return bitField != null && bitField.GetParameterValue(m_indexInHost, out nativeValue);
        }

        #region OBJECT

        public override string ToString()
        {
            // Produces text such as Host.Parameter[3]["invert"][value] for index 3 and name
            // "invert".
            return $"{Host}.Parameter[{m_indexInHost}][\"{Name}\"][{FormattedValue}]";
        }

        #endregion

        #region IDispose

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                    BitField = null;
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
