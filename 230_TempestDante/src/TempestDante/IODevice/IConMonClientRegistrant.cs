/*
 * Declares a single method through which implementers are handed a ConMon Client.
 */
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    internal interface IConMonClientRegistrant
    {
        void RegisterReference(Client client);
    }
}
