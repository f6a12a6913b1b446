/*
 * Edits a MIDI control number as a byte limited to 0 through 119. Increment and Decrement step by
 * one and stop at the limits instead of wrapping. ProcessSetValueRequest displays only in-range
 * requests. The nested rule rejects typed input that does not parse as a byte or lies outside the
 * range, and a single static instance of it is shared by every view model of this type.
 */
namespace PRIRORA.ViewModel.CueAutomation
{
    using System.Globalization;
    using System.Windows.Controls;

    using PRIRORA.DisplayUtils;

    /// <summary>
    /// MIDI control number property view model
    /// </summary>
    public sealed class MidiControlNumberPropertyViewModel : IncDecPropertyViewModel<byte>
    {
        /// <summary>
        /// The maximum value allowed.
        /// </summary>
        private const byte MaxValue = 119;

        /// <summary>
        /// The minimum value allowed, this is always zero.
        /// </summary>
        private const byte MinValue = 0;

        /// <summary>
        /// Validation rule used for this property view model.
        /// </summary>
        private static readonly ValidationRule ValidationRule = new ControlNumberValidationRule();

        public MidiControlNumberPropertyViewModel() : base(CharacterSet.Common, new[] { ValidationRule })
        {
            // initialise the default value
            this.StoreDefaultValue(0);
        }

        /// <summary>
        /// At 119 nothing happens; below it the sum is at most 119, so the cast back to byte cannot
        /// overflow.
        /// </summary>
        public override void Increment()
        {
            if (this.Value < MaxValue)
            {
                byte newValue = (byte)(this.Value + 1);
                this.Value = newValue;
            }
        }

        /// <summary>
        /// At 0 nothing happens, so the value never wraps round to 255.
        /// </summary>
        public override void Decrement()
        {
            if (this.Value > MinValue)
            {
                byte newValue = (byte)(this.Value - 1);
                this.Value = newValue;
            }
        }

        /// <summary>
        /// Requests from 120 to 255 are dropped without being displayed.
        /// </summary>
        protected override void ProcessSetValueRequest(byte value)
        {
            if (NumberIsValid(value))
            {
                this.Display(value);
            }
        }

        private static bool NumberIsValid(byte byteValue)
        {
            return byteValue >= MinValue && byteValue <= MaxValue;
        }

        private class ControlNumberValidationRule : ValidationRule
        {
            private static readonly System.Windows.Controls.ValidationResult ValidationResult = new System.Windows.Controls.ValidationResult(false, "Not a valid control number");

            public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
            {
                byte byteValue;
                // Example: "200" parses as a byte but fails NumberIsValid, "300" and "abc" fail
                // TryParse, and null is rejected before ToString is called.
                if (value == null || !byte.TryParse(value.ToString(), out byteValue) || !NumberIsValid(byteValue))
                {
                    return ValidationResult;
                }

                return System.Windows.Controls.ValidationResult.ValidResult;
            }
        }
    }
}
