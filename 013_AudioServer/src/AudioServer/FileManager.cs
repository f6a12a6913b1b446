/*
 * Bus compressor release setting: an enum function defaulting to VinTage, with the dynamics
 * release legends, snapshot storage using the invoker's EnablePath and
 * LinkToMasterSlaveGenericGrouping. Each hardware update logs the value verbosely through
 * ClientInvoker's static trace source, then calls QuoteOptions on the invoker passed in.
 */
using System.Diagnostics;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
	/// <summary>
	/// Class to handle the Bus Comp Release setting
	/// </summary>
	class FileManager : EnumGenericFunction<BusCompRelease>
	{
		static readonly EnumValueEventArgs<BusCompRelease> defaultValue =
			new EnumValueEventArgs<BusCompRelease>(BusCompRelease.VinTage);

		/// <summary>
		/// The constructor's target, kept so UpdateHardware can reach it.
		/// </summary>
		private ClientInvoker invoker;

		public FileManager(string name, int channel, AssignerRegularity regularity, int subChannel, ClientInvoker target)
			: base(defaultValue, null, false)
		{
			invoker = target;
			SetFunctions(new EnumGenericAssignerFunction<BusCompRelease>(name,
				regularity, channel, subChannel, StandardLegends.DynReleaseLegends, this),
				new SnapshotStorageGenericStorage(this, target.EnablePath, null), new LinkToMasterSlaveGenericGrouping(this));
		}
		
		protected override void UpdateHardware()
		{
			ClientInvoker.captionPosition.TraceEvent(TraceEventType.Verbose, 0,
				"BusCompReleaseFunction: Update Hardware called with value {0}", CurrentEnumValue.EnumValue);
			invoker.QuoteOptions();
		}
	}
}
