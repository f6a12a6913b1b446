/*
 * Carries a single integer percentage, which can be read and written, to ProgressChanged handlers.
 */
using System;

namespace PRIRORA.UtilsLib
{
    public class ProgressEventArgs : EventArgs
    {
        private int progress;

        public ProgressEventArgs( int percentProgress = 0 ) { PercentProgress = percentProgress; }

        public int PercentProgress { get { return progress; } set { progress = value; } }
    }
}
