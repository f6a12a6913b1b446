using System;

namespace SyncCard
{
	/// <summary>
	/// Event with one byte that describes what has changed to make us fire it.
	/// The changed byte can be queried using the LoadPage property.
	/// </summary>
	public class ConditionAttributeServerLayout : EventArgs
	{
		private readonly byte changedByte;

		public ConditionAttributeServerLayout(byte[] data)
		{
			// The caller tests one bit of this byte using the bit numbers in
			// ToolboxLayoutServerLayout.
			changedByte = data[0];
		}

		public byte LoadPage
		{
			get { return changedByte; }
		}

		// Bit numbers of the changed byte
		public class ToolboxLayoutServerLayout
		{
			// bit 0 changed --> EI/DRS toggle
			public const byte nextPropStore = 0;
			// bit 1 changed --> Master/Slave
			public const byte syncObjectCache = 1;
			// bit 2 changed --> Format rate/timecode rate got altered
			public const byte activeManager = 2;
			// bit 3 changed --> Loop/Idle
			public const byte wrapperDisposed = 3;
			// bit 4 changed --> Generator rate was altered
			public const byte firstName = 4;
		}
	}
}
