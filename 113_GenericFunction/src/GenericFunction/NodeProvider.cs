/*
 * Empty abstract base for the nodes passed in lists to the factories' SearchServer methods.
 */
namespace PRIRORA.GenericFunctionLib
{
    public abstract class NodeProvider
    {
        protected NodeProvider()
        {
        }
    }
}
