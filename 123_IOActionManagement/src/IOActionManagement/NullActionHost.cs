namespace IOActionManagement {
	using System;

	using PRIRORA.NetworkTypes.InputActionLib;

	using PRIRORA.IOActionManagement;

	/// <summary>
	/// Action host that does not process any action settings.
	/// </summary>
	///
	/// <remarks>This class is an abstract base class and so can't be instantiated.</remarks>
	internal abstract class NullActionHost<TAction, TSettings> : ActionHost<TAction, TSettings> {
		
		/// <summary>
		/// A private constructor means no subclass outside this class can call a base constructor,
		/// so the type cannot be derived from elsewhere.
		/// </summary>
		private NullActionHost() {
		}
		/// <summary>
		/// Always returns false, so this host never claims any settings object.
		/// </summary>
		public override bool ProcessesSettings(TSettings actionSettings) {
			return false;
		}
	}
}
