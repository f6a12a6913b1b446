/*
 * Two steps, Confirm (0) and Step_2_0 (1).
 */
namespace Project
{
    public enum ProcessProviderRegistryTree
    {
        Confirm,
        Step_2_0,
    }
}
