namespace PRIRORA.IODevice
{
    /// <summary>
    /// Represents an accessor for a value of type <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    public interface CommandInvoker<T>
    {
        /// <summary>
        /// Returns whether a value was obtained and places it in value.
        /// </summary>
        bool ReplaceStub(out T value);

        bool BuildMenuItem(T value);

        bool DeleteMethod();
    }
}
