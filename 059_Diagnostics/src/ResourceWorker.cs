/*
 * Abstract base that builds an empty T0 in its constructor; Reset clears it, and subclasses
 * implement Free.
 */
using System.Collections.Generic;

namespace PRIRORA.Diagnostics
{
	internal abstract class ResourceWorker<T0, T1> : Utils.DialogOptions
		where T0 : System.Collections.Generic.ICollection<T1>, new()
	{
		protected readonly T0 objects;

		public abstract void Free();

		protected ResourceWorker()
		{
			objects = new T0();
		}

		public void Reset()
		{
			T0 o = objects;
			o.Clear();
		}
	}
}
