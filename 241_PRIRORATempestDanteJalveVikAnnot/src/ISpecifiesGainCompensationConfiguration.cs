namespace PRIRORA.TempestDante.JalveVik.Annotations
{
    /// <summary>
    /// A parameter id annotation naming the gain parameter and the compensation point parameter that
    /// a gain compensation reset works on, with the null offset the reset restores.
    /// </summary>
    /// <typeparam name="TParameterId">The device's parameter id enum.</typeparam>
    public interface ISpecifiesGainCompensationConfiguration<TParameterId>
    {
        TParameterId CompensatedGainParameterId { get; }

        TParameterId CompensationPointParameterId { get; }

        float DefaultNullOffset { get; }
    }
}
