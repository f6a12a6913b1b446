/*
 * Event data carrying one integer percentage; StoreDesigner raises it with the floored weighted
 * average, and FunctionToken reads it to update a single action.
 */
namespace PRIRORA.UtilsLib
{
    using System;

    public class PaneProvider : EventArgs
    {
        private int percentProgress;
        public PaneProvider(int percentProgress = 0)
        {
            PercentProgress = percentProgress;
        }

        public int PercentProgress
        {
            get
            {
                return percentProgress;
            }
            set
            {
                percentProgress = value;
            }
        }
    }
}
