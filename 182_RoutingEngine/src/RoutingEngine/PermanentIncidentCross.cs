using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
   /// <summary>
   ///    Represents the <see cref="IPermanent" />-<see cref="IIncident" />-cross.
   /// </summary>
   /// <typeparam name="TPermanent">
   ///    The type of <see cref="IPermanent" />.
   /// </typeparam>
   /// <typeparam name="TIncident">
   ///    The type of <see cref="IIncident" />.
   /// </typeparam>
   public class PermanentIncidentCross<TPermanent, TIncident> where TPermanent : StreamSerializerAspectToken where TIncident : StreamSerializerAspectToken
   {
      /// <summary>
      /// The setters store an array copy made by ToArray, so a lazy query is evaluated once and
      /// later changes to the source sequence are not seen; null stays null.
      /// </summary>
      private IEnumerable<TPermanent> permanents;
      private IEnumerable<TIncident> incidents;

      /// <summary>
      ///    Initializes a new instance of the <see cref="PermanentIncidentCross{TPermanent,TIncident}" />.
      /// </summary>
      public PermanentIncidentCross() {}

      /// <summary>
      ///    Gets or sets the permanents.
      /// </summary>
      /// <value>
      ///    The permanents to get or set.
      /// </value>
      public IEnumerable<TPermanent> Permanents { get { return permanents; } set { permanents = value == null ? null : value.ToArray(); } }

      /// <summary>
      ///    Gets or sets the incidents.
      /// </summary>
      /// <value>
      ///    The incidents to get or set.
      /// </value>
      public IEnumerable<TIncident> Incidents { get { return incidents; } set { incidents = value == null ? null : value.ToArray(); } }
   }
}
