namespace IOActionManagement {
	using System;
	using PRIRORA.TalbeVik.InputActionLib;

	/// <summary>
	/// Implements the system object for midi input actions
	/// </summary>
	///
	/// <remarks>This class is a sealed (NotInheritable in VB.NET) class and so can't be inherited.</remarks>
	internal sealed class MidiInputActionRegistry : InputActionRegistry<MidiInputAction> {
		/// <summary>
		/// Lazy gives thread-safe creation on first access.
		/// </summary>
		private static readonly Lazy<MidiInputActionRegistry> instance = new Lazy<MidiInputActionRegistry>(() => new MidiInputActionRegistry());

		/// <remarks> Default constructor ought only be called via the Instance singleton and not outside of it </remarks>
		private MidiInputActionRegistry() {
		}

		public static MidiInputActionRegistry Instance {
			get { return instance.Value; }
		}
	}
}
