namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A parameter that triggers an action when set, rather than holding a state.
    /// </summary>
    public class PulseParameter : Parameter<bool>
    {
        public PulseParameter(string name, ISetsValue valueSetter)
            : base(name, valueSetter)
        {
        }
    }
}
