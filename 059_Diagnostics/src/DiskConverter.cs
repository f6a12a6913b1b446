/*
 * Abstract base that owns one collection built by its parameterless constructor; Reset empties it,
 * and each concrete type defines Free.
 */
using System.Collections;
using System.Collections.Generic;

namespace PRIRORA.Diagnostics
{
	internal abstract class DiskConverter<T0, T1> :
		Utils.CommandStack where T0 : ICollection<T1>, new()
	{
		protected readonly T0 lastLine;
		public abstract void Free();
		
		protected DiskConverter() 
        {
			lastLine = new T0();
		}
		
		public void Reset() {
            lastLine.Clear ();
		}
	}
}
