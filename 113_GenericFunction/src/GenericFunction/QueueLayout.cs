/*
 * Cloneable container contract for ImageLoader items; IgnoreListHandling makes protobuf-net
 * serialize implementations as plain objects, not as lists, even if they implement list
 * interfaces.
 */
using System.Collections.Generic;
using ProtoBuf;

namespace PRIRORA.GenericFunctionLib
{
    [ProtoContract(IgnoreListHandling = true)]
    public interface QueueLayout : System.ICloneable
    {
        void DisableNode(ImageLoader item);
        void CleanTextFile(QueueLayout queue, WindowStream window, RegistryContext registry,
                            bool firstFlag, bool secondFlag);
        ImageLoader UnregisterProcess(ImageLoader item, bool flag);
        void ChangeMethod(IEnumerable<ImageLoader> items);
        void FindDockingPane(IEnumerable<ImageLoader> items);
    }
}
