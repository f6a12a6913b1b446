using System.Diagnostics.CodeAnalysis;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	/// <summary>
	/// Base class for converting display messages
	/// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class FormInfoPaneSite : ImageInfoPaneSite
	{
        private readonly DatabaseListPaneSite displayTranslator;

		#region Constructors

		/// <summary>
		/// Base Constructor. Takes a control to use as a container
		/// </summary>
		/// <param name="childHandler">Adjusted to set the Control Type</param>
		/// <param name="sessionPosition">Base control position of the DUG</param>
		/// <param name="idInstance">Base unique id of the DUG</param>
		/// <param name="userDataAvailable">Container control position of the DUG</param>
		/// <param name="containerInstance">Container DUG for the new object</param>
		/// <param name="nameHandle">Event source for this control</param>
		/// <param name="firstVersion">Display translation mode</param>
        public FormInfoPaneSite(string childHandler, PRIRORA.NetworkTypes.AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, ComponentQueuePaneSite containerInstance, SolutionPaneSite nameHandle = null, DatabaseListPaneSite.ServerStreamPaneSite firstVersion = DatabaseListPaneSite.ServerStreamPaneSite.childHandler) : base(childHandler, sessionPosition, idInstance, userDataAvailable, nameHandle, containerInstance)
		{
            // The event source goes to the base class and the container to the translator; a null
            // container is passed on unchecked.
            displayTranslator = new DatabaseListPaneSite(containerInstance, firstVersion);
         }

		#endregion
		//===========================================================================
		#region Prepare method

		/// <summary>
		/// Perform preparation steps
		/// </summary>
		/// <param name="e">PrepareEventArgs parameter</param>
		public override void Prepare(PrepareEventArgs e)
		{
			// Prepare and Display go straight to the translator with no filtering, so every event
			// type reaches it.
			displayTranslator.RemoveProcess(e);
		}
		#endregion
		//===========================================================================
		#region Display method

		/// <summary>
		/// Display value
		/// </summary>
		/// <param name="e">ValueEventArgs parameter</param>
		public override void Display(ValueEventArgs e)
		{
			displayTranslator.EnablePlugin(e);
		}
		#endregion
	}
}
