namespace PRIRORA.UtilsLib.MemoryPool
{
    /// <summary>
    /// An object that is reused through a <see cref="MemoryPool{T}"/> rather than collected.
    /// </summary>
    public interface IMemoryPoolable
    {
        /// <summary>Clears the object's state before it goes back to its pool.</summary>
        void Reset();

        /// <summary>Returns the object to its pool; the caller must not use it afterwards.</summary>
        void Free();
    }
}
