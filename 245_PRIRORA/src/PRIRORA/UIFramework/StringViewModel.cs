namespace PRIRORA.UIFramework
{
	/// <summary>
	/// A simple <see cref="ViewModel"/> that just wraps a string.
	/// </summary>
	public class StringViewModel : ViewModel
	{
		/// <summary>
		/// The string value that this <see cref="StringViewModel"/> wraps.
		/// </summary>
		private string stringValue;

		public StringViewModel()
		{
		}

		/// <summary>
		/// The string value that this <see cref="StringViewModel"/> wraps.
		/// </summary>
		public string Value
		{
			get => stringValue;
			set
			{
				stringValue = value;
				// Raised on every set, even when the new string equals the old one.
				OnPropertyChanged("Value");
			}
		}
	}
}
