/*
 * Declares a write-only FindDeployment flag for implementers.
 */
namespace AudioEngine
{
    internal interface DiskContext
    {
        bool FindDeployment { set; }
    }
}
