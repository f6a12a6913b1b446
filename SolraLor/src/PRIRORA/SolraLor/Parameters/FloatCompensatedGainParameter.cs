namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A gain in decibels within a decibel range that the device side compensates (it is set
    /// through the device's value manager, not directly).
    /// </summary>
    public class FloatCompensatedGainParameter : FloatGainParameter
    {
        public FloatCompensatedGainParameter(string name, ISetsValue valueSetter, DecibelRange range)
            : base(name, valueSetter, range)
        {
        }
    }
}
