/*
 * Builds the view model for devices that carry the 16 In stage box classification.
 */
using System.Diagnostics;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;

namespace PRIRORA.DanteStageBoxGUI.ViewModels
{
	[DeviceClassification("16 In Dante Stage Box", false)]
	public class SixteenInStageBoxClassificationHandler : DanteDeviceClassificationsHandler
	{
		/// <summary>
		/// A construction failure is traced at Error level with event id 0 and the exception, then
		/// null is returned instead of rethrowing, so callers must handle null.
		/// </summary>
		protected override DanteDeviceViewModel BuildDanteDeviceViewModel()
		{
			try
			{
				return new SixteenInStageBoxViewModel();
			}
			catch (System.Exception e)
			{
				Trace.TraceEvent(TraceEventType.Error, 0, "Failed to create 16 In stage box VM: {0}", e);
				return null;
			}
		}
	}
}
