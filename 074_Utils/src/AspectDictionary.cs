/*
 * Declares one member, DeepClone, which returns an untyped object.
 */
namespace PRIRORA.UtilsLib
{
    public interface AspectDictionary
    {
        object DeepClone();
    }
}
