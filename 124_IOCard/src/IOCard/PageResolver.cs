/*
 * Walks each IO card hosted by a partition and passes it two shared FileTable enumerators through
 * CopyBitmap and GeneratePage, so cards consume tables in hosting order.
 */
using System.Collections.Generic;
using PRIRORA.IODevice;

namespace PRIRORA.IOCard
{
    public sealed class PageResolver
    {
        public PageResolver(PartitionType childHandler, IEnumerator<FileTable> sessionPosition, IEnumerator<FileTable> idInstance)
        {
            foreach (var zNode in childHandler.HostedIOCards)
            {
                zNode.CopyBitmap(sessionPosition);
                zNode.GeneratePage(idInstance);
            }
        }
    }
}
