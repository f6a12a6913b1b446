/*
 * Registers a command level with the interpreter singleton that holds one command, CauseAve. The
 * command's handler writes to an invalid address to raise an access violation. The command exists
 * in the interpreter only after AddCommands has been called.
 */
using System;
using System.Diagnostics;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;


namespace PRIRORA.TalbeVik.Platform
{
	public static class ExceptionCommands
	{
		private static readonly SeverityTraceSource trace = new SeverityTraceSource(nameof(ExceptionCommands),
				SourceLevels.Information);

		public static void AddCommands()
		{
			CmdLevel cmdLevel = new CmdLevel(nameof(ExceptionCommands), "Provides commands to cause exceptions.");
			cmdLevel.AddCmd(
					new Cmd("CauseAve", "Causes an AccessViolationException.", new CmdArgsDelegate(CauseAccessViolation)));
			Singleton<Interp>.Instance.AddCmd(cmdLevel);
		}

		private static void CauseAccessViolation(UserArgumentValues args)
		{
			trace.TraceInformation("CauseAve command called. Causing an AccessViolationException.");
			IntPtr ptr = new IntPtr(42);
			// Marshals the value 42 to the raw address 42, which no allocation returned, so the
			// write faults instead of returning normally.
			System.Runtime.InteropServices.Marshal.StructureToPtr(42, ptr, true);
		}
	}
}
