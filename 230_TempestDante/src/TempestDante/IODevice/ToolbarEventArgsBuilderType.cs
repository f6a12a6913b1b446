/*
 * Abstract base for grouping-ID providers whose explicit GetGroupingId implementation throws
 * NotSupportedException for any device origin when called through IProvidesGroupingIds.
 */
using System;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Groups;
using PRIRORA.TempestDante.IODevice;


namespace PRIRORA.TempestDante.IODevice
{

	/// <summary>
	/// Provides a strategy for grouping IO elements.
	/// </summary>
	internal abstract class ToolbarEventArgsBuilderType
		: IProvidesGroupingIds
	{
		protected ToolbarEventArgsBuilderType()
		{
		}

		#region IProvidesGroupingIds Members

		GroupingID IProvidesGroupingIds.GetGroupingId(DeviceOrigin parentName)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
