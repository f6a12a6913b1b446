namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Keys of the parameters a <see cref="PsuDriver"/> exposes, used by its parameter factory lookup.
    /// </summary>
    public enum PsuParameterId
    {
        Status,
    }
}
