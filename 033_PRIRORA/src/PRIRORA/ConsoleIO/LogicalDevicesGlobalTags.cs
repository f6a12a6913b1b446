/*
 * Creates, during server bootstrap, the reporter of global tag changes for the local host's
 * logical devices subhost and exposes it through a static property.
 */
namespace PRIRORA.ConsoleIO
{
	using System.ComponentModel.Composition;

	using PRIRORA.UtilsLib.Platform.Composition;

	using PRIRORA.SolraLor;
	using PRIRORA.SolraLor.Domains;
	using PRIRORA.SolraLor.Logicals;
  using PRIRORA.SolraLor.Domains.Reporting;

	/// <summary>
	/// Manage the global tags for the LogicalDevicesGlobalTags.
	/// </summary>
	[Export(typeof(IServerBootstrapComponent))]
	public sealed class LogicalDevicesGlobalTags : ServerBootstrapComponent
	{
		private LogicalDevicesGlobalTags()
		{
			// The reported address combines the local host's ID with the logicals subhost index.
			// Each construction replaces the static reporter.
			ChangesReporter =
				new GlobalTagChangesReporter(CoreComponentsImporter.DomainsManager, new Address(PRIRORA.UtilsLib.Singleton<LocalHostProviderManager>.Instance.LocalHostProvider.LocalHost.Address.HostID, LogicalDevicesRegistry.LogicalsSubHostIndex));
		}

	  public static GlobalTagChangesReporter ChangesReporter { get; private set; }
	}
}
