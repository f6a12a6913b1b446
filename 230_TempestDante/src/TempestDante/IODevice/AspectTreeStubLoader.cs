/*
 * Declares a single operation that disposes a template for a given Client.
 */
using PRIRORA.DanteDotNet.ConMon;

namespace PRIRORA.TempestDante.IODevice
{
    interface AspectTreeStubLoader
    {
        void DisposeTemplate(Client client);
    }
}
