/*
 * Extension helpers on Result: IsOk tests one value against Ok, and WhereNotOk filters a sequence
 * down to non-Ok entries.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.RoutingEngine
{
    public static class ResultExtensions
    {
        public static bool IsOk(this Result result)
        {
            return result == Result.Ok;
        }
        public static IEnumerable<Result> WhereNotOk(this IEnumerable<Result> results)
        {
            // Where is deferred, so the results are only enumerated when the caller iterates.
            return results.Where(result => !result.IsOk());
        }
    }
}
