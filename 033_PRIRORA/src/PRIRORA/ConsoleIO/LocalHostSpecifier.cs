/*
 * Exposes the local host's ID and the console sample-rate status to consumers importing
 * ISpecifiesLocalHostEnvironment, as one shared MEF part.
 */
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.ConsoleIO
{
	/// <summary>
	/// Specifies the local console using the console cpu node.
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export(typeof(ISpecifiesLocalHostEnvironment))]
	public sealed class LocalHostSpecifier : ISpecifiesLocalHostEnvironment
	{
		private readonly HostID mLocalHostId;

		private LocalHostSpecifier()
		{
			// Captured once at construction, so the ID stays fixed for this shared instance's
			// lifetime.
			mLocalHostId = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID;
		}

		public HostID LocalHostId
		{
			get { return mLocalHostId; }
		}

		public SampleRateStatus SampleRateStatus
		{
			get { return ConsoleSampleRateStatus.Instance; }
		}
	}
}
