/*
 * Exposes through MEF a constant environment configuration: metering is always reported as off and
 * the controller is always reported as heavyweight.
 */
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
	[Export(typeof (PRIRORA.TempestDante.IODevice.ISpecifiesEnvironmentConfiguration))]
	internal sealed class AddinQueueDatabaseEditor : PRIRORA.TempestDante.IODevice.ISpecifiesEnvironmentConfiguration
	{
		#region ISpecifiesEnvironmentConfiguration Members

		public bool MeteringIsEnabled
		{ get { return false; } }

		public bool HeavyweightController
		{ get { return true; } }

		#endregion
	}
}
