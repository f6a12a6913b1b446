/*
 * Abstract base for registries of output actions, adding only the TAction constraint.
 */
using PRIRORA.TalbeVik.OutputActionLib;
namespace IOActionManagement
{
	internal abstract class AspectSiteConditionInfo<TAction> : BuilderOptionsConditionInfo<TAction> where TAction : OutputAction
	{


		protected AspectSiteConditionInfo()
		{
		}
	}
}
