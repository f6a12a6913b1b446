/*
 * Forwards each enum value arriving as assigner input to messageList subscribers; other event
 * types, or no subscribers, are ignored.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
	class BookmarkTree<T> : EnumAssignerFunction<T> where T : struct
	{
		public event Action<T> messageList;
		public BookmarkTree(string name, AssignerRegularity regularity, int channel, int subChannel, T defaultValue, String[] legends)
			: base(name, regularity, channel, subChannel, defaultValue)
		{
			AddLegends(legends);
		}

		protected override void Input(ValueEventArgs e)
		{
			EnumValueEventArgs<T> enumValueEvent = e as EnumValueEventArgs<T>;
			if(enumValueEvent != null)
			{
				// Copying the delegate first keeps a concurrent unsubscribe from nulling it
				// between the check and the call.
				Action<T> valueChangedDelegate = messageList;
				if(valueChangedDelegate != null)
				{
					valueChangedDelegate(enumValueEvent.EnumValue);
				}
			}
		}
	}
}
