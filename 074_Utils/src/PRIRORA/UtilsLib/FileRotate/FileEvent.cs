namespace PRIRORA.UtilsLib.FileRotate
{
    /// <summary>
    /// What happened to one file of a rotated set; each file keeps a history of these events.
    /// </summary>
    public enum FileEvent
    {
        SuccessfulRead,
        FailedRead,
        SuccessfulWrite,
        FailedWrite,
        SuccessfulDelete,
        FailedDelete
    }
}
