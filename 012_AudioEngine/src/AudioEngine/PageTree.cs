/*
 * Declares one write-only double property, which DomainSerializer implements explicitly.
 */
namespace AudioEngine
{
    public interface PageTree
    {
        double FormatCommand { set; }
    }
}
