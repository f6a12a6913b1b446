/*
 * Internal contract exposing a single CopyConnection operation that takes a ConMon Client.
 */
using PRIRORA.DanteDotNet.ConMon;

namespace PRIRORA.TempestDante.IODevice
{
    internal interface MenuFactoryMethodTree
    {
        void CopyConnection(Client client);
    }
}
