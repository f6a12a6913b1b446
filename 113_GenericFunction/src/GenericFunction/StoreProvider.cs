/*
 * Real-valued item that keeps a lower and an upper limit, an optional alternative for each, and an
 * optional rounding step. LimitOutputValue clamps a value to the limits, and NavigateReference
 * rounds it to the step. TestView replaces the limits and re-clamps the current display value,
 * while FreeTreeNode replaces the step.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;


namespace PRIRORA.GenericFunctionLib
{
    public abstract class StoreProvider : DialogCollection
    {
        /// <summary>
        /// Lower limit used by LimitOutputValue.
        /// </summary>
        private double timerCount;
        /// <summary>
        /// Upper limit used by LimitOutputValue.
        /// </summary>
        private double lastFont;
        /// <summary>
        /// NaN, the default, means no value was given, and ListFunction then falls back to the
        /// lower limit.
        /// </summary>
        private readonly double wrapperInitialized;
        /// <summary>
        /// The same NaN rule applies here, and PrintSelection then falls back to the upper limit.
        /// </summary>
        private readonly double syncObjectID;
        /// <summary>
        /// Rounding step; null means values are not rounded.
        /// </summary>
        private double? firstSyncObject;

        protected StoreProvider(RealValueEventArgs childHandler, double sessionPosition, double idInstance, double userDataAvailable = double.NaN, double containerInstance = double.NaN)
            : base(childHandler)
        {
            timerCount = sessionPosition;
            lastFont = idInstance;
            wrapperInitialized = userDataAvailable;
            syncObjectID = containerInstance;
        }

        public double HideSolution
        {
            get { return timerCount; }
        }

        public double ChangeCommand
        {
            get { return lastFont; }
        }

        public double ListFunction
        {
            get { return double.IsNaN(wrapperInitialized)
                            ? timerCount
                            : wrapperInitialized;
            }
        }

        public double PrintSelection
        {
            get
            {
                return double.IsNaN(syncObjectID) 
                    ? lastFont
                    : syncObjectID;
            }
        }

        protected double? UncheckBookmark
        {
            get { return firstSyncObject; }
        }

        private void CleanCommand()
        {
        }

        public RealValueEventArgs ReducePartition
        {
            get { return (RealValueEventArgs) CurrentValue; }
        }

        public void TestView(double childHandler, double sessionPosition)
        {
            timerCount = childHandler;
            lastFont = sessionPosition;

            // If CurrentDisplayValue is not a RealValueEventArgs, this class's LimitOutputValue
            // already throws ArgumentException; the check below covers an override that returns
            // another type.
            RealValueEventArgs currentRealDisplayValue = CurrentDisplayValue as RealValueEventArgs;
            RealValueEventArgs newDisplayValue = LimitOutputValue(currentRealDisplayValue) as RealValueEventArgs;

            if( currentRealDisplayValue == null || newDisplayValue == null )
            {
                throw new InvalidOperationException("CurrentDisplayValue isn't a RealValueEventArgs. Can't check if it needs limiting.");
            }

            // For example, with new limits 0 and 10, a display value of 5 is unchanged and only
            // PrepareAgain runs, while 12 becomes 10 and is sent through ExitStream.
            if (newDisplayValue.RealValue == currentRealDisplayValue.RealValue)
            {
                GenericAssignerFunction.PrepareAgain();
            }
            else
            {
                GenericAssignerFunction.PrepareAgainNoDisplay();
                ExitStream(LimitOutputValue(CurrentDisplayValue), false);
            }
        }

        public void FreeTreeNode(double? childHandler, bool sessionPosition = false)
        {
            firstSyncObject = childHandler;
            // Passing null clears the step and never resubmits the value; passing true for
            // sessionPosition stores the step without resubmitting it.
            if (sessionPosition == false && firstSyncObject.HasValue)
            {
                ExitStream(CurrentDisplayValue, false);
            }
        }

        protected override ValueEventArgs NavigateReference(ValueEventArgs childHandler)
        {
            ValueEventArgs newDisplayValue = childHandler;

            if (firstSyncObject.HasValue)
            {
                RealValueEventArgs desiredVal = childHandler as RealValueEventArgs;

                if (desiredVal == null)
                {
                    throw new ArgumentException("requestedVal isn't a RealValueEventArgs. Can't check if it needs to be restricted.");
                }

                // Rounds to the nearest multiple of the step, using Math.Round's default
                // ties-to-even. With step 0.5, 7.3 gives 14.6, rounded to 15, so 7.5; and 7.25
                // gives 14.5, rounded to 14, so 7.0.
                double finalResolution = Math.Round(desiredVal.RealValue / firstSyncObject.Value) * firstSyncObject.Value;
                newDisplayValue = new RealValueEventArgs(finalResolution);
            }

            return newDisplayValue;
        }

        public override ValueEventArgs LimitOutputValue(ValueEventArgs requestedVal)
        {
            RealValueEventArgs desiredVal = requestedVal as RealValueEventArgs;

            if ( desiredVal == null )
            {
                throw new ArgumentException("requestedVal isn't a RealValueEventArgs. Can't check it's within range.");
            }

            double result = desiredVal.RealValue;

            // For example, with limits 0 and 10, -3 gives 0, 12 gives 10 and 4 stays 4. NaN fails
            // both comparisons and is returned as NaN.
            if (result < timerCount)
            {
                result = timerCount;
            }
            else if (result > lastFont)
            {
                result = lastFont;
            }

            return new RealValueEventArgs(result);
        }
    }
}
