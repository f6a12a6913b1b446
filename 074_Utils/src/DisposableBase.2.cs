/*
 * Dispose() passes true and the finalizer passes false; subclasses override Dispose(bool) to clean
 * up.
 */
using System;
namespace PRIRORA.UtilsLib
{
	public abstract class DisposableBase : IDisposable
	{
		protected DisposableBase()
		{
		}

		~DisposableBase()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
