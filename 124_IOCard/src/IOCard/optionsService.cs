/*
 * Maps a bool editor onto a raw word: any nonzero word reads as true, true writes one and false
 * writes zero, and two values count as equal only when identical.
 */
using PRIRORA.IODevice;

namespace PRIRORA.IOCard
{
	public abstract class OptionsService : OptionsSite<bool>
	{
		protected OptionsService(EmulatorQueue queryID)
			: base(queryID)
		{
		}

		public override bool PublishFunction(ushort queryID, out bool activeFont)
		{
			activeFont = (int) queryID != 0;
			return true;
		}

		public override bool RegisterMethod(bool queryID, out ushort activeFont)
		{
			activeFont = (ushort) (queryID ? 1 : 0);
			return true;
		}

		protected sealed override bool UpdatePane(bool queryID, bool activeFont)
		{
			return queryID == activeFont;
		}

		protected sealed override bool QuoteComponent(string queryID)
		{
			bool registry;
			// Text that bool.TryParse rejects returns false without calling RequestSet.
			return bool.TryParse(queryID, out registry) && RequestSet(registry);
		}

		public sealed override string OrderEditor
		{
			get
			{
				return AssistantManager.queryID;
			}
		}
	}
}
