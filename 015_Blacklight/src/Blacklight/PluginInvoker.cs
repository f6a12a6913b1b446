namespace Blacklight {
   using System.Collections.Generic;
   using PRIRORA.BulkIO;
   using System.Linq;
   using PRIRORA.UtilsLib;

   /// <summary> Configures the TDM slot connections of every connector with default arguments. </summary>
   internal class PluginInvoker : TemplateQueue {
     public override void ClearProjectAndReplaceDomain(IEnumerable<MadiConnector> madiConnectors) {
         PriroraAssert.Assert(madiConnectors != null);
         // The sequence is copied first so configuring a connector cannot disturb enumeration of
         // the source.
         foreach(var madiConnector in madiConnectors.ToArray()) {
            madiConnector.ConfigureConnectionsToTdmSlots();
        }
      }
   }
}
