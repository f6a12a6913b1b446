/*
 * Extension that shortens long display text to a head, an ellipsis and the last word.
 */
using System;
using PRIRORA.SolraLor;
using PRIRORA.Routing.Remote.Querying;


namespace PRIRORA.Routing.ViewModels
{
    public static class RoutingHelperMethods
    {
        public static string ShortenDisplayString(this string input, int characters)
        {
            if (input == null)
            {
                return string.Empty;
            }

            var lastSpace = input.LastIndexOf(' ');
            // Example: "Main Street North" with characters 10 gives "Main S" + '…' + " North"; any
            // input longer than characters needs characters of at least 4, or Substring throws.
            var shortened = input.Length <= characters 
                ? input
                : input.Substring(0, characters - 4) + '…' + (lastSpace < 0 ? string.Empty : input.Substring(lastSpace));
            
            return shortened;
        }
    }

}
