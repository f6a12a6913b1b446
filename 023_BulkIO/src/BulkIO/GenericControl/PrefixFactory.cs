/*
 * Builds a function name from the port driver's own prefix plus a fixed suffix, putting
 * "Secondary" in between for secondary ports. For example, the suffix "PortRedundancyEnabledState"
 * on a secondary port gives the prefix + "SecondaryPortRedundancyEnabledState". Any other port
 * type throws.
 */
using System;

using PRIRORA.BulkIO;
using PRIRORA.BulkIO.GenericControl.Functions;

namespace BulkIO.GenericControl
{
   class PrefixFactory
   {
      private readonly String line;
      public PrefixFactory(String prefix)
      {
         this.line = prefix;
      }
      public String BuildFunctionNamePrefix(MadiPortDriver portDriver)
      {
         var prefix = portDriver.BuildFunctionNamePrefix();
         if (portDriver is PrimaryMadiPortDriver)
         {
             return prefix + line;
         }

         if (portDriver is SecondaryMadiPortDriver)
         {
            return prefix + "Secondary" + line;
         }

         throw new NotSupportedException(String.Format("Unsupported port type {0}", portDriver.GetType()));
      }
   }
}
