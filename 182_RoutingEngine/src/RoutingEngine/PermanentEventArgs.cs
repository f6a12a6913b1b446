using System;

namespace PRIRORA.RoutingEngine
{
   /// <summary>
   ///    Contains event information regarding <see cref="IPermanent" />-<see cref="IIncident" />-pairs.
   /// </summary>
   public class PermanentEventArgs : EventArgs
   {
      /// <summary>
      /// Both fields are readonly, so an instance cannot change after it is handed to event
      /// subscribers.
      /// </summary>
      private readonly int permanentID;
      private readonly OutlineCollectionAspectToken qualityOfService;

      /// <summary>
      ///    Initializes a new instance of the <see cref="PermanentEventArgs" />.
      /// </summary>
      /// <param name="permanentID">
      ///    The permanent's ID.
      /// </param>
      /// <param name="qualityOfService">
      ///    The message's quality of service settings.
      /// </param>
      public PermanentEventArgs(int permanentID, OutlineCollectionAspectToken qualityOfService = OutlineCollectionAspectToken.queryID) {
         this.permanentID = permanentID;
         // When the caller omits qualityOfService, the default from the constructor signature is
         // stored here.
         this.qualityOfService = qualityOfService;
      }

      /// <summary>
      ///    Gets the permanent's ID.
      /// </summary>
      /// <value>
      ///    The permanent's ID.
      /// </value>
      public int PermanentID { get { return permanentID; } }

      /// <summary>
      ///    Gets the message's quality of service settings.
      /// </summary>
      /// <value>
      ///    The message's quality of service settings.
      /// </value>
      public OutlineCollectionAspectToken QualityOfService { get { return qualityOfService; } }
   }
}
