/*
 * Holds one public static integer field; no code here assigns it.
 */
namespace AudioEngine
{
    internal class ActionAttribute
    {
        public static int outputCollection;
    }
}
