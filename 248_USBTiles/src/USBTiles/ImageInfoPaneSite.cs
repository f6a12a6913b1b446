using System;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
	/// <summary>
	/// Abstract base class for controls that take jog input.
	/// </summary>
	[ExcludeFromCodeCoverage]
	public abstract class ImageInfoPaneSite : AssignerControl, StreamFactoryPaneSite
	{
		#region Constructors

		/// <summary>
		/// Event source and display container may both be null, as derived classes pass null for
		/// one or the other.
		/// </summary>
		protected SolutionPaneSite nextPath;
		protected LineAttributePaneSite parentData;

		/// <summary>
		/// Constructor for the abstract class
		/// </summary>
		/// <param name="childHandler">Adjusted to set the Control Type</param>
		/// <param name="sessionPosition">Base control position of the DUG</param>
		/// <param name="idInstance">Base unique id of the DUG</param>
		/// <param name="userDataAvailable">Container control position of the DUG</param>
		/// <param name="containerInstance">Event source for this control</param>
		/// <param name="nameHandle">Display container for this control</param>
		protected ImageInfoPaneSite(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, SolutionPaneSite containerInstance, LineAttributePaneSite nameHandle) : base(childHandler, sessionPosition, idInstance, userDataAvailable)
		{
			nextPath = containerInstance;
			parentData = nameHandle;
			if (nextPath != null)
			{
				// Registers this control with its event source so jog input is routed back here; a
				// null source leaves the control without jog input.
				nextPath.RebuildNode = this;
            }
         }

		#endregion

		/// <summary>
		/// Adjust the value by the supplied number of jogs
		/// </summary>
		public virtual void EnableComponent(int childHandler) { }
	}
}
