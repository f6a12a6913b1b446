using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Blacklight.GenericControl.Reporting;

namespace PRIRORA.Blacklight.GenericControl
{
	/// <summary>
	/// Sets up UDE %Functions and Reports for <see cref="SecondaryBlacklightPortDriver"/>.
	/// </summary>
	internal class OutlineDesigner : DeploymentSet
	{
		/// <summary>
		/// Instantiate an instance of <see cref="OutlineDesigner"/>.
		/// </summary>
		/// <param name="blacklightPortDriver">
		/// PhysicalPort driver for a Mojo/Digiface identified by %BlacklightPortDriver::IndexInRange == 1.
		/// </param>
		public OutlineDesigner(SecondaryBlacklightPortDriver blacklightPortDriver)
			: base(blacklightPortDriver)
		{ }

		/// <summary>
		///     <see cref="SecondaryBlacklightPortDriver"/>
		/// </summary>
		public override void InitControl()
		{
			// The secondary port publishes only the base functions and then signals the driver
			// that initialisation is complete.
			base.InitControl();

			BlacklightPortDriver.HandleInitControlComplete();
		}
	}
}
