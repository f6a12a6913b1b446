#region Using

using PRIRORA.DanteDotNet.ConMon;

#endregion

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// This interface can be applied to IPartImportsSatisfiedNotification compositions
    /// in order to maintain the client provided to the composition container.
    /// </summary>
    internal interface ClientCollectionEditorSerializer
    {
        /// <summary>
        /// Forces a new client into the composition container.
        /// </summary>
        /// <param name="parentUri">The client.</param>
        void ConnectDatabase(Client parentUri);
    }
}
