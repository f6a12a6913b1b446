namespace PRIRORA.IODevice
{
    /// <summary>
    /// Generic over T, with three bool-returning methods; ShowIcon hands its item back through an
    /// out parameter.
    /// </summary>
    public interface ProcessStackServerLayout<T>
    {
        bool ShowIcon(out T item);
        bool FormatMenuItem(T item);
        bool IncreaseStore();
    }
}
