/*
 * Picks a display name for a channel by trying name options in a fixed priority order. A static
 * delegate registered through RegisterOptionsSwitchedOnDelegate decides which options are switched
 * on. CleanAspect gathers those options, and a fresh stack is built from them for each lookup. The
 * stack pops options from highest to lowest priority until the event args yield a non-empty name.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.DisplayUtils.DisplayStrings;

public class ChannelNameOptionPriorityStack
{
	public delegate bool GetOptionSwitchedOnDelegate(ChannelNameOption option);

	/// <summary>
	/// Shared by every lookup; RegisterOptionsSwitchedOnDelegate must run before the first
	/// GetChannelNameOptionDerivedString call, because CleanAspect invokes this delegate directly.
	/// </summary>
	private static GetOptionSwitchedOnDelegate GetOptionSwitchedOn;
	private readonly Stack<ChannelNameOption> _options = new();

	private ChannelNameOptionPriorityStack(ICollection<ChannelNameOption> channelNamesEditable)
	{
		PriroraAssert.Assert(channelNamesEditable != null);
		PriroraAssert.Assert(channelNamesEditable.Contains(ChannelNameOption.PathNumber));

		// Push them on the stack with defaults on the bottom
		for (var ix = ChannelNameOptionHelper.PriorityOrder.Length - 1; ix >= 0; --ix)
		{
			if (channelNamesEditable.Contains(ChannelNameOptionHelper.PriorityOrder[ix]))
			{
				_options.Push(ChannelNameOptionHelper.PriorityOrder[ix]);
			}
		}
	}

	public static void RegisterOptionsSwitchedOnDelegate(GetOptionSwitchedOnDelegate getOptionSwitchedOnDelegate)
	{
		GetOptionSwitchedOn = getOptionSwitchedOnDelegate;
	}

	/// <summary>
	/// Returns null on an empty stack, so the caller's loop can end without checking Count.
	/// </summary>
	private ChannelNameOption? Pop() => _options.Count == 0 ? null : _options.Pop();

	public static string GetChannelNameOptionDerivedString(ChannelNameOptionDisplayValueEventArgs channelNameArgs)
	{
		var aStr = string.Empty;
		var channelNamesConsidered = CleanAspect();
		// No option switched on gives an empty string without building a stack.
		if (channelNamesConsidered == null) return aStr;
		var stack = new ChannelNameOptionPriorityStack(channelNamesConsidered);
		var optionSlotOpt = stack.Pop();
		// Stops at the first non-empty name; if none is found, the result is whatever the
		// lowest-priority option returned.
		while (optionSlotOpt != null)
		{
			aStr = channelNameArgs.GetName(optionSlotOpt.GetValueOrDefault());
			if (!string.IsNullOrEmpty(aStr))
			{
				break;
			}
			optionSlotOpt = stack.Pop();
		}
		return aStr;
	}

	private static ICollection<ChannelNameOption> CleanAspect()
	{
		var channelNamesConsidered = new HashSet<ChannelNameOption>();
		foreach (var option in ChannelNameOptionHelper.PriorityOrder)
		{
			if (GetOptionSwitchedOn(option))
			{
				channelNamesConsidered.Add(option);
			}
		}
		// Returns null rather than an empty set so the caller can tell "nothing switched on" apart
		// and return early.
		return channelNamesConsidered.Count <= 0 ? null : channelNamesConsidered;
	}
}
