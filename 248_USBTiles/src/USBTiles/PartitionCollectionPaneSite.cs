using PRIRORA.NetworkTypes;
using System;

namespace USBTiles
{
   /// <summary>
   /// Control Event that works w/ the toggle button user control
   /// </summary>
   [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
   internal class PartitionCollectionPaneSite : AspectProviderPaneSite, ConditionInvokerPaneSite
   {
      private bool CanOutputState
      {
		  // False before the first Prepare, so toggle events are shown directly until then.
		  get { return captionList != null && captionList.OutputValid == OutputValidity.CanOutput; }
      }

      #region Constructor

      /// <summary>
      /// Standard constructor
      /// </summary>
      /// <param name="childHandler">Adjusted to set the Control Type</param>
      /// <param name="sessionPosition">Base control position of the DUG</param>
      /// <param name="idInstance">Base unique id of the DUG</param>
      /// <param name="userDataAvailable">Container control position of the DUG</param>
      /// <param name="containerInstance">Event source for this control</param>
      /// <param name="nameHandle">Display container for the on/off state</param>
      /// <param name="firstVersion">Value output control</param>
      public PartitionCollectionPaneSite(string childHandler, PRIRORA.NetworkTypes.AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, SolutionPaneSite containerInstance, ComponentQueuePaneSite nameHandle, AssemblySitePaneSite firstVersion = null)
         : base(childHandler, sessionPosition, idInstance, userDataAvailable, containerInstance, nameHandle, firstVersion)
      {
      }

      #endregion

      #region ToggleButtonControlEvent implementation

		private PrepareEventArgs pendingPrepare;
		private ValueEventArgs pendingValue;
      void ConditionInvokerPaneSite.ClearDrive(PrepareEventArgs childHandler)
      {
			// Stored even when they are shown now, so Prepare can replay the latest toggle state
			// later.
			pendingPrepare = childHandler;
			if (!CanOutputState)
         {
				FreeBitmap(childHandler);
         }
      }

      void ConditionInvokerPaneSite.UnregisterDrive(ValueEventArgs childHandler)
      {
			pendingValue = childHandler;
			if (!CanOutputState)
         {
				JoinAspect(childHandler);
         }
      }
      #endregion
      
      //===========================================================================
		#region Prepare

		/// <summary>
		/// Prepare.
		/// </summary>
        /// <param name="e">PrepareEventArgs</param>
        public override void Prepare(PrepareEventArgs e)
        {
			base.Prepare(e);

			if (CanOutputState)
			{
				return;
			}

			// Replays the stored toggle state when the control cannot output; both may still be
			// null if no toggle event has arrived yet.
			FreeBitmap(pendingPrepare);
			JoinAspect(pendingValue);
      }
      #endregion
   }
}
