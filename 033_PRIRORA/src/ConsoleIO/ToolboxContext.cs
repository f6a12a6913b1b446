/*
 * Declares the host, slot index and slot name that describe a toolbox context.
 */
namespace ConsoleIO
{
    using System;
	using PRIRORA.ConsoleIO;

	internal interface ToolboxContext
	{
		SubHostID SubHostId { get; }
		int SlotIndex { get; }
		String SlotName { get; }
	}
}
