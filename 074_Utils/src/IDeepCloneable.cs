/*
 * Declares one parameterless DeepClone method that returns an object.
 */
namespace PRIRORA.UtilsLib
{
    public interface IDeepCloneable
    {
        object DeepClone();
    }
}
