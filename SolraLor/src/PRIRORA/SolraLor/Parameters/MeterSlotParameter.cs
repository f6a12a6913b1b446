namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// A parameter holding the meter slot a signal's level is reported in.
    /// </summary>
    public class MeterSlotParameter : Parameter<int>
    {
        public MeterSlotParameter(string name, ISetsValue valueSetter)
            : base(name, valueSetter)
        {
        }
    }
}
