/*
 * Reads the licensed-features value that the server publishes through a permanently listened
 * network function, starting from an empty features argument.
 */
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.LicenceManagerArgs;

namespace PRIRORA.RalneRen.LicenceViewer
{
	public class LicenceViewer : FunctionViewerControl
	{
		#region Public Methods

		public LicenceViewer() :
			base(new NetworkFunctionId("LicensedFeatures", AssignerRegularity.PermanentListen, 0, 0, AssignerFunctionLocation.Server), new LicensedFeaturesValueEventArgs())
		{
		}

		public LicensedFeaturesValueEventArgs GetLicensedFeatures()
		{
			lock (m_dataLock)
			{
				// The as cast yields null rather than throwing when Value holds another type.
				return Value as LicensedFeaturesValueEventArgs;
			}
		}

		#endregion
	}
}
