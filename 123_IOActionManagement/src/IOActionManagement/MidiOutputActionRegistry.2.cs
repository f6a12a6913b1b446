namespace IOActionManagement {
	using System;
	using PRIRORA.TalbeVik.OutputActionLib;

	/// <summary>
	/// Implements a host object class for MidiOutputActions
	/// </summary>
	internal class MidiOutputActionRegistry : OutputActionRegistry<MidiOutputAction> {
		/// <summary>
		/// Lazy gives thread-safe creation on first access.
		/// </summary>
		private static readonly Lazy<MidiOutputActionRegistry> instance = new Lazy<MidiOutputActionRegistry>(() => new MidiOutputActionRegistry());

		/// <summary>
		/// Should only be called from the Instance singleton and not outside of this.
		/// </summary>
		private MidiOutputActionRegistry() {
		}

		public static MidiOutputActionRegistry Instance {
			get { return instance.Value; }
		}
	}
}
