using System;

namespace PRIRORA.OscControl
{
    public class  FloatParameterSettings : OscParameterSettings, IHasMinAndMaxValues<float>, ITranslatable
    {
        readonly ITranslatesOscValues m_translater;

        /// <summary>
        /// Primary constructor.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="address"></param>
        /// <param name="min">The minimum value the float parameter can be.</param>
        /// <param name="max">The maximum value the float parameter can be.</param>
        /// <param name="translater">An (optional) translater for handling scaling when sending or receiving values.</param>
        public FloatParameterSettings(DeviceParameterId id, string address, float min, float max, ITranslatesOscValues translater)
            : base(id, address)
        {
            Min = min;
            Max = max;

            m_translater = translater;
        }

        /// <summary>
        /// User defined minimum.
        /// </summary>
        public float Min { get; }

        /// <summary>
        /// User defined maximum.
        /// </summary>
        public float Max { get; }

        public override bool ArgumentIsValid(object value)
        {
            // Only boxed floats are valid; a double or int with the same value is rejected.
            if (!(value is float floatValue))
                return false;

            // Min and Max may be given in either order, so the range check accepts values between
            // them whichever is larger.
            if (Max > Min)
                return floatValue >= Min && floatValue <= Max;
            if (Max < Min)
                return floatValue <= Min && floatValue >= Max;
            else
                return floatValue == Min;
        }

        public bool TranslateValue(object input, out object output)
        {
            // Only double inputs are scaled; anything else is passed through unchanged and
            // reported as not translated.
            if (!(input is double doubleValue))
            {
                output = input;
                return false;
            }

            if (m_translater == null)
            {
                output = input;
                return false;
            }

            output = m_translater.Translate(doubleValue, Min, Max);
            return true;
        }

        public bool ReverseTranslateValue(object input, out object output)
        {
            if (m_translater == null)
            {
                output = input;
                return false;
            }

            // The scaled value is stored in output and reported as translated.
            output = m_translater.ReverseTranslate(input, Min, Max);
            return true;
        }
    }
}
