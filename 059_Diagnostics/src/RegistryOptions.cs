/*
 * Holds a DateTime and a LineService, both set once in the constructor, and neither can be changed
 * from outside the class.
 */
using System;

namespace PRIRORA.Diagnostics
{
	internal class RegistryOptions
	{
		public readonly DateTime lastLine;
		
		private LineService methodCalls;
		public LineService MethodCalls
		{
			get
			{
				return methodCalls;
			}
			private set
			{
				methodCalls = value;
			}
		}
		
		public RegistryOptions(DateTime time, LineService methodCalls)
		{
			MethodCalls = methodCalls;
			this.lastLine = time;
		}
	}
}
