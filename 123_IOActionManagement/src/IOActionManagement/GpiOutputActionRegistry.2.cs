using PRIRORA.TalbeVik.OutputActionLib;

namespace IOActionManagement {
	/// <summary>
	/// Implements a host object class for GpiOutputActions
	/// </summary>
	internal class GpiOutputActionRegistry : OutputActionRegistry<GpiOutputAction> {
		/// <summary>
		/// Lazy gives thread-safe creation on first access.
		/// </summary>
		private static readonly System.Lazy<GpiOutputActionRegistry> instance = new System.Lazy<GpiOutputActionRegistry>(() => new GpiOutputActionRegistry());
		
		/// <remarks> Default constructor ought only be called via the Instance singleton and not outside of it </remarks>
		private GpiOutputActionRegistry() {
		}
		
		public static GpiOutputActionRegistry Instance { get { return instance.Value; } }
	}
}
