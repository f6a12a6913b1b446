/*
 * Declares an internal contract that exposes an integer, a group-producing method, a select-switch
 * manager and a list of switch converters.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GraphicsAssignerLib;
using System.Collections.Generic;

namespace GraphicsAssigner
{
	internal interface ImageTableDriveConverter
	{
		int QuoteActivity { get; }

		List<RegularAndRegularity> DisposeGroup();
		PRIRORA.GraphicsAssignerLib.SelectSwitchManager.SelectSwitchManager Manager { get; }
		List<VectorSerializerDriveConverter> Switches { get; }
	}
}
