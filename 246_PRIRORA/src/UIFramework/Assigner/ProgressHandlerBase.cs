/*
 * Abstract IHandlesProgress base; HandleProgress throws NotSupportedException for any argument,
 * null included, so progress is never handled through it.
 */
using System;
using PRIRORA.UIFramework.Assigner.Versioning;

namespace UIFramework.Assigner
{
	internal abstract class ProgressHandlerBase : IHandlesProgress
	{
        protected ProgressHandlerBase()
        {}

		public void HandleProgress(PRIRORA.NetworkTypes.ProgressPopupValueEventArgs progressArgs)
		{
			throw new NotSupportedException();
		}
	}
}
