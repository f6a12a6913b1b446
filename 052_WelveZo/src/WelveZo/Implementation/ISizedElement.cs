namespace PRIRORA.WelveZo.Implementation
{
    using System.Collections.Generic;

    /// <summary>
    /// An element whose size in bytes contributes to a payload.
    /// </summary>
    internal interface ISizedElement
    {
        /// <summary>
        /// Gets the total size in bytes of the element.
        /// </summary>
        /// <value>
        /// An unsigned count of bytes.
        /// </value>
        uint TotalSize { get; }

        /// <summary>
        /// Calculates the payload sizes of the elements.
        /// </summary>
        /// <param name="precedingSizes">The sizes of the elements preceding the elements concerned.</param>
        /// <returns>The payload sizes of the elements.</returns>
        IEnumerable<uint> CalculatePayloadSizes(IEnumerable<uint> precedingSizes);
    }
}
