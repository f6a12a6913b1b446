/*
 * Keeps the primary MADI port drivers of one MADI-on-Blacklight driver in step with the sample
 * rate, the device type and the port mode. ResolveAddinAndClearServer switches port drivers on or
 * off. BuildIconAndClearServer first stamps the chosen TDM scheme on every connector. It then asks
 * ConditionResolver for an activator for that scheme, index and sample-rate status and, when one
 * comes back, applies it to all connectors.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.BulkIO;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.UtilsLib;
using PRIRORA.IODevice;

namespace PRIRORA.Blacklight
{
	internal class PartitionStack
	: DisposableObject
	{
		private
	readonly
	IBlacklightEnvironment environment;
	
		private
	readonly
	SeverityTraceSource traceSource;
	
		private
	readonly
	MadiOnBlacklightDriver madiOnBlacklightDriver;
	
		private
	readonly
	IProvidesBlacklightPortMode portModeProvider;
	
		public
		PartitionStack (
	IBlacklightEnvironment
	environment, 
	MadiOnBlacklightDriver
	madiOnBlacklightDriver, 
	IProvidesBlacklightPortMode
	portModeProvider, 
	SeverityTraceSource
	traceSource)
		{
			this. environment =
	environment;
			this. madiOnBlacklightDriver =
	madiOnBlacklightDriver;
			this. portModeProvider =
	portModeProvider;
			this. traceSource =
	traceSource;
		}
	
		internal
	void
		ResolveAddinAndClearServer (
	BlacklightDeviceType
	deviceType)
		{
			bool flag;
			SampleRate? sampleRate = this. environment.SampleRateStatus.SampleRate;
			// Only at Isrc2_44Khz with a bridge device type are ports limited to the first four on
			// the host; a missing rate compares unequal and leaves every port active.
			flag = sampleRate == SampleRate.Isrc2_44Khz &&
	deviceType.IsBridgeDeviceType();
			foreach (PrimaryMadiPortDriver primaryMadiPortDriver in this. madiOnBlacklightDriver.PrimaryMadiPortDrivers)
			{
				primaryMadiPortDriver. IsActive = (!flag || primaryMadiPortDriver. IndexOnHost < 4);
			}
		}
	
		internal
	void
		BuildIconAndClearServer (
	int
	index)
		{
			// The activator may be null, which using tolerates; nothing is traced or applied in
			// that case.
			using (ActivatorManager activatorManager = ConditionResolver.CloseActivator(this. ApplyTdmScheme(), index, this. environment.SampleRateStatus))
			{
				if (activatorManager != null)
				{
					this. traceSource.TraceEvent(TraceEventType.Information, 0, "RefreshTdmChannelConnectionStates {0}: applying {1}.", new
		object[] {this, activatorManager});
					activatorManager. AttachNetworkAndClearServer(from driver in this. madiOnBlacklightDriver.PrimaryMadiPortDrivers select driver. MadiConnector);
				}
			}
		}
	
		private
	TdmScheme
		ApplyTdmScheme ()
		{
			TdmScheme scheme = this. DetermineTdmScheme();
			this. madiOnBlacklightDriver.PrimaryMadiPortDrivers.ForEach(
				driver => driver.MadiConnector.SetTdmScheme(scheme));
			return
	scheme;
		}
	
		private
	TdmScheme
		DetermineTdmScheme ()
		{
			// Bridge mode takes precedence when it is supported; otherwise StaticHostSlots also
			// requires locking to MADI over Blacklight.
			if (Options.Options.SupportsBridgeDevices &&
	this. portModeProvider.BlacklightPortMode.IsBridgeMode())
	{
				return
	TdmScheme.BridgePreferring;
			}
			if (!Options.Options.CanLockToMadiOverBlacklight)
	{
				return
	TdmScheme.BridgePreferring;
			}
			return
	TdmScheme.StaticHostSlots;
		}
	}
		
}
