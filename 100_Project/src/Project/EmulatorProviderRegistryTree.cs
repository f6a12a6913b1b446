/*
 * Two step identifiers, Step_1_0 and Step_1_1, valued 0 and 1.
 */
namespace Project
{
    public enum EmulatorProviderRegistryTree
    {
        Step_1_0,
        Step_1_1,
    }
}
