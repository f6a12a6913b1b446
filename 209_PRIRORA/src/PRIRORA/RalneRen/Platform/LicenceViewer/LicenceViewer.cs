/*
 * Exposes the per-console "LicensedFeatures" function through the FunctionViewerControl base,
 * which starts with a new licensed-features args object as its value. GetLicensedFeatures reads
 * the current value under the base class's data lock.
 */
namespace PRIRORA.RalneRen.Platform.LicenceViewer
{
	using PRIRORA.AssignerLib.FunctionViewer;
	using PRIRORA.NetworkTypes;
	using LicenceManagerArgs = PRIRORA.NetworkTypes.LicenceManagerArgs;

	/// <summary>
	///   Extends args and function id factories and  FunctionViewerControl to support licensing management.
	/// </summary>
	public class LicenceViewer : FunctionViewerControl
	{
		public LicenceViewer()
			: base(new NetworkFunctionId("LicensedFeatures", AssignerRegularity.PerConsole, 0, 0,
				AssignerFunctionLocation.Here), new LicenceManagerArgs.LicensedFeaturesValueEventArgs())
		{
		}

		public LicenceManagerArgs.LicensedFeaturesValueEventArgs GetLicensedFeatures()
		{
			lock (m_dataLock)
			{
				// The "as" cast returns null if the stored value is of another type.
				return Value as LicenceManagerArgs.LicensedFeaturesValueEventArgs;
			}
		}
	}
}
