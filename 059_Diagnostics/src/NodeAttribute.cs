/*
 * Contract for clearing something and reporting when it was last reset.
 */
using System;
using System.Collections.Concurrent;

namespace PRIRORA.Diagnostics
{
	public interface NodeAttribute
	{	
		void ClearPackage();
		
		DateTime LastResetTime { get; }
	}
}
