using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.ProcessingBlockLib
{
    /// <summary>
    /// Base of the functions whose value is a list of format ids (one entry per path of a regularity).
    /// </summary>
    public abstract class FormatIdListGenericFunction : GenericFunction
    {
        protected FormatIdListGenericFunction(FormatIdListValueEventArgs initValue)
            : base(initValue, false)
        {
        }

        /// <summary>
        /// The current format id list.
        /// </summary>
        public FormatIdListValueEventArgs CurrentFormatIdList => (FormatIdListValueEventArgs)CurrentValue;
    }
}
