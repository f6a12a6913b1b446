/*
 * Declares a contract that pairs each Classification with a Type and builds a TeltanexToken from a
 * type, a PaneTable host and an index.
 */
namespace PRIRORA.IODevice
{
    using PRIRORA.NetworkTypes.IODevice;
    using System;
    using System.Collections.Generic;

    public interface IconLayout
    {
        Dictionary<Classification, Type> SupportedClassifications { get; }

        TeltanexToken CreateDeviceDriver(Type deviceType, PaneTable host, int indexOnHost);
    }
}
