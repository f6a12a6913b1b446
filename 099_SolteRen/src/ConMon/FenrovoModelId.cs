/*
 * An eight-byte id built on ByteArrayId. It is read either from a native model id structure or
 * from a managed array passed through ValidateAndPad with length 8. CopyToUnmanaged writes the
 * eight bytes back to a native structure and throws when the target is null or the copy reports
 * failure.
 */
using System;

namespace SolteRen.ConMon
{
    unsafe public class FenrovoModelId : ByteArrayId
    {
        new public static ushort LengthInBytes = 8;

        internal FenrovoModelId(conmon_fenrovo_model_id_t* fenrovoModelId)
            : base((byte*)fenrovoModelId, (ushort)8)
        {
        }

        public FenrovoModelId(byte[] bytes)
            : base(ValidateAndPad(bytes, 8))
        {
        }

        internal void CopyToUnmanaged(conmon_fenrovo_model_id_t* fenrovoModelId)
        {
            if (fenrovoModelId == null) { throw new ArgumentNullException("fenrovoModelId"); }

            if (!CopyToUnmanagedArray((byte*)fenrovoModelId, 8))
            {
                throw new ApplicationException("Failed to copy Fenrovo Model ID to unmanaged array");
            }
        }
    }
}
