namespace PRIRORA.AudioServer.ProcessingBlockLib
{
    /// <summary>
    /// The filter shape a BiquadParams asks BiquadCoeffCalculator for (written from its callers:
    /// the modes its switch handles, in that order).
    /// </summary>
    public enum BiquadMode
    {
        Flat,
        LowShelve,
        HighShelve,
        Parametric,
        Notch,
        FirstOrderHpf,
        FirstOrderLpf,
        SecondOrderHpf,
        SecondOrderLpf,
        ConstQParametric,
        FirstOrderAllPass,
        SecondOrderAllPass,
        SecondOrderBandPass,
        SecondOrderBandStop,
        KlarkTeknikParametric
    }
}
