/*
 * Two lookups each return an array for a handler and session position.
 */
using PRIRORA.RoutingEngine;

namespace DspIO
{
    public interface DialogLoader
    {
        StoreHelper[] DisablePath(int childHandler, int sessionPosition);

        TextFileOptions[] ChangePage(int childHandler, int sessionPosition);
    }
}
