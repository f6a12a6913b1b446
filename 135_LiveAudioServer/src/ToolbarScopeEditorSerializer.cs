/*
 * Supplies the Dante virtual tie lines address: the local host's host ID paired with the value 22.
 * It is computed once, when the shared part is created.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
    [Export(typeof(IProvidesDanteVirtualTieLinesAddress))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    sealed class ToolbarScopeEditorSerializer : IProvidesDanteVirtualTieLinesAddress
    {
        private readonly Address address;

        /// <summary>
        /// MEF uses this private parameterless constructor, so the local host provider must already
        /// be available when the part is created.
        /// </summary>
        private ToolbarScopeEditorSerializer()
        {
            address = new Address(Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID, 22);
        }

        public Address DanteVirtualTieLinesAddress => address;
    }
}
