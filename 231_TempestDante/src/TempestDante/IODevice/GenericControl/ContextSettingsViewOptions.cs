using PRIRORA.TempestDante.JalveVik.Ownership;

namespace TempestDante.IODevice.GenericControl
{
    /// <summary>
    /// Maps each ownership state to its legend pair, short form first and long form second.
    /// </summary>
    internal static class ContextSettingsViewOptions
    {
        private static readonly string[] READ_ONLY = {"Own ","Own"};
        private static readonly string[] READ_WRITE = {"Take","Take"};
        private static readonly string[] CLEAR = {"Rel ","Release"};
        private static readonly string[] DEFAULT = READ_ONLY;

        /// <summary>
        /// ReadOnly and Undefined share the "Own" legends; a value outside the four cases throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static string[] SortVector(this OwnershipState ownershipState)
        {
            switch (ownershipState)
            {
                case OwnershipState.ReadOnly:
                    return DEFAULT;
                case OwnershipState.Undefined:
                    return READ_ONLY;
                case OwnershipState.ReadWrite:
                    return READ_WRITE;
                case OwnershipState.Clear:
                    return CLEAR;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

    }
}
