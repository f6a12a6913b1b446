/*
 * Lets callers obtain a Processor without knowing the class that supplies it.
 */
namespace PRIRORA.DanteDotNet.Routing
{
    public interface IProvidesProcessor
    {
        Processor Processor { get; }
    }
}
