namespace PRIRORA.SolraLor.Parameters
{
    /// <summary>
    /// The family of a host's parameters, which net parameters carry from their host.
    /// </summary>
    public enum Families
    {
        Unknown = 0,
        Device,
        Card,
        Configuration,
        PriroraDante,
        Any,
        Adc,
        AdcInput,
        ControlSurface,
        Dante,
        IODevice,
        XL_Bridge,
        UserInterfaceParameters,
    }
}
