/*
 * Counts calls per method name in a pooled object. Allocate takes an instance from a static
 * MemoryPool and Free hands it back. Every read and write locks the underlying dictionary, so
 * counting and querying may run on different threads.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.UtilsLib.MemoryPool;

namespace PRIRORA.Diagnostics
{
	internal class MethodCallCounts : PoolableCollection<Dictionary<string, uint>, KeyValuePair<string, uint>>
	{
		private static readonly MemoryPool<MethodCallCounts> pool = new MemoryPool<MethodCallCounts>( true );

		public static MethodCallCounts Allocate()
		{
			return pool.Get();
		}

		public string[] MethodNames
		{
			get
			{
				lock( items )
				{
					return items.Keys.Distinct().ToArray();
				}
			}
		}

		public void Increment( string methodName )
		{
			lock( items )
			{
				uint count;
				// The first call for a name stores 1 and each later call adds one, so three calls
				// leave 3.
				if( items.TryGetValue( methodName, out count ) )
				{
					items[ methodName ] = ++count;
					return;
				}

				items[ methodName ] = 1;
			}
		}

		public uint GetCount( string methodName )
		{
			lock( items )
			{
				uint count;
				// Names never counted report 0.
				return (uint)( items.TryGetValue( methodName, out count ) ? count : 0 );
			}
		}

		public override void Free()
		{
			pool.Free( this );
		}
	}
}
