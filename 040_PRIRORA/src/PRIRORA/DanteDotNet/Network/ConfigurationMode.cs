/*
 * Modes of network adapter configuration; None is the default value zero.
 */
namespace PRIRORA.DanteDotNet.Network
{
    public enum ConfigurationMode
    {
        None,
        CmmDefaults,
        StandardConfigFile,
        ToSpecification
    }
}
