using System;
using System.Windows;
using System.Windows.Data;


namespace PRIRORA.FrontPanel.Shared.Controls
{
	/// <summary>
	/// This converts the different variables and returns an object
	/// </summary>
	public class PhaseScopeSignalMeterBarLevelProportionConverter : IMultiValueConverter
	{
		/// <summary>
		/// One shared instance, since the converter holds no state and is referenced through
		/// x:Static.
		/// </summary>
		private static readonly PhaseScopeSignalMeterBarLevelProportionConverter s_instance = new PhaseScopeSignalMeterBarLevelProportionConverter ();

		/// <summary>
		///     Singleton instance for this converter.
		/// </summary>
		public static PhaseScopeSignalMeterBarLevelProportionConverter Instance => s_instance;

		/// <summary>
		///     Converts all multi-source values into a single target value.
		///     0 - fill or peak hold level proportion
		///     1 - height of meter fill on view
		/// </summary>
		/// <returns></returns>
		public object Convert (object [] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if ( values == null ) {
				throw new ArgumentNullException (nameof (values));
			}

			// The parameter picks the output: "FillHeight" gives a height as a double, and
			// "PeakMargin" gives a Thickness whose bottom places the one-pixel peak line.
			var parameterString = parameter as string;

			if ( parameterString == "FillHeight" && values.Length == 2 && values [ 0 ] is double && values [ 1 ] is double ) {
				var fill = (double)values [ 0 ];
				var fillableHeight = (double)values [ 1 ];

				// The proportion is clamped to 0..1, so the height never goes negative or taller
				// than the grid.
				if ( fill < 0 ) {
					return 0.0;
				}

				if ( fill > 1 ) {
					return fillableHeight;
				}

				return fillableHeight * fill;
			}

			if ( parameterString == "PeakMargin" ) {
				if ( values.Length == 2 && values [ 0 ] is double && values [ 1 ] is double ) {
					var peakHeight = (double)values [ 0 ];
					var fillableHeight = (double)values [ 1 ];
					var peakMargin =
						fillableHeight - 1; //-1 because #no-divider & this is final opportunity to calculate true peak margin prior to underlying uniform grid cell scaling

					if ( peakHeight < 0 ) {
						return new Thickness (0);
					}

					if ( peakHeight > 1 ) {
						return new Thickness (0, 0, 0, peakMargin); //top bar goes to 0 if peakHeight >1
					}

					// The bottom margin puts the peak line at its level, less 1 pixel for its own
					// height; e.g. 0.5 of a 200-pixel grid gives a margin of 99.
					return new Thickness (0, 0, 0, fillableHeight * peakHeight - 1);
				}

				return new Thickness (0);
			}

			// Any other parameter or input returns an unset value, which the binding takes as no value.
			return DependencyProperty.UnsetValue;
		}


		/// <summary>
		///     ConvertBack is not supported, and will throw a NotSupportedException.
		/// </summary>
		/// <param name="value">Value type from source to convert back.</param>
		/// <param name="targetTypes">Types that this value should be converted back to.</param>
		/// <param name="parameter">Converter parameter.</param>
		/// <param name="culture">Culture info object.</param>
		public object [] ConvertBack (object value, Type [] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException ();
		}
	}
}
