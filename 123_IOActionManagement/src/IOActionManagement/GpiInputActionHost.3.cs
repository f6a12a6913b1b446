namespace IOActionManagement {
	using System;

	using PRIRORA.NetworkTypes.InputActionLib;

	using PRIRORA.GpiIO;
	using PRIRORA.IOActionManagement;
	using PRIRORA.RoutingEngine.IO;
	using PRIRORA.TalbeVik.InputActionLib;

	/// <summary>
	/// Class that implements host object for GpiInputActions
	/// </summary>
	internal sealed class GpiInputActionHost : InputActionHost {
		/// <summary>
		/// Number of GPI lines given to each signal destination.
		/// </summary>
		public const int GpiCount = 12;

		private GpiSignalDest gpiSignalDest;

		public GpiInputActionHost(int id, InputAction.FireHandler fireHandler) : base(fireHandler) {
			// The destination number is one more than the host id, with GpiCount lines.
			GpiSignalDest = new GpiSignalDest(id + 1, GpiCount);
			GpiSignalDest.DetectedActivity += OnGpiActivityDetected;
		}

		public override bool IsRoutable {
			get { return true; }
		}

		private GpiSignalDest GpiSignalDest {
			get { return gpiSignalDest; }
			set { gpiSignalDest = value; }
		}

		internal override ITriggerSignalDest BuildMethod {
			get { return GpiSignalDest; }
		}

		///<summary>
		///Determines if the supplied InputActionEventArgs is handled by this host object
		///</summary>
		///<param name="actionSettings">InputActionEventArgs object to test</param>
		///<returns>Boolean indicating if the argument is of type GpioInputActionEventArgs</returns>
		public override bool ProcessesSettings(InputActionEventArgs actionSettings) {
			return (actionSettings is GpioInputActionEventArgs);
		}

		/// <summary>
		/// Forwards the detected activity to the base class, which handles firing.
		/// </summary>
		private void OnGpiActivityDetected(object sender, GpiInputEventArgs args) {
			ProcessActivity(args);
		}

		protected override void Dispose(bool disposing) {
			try {
				if (!disposing) {
					return;
				}

				GpiSignalDest gpiSignalDest = GpiSignalDest;

				if (gpiSignalDest != null) {
					// Unsubscribed before disposal so no events arrive on a released destination.
					gpiSignalDest.DetectedActivity -= OnGpiActivityDetected;
					gpiSignalDest.Dispose();
					GpiSignalDest = null;
				}
			} finally {
					base.Dispose(disposing);
			}
		}
	}
}
