namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// An on/off parameter that can also be held on momentarily.
    /// </summary>
    public class SwitchWithMomentaryParameter : BoolParameter
    {
        public SwitchWithMomentaryParameter(string name, ISetsValue valueSetter)
            : base(name, valueSetter)
        {
        }
    }
}
