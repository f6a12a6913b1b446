namespace PRIRORA.ViewModel.CueAutomation
{
    using System.Windows.Controls;

    using PRIRORA.DisplayUtils;

    /// <summary>
    /// A MIDI byte stepped and set within a range, for the action lists' channel (1 to 16) and
    /// program number (1 to 128).
    /// </summary>
    public sealed class MidiRangePropertyViewModel : IncDecPropertyViewModel<byte>
    {
        private readonly byte m_minValue;
        private readonly byte m_maxValue;

        public MidiRangePropertyViewModel(byte minValue, byte maxValue) : base(CharacterSet.Common, new ValidationRule[0])
        {
            m_minValue = minValue;
            m_maxValue = maxValue;
            this.StoreDefaultValue(minValue);
            this.Display(minValue);
        }

        public override void Increment()
        {
            if (this.Value < m_maxValue)
            {
                this.Display((byte)(this.Value + 1));
            }
        }

        public override void Decrement()
        {
            if (this.Value > m_minValue)
            {
                this.Display((byte)(this.Value - 1));
            }
        }

        protected override void ProcessSetValueRequest(byte value)
        {
            if (value >= m_minValue && value <= m_maxValue)
            {
                this.Display(value);
            }
        }
    }
}
