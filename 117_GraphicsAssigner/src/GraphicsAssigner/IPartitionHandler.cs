/*
 * Declares a handler that receives partition event arguments and can report a path.
 */
namespace GraphicsAssigner
{
    public interface IPartitionHandler
    {
        void HandlePartition(PartitionEventArgsServerLayout args);

        string GetPath();
    }
}
