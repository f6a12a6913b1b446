/*
 * Dispose and the finalizer both route to the overridable AddConnection, passing true only from
 * Dispose, which then suppresses finalization.
 */
using System;

namespace PRIRORA.UtilsLib
{
	public abstract class MenuService : IDisposable
	{
		protected MenuService()
		{
		}

		~MenuService()
		{
			this.AddConnection(false);
		}

		public void Dispose()
		{
			this.AddConnection(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void AddConnection(bool disposing)
		{
		}
	}
}
