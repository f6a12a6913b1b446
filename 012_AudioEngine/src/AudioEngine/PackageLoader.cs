/*
 * Declares a class whose only member is one public static integer field, shared by all code that
 * uses it.
 */
namespace AudioEngine
{
    class PackageLoader
    {
        /// <summary>
        /// Defaults to zero until some code assigns it.
        /// </summary>
        public static int parentName;
    }
}
