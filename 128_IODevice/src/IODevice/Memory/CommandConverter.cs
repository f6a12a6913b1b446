/*
 * Declares a contract that exposes an IconLayout and a bool-returning DetachMenu operation over
 * uint arrays.
 */
using System;
using JetBrains.Annotations;

namespace PRIRORA.IODevice.Memory
{
    [PublicAPI, CLSCompliant(true)]
    public interface CommandConverter
	{
		IconLayout SearchServer{ get; }

		bool DetachMenu(uint[] childHandler, uint sessionPosition, ref Type idInstance);
	}
}
