/*
 * Input action registry whose GenerateContext overload reads the action's fire handler before
 * removing it; an unknown uid yields a null handler and removes nothing.
 */
using PRIRORA.TalbeVik.InputActionLib;
namespace IOActionManagement
{
	internal abstract class PageOptionsConditionInfo<TAction> : BuilderOptionsConditionInfo<TAction> where TAction : InputAction
	{


		protected PageOptionsConditionInfo()
		{
		}


		public void GenerateContext(int uid, out InputAction.FireHandler fireHandler)
		{
			TAction action = ClosePage(uid);
			if (action == null)
			{
				fireHandler = null;
				return;
			}
			fireHandler = action.GetFireHandler();
			GenerateContext(uid);
		}
	}
}
