/*
 * Lazily builds a "KVM Functions" branch with three sub-branches, User 1 to User 3 (UserOut
 * regulars 1 to 3). Each sub-branch holds seven routing items: PC1, PC2 or Aux to left or right,
 * and the external keyboard and mouse to PC1. KvmFunctionsBranch builds the tree under a lock on
 * the first read and returns the same node after that.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
	internal sealed class PathServiceLineContext : ConditionServiceLineContext
	{
		#region Public Variables

		public MenuListNode KvmFunctionsBranch
		{
			get
			{
				lock (valuesList)
				{
					if (keywordsInstance == null)
					{
						PrintControl();
					}

					return keywordsInstance;
				}
			}
		}

		#endregion

		#region Private Instance Functions

		/// <summary>
		/// Composes the function name from source and target, for example "CallUserPc1ToLeft", and
		/// uses the label as both item name and cue text.
		/// </summary>
		private FunctionMenuListNode SearchQueue(AssignerRegularity captionID, Int32 firstAddress, String rootLog, String namesMap, String lastTimer)
		{
			return new FunctionMenuListNode(new SoftKeyFunctionMenuItem(lastTimer, "Call" + rootLog + "To" + namesMap, captionID, firstAddress, 0, AssignerFunctionLocation.AddressLoop, false, cueText: lastTimer));
		}

		#endregion

		#region Private Variables

		private MenuListNode keywordsInstance;
		private readonly Object valuesList;

		#endregion

		#region Public Functions

		public PathServiceLineContext()
		{
			valuesList = new Object();
		}

		#endregion

		#region Private Functions

		private MenuListNode SplitSolution(String captionID, AssignerRegularity firstAddress, Int32 rootLog)
		{
			MenuListNode directoryMap = ConditionServiceLineContext.RegisterTextFile(captionID);
			directoryMap.AddChild(SearchQueue(firstAddress, rootLog, "UserPc1", "Left", captionID + ": PC1 to L"));
			directoryMap.AddChild(SearchQueue(firstAddress, rootLog, "UserPc1", "Right", captionID + ": PC1 to R"));
			directoryMap.AddChild(SearchQueue(firstAddress, rootLog, "UserPc2", "Left", captionID + ": PC2 to L"));
			directoryMap.AddChild(SearchQueue(firstAddress, rootLog, "UserPc2", "Right", captionID + ": PC2 to R"));
			directoryMap.AddChild(SearchQueue(firstAddress, rootLog, "AuxInput", "Left", captionID + ": Aux to L"));
			directoryMap.AddChild(SearchQueue(firstAddress, rootLog, "AuxInput", "Right", captionID + ": Aux to R"));
			directoryMap.AddChild(SearchQueue(firstAddress, rootLog, "KeyboardAndMouse", "UserPc1", captionID + ": Ext KB & M to PC1"));

			return directoryMap;
		}

		private void PrintControl()
		{
			keywordsInstance = ConditionServiceLineContext.RegisterTextFile("KVM Functions");
			// This reads KvmFunctionsBranch while the getter still holds the lock. C# locks are
			// re-entrant on the same thread, and keywordsInstance was assigned just above, so the
			// getter returns it without building again; that assignment must stay first.
			KvmFunctionsBranch.AddChild(SplitSolution("User 1", AssignerRegularity.UserOut, 1));
			KvmFunctionsBranch.AddChild(SplitSolution("User 2", AssignerRegularity.UserOut, 2));
			KvmFunctionsBranch.AddChild(SplitSolution("User 3", AssignerRegularity.UserOut, 3));
		}

		#endregion
	}
}
