namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A gain in decibels.
    /// </summary>
    public abstract class GainParameter : Parameter<float>
    {
        protected GainParameter(string name, ISetsValue valueSetter)
            : base(name, valueSetter)
        {
        }
    }
}
