/*
 * Provides one fixed virtual tie lines address, built once at construction from the local host's
 * HostID and the constant 22.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteBulkIO;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace LiveAudioServer
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(IProvidesDanteVirtualTieLinesAddress))]
	internal sealed class VectorSettingsDatabaseEditor : IProvidesDanteVirtualTieLinesAddress
	{
		private readonly Address address;

		private VectorSettingsDatabaseEditor()
		{
			// The address is stored here, so later changes to the local host are not reflected.
			address = new Address(Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID, (ushort) 22);
		}

		public Address DanteVirtualTieLinesAddress
		{
			get { return address; }
		}
	}
}
