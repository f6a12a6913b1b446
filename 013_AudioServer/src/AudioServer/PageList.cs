using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// A AssignerFunction that allows control of an integer whose input validity comes from the specified ServerScope buffer.
    /// </summary>
    internal abstract class PageList : PRIRORA.AssignerLib.IntAssignerFunction
    {
        /// <summary>
        /// A constructor that links the function to a ServerScope buffer.
        /// </summary>
        /// <param name="name">The name of this function</param>
        /// <param name="regularity">The regularity of this function</param>
        /// <param name="device">The device ID</param>
        /// <param name="index">The index.</param>
        /// <param name="storageBuffer">The ServerScope buffer used for this Integer.</param>
        /// <param name="value">The defaultValue to be initialised by the function</param>
        protected PageList(string name, PRIRORA.NetworkTypes.AssignerRegularity regularity, int device, int index, ServerScope.DirectorySite storageBuffer, int value)
            :
            base(name, regularity, device, index, DisplayAs.Integer, null, 1, value, InputValidity.DynamicStorageBufferValue, OutputValidity.DynamicInputValidity)
        {
            dataID = storageBuffer;
        }

        /// <summary>
        /// The buffer that input validity is read from, fixed at construction.
        /// </summary>
        protected readonly ServerScope.DirectorySite dataID;
    }
}
