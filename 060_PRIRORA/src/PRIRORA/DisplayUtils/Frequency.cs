namespace PRIRORA.DisplayUtils
{
	/// <summary>
	/// A class to hold the value for a frequency displayed on a graph
	/// </summary>
	public class Frequency
    {
		private double value;
		/// <summary>
		/// Default constructor
		/// </summary>
		public Frequency()
		{
		}
		/// <summary>
		/// Constructor with value
		/// </summary>
		/// <param name="value">The value for this frequency</param>
		public Frequency(double value)
		{
			Value = value;
		}

		/// <summary>
		/// The value for this frequency
		/// </summary>
		public double Value {
			get => value;
			// Negative input is clamped to zero instead of rejected, so the stored value is always
			// >= 0.
			set {
				// The value will never be negative
				if (value < 0.0) { value = 0.0; }
				this.value = value;
			} }
    }
}
