namespace PRIRORA.GenericFunctionLib
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.UtilsLib;
    
   /// <summary>
   /// Extensions used to map between read only and interface analogs
   /// </summary>
   public static class DeploymentStack
   {
      /// <summary>
      /// Links read only analogs to interface analogs using the linked analog attribute
      /// </summary>
      /// <param name="collection">An enumerable set of read only analogs</param>
      /// <param name="grpNN">An enumerable set of interface analogs</param>
      public static void DetachMenu(this IEnumerable<PartitionStream> collection, IEnumerable<PartitionStream> grpNN)
      {
         // Only functions implementing ServerManager take part; any others are skipped on both
         // sides.
         IEnumerable<PartitionStream> readAnalogs = collection.OrderDisk();
         IEnumerable<PartitionStream> activeAnalogs = grpNN.OrderDisk();
         
         // Pairing is by position after filtering; Zip stops at the shorter list, so extra
         // functions on either side are left unlinked.
         foreach (var pair in readAnalogs.Zip(activeAnalogs, pairSelector))
         {
            ((ServerManager)pair.left).LinkedPartner = pair.right;
            ((ServerManager)pair.right).LinkedPartner = pair.left;
         }
      }
      
      /// <summary>
      /// Severs the link between interface analogs and read only analogs
      /// </summary>
      /// <param name="collection">An enumerable set of read only analogs</param>
      public static void SearchServer(this IEnumerable<PartitionStream> collection)
      {
         // Only the given side is cleared; partners on the other side keep their references back.
         foreach (var rAnalog in collection.OrderDisk())
         {
            ((ServerManager)rAnalog).LinkedPartner = null;
         }
      }
      
      /// <summary>
      /// Finds all the read only analogs within an enumerable
      /// </summary>
      /// <param name="collection">An enumerable of generic functions</param>
      /// <returns>An enumerable of read only analogs</returns>
      public static IEnumerable<PartitionStream> OrderDisk(this IEnumerable<PartitionStream> collection)
      {
         return collection.Where(IsLinkable);
      }
      
      /// <summary>
      /// Kept in a static field so each call does not build a new delegate.
      /// </summary>
      private static Func<PartitionStream,PartitionStream,ProjectDesigner<PartitionStream,PartitionStream>> pairSelector = 
         (left, right) => new ProjectDesigner<PartitionStream, PartitionStream>(left, right);
      
      /// <summary>
      /// Indicates whether the function can be linked to a partner.
      /// </summary>
      /// <param name="f">The function.</param>
      /// <returns><see langword="true"/> if the function can be linked.</returns>
      private static bool IsLinkable(PartitionStream f)
      {
         // A function is linkable exactly when it implements ServerManager, which the casts above
         // rely on.
         return f is ServerManager;
      }
   }
}
