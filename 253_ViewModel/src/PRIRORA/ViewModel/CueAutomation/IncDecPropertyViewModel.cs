namespace PRIRORA.ViewModel.CueAutomation
{
    using System.Collections.Generic;
    using System.Windows.Controls;

    using PRIRORA.DisplayUtils;
    using PRIRORA.UIFramework;

    /// <summary>
    /// A property that is typed in with a character set and checked by validation rules, or stepped
    /// up and down. A set request goes to ProcessSetValueRequest, which shows the values it accepts.
    /// </summary>
    public abstract class IncDecPropertyViewModel<T> : PropertyViewModel<T>
    {
        protected IncDecPropertyViewModel(CharacterSet characterSet, IEnumerable<ValidationRule> validationRules)
        {
            CharacterSet = characterSet;
            ValidationRules = new List<ValidationRule>(validationRules);
            RequestSetValue = ProcessSetValueRequest;
        }

        /// <summary>
        /// The characters that the value is typed in with.
        /// </summary>
        public CharacterSet CharacterSet { get; private set; }

        /// <summary>
        /// The rules that typed text is checked against.
        /// </summary>
        public IReadOnlyList<ValidationRule> ValidationRules { get; private set; }

        public abstract void Increment();

        public abstract void Decrement();

        /// <summary>
        /// The value that the property reverts to.
        /// </summary>
        protected void StoreDefaultValue(T value)
        {
            GetDefaultValue = () => value;
        }

        protected abstract void ProcessSetValueRequest(T value);
    }
}
