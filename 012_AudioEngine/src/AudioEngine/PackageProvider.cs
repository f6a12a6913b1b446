/*
 * Declares one write-only boolean property that implementers must accept.
 */
namespace AudioEngine
{
    internal interface PackageProvider
    {
        bool TestToolbar { set; }
    }
}
