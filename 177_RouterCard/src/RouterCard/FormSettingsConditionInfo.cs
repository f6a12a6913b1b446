using System.Linq;

using PRIRORA.GpiIO;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace RouterCard
{
	/// <summary>
	/// Class FormSettingsConditionInfo. Implements the <see cref="PRIRORA.GpiIO.OutputDriverBase" />
	/// </summary>
	/// <seealso cref="PRIRORA.GpiIO.OutputDriverBase" />
	internal sealed class FormSettingsConditionInfo : OutputDriverBase
	{
		/// <summary>
		/// Gets the save registry.
		/// </summary>
		/// <value>The save registry.</value>
		public PRIRORA.IODevice.DeviceIO SaveRegistry { get; }
		/// <summary>
		/// The wrapper set
		/// </summary>
		private readonly PRIRORA.IODevice.Parameter.DeviceParameter<bool>[] wrapperSet;

		/// <summary>
		/// Initializes a new instance of the <see cref="FormSettingsConditionInfo" /> class.
		/// </summary>
		/// <param name="ioManager">The io manager.</param>
		/// <param name="wrapperSet">The wrapper set.</param>
		public FormSettingsConditionInfo(DeviceIO ioManager, DeviceParameter<bool>[] wrapperSet)
			: base(wrapperSet.Length)
		{
			this.SaveRegistry = ioManager;
			this.wrapperSet = wrapperSet;

			// The parameters must be attached to the device before any update can request a value
			// on them.
			ioManager.AttachParameters(wrapperSet.Cast<DeviceParameter>().ToArray());
		}
		/// <summary>
		/// Gets an index for this instance.
		/// </summary>
		/// <value>The index.</value>
		public override int Index
			=> SaveRegistry.NetIO.Index;
		/// <summary>
		/// Updates the hardware.
		/// </summary>
		protected override void UpdateHardware()
		{
			// Null entries in the reported list are dropped before indexing.
			var linkCollection = States.GpioList.WhereNotNull();

			foreach (var element in linkCollection)
			{
				// Line numbers from the network start at 1, so line 1 drives wrapperSet[0] and
				// line 8 drives wrapperSet[7].
				var numberSet = (int)element.Number - 1;

				// Lines numbered 0 or beyond the card's output count are skipped rather than
				// throwing an index error.
				if (numberSet >= 0
					&& numberSet < wrapperSet.Length)
				{
					// Every line other than Active, including any unknown state, requests the
					// output off.
					wrapperSet[numberSet].RequestSet(element.Status == Gpio.State.Active);
				}
			}
		}
	}
}
