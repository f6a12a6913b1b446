using System;
using PRIRORA.NetworkTypes;
using GraphicsAssigner;

namespace PRIRORA.GraphicsAssignerLib.Layers
{
	/// <summary>
	/// Flag settings on element, such as Spill, Locked.
	/// </summary>
	[Flags]
	public enum LayerElementFlagEnum
	{
		/// <summary>
		/// Zero means no flag; test for Spilled or Locked with a bitwise AND rather than equality,
		/// since both may be set.
		/// </summary>
		None = 0x0000,
		Spilled = 0x0001,
		Locked = 0x0002
	}
}
