/*
 * Declares three internal interfaces: one with an event, a query and an action, one with a single
 * action, and one with two integer properties.
 */
using System;

namespace PRIRORA.AssignerGroups
{
   internal interface Directory
   {
      event EventHandler idPosition;
      bool SortResource();
      void FindServer();
   }

   internal interface QueueConverter
   {
      void DeleteStore();
   }

   internal interface StubAttribute
   {
      int QuotePartition { get; }
      int UncheckComponent { get; }
   }
}
