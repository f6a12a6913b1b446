namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Keys of the parameters a <see cref="FanDriver"/> exposes, used by its parameter factory lookup
    /// (which names key 0 for the speed and key 1 for the status itself).
    /// </summary>
    public enum FanParameterId
    {
    }
}
