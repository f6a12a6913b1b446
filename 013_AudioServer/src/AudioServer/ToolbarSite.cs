/*
 * A band-pass bandwidth function that defaults to 2.0 and is limited from 0.5 to 10. It is shown
 * to three decimal places and follows its master through link-to-master grouping. Each change
 * calls LoadDockingPane on the owning EmulatorManager, which writes the value to the DSP as an
 * octave width.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	internal class ToolbarSite : RealGenericFunction
	{
		private readonly EmulatorManager _bandPassCore;

		/// <summary>
		/// One static default instance is shared by every instance.
		/// </summary>
		private static readonly RealValueEventArgs defaultBandwidth = new RealValueEventArgs(2.0);

		public ToolbarSite(string uniqueId, AssignerRegularity regularity, int position,
			int instanceFlags, EmulatorManager bandPassCore)
			: base(defaultBandwidth, 0.5, 10d, double.NaN, double.NaN, false)
		{
			_bandPassCore = bandPassCore;

			SetFunctions(
				new KnobGenericAssignerFunction(uniqueId, regularity, position, instanceFlags,
					DisplayAs.BoundedReal3Dp, StandardLegends.BandwidthLegends, this),
				new SnapshotStorageGenericStorage(this, bandPassCore.AutoSection),
				new LinkToMasterSlaveGenericGrouping(this));
		}

		protected override void UpdateHardware()
		{
			// Nothing is written if the manager has no allocated DSP object at the time of the
			// call.
			_bandPassCore.LoadDockingPane();
		}
	}
}
