/*
 * Holds one mutable shared static double, starting at 500.0.
 */
namespace PRIRORA.UtilsLib
{
    public class BuilderProviderStubLoader
    {
        public static double urlList = 500.0;
    }
}
