/*
 * Lazily builds a "Status Messages" menu branch holding one Error Status item on the first read of
 * StatusFunctionsBranch, and returns that same node on every later read. The getter holds a lock
 * on valuesList around the null check and the build, so concurrent first reads build it only once.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.UIFramework;

namespace ViewModel
{
	internal sealed class MenuItemEventArgsLineContext : ConditionServiceLineContext
	{
		#region Public Variables

		public MenuListNode StatusFunctionsBranch
		{
			get
			{
				lock (valuesList)
				{
					if (managerMap == null)
					{
						AllocateProcess();
					}

					return managerMap;
				}
			}
		}

		#endregion

		#region Private Variables

		private MenuListNode managerMap;
		private readonly Object valuesList;

		#endregion

		#region Public Functions

		public MenuItemEventArgsLineContext()
		{
			valuesList = new Object();
		}

		#endregion

		#region Private Functions

		private void AllocateProcess()
		{
			// Repeats the getter's null check, so a call that finds the branch already built
			// changes nothing.
			if (managerMap == null)
			{
				managerMap = ConditionServiceLineContext.RegisterTextFile("Status Messages");
				SoftKeyFunctionMenuItem globalActions;
				
				globalActions = new SoftKeyFunctionMenuItem("Error Status", "StatusBarListenerOutput", AssignerRegularity.ExternalScreen, cueText: "Error Status Bar Message");
				managerMap.AddChild(new FunctionMenuListNode(globalActions));
			}
		}

		#endregion
	}
}
