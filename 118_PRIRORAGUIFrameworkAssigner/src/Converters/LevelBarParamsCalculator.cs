/*
 * Keeps a set of level-bar display parameters in step with a real-valued assigner view model. It
 * does this by listening to the model's value and validity events and recomputing every parameter
 * on each one. SetViewModel attaches the calculator, detaching from any previous model first, and
 * runs an immediate recalculation. The effective-value parameters are filled only when the model
 * is the effective subtype. ParamsChanged fires only when at least one parameter differs from the
 * stored one, with doubles compared against a small tolerance.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.GUIFramework.Assigner.Converters
{
    public class LevelBarParamsCalculator
    {
        /// <summary>
        /// Doubles count as changed only when they move by more than 0.005, so tiny jitter in a
        /// position neither overwrites the stored value nor raises ParamsChanged.
        /// </summary>
        private const double Tolerance = 0.005;
        private RealAssignerControlViewModel viewModel;

        /// <summary>
        /// Always the same object as viewModel cast to the effective subtype, or null; both are
        /// assigned together in SetViewModel so handlers stay paired with the model they came from.
        /// </summary>
        private EffectiveRealAssignerControlViewModel effectiveViewModel;

        public LevelBarParamsCalculator()
        {
        }

        /// <summary>
        /// Raised after every property has been written, so handlers read a consistent set of
        /// values.
        /// </summary>
        public event EventHandler ParamsChanged;

        public InputValidity VmInputValid { get; private set; }

        public OutputValidity VmOutputValid { get; private set; }

        public double BarWidthProportion { get; private set; }

        public double ZeroPosition { get; private set; }

        public bool BarIsAtZeroPostion { get; private set; }

        public double? EffectiveValueProportion { get; private set; }

        public bool EffectiveValueDiffers { get; private set; }

        public bool EffectiveValueAtZero { get; private set; }


        /// <summary>
        /// Old handlers are removed before the fields are replaced, so a previously attached model
        /// stops triggering recalculation; passing null just detaches and resets all parameters
        /// through Recalculate.
        /// </summary>
        public void SetViewModel(RealAssignerControlViewModel vm)
        {
            if (viewModel != null)
            {
                viewModel.Value.ZeroPositionChanged -= OnZeroPositionChanged;
                viewModel.Value.ControlPositionChanged -= OnControlPositionChanged;
                viewModel.InputValidityChanged -= OnInputValidityChanged;
                viewModel.OutputValidityChanged -= OnOutputValidityChanged;
            }

            if (effectiveViewModel != null)
            {
                effectiveViewModel.EffectiveValue.ControlPositionChanged -= OnEffectiveControlPositionChanged;
                effectiveViewModel.EffectiveValue.ZeroPositionChanged -= OnEffectiveZeroPositionChanged;
                effectiveViewModel.EffectiveValueDiffersChanged -= OnEffectiveValueDiffersChanged;
            }

            viewModel = vm;
            // The as cast yields null for a plain view model, which leaves the effective-value
            // parameters at their defaults.
            effectiveViewModel = viewModel as EffectiveRealAssignerControlViewModel;

            if (viewModel != null)
            {
                viewModel.Value.ZeroPositionChanged += OnZeroPositionChanged;
                viewModel.Value.ControlPositionChanged += OnControlPositionChanged;
                viewModel.InputValidityChanged += OnInputValidityChanged;
                viewModel.OutputValidityChanged += OnOutputValidityChanged;
            }

            if (effectiveViewModel != null)
            {
                effectiveViewModel.EffectiveValue.ControlPositionChanged += OnEffectiveControlPositionChanged;
                effectiveViewModel.EffectiveValue.ZeroPositionChanged += OnEffectiveZeroPositionChanged;
                effectiveViewModel.EffectiveValueDiffersChanged += OnEffectiveValueDiffersChanged;
            }

            Recalculate();
        }


        /// <summary>
        /// Starts from defaults (unknown validity, zero geometry, null effective proportion), which
        /// stand whenever there is no view model or its output is not valid, so an invalid output
        /// empties the bar.
        /// </summary>
        private void Recalculate()
        {
            var inputValid = InputValidity.InputValidUnknown;
            var outputValid = OutputValidity.OutputValidUnknown;
            double barWidthProportion = 0;
            double zeroPosition = 0;
            var barIsAtZero = false;
            double? effectiveValueProportion = null;
            var effectiveValueDiffers = false;
            var effectiveValueAtZero = false;

            if (viewModel != null)
            {
                inputValid = viewModel.InputValid;
                outputValid = viewModel.OutputValid;

                // Geometry is computed only when output validity is OutputValid; input validity is
                // copied through but does not gate the bar.
                if (outputValid == OutputValidity.OutputValid)
                {
                    barWidthProportion = CalculatePositionProportion(viewModel.Value);
                    zeroPosition = CalculateZeroProportion(viewModel.Value);
                    barIsAtZero = IsAtZero(viewModel.Value);

                    if (effectiveViewModel != null)
                    {
                        effectiveValueProportion = CalculatePositionProportion(effectiveViewModel.EffectiveValue);
                        effectiveValueDiffers = effectiveViewModel.EffectiveValueDiffers;
                        effectiveValueAtZero = IsAtZero(effectiveViewModel.EffectiveValue);
                    }
                }
            }

            UpdateParams(inputValid, outputValid, barWidthProportion, zeroPosition, barIsAtZero, effectiveValueProportion,
                effectiveValueDiffers, effectiveValueAtZero);
        }

        /// <summary>
        /// Each new value is compared with the current property, the doubles with tolerance. A
        /// change of 0.005 or less on its own therefore leaves the old value stored and raises no
        /// event. When anything differs, all eight properties are rewritten together.
        /// </summary>
        private void UpdateParams(InputValidity inputValid, OutputValidity outputValid, double barWidthProportion,
            double zeroPosition, bool barIsAtZero, double? effectiveValueProportion, bool effectiveValueDiffers, bool effectiveValueAtZero)
        {
            if (VmInputValid != inputValid || VmOutputValid != outputValid
                                           || Differs(barWidthProportion, BarWidthProportion) ||
                                           Differs(zeroPosition, ZeroPosition)
                                           || BarIsAtZeroPostion != barIsAtZero ||
                                           Differs(effectiveValueProportion, EffectiveValueProportion)
                                           || EffectiveValueDiffers != effectiveValueDiffers || EffectiveValueAtZero != effectiveValueAtZero
            )
            {
                VmInputValid = inputValid;
                VmOutputValid = outputValid;
                BarWidthProportion = barWidthProportion;
                ZeroPosition = zeroPosition;
                BarIsAtZeroPostion = barIsAtZero;
                EffectiveValueProportion = effectiveValueProportion;
                EffectiveValueDiffers = effectiveValueDiffers;
                EffectiveValueAtZero = effectiveValueAtZero;
                ParamsChanged?.Invoke(this, EventArgs.Empty);
            }
        }


        /// <summary>
        /// Every handler below performs a full recalculation rather than an incremental update, so
        /// event order does not matter.
        /// </summary>
        private void OnInputValidityChanged(object sender, EventArgs e)
        {
            Recalculate();
        }

        private void OnOutputValidityChanged(object sender, EventArgs e)
        {
            Recalculate();
        }


        private void OnControlPositionChanged(object sender, EventArgs e)
        {
            Recalculate();
        }

        private void OnEffectiveControlPositionChanged(object sender, EventArgs e)
        {
            Recalculate();
        }


        private void OnEffectiveValueDiffersChanged(object sender, EventArgs e)
        {
            Recalculate();
        }

        private void OnZeroPositionChanged(object sender, EventArgs e)
        {
            Recalculate();
        }

        private void OnEffectiveZeroPositionChanged(object sender, EventArgs e)
        {
            Recalculate();
        }

        /// <summary>
        /// Clamps the control position to 0..10 and divides by 10, e.g. 7.5 gives 0.75, 12 gives 1
        /// and -3 gives 0. A NaN position passes both clamps unchanged and ends up as 0.
        /// </summary>
        private double CalculatePositionProportion(RealValueViewModel value)
        {
            var position = value.ControlPosition;
            var range = Math.Abs(10);
            if (position < 0)
            {
                position = 0;
            }

            if (position > 10)
            {
                position = 10;
            }

            var proportion = (position - 0) / range;

            return !double.IsNaN(proportion) ? Math.Abs(proportion) : 0;
        }

        /// <summary>
        /// Unlike the position, the zero position is not clamped and its sign is dropped: 15 gives
        /// 1.5 and -5 gives 0.5, while NaN gives 0.
        /// </summary>
        private double CalculateZeroProportion(RealValueViewModel value)
        {
            var range = Math.Abs(10);
            var proportion = value.ZeroPosition / range;
            return !double.IsNaN(proportion) ? Math.Abs(proportion) : 0;
        }

        /// <summary>
        /// Counts as at zero when within 0.1 control units, e.g. position 4.95 against zero 5.0 is
        /// true.
        /// </summary>
        private bool IsAtZero(RealValueViewModel value)
        {
            return Math.Abs(value.ControlPosition - value.ZeroPosition) < 0.1;
        }

        private static bool Differs(double first, double second)
        {
            return Math.Abs(first - second) > Tolerance;
        }

        /// <summary>
        /// Both null means no change, exactly one null means a change, and two values fall back to
        /// the tolerance comparison.
        /// </summary>
        private static bool Differs(double? first, double? second)
        {
            return first.HasValue ? !second.HasValue || Differs(first.Value, second.Value) : second.HasValue;
        }
    }
}
