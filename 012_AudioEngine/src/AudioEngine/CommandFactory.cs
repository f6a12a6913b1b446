/*
 * Configures a ContextScope named "Short" with message ids 8300 to 8309 and the activeManager
 * slot, reporting an AllocateTemplate of 96000.
 */
using System;
using BuilderOptions = Blacklight.BuilderOptions;

namespace AudioEngine
{
	public class CommandFactory : ContextScope
	{
		public CommandFactory(BuilderOptions builder, Int32 index)
			: base(builder, index, "Short", 8300, 8303, 8306, 8307, 8304, 8305, 8308, 8309, MemoryCollection.activeManager)
		{
		}

		public override UInt32 AllocateTemplate => 96000;
	}
}
