/*
 * Updates the held peak and a latched overload flag on every level change, using Stopwatch
 * timestamps to expire both holds.
 */
namespace PRIRORA.MeterSlotsLib
{
    using System.Diagnostics;


    internal class NetworkTreeBuilderType : MethodResolverBuilderType
    {
        private long peakHoldTimestamp;
        private long overloadTimestamp;

        public NetworkTreeBuilderType() { }

        protected override void OnLevelChanged()
        {
            base.OnLevelChanged();

            this.UpdatePeakHold();
            this.UpdateOverload();
        }

        private void UpdatePeakHold()
        {
            // The peak rises at once but drops only after the hold expires. A NaN level from
            // DeleteClient fails every comparison, so it is adopted only after that expiry.
            if (this.EnableAspect > this.PeakHoldVal || Stopwatch.GetTimestamp() - this.peakHoldTimestamp
                    > NetworkTreeBuilderType.PeakHoldTicks)
            {
                this.PeakHoldVal = this.EnableAspect;
                this.peakHoldTimestamp = Stopwatch.GetTimestamp();
            }
        }

        private void UpdateOverload()
        {
            // Levels of 1.0 or more latch the flag and restart its timer; lower levels clear it
            // only after OverloadHoldTicks have passed.
            if (this.EnableAspect >= 1.0d)
            {
                this.Overload = true;
                this.overloadTimestamp = Stopwatch.GetTimestamp();
            }
            else if (this.Overload && Stopwatch.GetTimestamp() - this.overloadTimestamp
                     > NetworkTreeBuilderType.OverloadHoldTicks)
            {
                this.Overload = false;
            }
        }
    }
}
