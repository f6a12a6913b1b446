using PRIRORA.DisplayUtils.DisplayNames;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Laws;
using System;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// Wrapper to hold both the coarse and fine values for a fine-adjust-capable real value. The fine value, when being
    /// applied, acts as an increment (where "applied" means that either the last accepted value has been changed by the user,
    /// or that the input trim is changing as a result of input frequency resets, etc.)
    /// </summary>
    public class FineAdjustableRealAssignerControlData : SelectableRealAssignerControlData
    {
        private bool _boolInputValidity;
        private readonly double _fineAdjustRange;
        private RealValueViewModel _coarseValue;
        private RealValueViewModel _fineValue;

        public FineAdjustableRealAssignerControlData(double fineAdjustRange)
            : base(mapOnApplied: false, secondaryRealValueViewModel: null)
        {
            _fineAdjustRange = fineAdjustRange;

            // FineValue wraps CoarseValue, so CoarseValue must be assigned first.
            CoarseValue = RealValueViewModel.Value;
            FineValue = new FineAdjustRealValueViewModel(CoarseValue);

            // Until the coarse args first change, the fine value keeps the range it was built
            // with, because the handler only runs on this event.
            RealValueViewModel.LastRealPrepareArgsChanged += OnLastRealPrepareArgsChanged;
        }

        public RealValueViewModel CoarseValue
        {
            get => _coarseValue;
            private set => _coarseValue = value;
        }

        public RealValueViewModel FineValue
        {
            get => _fineValue;
            private set => _fineValue = value;
        }

        public bool BoolInputValidity
        {
            get => _boolInputValidity;
            private set
            {
                if (value != _boolInputValidity)
                {
                    _boolInputValidity = value;
                    OnPropertyChanged(nameof(BoolInputValidity));
                }
            }
        }

        private void OnLastRealPrepareArgsChanged(object sender, EventArgs e)
        {
            // By policy and by convention, the "fine" value range covers a fraction of the entire coarse value's allowable range.
            // Since the fine value is validated directly against the coarse value's valid range, we must ensure that the fine value's
            // VALUE RANGE, but not necessarily the TRAVEL RANGE, wherein we concern ourselves here, are equal.

            var range = this.RealValueViewModel.LastRealPrepareArgs.TravelMax - this.RealValueViewModel.LastRealPrepareArgs.TravelMin;
            // _fineAdjustRange is used as a fraction, not a percent: a coarse travel of 0 to 200
            // with 0.05 gives a fine range of 10, so the fine travel is -10 to +10.
            var percentage = _fineAdjustRange;
            var fineValueRange = range * percentage;

            // Min and max are symmetric around zero because the fine value is an increment on the
            // coarse value. Scaling, display and validity are copied unchanged from the coarse
            // args.
            var args = new RealPrepareEventArgs
            {
                TravelMin = -fineValueRange,
                ScaledMin = -fineValueRange,
                TravelMax = +fineValueRange,
                ScaledMax = +fineValueRange,
                MappingScale = RealValueViewModel.LastRealPrepareArgs.MappingScale,
                TravelMultiplier = RealValueViewModel.LastRealPrepareArgs.TravelMultiplier,
                DisplayAs = RealValueViewModel.LastRealPrepareArgs.DisplayAs,
                InputValid = RealValueViewModel.LastRealPrepareArgs.InputValid,
            };

            PropagateToFineValue(args);
            // Validity comes from the coarse args. Change notification is raised only when the
            // value flips.
            BoolInputValidity = args.InputValid == InputValidity.InputValid;
        }

        private void PropagateToFineValue(RealPrepareEventArgs args)
        {
            FineValue.Law = LawBuilder.MakeMeALaw(
                prepareEventArgs: args,
                maxControlPosition: 10.0,
                minControlPosition: 0.0,
                controlEndZonePercentage: 0.25,
                usePositionConverter: false,
                preferredLaw: null,
                preferredLawBuilder: null);

            FineValue.TravelMultiplier = args.TravelMultiplier;
            FineValue.DisplayUnits = args.DisplayAs.GetDefaultUnits();
            // The law, multiplier and units are set before the bounds, so the bounds are applied
            // to an already updated fine value.
            FineValue.SetMinimumAndMaximum(args.TravelMin, args.TravelMax);
            FineValue.LocalInputValidity = args.InputValid;
            // Resetting the increment to zero after each range change keeps a stale offset from
            // landing outside the new range.
            FineValue.InputValue = 0.0;
        }
    }
}
