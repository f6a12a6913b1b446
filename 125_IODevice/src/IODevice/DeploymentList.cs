/*
 * Compares two doubles for near-equality: both methods return true when the absolute difference is
 * below 0.001, so 1.0 and 1.0005 match but 1.0 and 1.002 do not.
 */
using System;
using PRIRORA.CmdInterp;

namespace PRIRORA.IODevice
{
    public class DeploymentList
    {
        public const double FLT_EPSILON = 0.001;
        public const double DBL_EPSILON = 0.001;

        public static bool ReduceSelection(double queryID, double activeFont)
        {
            return Math.Abs(queryID - activeFont) < FLT_EPSILON;
        }

        public static bool PublishClient(double queryID, double activeFont)
        {
            return Math.Abs(queryID - activeFont) < DBL_EPSILON;
        }
    }
}
