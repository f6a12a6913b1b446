namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A text parameter.
    /// </summary>
    public class StringParameter : Parameter<string>
    {
        public StringParameter(string name, ISetsValue valueSetter)
            : base(name, valueSetter)
        {
        }
    }
}
