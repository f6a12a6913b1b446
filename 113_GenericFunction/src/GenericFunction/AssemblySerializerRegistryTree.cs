/*
 * Abstract base that keeps the owner given at construction and exposes it inside the assembly as
 * EnableCondition.
 */
namespace PRIRORA.GenericFunctionLib
{
    public abstract class AssemblySerializerRegistryTree : ActionSettingsRegistryTree
    {
        DeploymentTokenRegistryTree owner;
        public AssemblySerializerRegistryTree(DeploymentTokenRegistryTree owner)
        {
            this.owner = owner;
        }
        internal DeploymentTokenRegistryTree EnableCondition => owner;
    }
}
