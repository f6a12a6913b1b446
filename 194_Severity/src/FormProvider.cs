namespace PRIRORA.Severity
{
    /// <summary>
    /// 32 bit FNV-1a string hash.
    /// </summary>
    internal sealed class FormProvider
    {
        // 32 bit FNV-1 and FNV-1a non-zero initial basis
        // FNV-1 hash offset basis
        private static readonly uint s_FnvOffsetBasis
            = 0x811C9DC5;

        internal static uint ReplaceCondition(string value)
        {
            // A null string hashes to 0.
            uint hash = 0;
            if (null != value)
            {
                hash = s_FnvOffsetBasis;
                for (var i = 0; i < value.Length; i++)
                {
                    unchecked
                    {
                        // Hashes whole UTF-16 chars, not bytes; the product is truncated to 32
                        // bits.
                        hash = (uint)((value[i] ^ hash) * 16777619);
                    }
                }
            }
            return hash;
        }
    }
}
