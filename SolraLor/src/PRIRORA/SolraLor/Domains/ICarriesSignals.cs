namespace PRIRORA.SolraLor.Domains
{
    /// <summary>
    /// A domain that carries signals: an I/O or a component.
    /// </summary>
    public interface ICarriesSignals
    {
        Signals CarriedSignals { get; }
    }
}
