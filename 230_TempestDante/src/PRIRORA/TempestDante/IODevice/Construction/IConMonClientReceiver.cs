using PRIRORA.DanteDotNet.ConMon;

namespace PRIRORA.TempestDante.IODevice.Construction
{
    /// <summary>
    /// Implemented by classes that are given a ConMon <see cref="Client"/>.
    /// </summary>
    internal interface IConMonClientReceiver
    {
        /// <summary>
        /// Sets the ConMon client to use.
        /// </summary>
        /// <param name="client">The ConMon client.</param>
        void SetClient(Client client);
    }
} // End namespace
