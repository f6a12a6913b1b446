namespace PRIRORA.NetworkTypes.IODevice.StageBox
{
    /// <summary>
    /// Gives access to an array of settings, one entry per RENSAVIA input pair.
    /// </summary>
    public interface IHasRensaviaInputPairSettings
    {
        RensaviaInputPairSettings[] RensaviaInputs { get; set; }
    }
}
