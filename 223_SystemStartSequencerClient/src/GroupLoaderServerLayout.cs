/*
 * Defines a callback signature that takes an integer percent and returns nothing.
 */
using System;

namespace SystemStartSequencerClient
{
    /// <summary>
    /// Nothing here limits the percent to any range.
    /// </summary>
    public delegate void GroupLoaderServerLayout(Int32 percent);
}
