namespace ConfigImportExport.ViewModels
{
	using System;
	using System.Globalization;
	using System.Linq;
	using System.Windows;
	using System.Windows.Media;

	/// <summary>
	///     Simple class to store and compute csv column width data.
	/// </summary>
	public class CsvColumnWidths
	{
		/// <summary>
		///     The default width of the UI.
		/// </summary>
		private const double MaxColUiWidth = 150.0;

		/// <summary>
		///     The min width of the column
		/// </summary>
		private const double MinColUiWidth = 50.0;

		/// <summary>
		///     Width+Padding constant
		/// </summary>
		private const double MeasureWidthPadding = 1.2;

		/// <summary>
		///     Stores the <see cref="Typeface" /> we can use when calculating strings
		/// </summary>
		private readonly Typeface m_generalLetters = new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);

		/// <summary>
		///     Annex storage for the WidthsArray property.
		/// </summary>
		private double[] m_widths;

		/// <summary>
		///     Gets the optimal widths for each column from the data given.
		/// </summary>
		public double[] WidthsArray
		{
			get
			{
				return this.m_widths;
			}

			private set
			{
				this.m_widths = value;
			}
		}

		/// <summary>
		///     Uses the data to standardize each column to the widest column.
		/// </summary>
		/// <param name="data">Entire array of data to import</param>
		/// <param name="maxRows">The number of rows we have to work with</param>
		/// <param name="maxCols">The number of columns we have to work with</param>
		/// <param name="maxUiWidth">The width of the UI screen we have to work with</param>
		public void CalculateOptimalWidths(string[][] data, int maxRows, int maxCols, double maxUiWidth)
		{
			// The array is allocated before the try so the fallback can always fill it, for
			// example when a row is shorter than maxCols.
			this.WidthsArray = new double[maxCols];
			try
			{
				// Calculate Ideal Column Widths
				// store the width corresponding to the largest string in each column
				// then bound all others by the MaxCol
				for (int col = 0; col < maxCols; col++)
				{
					// Starting at MinColUiWidth keeps narrow or empty columns at least 50 wide.
					double maxWidthForCol = MinColUiWidth;
					for (int row = 0; row < maxRows; row++)
					{
						// Measure the string
						double width = this.MeasureString(data[row][col]);
						if (width > maxWidthForCol)
						{
							maxWidthForCol = width;
						}
					}

					// Max width bounds check
					if (maxWidthForCol > MaxColUiWidth)
					{
						// Long text is capped at 150 so one wide cell cannot take over the table.
						maxWidthForCol = MaxColUiWidth;
					}

					this.WidthsArray[col] = maxWidthForCol;
				}

				// Standardize Column Widths
				// if the uiWidth is larger than maxWidth * numCols,
				// then set all widths to maxWidth
				var maxWidth = this.WidthsArray.Max();
				// When even the widest column times the column count still fits the UI, every
				// column is widened to match. With widths 60, 90, 120 and a UI of 400, 3 x 120 =
				// 360 fits, so all become 120.
				if (maxWidth * this.WidthsArray.Length < maxUiWidth)
				{
					for (int i = 0; i < this.WidthsArray.Length; i++)
					{
						this.WidthsArray[i] = maxWidth;
					}
				}
			}
			catch (Exception)
			{
				// Default Column Widths
				for (int i = 0; i < this.WidthsArray.Length; i++)
				{
					// On any failure every column falls back to the maximum width.
					this.WidthsArray[i] = MaxColUiWidth;
				}
			}
		}

		/// <summary>
		///     Pads the width of the given string
		/// </summary>
		/// <param name="str">The string to measure</param>
		/// <returns>The width of the string, padded by MeasureWidthPadding</returns>
		private double MeasureString(string str)
		{
			var formatted = new FormattedText(
			str,
			CultureInfo.CurrentUICulture,
			FlowDirection.LeftToRight,
			this.m_generalLetters,
			12,
			Brushes.White);

			// The measured width of 12-point Arial is scaled up by 20%, so text measuring 100
			// becomes 120, to leave room for cell padding.
			return formatted.Width * MeasureWidthPadding;
		}
	}
}
