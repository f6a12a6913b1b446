/*
 * Exported through MEF as the IconLayout that advertises and builds the QueueSettings driver. The
 * classification key is read from the DeviceClassification attribute on QueueSettings, so both
 * members agree on that single type.
 */
namespace LiveRecorder
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using PRIRORA.NetworkTypes.IODevice;
	using PRIRORA.IODevice;
	using Utils;

	[Export(typeof(IconLayout))]
	public class PaneList : IconLayout
	{
		#region IconLayout members

		public Dictionary<Classification, Type> SupportedClassifications
		{
			get
			{
				var childHandler = typeof(QueueSettings);
				var result = new Dictionary<Classification, Type>();

				result.Add(ActionListPaneSite.LoadMenuItem<DeviceClassificationAttribute>(childHandler, false).Classification, childHandler);
				return result;
			}
		}

		public TeltanexToken CreateDeviceDriver(Type deviceType, PaneTable host, int indexOnHost)
		{
			// A null device type is accepted and still yields a QueueSettings, while any type
			// other than QueueSettings is rejected.
			if (deviceType != null && deviceType != typeof(QueueSettings))
			{
				throw new NotSupportedException(string.Format("Live Recorder DeviceDriver factory does not support {0}", deviceType));
			}

			return new QueueSettings(host);
		}
		#endregion
	}
}
