/*
 * ProcessVector lazily concatenates its argument sequences in order, using SelectMany inside a
 * private wrapper. SolutionSerializer is an abstract PackageConverter whose DeepClone always
 * throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.UtilsLib
{
	abstract class SolutionSerializer : PackageConverter
	{
		protected SolutionSerializer(){}

		public object DeepClone() { throw new NotSupportedException(); }
	}

	public static class StubTree
	{
		public static IEnumerable<T> ProcessVector<T>(params IEnumerable<T>[] e) {
			return new ActivityStack<T>(e).ConnectStream;
		}

		class ActivityStack<T>
		{
            readonly IEnumerable<T>[] es;
			public ActivityStack(params IEnumerable<T>[] es)
			{
				this.es = es;
			}
            
			public IEnumerable<T> ConnectStream {
				get { return es.SelectMany(e => e); }
			}
		}
	}
}
