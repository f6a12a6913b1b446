namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Declares an interface whose implementers return an object from DeepClone.
    /// </summary>
    public interface QueueAttribute
    {
        object DeepClone();
    }
}
