/*
 * Extension methods that pair up linkable assigner functions, meaning those implementing
 * DatabaseDictionary. SearchPartition filters both sequences, zips them in order and sets each
 * pair's LinkedPartner in both directions. DeployIcon clears LinkedPartner on every linkable
 * function.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.GenericFunctionLib
{
    public static class PackageList
    {
         public static void SearchPartition(this IEnumerable<MethodStack> functions, IEnumerable<MethodStack> partners)
         {
             var linkable = functions.PrintStub();
             var linkablePartners = partners.PrintStub();
             // Zip stops at the shorter sequence, so extra linkable functions on either side keep
             // their current partner.
             var connections = linkable.Zip(linkablePartners, CreatePair);

             foreach (var mappedPairs in connections)
             {
                 // These as casts cannot yield null because PrintStub kept only DatabaseDictionary
                 // implementers.
                 var mycontrol = mappedPairs.left as DatabaseDictionary;
                 mycontrol.LinkedPartner = mappedPairs.right;
                 var mycalled = mappedPairs.right as DatabaseDictionary;
                 mycalled.LinkedPartner = mappedPairs.left;                                     
             }
         }

        /// <summary>
        /// Sets the linked partners of the functions to null
        /// </summary>
        public static void DeployIcon(this IEnumerable<MethodStack> functions)
         {
             var mystubbed = functions.PrintStub();
             foreach (var mycalled in mystubbed)
             {
                 var mystandard = mycalled as DatabaseDictionary;
                 mystandard.LinkedPartner = null; 
             }
         }

         public static IEnumerable<MethodStack> PrintStub(this IEnumerable<MethodStack> functions)
         {
             // Filtering is deferred, so the source is enumerated only when the result is
             // iterated.
             return functions.Where(IsLinkable);
         }     

         private static ProcessType<MethodStack,MethodStack> CreatePair(MethodStack left, MethodStack right)
         {
             return new ProcessType<MethodStack,MethodStack>(left, right);
         }

        private static bool IsLinkable(MethodStack function)
         {
             return function as DatabaseDictionary != null;
         }
    }
}
