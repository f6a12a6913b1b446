/*
 * Configures a ContextScope named "Long" with message ids 8200 to 8209 and the nextId slot,
 * reporting an AllocateTemplate of 960000.
 */
using System;

using BuilderOptions = Blacklight.BuilderOptions;

namespace AudioEngine
{
	using PRIRORA.NetworkTypes;

	public class ContextHelper : ContextScope
	{
		public ContextHelper(BuilderOptions builder, Int32 index)
			: base(builder, index, "Long", 8200, 8203, 8206, 8207, 8204, 8205, 8208, 8209, MemoryCollection.nextId)
		{
		}

		public override UInt32 AllocateTemplate => 960000;
	}
}
