/*
 * Static int that DiskSite's firmware updates use as an Interlocked busy flag.
 */
namespace AudioEngine
{
    class MethodOptions
    {
        public static int previousKeywords;
    }
}
