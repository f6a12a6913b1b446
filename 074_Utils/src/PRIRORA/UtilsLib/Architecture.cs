namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// The processor word size a process runs with (settings files name it by value name).
    /// </summary>
    public enum Architecture
    {
        Thirtytwo,
        Sixtyfour
    }
}
