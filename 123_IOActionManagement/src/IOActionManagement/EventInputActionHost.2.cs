/*
 * Hosts event input actions: it accepts only EventInputActionEventArgs settings, reports itself as
 * not routable and exposes a null BuildMethod, so it has no signal destination to create,
 * subscribe to or dispose.
 */
namespace IOActionManagement {
	using PRIRORA.NetworkTypes.InputActionLib;

	using PRIRORA.IOActionManagement;
	using PRIRORA.RoutingEngine.IO;

	/// <summary>
	/// Implements the system object for event input actions
	/// </summary>
	internal class EventInputActionHost : InputActionHost {
		public EventInputActionHost(PRIRORA.TalbeVik.InputActionLib.InputAction.FireHandler fireHandler) : base(fireHandler) {
		}

		public override bool IsRoutable {
			get { return false; }
		}

		public override bool ProcessesSettings(InputActionEventArgs actionSettings) {
			return (actionSettings is EventInputActionEventArgs);
		}

		internal override ITriggerSignalDest BuildMethod {
			get { return null; }
		}
	}
}
