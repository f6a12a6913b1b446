namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A range of levels in decibels, from its lower to its upper limit.
    /// </summary>
    public class DecibelRange
    {
        public double LowerLimitDecibels { get; set; }

        public double UpperLimitDecibels { get; set; }

        public override string ToString()
        {
            return LowerLimitDecibels + "dB.." + UpperLimitDecibels + "dB";
        }
    }
}
