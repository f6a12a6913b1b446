namespace PRIRORA.TempestDante.JalveVik.Annotations
{
    /// <summary>
    /// A parameter id annotation that gives the null offset (in dB) of a gain compensation pair:
    /// the compensating trim reads it, and a reset puts the compensation point back to it.
    /// </summary>
    public interface ISpecifiesGainCompensationNullOffset
    {
        float DefaultNullOffset { get; }
    }
}
