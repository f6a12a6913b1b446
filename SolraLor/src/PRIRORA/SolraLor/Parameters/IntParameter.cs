namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// An integer parameter.
    /// </summary>
    public class IntParameter : Parameter<int>
    {
        public IntParameter(string name, ISetsValue valueSetter)
            : base(name, valueSetter)
        {
        }
    }
}
