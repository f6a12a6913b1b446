namespace PRIRORA.DisplayUtils
{
	using System.Collections.Generic;

	using PRIRORA.DisplayUtils;
	using PRIRORA.NetworkTypes;
	using PRIRORA.RalneRen.SettingsViewer;
	using PRIRORA.UtilsLib;




	/// <summary>
	/// Helper stack for returning the "best" channel name according to priority.
	/// Priority is based on a user selected set of names (channelOptions) that will be searched by priority order.
	/// if an eventArgs does not return a channel name, the stack is popped and the next best [enabled] channelName it
	/// queried, until there are no more channel names avaialable ( default returns an empty string ).
	/// </summary>
	public class ChannelNameOptionPriorityStack
	{

		#region Data

		/// <summary>
		/// The priority stack.
		///   This contains an ordered set of channel name options that
		/// we search to determine the display name of a channel. 
		/// </summary>
		private readonly Stack<ChannelNameOption> priorityStack = new Stack<ChannelNameOption>();
		#endregion





		#region Static Global
		/// <summary>
		/// Priority order collection; item [0] has highest priority
		/// </summary>
		public static readonly ChannelNameOption[] PriorityOrder =
		{
			ChannelNameOption.TheCatEventArgsLongNamePairing, 
			ChannelNameOption.AcronymName, ChannelNameOption.TheCatEventArgShortName,
			ChannelNameOption.TheCatEventArgLongChannelName

		};

		/// <summary>
		/// Pops the next string source that is set as "enabled" by the user
		/// </summary>
		/// <returns></returns>
		private ChannelNameOption? PopNextSource()
		{
			ChannelNameOption? retVal = null;

			if (priorityStack.Count > 0)
			{
				retVal = priorityStack.Pop();
			}

			return retVal;
		}

		/// <summary>
		/// Gets the channel name from the accompanying channelNameArgs, trying the enabled
		/// channel name options in priority order until one returns a non-empty name.
		/// </summary>
		/// <param name="channelNameArgs">The channel name arguments.</param>
		/// <returns></returns>
		public static string GetChannelNameOptionDerivedString(ChannelNameOptionDisplayValueEventArgs channelNameArgs)
		{
			var retVal = string.Empty;

			// figure out which channel name options are enabled
			var channelNameOptionsEnabled = GetEnabledChannelNameOptions();

			// if there are no enabled, don't bother
			if (channelNameOptionsEnabled != null)
			{
				// Only reached with a non-empty set; the constructor asserts the long channel name
				// option is among the enabled ones, so it is the last fallback.
				var priorityStack = new ChannelNameOptionPriorityStack(channelNameOptionsEnabled);

				// pop the first/best thang
				var attemptedChannelNameOption = priorityStack.PopNextSource();

				// pop and try the next best thang while there are thangs left and the returned string is empty
				while (attemptedChannelNameOption != null)
				{
					// GetValueOrDefault is safe here because the loop only runs while the option
					// is non-null.
					retVal = channelNameArgs.GetName(attemptedChannelNameOption.GetValueOrDefault());
					// An empty or null name means this source has nothing; fall through to the
					// next enabled option in priority order.
					if (!string.IsNullOrEmpty(retVal))
					{
						break;
					}

					attemptedChannelNameOption = priorityStack.PopNextSource();

				}
			}

			// Stays empty when no option is enabled or every enabled option returned an empty
			// name.
			return retVal;
		}

		/// <summary>
		/// Gets the collection of channel name options that are enabled in the settings viewer
		/// </summary>
		/// <returns>collection of channel name option enum from the settings viewer enabled options, or null if none is enabled</returns>
		private static ICollection<ChannelNameOption> GetEnabledChannelNameOptions()
		{
			var channelNameOptionsEnabled = new HashSet<ChannelNameOption>();

			// loop through the priority order list, and add any that are enabled
			foreach (ChannelNameOption channelNameOption in PriorityOrder)
			{
				// Settings are read on every call, so toggling an option takes effect on the next
				// lookup without rebuilding anything.
				if (SystemSettingsViewer.TheSettingsViewer.CurrentChannelNameOptions[channelNameOption].GetBoolValue())
				{
					channelNameOptionsEnabled.Add(channelNameOption);
				}
			}

			// Null, not an empty set, signals "nothing enabled" to the caller.
			return channelNameOptionsEnabled.Count > 0 ? channelNameOptionsEnabled : null;
		}
		#endregion Static Global


		#region constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ChannelNameOptionPriorityStack"/> class
		/// from the given collection of enabled channel name options.
		/// </summary>
		private ChannelNameOptionPriorityStack(ICollection<ChannelNameOption> sourceList)
		{

			PriroraAssert.Assert(sourceList != null);

			// we >must< have a basic channel name to work from
			PriroraAssert.Assert(sourceList.Contains(ChannelNameOption.TheCatEventArgLongChannelName));

			// prioritize in reverse order
			for (int i = PriorityOrder.Length - 1; i >= 0; i--)
			{
				// Walking PriorityOrder backwards and pushing leaves item [0] on top, so Pop
				// yields the highest priority first.
				if (sourceList.Contains(PriorityOrder[i]))
				{
					priorityStack.Push(PriorityOrder[i]);
				}

			}

		}

		#endregion


	}
}
