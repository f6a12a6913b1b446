/*
 * Narrows the shared action registry to output actions and adds no behaviour of its own.
 */
using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement
{
    internal abstract class DiskStackDatabaseEditor<outputID> : NetworkTokenDatabaseEditor<outputID> where outputID : OutputAction
    {
        protected DiskStackDatabaseEditor()
        {
        }
    }
}
