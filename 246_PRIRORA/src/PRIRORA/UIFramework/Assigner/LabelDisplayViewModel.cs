using System;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A label: shows the display text of its function's value, as its prepare formats it, in at
    /// most MaxLabelLength characters when a length is set.
    /// </summary>
    public class LabelDisplayViewModel : AssignerControlViewModel
    {
        /// <summary>No control is registered, so the generator keeps no state to dispose.</summary>
        private static readonly ValueDisplayStringGenerator DisplayStringGenerator = new ValueDisplayStringGenerator(null);

        private PrepareEventArgs lastPrepare;
        private ValueEventArgs lastValue;
        private string value = string.Empty;
        private int? maxLabelLength;
        private InputValidity labelledFunctionInputValidity = InputValidity.InputValidUnknown;

        /// <summary>The text shown.</summary>
        public string Value
        {
            get { return value; }
            private set
            {
                if (value == this.value)
                    return;
                this.value = value;
                OnPropertyChanged(nameof(Value));
                ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler ValueChanged;

        /// <summary>The text the label shows (024's extended label reads it).</summary>
        public string LabelDisplayText
        {
            get { return Value; }
        }

        /// <summary>
        /// Whether the labelled function takes input, as the last function-label value shows it
        /// (unknown until one arrives).
        /// </summary>
        public InputValidity LabelledFunctionInputValidity
        {
            get { return labelledFunctionInputValidity; }
            private set
            {
                if (value == labelledFunctionInputValidity)
                    return;
                labelledFunctionInputValidity = value;
                OnPropertyChanged(nameof(LabelledFunctionInputValidity));
                LabelledFunctionInputValidityChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler LabelledFunctionInputValidityChanged;

        /// <summary>The most characters the text may take; the shown text is formatted again.</summary>
        public int MaxLabelLength
        {
            get { return maxLabelLength ?? 0; }
            set
            {
                maxLabelLength = value;
                UpdateValue();
            }
        }

        protected override void HandlePrepare(PrepareEventArgs prepareEventArgs)
        {
            lastPrepare = prepareEventArgs;
            UpdateValue();
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            lastValue = valueEventArgs;
            var functionLabel = valueEventArgs as FunctionLabelStringListValueEventArgs;
            if (functionLabel != null)
                LabelledFunctionInputValidity = functionLabel.LabelledFunctionInputValidity;
            UpdateValue();
        }

        private void UpdateValue()
        {
            if (lastValue == null)
                return;
            // The limit holds for the text with or without units.
            Value = DisplayStringGenerator.BuildValueDisplayString(lastValue, lastPrepare, maxLabelLength, maxLabelLength).ToString() ?? string.Empty;
        }
    }
}
