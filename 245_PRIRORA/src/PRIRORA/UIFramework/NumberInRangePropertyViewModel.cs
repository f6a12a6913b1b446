namespace PRIRORA.UIFramework
{
	/// <summary>
	/// A whole number kept within a range, such as a channel count or a time field: a value past
	/// an end stops at that end, or rolls round to the other end when <see cref="Wrap"/> is set.
	/// </summary>
	public class NumberInRangePropertyViewModel : ViewModel
	{
		private readonly int minValue;
		private int maxValue;
		private int value;

		public NumberInRangePropertyViewModel(int minValue, int maxValue)
		{
			this.minValue = minValue;
			this.maxValue = maxValue;
			value = minValue;
		}

		/// <summary>
		/// The top of the range (a time field's frames follow the frame rate); a value above a lowered
		/// top stops at it.
		/// </summary>
		public int MaxValue
		{
			get => maxValue;
			set
			{
				maxValue = value;
				if (this.value > maxValue)
					Value = maxValue;
			}
		}

		/// <summary>
		/// Whether a value past one end of the range rolls round to the other end.
		/// </summary>
		public bool Wrap { get; set; }

		public int Value
		{
			get => value;
			set
			{
				if (value > maxValue)
					value = Wrap ? minValue : maxValue;
				else if (value < minValue)
					value = Wrap ? maxValue : minValue;
				if (value == this.value)
					return;
				this.value = value;
				OnPropertyChanged("Value");
			}
		}
	}
}
