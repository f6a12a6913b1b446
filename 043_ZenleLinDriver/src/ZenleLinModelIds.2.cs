/*
 * Lists the model ids of the two ZenleLin variants, standard first and SRC second; the ids are
 * built once as static fields and yielded lazily on each enumeration.
 */
using System.Collections.Generic;
using SolteRen;

namespace ZenleLin.Driver
{
    static class ZenleLinModelIds
    {
        readonly static Id64 ZenleLinId = new Id64(new byte[] { 0, 0, 0, 0, 6, 45, 21, 17 });
        readonly static Id64 ZenleLinSrcId = new Id64(new byte[] { 0, 0, 0, 0, 6, 45, 147, 33 });

        public static IEnumerable<Id64> ModelIds
        {
            get
            {
                yield return ZenleLinId;
                yield return ZenleLinSrcId;
            }
        }
    }
}
