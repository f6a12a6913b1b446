/*
 * A single method that takes the wanted redundancy setting and returns a bool.
 */
namespace PRIRORA.IODevice
{
    public interface PathDesignerServerLayout
    {
        bool RequestSetRedundancyEnabled(bool redundancyEnabled);
    }
}
