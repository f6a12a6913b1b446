namespace HidLibrary
{
    /// <summary>
    /// Which access other handles may share while a device handle is open. Each value is the
    /// CreateFile share flag it stands for.
    /// </summary>
    public enum ShareMode
    {
        ShareWrite = 2
    }
}
