/*
 * Applies the same peak-hold update without overload tracking: on each level change, the held peak
 * rises at once, or resets to the current level once PeakHoldTicks have passed since it was last
 * set.
 */
namespace PRIRORA.MeterSlotsLib
{
    using System.Diagnostics;


    internal class ToolboxTypeBuilderType : MethodResolverBuilderType
    {
        private long peakHoldTimestamp;

        public ToolboxTypeBuilderType() { }

        protected override void OnLevelChanged()
        {
            base.OnLevelChanged();

            this.UpdatePeakHold();
        }

        private void UpdatePeakHold()
        {
            if (EnableAspect > PeakHoldVal || Stopwatch.GetTimestamp() - peakHoldTimestamp > PeakHoldTicks)
            {
                PeakHoldVal = EnableAspect;
                peakHoldTimestamp = Stopwatch.GetTimestamp();
            }
        }
    }
}
