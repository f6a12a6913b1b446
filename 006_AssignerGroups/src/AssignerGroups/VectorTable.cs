/*
 * Interface declaring one parameterless void method.
 */
namespace PRIRORA.AssignerGroups
{
    interface VectorTable
    {
        void ReplaceControl();
    }
}
