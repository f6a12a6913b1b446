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
