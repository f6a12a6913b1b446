using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement {
	/// <summary>
	/// Implements the system object for GPIO input actions
	/// </summary>
	/// 
	/// <remarks>This class is a sealed (NotInheritable in VB.NET) class and so can't be inherited.</remarks>
	internal sealed class GpiInputActionRegistry : InputActionRegistry<GpiInputAction> {
		/// <summary>
		/// Lazy gives thread-safe creation on first access.
		/// </summary>
		private static readonly System.Lazy<GpiInputActionRegistry> instance = new System.Lazy<GpiInputActionRegistry>(() => new GpiInputActionRegistry());
		
		/// <remarks> Default constructor ought only be called via the Instance singleton and not outside of it </remarks>
		private GpiInputActionRegistry() {
		}
		
		public static GpiInputActionRegistry Instance { get { return instance.Value; } }
	}
}
