using PRIRORA.Severity;

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// A marker interface indicating that a particular IO Device
    /// imlements the <see cref="IMemoryContext"/>
    /// and <see cref="IHandlesAsyncMemoryChanges"/> interfaces.
    /// </summary>
    public interface IControllableDevice :
        IMemoryContext,
        IHandlesAsyncMemoryChanges
    {
        /// <summary>
        /// Test whether the passed address falls inside the memory map my memory controller
        /// </summary>
        /// <param name="address">The address to test</param>
        /// <returns>true if the memory controller maps the requested address, otherwise false</returns>
        bool OperatesInMemoryLocation(uint address);
    }

}
