using System;
using PRIRORA.OscControl.Interfaces;

namespace PRIRORA.OscControl
{
    /// <summary>
    /// The OSC adaptation of BoundedParameterSpecification.  Contains the parameter ID, its address, its min/max, and
    /// an optional translator that can convert from native value to the provided arguments you want to send.
    /// </summary>
    /// <typeparam name="TLocal">The native value.</typeparam>
    /// <typeparam name="TExternal">The OSC value.</typeparam>
    public class BoundedParameterSettings<TLocal, TExternal> : OscParameterSettings, ITranslatable
    {
        private readonly ITranslatesOscValues<TLocal, TExternal> m_translater;
        private readonly Func<TExternal, bool> m_argumentValidator;

        /// <summary>
        /// Constructor with required information.  Pass in a translator if you need it.
        /// </summary>
        public BoundedParameterSettings(DeviceParameterId id, string address, TExternal min, TExternal max,
            Func<TExternal, bool> argumentValidator, ITranslatesOscValues<TLocal, TExternal> translater = null,
            string aliasAddress = null) : base(id, address, aliasAddress)
        {
            Min = min;
            Max = max;
            m_translater = translater;
            m_argumentValidator = argumentValidator;
        }

        public TExternal Min { get; }

        public TExternal Max { get; }

        public bool HasTranslator => m_translater != null;

        /// <summary>
        /// Any value that is not a TExternal is rejected without calling the validator. For a
        /// matching value, a null validator throws here.
        /// </summary>
        public override bool ArgumentIsValid(object value)
        {
            if (value is TExternal typedValue)
                return m_argumentValidator.Invoke(typedValue);

            return false;
        }

        /// <summary>
        /// Returns true only when the input is a TLocal and a translator is set. In every other
        /// case output is the input unchanged, so callers can send output either way.
        /// </summary>
        public bool TranslateValue(object input, out object output)
        {
            if (input is TLocal typedInput)
            {
                if (m_translater != null)
                {
                    // Min and Max are handed to the translator so it can map the native value into
                    // the external range.
                    output = m_translater.Translate(typedInput, Min, Max);
                    return true;
                }
            }

            output = input;
            return false;
        }

        /// <summary>
        /// Unlike TranslateValue, the input is passed to the translator whatever its runtime type.
        /// </summary>
        public bool ReverseTranslateValue(object input, out object output)
        {
            if (m_translater != null)
            {
                output = m_translater.ReverseTranslate(input, Min, Max);
                return true;
            }

            output = input;
            return false;
        }
    }
}
