using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.GUIFramework.Assigner
{
	/// <summary>
	/// Provides up-mixer graph parameter calculating functionality.
	/// </summary>
	public class UpMixerGraphParamsCalculator
	{
		private const double FLOATING_TOLERANCE = 0.001;

		private const double VALID_MIN = 0.0;

		private const double VALID_PARAM = 10.0;

		private RealAssignerControlViewModel _biasViewModel;
		private RealAssignerControlViewModel _divergenceViewModel;

		/// <summary>
		/// Defines the bar radius.
		/// </summary>
		private int barRadius;

		/// <summary>
		/// Defines the maximum height of the display.
		/// </summary>
		private double _offsetMinValue;

		/// <summary>
		/// Defines the maximum width of the display.
		/// </summary>
		private double _barAbsolMaxSize;

		/// <summary>
		/// Event raised when the parameters for the display have changed.
		/// Caller should inspect the <see cref="PanDisplayParamsEventArgs"/> value to get the parameters.
		/// </summary>
		public EventHandler DisplayParamsChanged;

		/// <summary>
		/// The display params. Passed to the <see cref="DisplayParamsChanged"/> event.
		/// </summary>
		private readonly PanDisplayParams displayParams = new PanDisplayParams();

		/// <summary>
		///  Lock object. Must be used when updating any of the variables that are set by <see cref="SetMaxWidthAndHeight(double,double)"/>
		/// </summary>
		private readonly object threadLock = new object();


		/// <summary>
		/// Initializes a new instance of the <see cref="UpMixerGraphParamsCalculator"/> class.
		/// </summary>
		public UpMixerGraphParamsCalculator()
		{
		}

		/// <summary>
		/// Sets the maximum width and height of the display.
		/// Calling this function will automatically recalculate the display params.
		/// </summary>
		/// <param name="maxWidth">The maximum width.</param>
		/// <param name="maxHeight">The maximum height.</param>
		public void SetMaxWidthAndHeight(double maxWidth, double maxHeight)
		{
			lock (threadLock)
			{
				_barAbsolMaxSize = maxWidth;
				_offsetMinValue = maxHeight;
				// The bar thickness is 5% of the height, rounded down; a height of 100 gives 5,
				// and a height of 40 gives 2, which the check below raises to 3.
				barRadius = (int)Math.Floor(0.05 * _offsetMinValue);

				// the rect needs to exist and be at least 3 pixels high (to show at least the middle line)
				if (barRadius < 3)
				{
					barRadius = 3;
				}

				// Each calculation runs only when its view model is subscribed.
				if (_biasViewModel != null)
				{
					CalculateBiasParams(this, EventArgs.Empty);
				}
				if (_divergenceViewModel != null)
				{
					CalculateDivergenceParams(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Calculates the bias bar's display params.
		/// </summary>
		private void CalculateBiasParams(object sender, EventArgs e)
		{
			lock (threadLock)
			{
				// If the area is smaller than the bar, nothing is computed and no event is raised.
				if (_barAbsolMaxSize < barRadius || _offsetMinValue < barRadius)
				{
					return;
				}
				displayParams.YSpreadInverted = false;

				displayParams.Height = barRadius;

				var maxValue = _biasViewModel.Value.Maximum;

				// When the bar fills the full height, or the maximum is zero, the offset is pinned
				// to 0; this also prevents dividing by zero.
				if (Math.Abs(displayParams.Height - _offsetMinValue) > FLOATING_TOLERANCE && !maxValue.Equals(VALID_MIN))
				{
					// An invalid input draws the bar at 0.5 on the value scale. For example, with
					// input 5, maximum 10, height 100 and thickness 5, the offset is 5*95/10 =
					// 47.5.
					var offset = (_biasViewModel.InputValid ==
					              InputValidity.InputValid
						? _biasViewModel.Value.InputValue : 0.5)*(_offsetMinValue - barRadius)/maxValue;

					// Clamping keeps the bar inside 0 to height minus thickness.
					if (offset < VALID_MIN)
					{
						offset = VALID_MIN;
					}
					else if (offset + displayParams.Height > _offsetMinValue)
					{
						offset = _offsetMinValue - displayParams.Height;
					}
					displayParams.YOffset = offset;
				}
				else
				{
					displayParams.YOffset = VALID_MIN;
				}
				NotifyParamsChanged(displayParams);
			}
		}

		/// <summary>
		/// Calculates the divergence bar's display params.
		/// </summary>
		private void CalculateDivergenceParams(object sender, EventArgs e)
		{
			lock (threadLock)
			{
				if ( _barAbsolMaxSize < barRadius || _offsetMinValue < barRadius)
				{
					return;
				}

				// An invalid output uses 10, which gives the narrowest bar, equal to the bar
				// thickness.
				var val = _divergenceViewModel.OutputValid == OutputValidity.OutputValid
					? Math.Abs(_divergenceViewModel.Value.ControlPosition)
					: VALID_PARAM;

				displayParams.XSpreadInverted = false;
				// Width falls linearly from the full width at position 0 to the bar thickness at
				// position 10; with width 200, thickness 5 and position 4, this gives 6*195/10+5 =
				// 122.
				displayParams.Width = Math.Abs(VALID_PARAM - val) * (_barAbsolMaxSize - barRadius)/VALID_PARAM + barRadius;

				if (Math.Abs(displayParams.Width - _barAbsolMaxSize) > FLOATING_TOLERANCE &&
				    !VALID_PARAM.Equals(VALID_MIN))
				{
					// This is the fixed centre point, 195/2+2.5 = 100 for width 200, measured from
					// the right edge; subtracting half the bar's width centres the bar on it.
					var offset = Math.Abs(VALID_PARAM)*(_barAbsolMaxSize - barRadius)/(VALID_PARAM*2) + barRadius/2d;

					offset = _barAbsolMaxSize - offset;
					offset -= displayParams.Width/2;

					// Clamping keeps the bar within 0 to width minus bar width.
					if (offset < VALID_MIN)
					{
						offset = VALID_MIN;
					}
					else if (offset + displayParams.Width > _barAbsolMaxSize)
					{
						offset = _barAbsolMaxSize - displayParams.Width;
					}

					displayParams.XOffset = offset;
				}
				else
				{
					displayParams.XOffset = VALID_MIN;
				}

				NotifyParamsChanged(displayParams);
			}
		}

		/// <summary>
		/// Subscribes to bias level changes on the specified view model.
		/// </summary>
		/// <param name="vm">The view model to subscribe to.</param>
		public void SubscribeToBiasVm(RealAssignerControlViewModel vm)
		{
			// The view model reference is not cleared, and handlers are only added here, so
			// subscribing the same view model twice makes each change trigger the calculation
			// twice.
			_biasViewModel = vm;
			vm.Value.InputValueChanged += CalculateBiasParams;
			vm.Value.MaximumChanged += CalculateBiasParams;
			vm.InputValidityChanged += CalculateBiasParams;
		}

		/// <summary>
		/// Unsubscribes to bias level changes on the specified view model.
		/// Note that this will also stop notifications of min / max property changes for that view model.
		/// </summary>
		/// <param name="vm">The view model to unsubscribe from.</param>
		public void UnsubscribeFromBiasVm(RealAssignerControlViewModel vm)
		{
			_biasViewModel = null;
			vm.Value.InputValueChanged -= CalculateBiasParams;
			vm.Value.MaximumChanged -= CalculateBiasParams;
			vm.InputValidityChanged -= CalculateBiasParams;
		}

		/// <summary>
		/// Subscribes to divergence level changes on the specified view model.
		/// </summary>
		/// <param name="vm">The view model to subscribe to.</param>
		public void SubscribeToDivergenceVm(RealAssignerControlViewModel vm)
		{
			_divergenceViewModel = vm;
			vm.Value.ControlPositionChanged += CalculateDivergenceParams;
			vm.Value.MaximumChanged += CalculateDivergenceParams;
			vm.InputValidityChanged += CalculateDivergenceParams;
		}

		/// <summary>
		/// Unsubscribes to divergence level changes on the specified view model.
		/// Note that this will also stop notifications of min / max property changes for that view model.
		/// </summary>
		/// <param name="vm">The view model to unsubscribe from.</param>
		public void UnsubscribeFromDivergenceVm(RealAssignerControlViewModel vm)
		{
			_divergenceViewModel = null;
			vm.Value.ControlPositionChanged -= CalculateDivergenceParams;
			vm.Value.MaximumChanged -= CalculateDivergenceParams;
			vm.InputValidityChanged -= CalculateDivergenceParams;
		}

		/// <summary>
		/// Notifies the params changed.
		/// </summary>
		/// <param name="newParams">The new params.</param>
		private void NotifyParamsChanged(PanDisplayParams newParams)
		{
			var eh = DisplayParamsChanged;
			if (eh != null)
			{
				// The same PanDisplayParams instance is passed every time, so listeners see later
				// updates made to it.
				eh(this, new PanDisplayParamsEventArgs{ Params = newParams });
			}
		}
	}
}
