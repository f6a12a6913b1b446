/*
 * Declares one write-only boolean property, which DomainSerializer implements.
 */
namespace AudioEngine
{
    public interface MenuStream
    {
        bool QuoteToolbox { set; }
    }
}
