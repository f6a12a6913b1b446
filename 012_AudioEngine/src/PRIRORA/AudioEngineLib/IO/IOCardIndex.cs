namespace PRIRORA.AudioEngineLib.IO
{
    /// <summary>
    /// The IO card a firmware update is for, as the engine's program command gives it. No file
    /// shows the cards' codes, so none is named here.
    /// </summary>
    public enum IOCardIndex
    {
    }
}
