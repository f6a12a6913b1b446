using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// A word in the memory map which is divided into a number of parameter bit fields of the same size (eg 4 x 4 bits)
    /// </summary>
    public abstract class BitFieldWord : WordInMemory, IParameterBitField, IHostsDeviceParameters
    {
        /// <summary>
        /// The number of bits per parameter
        /// </summary>
        private readonly byte _bitsPerParameter;

        /// <summary>
        /// The parameter name
        /// </summary>
        private readonly string _parameterName;

        /// <summary>
        /// The device parameters, stored once as a shortcut
        /// </summary>
        private DeviceParameter[] _deviceParameters;

        /// <summary>
        /// The next value to be written to memory
        /// </summary>
        private ushort _nextValue;

        /// <summary>
        /// The mask to use for a parameter
        /// </summary>
        private readonly ushort _parameterMask;

        private readonly object _sync = new object();

        /// <summary>
        /// Initialises a new instance of the <see cref="BitFieldWord"/> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="localAddress">The start address of the word.</param>
        /// <param name="bitsPerParameter">The bits per parameter.</param>
        /// <param name="parameterName">Name of the parameter.</param>
        protected BitFieldWord(IContext context, uint localAddress, byte bitsPerParameter, string parameterName)
            : base(context, localAddress)
        {
            PriroraAssert.Assert(context != null, "context must not be null");
            PriroraAssert.Assert(parameterName != null, "parameterName must not be null");
            _bitsPerParameter = bitsPerParameter;
            _parameterName = parameterName;
            // Mask of the low bits one field occupies; for 4 bits per parameter this is 2^4 - 1 =
            // 15 (0x000F).
            _parameterMask = (UInt16) (Math.Pow(2, _bitsPerParameter) - 1);
        }

        /// <summary>
        /// Integer division of a 16-bit word: 4 bits gives 4 fields (0..3), and 5 bits gives 3
        /// fields with the top bit unused.
        /// </summary>
        protected IEnumerable<Int32> ParameterIndices
        {
            get
            {
                var numberOfParameters = 16/_bitsPerParameter;
                return Enumerable.Range(0, numberOfParameters);
            }
        }

        /// <summary>
        /// False both before StoreParameters has run and when it stored an empty set.
        /// </summary>
        protected bool ParametersAreInitialised => _deviceParameters != null && _deviceParameters.Length > 0;

        /// <summary>
        /// Sealed so every derived word hands out the array fixed by StoreParameters; a derived
        /// type has to call StoreParameters in its constructor or this asserts.
        /// </summary>
        public sealed override DeviceParameter[] DeviceParameters
        {
            get
            {
                var parameters = _deviceParameters;
                PriroraAssert.Assert(parameters != null, "Derived type must store parameters at construction");
                return parameters;
            }
        }

        /// <summary>
        /// Returns the cached word built from accepted field values, not a fresh read of memory, so
        /// it can differ from memory until a write succeeds.
        /// </summary>
        public override UInt16 Value
        {
            get
            {
                lock (_sync)
                {
                    return _nextValue;
                }
            }
        }

        /// <summary>
        /// Gets the name of this parameter
        /// </summary>
        /// <value>
        /// The name of the parameter.
        /// </value>
        public string ParameterName => _parameterName;

        /// <summary>
        /// On a failed memory read the value is 0 and the method returns false, so callers must
        /// check the result before using the value.
        /// </summary>
        public bool GetParameterValue(UInt16 parameterIndex, out UInt16 parameterValue)
        {
            if (!ReadValueFromMemory(out var memoryContents))
            {
                parameterValue = 0;
                return false;
            }
            parameterValue = ExtractParameter(parameterIndex, memoryContents);
            return true;
        }

        private UInt16 ExtractParameter(UInt16 parameterIndex, UInt16 memoryContents)
        {
            // Example: index 2 with 4 bits per field gives shift 8, so the field is (contents >>
            // 8) & 0xF.
            var shift = parameterIndex*_bitsPerParameter;
            var parameterFromMemory = (UInt16) ((memoryContents >> shift) & _parameterMask);
            return parameterFromMemory;
        }

        /// <summary>
        /// Offers every field to its parameter. Accepted fields are merged into the cached word. If
        /// any field is refused, the whole cached word is written back, so memory keeps the
        /// accepted fields and reverts the refused ones.
        /// </summary>
        protected sealed override void ProcessNewWordFromMemory(UInt16 wordInMemory)
        {
            lock (_sync)
            {
                var writeUpdatedValueToMemory = false;
                foreach (var parameterIndex in ParameterIndices)
                {
                    var parameterFromMemory = ExtractParameter((UInt16) parameterIndex, wordInMemory);
                    // A missing parameter here means StoreParameters stored fewer entries than
                    // there are fields.
                    var parameter = GetParameterAt(parameterIndex);
                    if (parameter == null)
                    {
                        throw new InvalidOperationException(string.Format("Cannot get parameter at index {0}",
                            parameterIndex));
                    }
                    var nativeParameter = parameter as INativeStorage<UInt16>;
                    if (!(parameter is INativeStorage<UInt16>))
                    {
                        throw new InvalidCastException(
                            string.Format("Cannot get parameter at index {0} as INativeStorage<UInt16>, type is {1}",
                                parameterIndex, parameter.GetType()));
                    }
                    // A true result means the parameter took the raw field value; only then does
                    // the cached word take it.
                    if (nativeParameter.ProcessNativeValue(parameterFromMemory))
                    {
                        // New value accepted, update the cached value
                        var shift = parameterIndex*_bitsPerParameter;
                        // Clears just this field. For index 1 with 4 bits the mask is ~0x00F0,
                        // which keeps every other field.
                        var mask = (~(_parameterMask << shift));
#pragma warning disable 675
                        // Warning CS0675: "Bitwise-or operator used on a sign-extended operand; consider casting to a smaller unsigned type first"
                        _nextValue &= (UInt16) mask;
#pragma warning restore 675
                        var nextValuePart = (UInt16) (parameterFromMemory << shift);
                        _nextValue |= nextValuePart;
                    }
                    else
                    {
                        // New value not accepted, need to correct the value in memory
                        writeUpdatedValueToMemory = true;
                    }
                }

                // If one of the parameters wasn't accepted, push this value back to memory.
                if (writeUpdatedValueToMemory)
                {
                    // The write happens inside the lock so SetParameterValue cannot change the
                    // cached word between the merge and the write.
                    WriteCurrentValueToMemory();
                }
            }
        }

        /// <summary>
        /// Indices run from 0 up to the field count, which StoreParameters makes equal to the array
        /// length.
        /// </summary>
        private DeviceParameter GetParameterAt(int parameterIndex)
        {
            PriroraAssert.Assert(parameterIndex >= 0, "parameterIndex must be >= 0");
            if (parameterIndex >= _deviceParameters.Length)
            {
                throw new ArgumentOutOfRangeException("parameterIndex");
            }
            return _deviceParameters[parameterIndex];
        }

        /// <summary>
        /// Sets the parameters reported by DeviceParameters and used to actually drive the device.
        /// This method may only be called once.
        /// </summary>
        /// <param name="deviceParameters">The device parameters.</param>
        protected void StoreParameters(IEnumerable<DeviceParameter> deviceParameters)
        {
            // May be called only once, and the number of parameters must equal the number of
            // fields, e.g. 4 for 4-bit fields.
            PriroraAssert.Assert(_deviceParameters == null, "Parameters should only be stored once");
            _deviceParameters = deviceParameters.ToArray();
            PriroraAssert.Assert(_deviceParameters.Length == ParameterIndices.Count(),
                "Mismatch between parameters to store and parameter indices");
        }

        public override string ToString()
        {
            return string.Format("{0}.BitFieldWord[{1}][\"{2}\"]", Context, LocalAddress, ParameterName);
        }

        #region Write parameters

        /// <summary>
        /// When the context cannot write, the method returns false and leaves the cached word
        /// unchanged.
        /// </summary>
        public bool SetParameterValue(UInt16 parameterIndex, UInt16 value)
        {
            if (!CanBeWrittenTo)
            {
                return false;
            }

            var shift = parameterIndex*_bitsPerParameter;
            var partMask = (~(_parameterMask << shift));
            var valueToOrIn = (value & _parameterMask) << shift;
#pragma warning disable 675
            // The cached word is always updated. Before the parameters are stored, nothing goes to
            // memory and the method returns true.
            lock (_sync)
            {
                // Warning CS0675: "Bitwise-or operator used on a sign-extended operand; consider casting to a smaller unsigned type first"
                _nextValue = (UInt16) ((_nextValue & partMask) | valueToOrIn);
#pragma warning restore 675
            
                // Only write out to memory once the parameters are stored at start-up.
                if (ParametersAreInitialised)
                {
                    return WriteCurrentValueToMemory();
                }
            }

            return true;
        }

        /// <summary>
        /// These members let the word host its own parameters, with no family restriction and no
        /// name prefix or suffix.
        /// </summary>
        Families IHostsDeviceParameters.Family => Families.Any;

        /// <summary>
        /// Gets the parameter name prefix.
        /// </summary>
        /// <value>
        /// The parameter name prefix.
        /// </value>
        string IHostsDeviceParameters.ParameterNamePrefix => string.Empty;

        /// <summary>
        /// Gets the parameter name suffix.
        /// </summary>
        /// <value>
        /// The parameter name suffix.
        /// </value>
        string IHostsDeviceParameters.ParameterNameSuffix => string.Empty;

        #endregion
    }
}
