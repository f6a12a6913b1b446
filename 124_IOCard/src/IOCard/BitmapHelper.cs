/*
 * Declares an internal enum with explicitly numbered members, suppressing two naming-rule warnings
 * because the member names replicate values defined by the IODevice.
 */
using System.Diagnostics.CodeAnalysis;

namespace PRIRORA.IOCard
{
    [SuppressMessage("Microsoft.Naming", "CA1707", Justification="Member name matches an IODevice defined value which we have to replicate here.")]
    [SuppressMessage("StyleCop.CSharp.NamingRules", "SA1300", Justification = "Member name matches an IODevice defined value which we have to replicate here.")]
    internal enum BitmapHelper 
    {
        /// <summary>
        /// Values are set explicitly and leave gaps, so reordering members does not change their
        /// numbers.
        /// </summary>
        queryID = 0, activeFont = 2,
        sessionCache = 18, uriHandle = 34, pathCache = 35, uriCache = 36, previousHandler = 37, activePropStore = 38,        
        session = 49, cancelList = 50, syncObjectDisposed = 51, queryLength = 52, cancelCount = 53, reasonEnabled = 54, 
    };
}
