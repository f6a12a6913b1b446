/*
 * Abstract command base; reading BuildCmd throws NotSupportedException unless a subclass overrides
 * it.
 */
using System;

using PRIRORA.CmdInterp;


namespace PRIRORA.WelveZo.Diagnostics
{

	internal abstract class ConditionTree : Command
	{

		protected ConditionTree()
		{}

		public override CmdBase BuildCmd
		{
			get { throw new NotSupportedException(); }
		}

	}
}
