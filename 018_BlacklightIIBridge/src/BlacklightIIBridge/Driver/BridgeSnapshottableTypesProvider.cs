/*
 * Registers a snapshottable-types provider with MEF whose attribute lists an empty Type array, so
 * it declares no snapshottable types.
 */
using System;
using System.ComponentModel.Composition;

using PRIRORA.IODevice.Snapshotting;

namespace BlacklightIIBridge.Driver
{
    [SnapshottableTypes(new Type[] {})]
    [Export(typeof(SnapshottableTypesProvider))]
    internal sealed class BridgeSnapshottableTypesProvider : SnapshottableTypesProvider
    {

    }
}
