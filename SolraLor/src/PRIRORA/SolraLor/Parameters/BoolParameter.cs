namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// An on/off parameter.
    /// </summary>
    public class BoolParameter : Parameter<bool>
    {
        public BoolParameter(string name, ISetsValue valueSetter)
            : base(name, valueSetter)
        {
        }
    }
}
