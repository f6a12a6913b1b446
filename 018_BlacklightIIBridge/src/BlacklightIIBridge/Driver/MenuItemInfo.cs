/*
 * Exports a snapshottable-types provider whose attribute is given an empty type array.
 */
using System;
using System.ComponentModel.Composition;
using PRIRORA.IODevice.Snapshotting;

namespace BlacklightIIBridge.Driver {
	[Export(typeof(SnapshottableTypesProvider))]
	[SnapshottableTypes(new Type[] {
	})]
	internal sealed class MenuItemInfo :
		SnapshottableTypesProvider
	{}
}
