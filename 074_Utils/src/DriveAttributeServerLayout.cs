/*
 * Extension that maps each element to its DeepClone result cast back to T; Select is deferred, so
 * every enumeration clones afresh, and a result of another type throws InvalidCastException.
 */
namespace PRIRORA.UtilsLib
{
    using System.Collections.Generic;
    using System.Linq;

    public static class DriveAttributeServerLayout
    {
        public static IEnumerable<T> EnablePane<T>(this IEnumerable<T> value) where T : ComponentResolverServerLayout
        {
            return value.Select(CloneItem);
        }

        private static T CloneItem<T>(T item) where T : ComponentResolverServerLayout
        {
            return (T)item.DeepClone();
        }
    }
}
