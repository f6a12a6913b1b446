/*
 * Extends RegistrySet with a DeploymentManager array and two bool-returning calls keyed by a
 * ushort id, one giving its result through an out parameter.
 */
namespace PRIRORA.IODevice
{
    public interface MenuDictionary : RegistrySet
    {
        DeploymentManager[] ClearCondition { get; }

        bool UnregisterEditor(ushort id, out ushort result);

        bool ViewActivity(ushort id, ushort value);
    }
}
