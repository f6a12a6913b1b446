/*
 * Creates one shared instance on first access. Its construction asks BrowserProvider to build the
 * browser on the DAPI environment with a dedicated trace source. The instance then hands out that
 * browser, the shared device index allocator, and a name-change announcer it owns. Each getter
 * asserts its value is non-null before returning it.
 */
using System;
using System.Diagnostics;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.Browsing;
using PRIRORA.TempestDante.NetworkConfig;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante
	{
	internal sealed class SymbolListConditionSet
		{
		private SymbolListConditionSet()
			{
			BrowserProvider.Instance.BuildBrowser(DapiEnvironmentAccessor.Instance.DapiEnvironment, new SeverityTraceSource(BrowserTraceSourceName, SourceLevels.Information));
			}

		private const string BrowserTraceSourceName = "TempestDante.Browser" ;

		/// <summary>
		/// Lazy with a factory and no mode argument is thread-safe, so the constructor, and the
		/// browser build, run once when AttachDialog is first read.
		/// </summary>
		private static readonly Lazy<SymbolListConditionSet> instance = new Lazy<SymbolListConditionSet>(() => new SymbolListConditionSet());

		private readonly BrowsedDevicesNameChangesAnnouncer namesChangesAnnouncer = new BrowsedDevicesNameChangesAnnouncer() ;

		public static SymbolListConditionSet AttachDialog => instance.Value ;

		public Browser DeployCommand
			{
			get
				{
				PriroraAssert.Assert(BrowserProvider.Instance.Browser != null);

				return BrowserProvider.Instance.Browser ;
				}
			}

		public BrowsedDeviceIndexAllocator OpenIcon
			{
			get
				{
				PriroraAssert.Assert(BrowsedDeviceIndexAllocator.Instance != null);

				return BrowsedDeviceIndexAllocator.Instance ;
				}
			}

		public BrowsedDevicesNameChangesAnnouncer GenerateToolbar
			{
			get
				{
				PriroraAssert.Assert(namesChangesAnnouncer != null);

				return namesChangesAnnouncer ;
				}
			}
		}
	}
