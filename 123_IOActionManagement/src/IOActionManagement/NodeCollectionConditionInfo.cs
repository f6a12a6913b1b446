/*
 * Abstract action host whose ProcessesSettings rejects every settings object by always returning
 * false.
 */
using PRIRORA.IOActionManagement;
namespace IOActionManagement
{
	internal abstract class NodeCollectionConditionInfo<TAction, TSettings> : ActionHost<TAction, TSettings>
	{


		private NodeCollectionConditionInfo()
		{
		}


		public override bool ProcessesSettings(TSettings actionSettings)
		{
			return false;
		}
	}
}
