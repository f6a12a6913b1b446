namespace PRIRORA.NetworkTypes.IODevice.StageBox
{
    /// <summary>
    /// Gives access to an array of settings, one entry per RENSAVIA output pair.
    /// </summary>
    public interface IHasRensaviaOutputPairSettings
    {
        RensaviaOutputPairSettings[] RensaviaOutputs { get; set; }
    }
}
