using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.TalbeVik.InputActionLib;

namespace PRIRORA.GpiIO
{
	/// <summary>
	/// <see cref="InputDataEventArgs"/> derivative with data to pass to trigger signal dest
	/// setter code.
	/// </summary>
	public sealed class GpiInputEventArgs : InputDataEventArgs
	{
		/// <summary>
		/// GPI states carried by this event.
		/// </summary>
		private readonly GpiCollection message;

		/// <summary>
		/// Initializes a new instance of the <see cref="GpiInputEventArgs"/> class.
		/// </summary>
		/// <param name="message">Message to load into a send/respond command.</param>
		public GpiInputEventArgs(GpiCollection message)
		{
			// The collection is held by reference and exposed as-is through Data.
			this.message = message;
		}

		/// <inheritdoc />
		public override IInputActionData Data
		{
			// Consumers cast Data back to GpiCollection, so this must stay that type.
			get { return message; }
		}
	}
}
