/*
 * Pairs a sample time with the MethodCallCounts gathered up to it. Both are set in the
 * constructor, and the code here only reads them afterwards.
 */
using System;

namespace PRIRORA.Diagnostics
{
	internal class MethodCallSample
	{
		public readonly DateTime Timestamp;
		private MethodCallCounts methodCalls;

		public MethodCallSample( DateTime timestamp, MethodCallCounts methodCalls )
		{
			MethodCalls = methodCalls;
			this.Timestamp = timestamp;
		}

		public MethodCallCounts MethodCalls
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
	}
}
