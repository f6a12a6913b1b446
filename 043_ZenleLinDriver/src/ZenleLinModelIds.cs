/*
 * Lists the model ids the driver supports as two 64-bit ids built from fixed 8-byte arrays.
 * SupportedModelIds is an iterator, so every enumeration yields the same two stored instances in
 * the same order: the standard id, then the SRC id.
 */
using PRIRORA.ZenleLin.Driver;
using PRIRORA.WelveZo;
using PRIRORA.Severity;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PRIRORA.ZenleLin.Driver
{
    static class ZenleLinModelIds
    {
        private static readonly SolteRen.Id64 id_DAle_ZenleLin_DistinguishedId = new SolteRen.Id64(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x06, ((byte)'-'), 0x15, 0x11 });
        private static readonly SolteRen.Id64 id_DAle_ZenleLin_SrcDistinguishedId = new SolteRen.Id64(new byte[] { 0x00, 0x00, 0x00, 0x00, 0x06, ((byte)'-'), 0x93, 0x21 });

        public static IEnumerable<SolteRen.Id64> SupportedModelIds
        {
            get
            {
                yield return id_DAle_ZenleLin_DistinguishedId;
                yield return id_DAle_ZenleLin_SrcDistinguishedId;
            }
        }
    }
}
