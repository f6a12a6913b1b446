using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Ranges;

namespace PRIRORA.UIFramework
{
    /// <summary>
    /// View-model for adjusting fine adjust controlags, i.e., knobs that can both be turned an infinite amount of
    /// times and that work in realtime.
    /// The <see cref="FineAdjustRealValueViewModel"/> This works together with/extends
    /// another <see cref="RealValueViewModel"/>, that is, its value is relative to the between-steps value of
    /// the other view-model.
    /// For more information, see <see cref="ControlType.KNOB_LIKE"/>.
    /// </summary>
    public class FineAdjustRealValueViewModel : RealValueViewModel
    {
        private readonly RealValueViewModel m_coarseVm;

        /// <summary>
        /// Constructor that creates the <see cref="FineAdjustRealValueViewModel"/> linked to a coarse value view-model.
        /// </summary>
        /// <param name="coarseVm"></param>
        public FineAdjustRealValueViewModel(RealValueViewModel coarseVm)
            : base(false)
        {
            m_coarseVm = coarseVm;

            //As mentioned, this is relative and the default value is thus 0
            GetDefaultValue = () => 0;
            // Setting a value only shows it locally through Display; nothing is sent for the fine
            // value itself.
            RequestSetValue = SetValueLocally;
        }

        public override void StartProcessingInput()
        {
            base.StartProcessingInput();
            // Input processing is started and stopped on both view-models together, so turning the
            // fine knob also drives the coarse one.
            m_coarseVm.StartProcessingInput();
        }

        public override void StopProcessingInput()
        {
            base.StopProcessingInput();
            m_coarseVm.StopProcessingInput();
        }

        /// <summary>
        /// We override this one to update both itself and the linked coarse value view-model when a new position is set.
        /// We set the position/value for the coarse value view-model to a value that it is close to the control-position
        /// of this view-model is supposed to be located at.
        /// </summary>
        /// <param name="newControlPositionOrDelta">The new control-position of this fine adjust view-model.</param>
        protected override void UpdateControlPositionAndValue(double newControlPositionOrDelta)
        {
            // The requested position is clamped to the 0 to 10 control range before it is turned
            // into a value, so a turn past either end moves only up to that end.
            double absolutePosition = RangeLimitHelper.RangeLimit(newControlPositionOrDelta, 0.0, 10.0);

            double firstAbsoluteVal = ControlPositionToValue(ControlPosition);
            double absoluteVal = ControlPositionToValue(absolutePosition);

            // The change in value between the current and the requested position is what moves the
            // coarse value; this view-model's own value is relative, not absolute.
            var delta = absoluteVal - firstAbsoluteVal;

            //Get the value-delta for the coarse VM
            double currentCoarseval = m_coarseVm.InputValue;
            double nextCoarseVal = RangeLimitHelper.RangeLimit(
                currentCoarseval + delta, 
                m_coarseVm.Minimum, m_coarseVm.Maximum);
            // The delta is recomputed after clamping the coarse value to its range, so at a limit
            // only the part the coarse view-model could take is applied here. For example, coarse
            // at 9.5 with maximum 10 and a delta of 1 gives an applied delta of 0.5.
            delta = nextCoarseVal - currentCoarseval;

            //Apply it to the short term variables
            InputValue += delta;

            //Apply the changes, and resync
            m_coarseVm.InputValue = nextCoarseVal;
            // The local input value is set before the request is sent, so the coarse view-model
            // shows the new value before any server update comes back.
            m_coarseVm.RequestSetValue(nextCoarseVal);
        }

        private void SetValueLocally(double value)
        {
            Display(value);
        }
    }
}
